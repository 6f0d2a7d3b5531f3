/*
 * Runs one caller-supplied SQL statement per web call against a single database file and returns a
 * DataSet, a scalar string or nothing. Each web method creates its own cDB, connects using
 * SQLConnectionString, runs the statement and closes the connection. SQLConnectionString also
 * checks the request cookies and throws unless the caller passes the superuser check, so no
 * statement runs for other callers.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Web;
using System.Web.Services;


namespace eMis
{
	[WebService(Namespace = "http://www.torlezo.com/")]
	public class wsDB : WebService
	{
		public wsDB()
		{
			InitializeComponent();
		}
		
		private IContainer components = null;
		private void InitializeComponent()
		{
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		[WebMethod()]
		public DataSet Dataset(String strSQL)
		{
			cDB odb = new cDB();
			// SQLConnectionString is evaluated before ConnectDatabase, so a failed cookie check
			// throws here and no connection is ever opened.
			odb.ConnectDatabase(SQLConnectionString());
			DataSet ds = odb.DataSet(strSQL);
			odb.CloseDatabase();

			return ds;
		}

		[WebMethod()]
		public String ExecuteScalar(String strSQL)
		{
			cDB odb = new cDB();
			odb.ConnectDatabase(SQLConnectionString());
			String strScalar = odb.ExecuteScalar(strSQL);
			odb.CloseDatabase();

			return strScalar;
		}
		
		[WebMethod()]
		public void ExecuteNonQuery(String strSQL)
		{
			cDB odb = new cDB();
			odb.ConnectDatabase(SQLConnectionString());
			odb.ExecuteNonQuery(strSQL);
			odb.CloseDatabase();
		}

		private String SQLConnectionString()
		{
			// Server.MapPath("") gives the physical folder of the current request, so the database
			// file is looked up in its database subfolder.
			String strPath     = Server.MapPath("") + "\\database\\torlezo.mdb";
			String strProvider = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + strPath + ";User ID=" + "Admin" + ";Password=;";
			// statements come only from the superuser of the settings, logged in to torlezo (cookies as Global.asax let them through)
			HttpCookie oDB = Context.Request.Cookies["db"], oC = Context.Request.Cookies["c"], oE = Context.Request.Cookies["e"];
			// The null checks come first, so a missing cookie raises this exception rather than a
			// null reference error.
			if (oDB == null || oC == null || oE == null || oDB.Value != "torlezo" || !cCheck.Superuser(oC.Value, oE.Value))
				throw new Exception("superuser only");

			return strProvider;
		}
	}
}
