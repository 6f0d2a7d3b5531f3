/*
 * Creates the "file" folder when the application starts. On each request, if the db, c and e
 * cookies are all present but the sign cookie is missing or differs from cCheck.Sign over their
 * three values, it drops the "c" cookie before any page reads it.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.IO;

namespace eMis {
	public class Global : System.Web.HttpApplication {
		public Global() {
			InitializeComponent();
		}	
		protected void Application_Start(Object sender, EventArgs e) {
			CreateDirectory();
		}
		protected void Session_Start(Object sender, EventArgs e) {
		}
		protected void Application_BeginRequest(Object sender, EventArgs e) {
			// the login cookies count only as fLogin signed them
			HttpCookie oDB = Request.Cookies["db"], oC = Request.Cookies["c"], oE = Request.Cookies["e"], oSign = Request.Cookies["sign"];
			// Removing only "c" is enough for the pages that read these cookies:
			// fTableSurveyResult and fTree use the cookie identity only when db, c and e are all
			// present, and otherwise fall back to the public visitor.
			if (oDB != null && oC != null && oE != null && (oSign == null || oSign.Value != cCheck.Sign(oDB.Value, oC.Value, oE.Value)))
				Request.Cookies.Remove("c");
		}
		protected void Application_EndRequest(Object sender, EventArgs e) {
		}
		protected void Application_AuthenticateRequest(Object sender, EventArgs e) {
		}
		protected void Application_Error(Object sender, EventArgs e) {
		}
		protected void Session_End(Object sender, EventArgs e) {
		}
		protected void Application_End(Object sender, EventArgs e) {
		}
		#region Web Form Designer generated code
		private void InitializeComponent() {    
		}
		#endregion
		/// <summary>
		/// Creates the folder only when it is missing, so repeated application starts leave an
		/// existing folder and its contents alone.
		/// </summary>
		private void CreateDirectory() {
			string strPath;
			strPath = Server.MapPath("file");
			if (! Directory.Exists(strPath)) Directory.CreateDirectory(strPath);
		}
	}
}
