/*
 * Shows the answer counts for one survey stored in a survey-definition table. Page_Load picks the
 * database, the user (from the c and e cookies, or public/visitor) and the table on every request.
 * The first load connects, translates the page text, builds the read, update and delete SQL
 * filters, and fills the survey list, the classifiable-question list and the result charts.
 * Postbacks only reconnect and rebuild the filters, then the event handlers redraw the results.
 * Each question's counts come from the results table named in zz_table_survey and are drawn as an
 * fImage.aspx picture. The buttons redirect to the table editor or the question page for the
 * chosen survey.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Imaging;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Mail;

namespace eMis {
	public class fTableSurveyResult : Page {
		protected Literal liTitle;
		protected Label Label1;
		protected DropDownList ddlSurvey;
		protected Button cmdQuery;
		protected Button cmdQueryQuestion;
		protected Button cmdAddUpdate;
		protected CheckBoxList clstClass;
		/// <summary>
		/// Connected in InitDB on every request and closed in Page_Unload, so no handler may use it
		/// before Page_Load runs.
		/// </summary>
		private cDB oDB = new cDB();
		private cLanguage oLG = new cLanguage();
		private string strDB,strC,strE,strTable;
		/// <summary>
		/// SQL boolean fragments built by InitFilter; BuildSurveyList puts strRFilter into its
		/// WHERE clause.
		/// </summary>
		private string strRFilter,strUFilter,strDFilter;

		private void Page_Load(object sender, EventArgs e) {
			// The database name passes through cCheck.Name before it is used in a file path; when
			// no db parameter is given, eb111 is used.
			if (Request["db"] != null) strDB = cCheck.Name(Request["db"]); else strDB = "eb111";
			// The cookie identity counts only for the database it was issued for; any other db, or
			// a missing c cookie (Global drops it on a bad signature), gives the public visitor
			// identity.
			if (Request.Cookies["db"] != null && Request.Cookies["c"] != null && Request.Cookies["e"] != null && Request.Cookies["db"].Value == strDB) {
				strC = Request.Cookies["c"].Value;
				strE = Request.Cookies["e"].Value;
			} else {
				strC = "public";
				strE = "visitor";
			}
			if (Request["table"] != null) strTable = cCheck.Name(Request["table"]); else throw new Exception("no table");
			// On postback the lists keep their items from view state, so only the connection and
			// the filters need rebuilding.
			if (! IsPostBack) Initial(); else {
				InitDB();
				InitFilter();
			}
		}
		private void Page_Unload(object sender, EventArgs e) {
			oDB.CloseDatabase();
		}

		private void Initial() {
			InitDB();
			InitPage();
			InitFilter();
			string strSql,strDesc;
			strSql = "select description from zz_table where tablename='" + Q(strTable) + "'";
			strDesc = oDB.ExecuteScalar(strSql);
			liTitle.Text = liTitle.Text + "-" + HttpUtility.HtmlEncode(A(strTable)) + "-" + strDesc;
			BuildSurveyList();
			BuildClassList();
			BuildSurveyResult();
		}
		private void InitDB() {
			string strPath,strConn;
			// For example, db "eb111" gives <page folder>\database\eb111.mdb.
			strPath = this.Page.MapPath("") + "\\database\\" + strDB + ".mdb";
			strConn = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + strPath + ";User ID=Admin;Password=;";
			oDB.ConnectDatabase(strConn);
			// Must follow ConnectDatabase: the dictionary that A and N translate with is read from
			// the database named by the "language" parameter.
			oLG.Dictionary = oDB.BuildDictionary(oDB.Parameter("language"));
		}
		/// <summary>
		/// Translates the design-time text through A, looking only at top-level controls and their
		/// direct children. The type name is the text after the last dot of ToString():
		/// "System.Web.UI.WebControls.Label" becomes "Label". Listed types without a Text branch,
		/// such as DropDownList, only get the small font.
		/// </summary>
		private void InitPage() {
			for (int i=0;i<this.Controls.Count;i++) {
				string strType = Controls[i].ToString();
				int intP1 = strType.LastIndexOf(".") + 1;
				int intP2 = strType.Length;
				strType = strType.Substring(intP1,intP2-intP1);
				if (strType == "Literal") {
					Literal liText = (Literal) this.Controls[i];
					liText.Text = A(liText.Text);
				}
				if (Controls[i].HasControls()) {
					for (int j=0;j<this.Controls[i].Controls.Count;j++) {
						strType = Controls[i].Controls[j].ToString();
						intP1 = strType.LastIndexOf(".") + 1;
						intP2 = strType.Length;
						strType = strType.Substring(intP1,intP2-intP1);
						string[] controlType = {"Label","Button","LinkButton","RadioButton","CheckBox","HyperLink","ListBox","DropDownList","CheckBoxList","RadioButtonList","DataGrid"};
						if (Array.IndexOf(controlType,strType)==-1) continue;
						WebControl wcControl = (WebControl) this.Controls[i].Controls[j];
						wcControl.Font.Size = FontUnit.XSmall;
						if (strType == "Label") {
							Label laControl = (Label) this.Controls[i].Controls[j];
							laControl.Text = A(laControl.Text);
						} else if (strType == "Button") {
							Button btControl = (Button) this.Controls[i].Controls[j];
							btControl.Text = A(btControl.Text);
						} else if (strType == "LinkButton") {
							LinkButton lkControl = (LinkButton) this.Controls[i].Controls[j];
							lkControl.Text = A(lkControl.Text);
						} else if (strType == "RadioButton") {
							RadioButton rbControl = (RadioButton) this.Controls[i].Controls[j];
							rbControl.Text = A(rbControl.Text);
						} else if (strType == "CheckBox") {
							CheckBox cbControl = (CheckBox) this.Controls[i].Controls[j];
							cbControl.Text = A(cbControl.Text);
						} else if (strType == "HyperLink") {
							HyperLink hlControl = (HyperLink) this.Controls[i].Controls[j];
							hlControl.Text = A(hlControl.Text);
						}
					}
				}
			}
		}
		/// <summary>
		/// The comma list names the ownership columns that Filter may test. When zz_table_update
		/// has a filter and the table has an s column, rows with s='approved' use the update and
		/// delete rules for the columns in that filter instead.
		/// </summary>
		private void InitFilter() {
			strRFilter = Filter("read","a,c,d,e,cc,cd,ce,uc,ud,ue");
			strUFilter = Filter("update","a,c,d,e,cc,cd,ce,uc,ud,ue");
			strDFilter = Filter("delete","a,c,d,e,cc,cd,ce,uc,ud,ue");
			string strSql,strFilter;
			strSql = "select filter from zz_table_update where tablename='" + Q(strTable) + "'";
			strFilter = oDB.ExecuteScalar(strSql);
			if (strFilter != "" && oDB.IsExist(strTable,"s")) {
				strUFilter = "((s<>'approved' and " + strUFilter + ") or (s='approved' and " + Filter("update",strFilter) + "))";
				strDFilter = "((s<>'approved' and " + strDFilter  + ") or (s='approved' and " + Filter("delete",strFilter) + "))";
			}
		}
		/// <summary>
		/// Builds a WHERE fragment from the access rows that match this user, table and permission.
		/// strCD matches an access row whose cd is null, equals one of the user's departments, or
		/// is an ancestor of one: d "x-y" matches cd "x" through like 'x-%'. The fragment starts as
		/// "1&lt;0", so it is false when no rows match. A superuser gets "1&gt;0".
		/// </summary>
		private string Filter(string strPermission,string strType) {
			string strD="",strSD="",strCD="cd is null",strSql;
			DataTable dtbAuthorizationD;
			strSql = "select d,sd from user_group where s='approved' and c='" + Q(strC) + "' and e='" + Q(strE) + "'";
			dtbAuthorizationD = oDB.DataTable(strSql);
			foreach (DataRow dr in dtbAuthorizationD.Rows) {
				string d,sd;
				d = dr[0].ToString();
				sd = dr[1].ToString();
				strD = cStr.Merge(strD,d);
				strSD = cStr.Merge(strSD,sd);
				strCD = cStr.Merge(strCD,"cd='" + d + "' or '" + d + "' like cd+'-%'"," or ");
			}
			if (cCheck.Superuser(strC, strE)) return "1>0";
			string strFilter = "1<0";
			strSql = "select distinct c,d,e from access where s='approved'";
			strSql = strSql + " and ((cc is null or cc='" + Q(strC) + "') and (" + strCD + ") and (ce is null or ce='" + Q(strE) + "'))";
			strSql = strSql + " and tablename='" + Q(strTable) + "'";
			strSql = strSql + " and permission like '%" + strPermission + "%'";
			DataTable dtbAccess;
			dtbAccess = oDB.DataTable(strSql);
			foreach (DataRow dr in dtbAccess.Rows) {
				string fc,fd,fe;
				fc = dr[0].ToString();
				fd = dr[1].ToString();
				fe = dr[2].ToString();
				if (fc == "%c%")  fc = Q(strC);
				// Rows that ask for the user's departments are skipped when the user belongs to
				// none, rather than matching everything.
				if (fd == "%d%") if (strD != "") fd = strD; else continue;
				if (fd == "%sd%") if (strSD != "") fd = strSD; else continue;
				if (fe == "%e%")  fe = Q(strE);
				string strThis="",strThisC="",strThisCC="",strThisUC="";
				string[] strT = cStr.Split(strType);
				// A row with no company, department or employee grants every row of the table.
				if (fc == "" && fd == "" && fe == "") strThis = "1>0";
				else if (fc != "" && fd == "" && fe == "") {
					if (Array.IndexOf(strT,"c")!=-1 && oDB.IsExist(strTable,"c")) strThisC = "  c='" + fc + "'";
					if (Array.IndexOf(strT,"cc")!=-1 && oDB.IsExist(strTable,"cc")) strThisCC = " cc='" + fc + "'";
					if (Array.IndexOf(strT,"uc")!=-1 && oDB.IsExist(strTable,"uc")) strThisUC = " uc='" + fc + "'";
				}
				else if (fc != "" && fd != "") {
					string fds = "";
					string[] ad = cStr.Split(fd);
					for (int j=0;j<ad.Length;j++) fds = cStr.Merge(fds,"d='" + ad[j] + "' or d like '" + ad[j] + "-%'"," or ");
					if (Array.IndexOf(strT,"d")!=-1 && oDB.IsExist(strTable,"e")) strThisC = "  c='" + fc + "' and  e in (select e from user_group where s='approved' and (" + fds + "))";
					if (Array.IndexOf(strT,"cd")!=-1 && oDB.IsExist(strTable,"ce")) strThisCC = " cc='" + fc + "' and ce in (select e from user_group where s='approved' and (" + fds + "))";
					if (Array.IndexOf(strT,"ud")!=-1 && oDB.IsExist(strTable,"ue")) strThisUC = " uc='" + fc + "' and ue in (select e from user_group where s='approved' and (" + fds + "))";
				}
				else if (fc != "" && fe != "") {
					if (Array.IndexOf(strT,"e")!=-1 && oDB.IsExist(strTable,"e")) strThisC = "  c='" + fc + "' and  e='" + fe + "'";
					if (Array.IndexOf(strT,"ce")!=-1 && oDB.IsExist(strTable,"ce")) strThisCC = " cc='" + fc + "' and ce='" + fe + "'";
					if (Array.IndexOf(strT,"ue")!=-1 && oDB.IsExist(strTable,"ue")) strThisUC = " uc='" + fc + "' and ue='" + fe + "'";
				}
				if (strThis != "") strFilter = cStr.Merge(strFilter,"(" + strThis + ")"," or ");
				if (strThisC != "") strFilter = cStr.Merge(strFilter,"(" + strThisC + ")"," or ");
				if (strThisCC != "") strFilter = cStr.Merge(strFilter,"(" + strThisCC + ")"," or ");
				if (strThisUC != "") strFilter = cStr.Merge(strFilter,"(" + strThisUC + ")"," or ");
			}
			// The parentheses let callers join the fragment with and/or, e.g. "(1<0 or ( c='x'))".
			strFilter = "(" + strFilter;
			strFilter = strFilter + ")";
			return strFilter;
		}
		/// <summary>
		/// Lists the distinct surveys the user can read, and preselects the ?survey= value when it
		/// is one of them.
		/// </summary>
		private void BuildSurveyList() {
			string strSql,strSurvey;
			strSql = "select distinct survey from " + T(strTable) + " where " + strRFilter;
			DataTable dtbSurvey;
			dtbSurvey = oDB.DataTable(strSql);
			foreach (DataRow dr in dtbSurvey.Rows) {
				strSurvey = dr[0].ToString();
				ddlSurvey.Items.Add(strSurvey);
			}
			if (Request["survey"] != null) {
				strSurvey = Request["survey"];
				ListItem li;
				li = ddlSurvey.Items.FindByValue(strSurvey);
				if (li != null) li.Selected = true;
			}
		}
		/// <summary>
		/// The position of each question in this list becomes a column name in BuildSurveyResult:
		/// item 0 maps to class0, item 1 to class1, and so on.
		/// </summary>
		private void BuildClassList() {
			if (ddlSurvey.SelectedIndex == -1) return;
			string strSurvey = ddlSurvey.SelectedItem.Text;
			string strSql,strQuestion;
			strSql = "select question from " + T(strTable) + " where survey='" + Q(strSurvey) + "' and classifiable='y' order by question";
			DataTable dtbQuestion;
			dtbQuestion = oDB.DataTable(strSql);
			foreach (DataRow dr in dtbQuestion.Rows) {
				strQuestion = dr[0].ToString();
				clstClass.Items.Add(strQuestion);
			}
		}
		/// <summary>
		/// Groups by answer plus each checked class column: with items 0 and 2 checked, c holds
		/// answer, class0 and class2, merged by cStr.Merge. Every label and chart is appended to
		/// Page.Controls[3].
		/// </summary>
		private void BuildSurveyResult() {
			if (ddlSurvey.SelectedIndex == -1) return;
			string strSurvey = ddlSurvey.SelectedItem.Text;
			string c="answer",c1;
			int i;
			ListItem li;
			for (i=0;i<clstClass.Items.Count;i++) {
				li = clstClass.Items[i];
				if (li.Selected) {
					c1 = "class" + i.ToString();
					c = cStr.Merge(c,c1);
				}
			}
			string strSql,strVTable;
			strSql = "select rtablename from zz_table_survey where tablename='" + Q(strTable) + "'";
			strVTable = oDB.ExecuteScalar(strSql);
			// With no results table registered in zz_table_survey, nothing is drawn.
			if (strVTable == "") return;
			DataTable dtbQuestion;
			strSql = "select question from " + T(strTable) + " where survey='" + Q(strSurvey) + "' order by question";
			dtbQuestion = oDB.DataTable(strSql);
			foreach (DataRow dr in dtbQuestion.Rows) {
				string strQuestion,strCount,strResult;
				strQuestion = dr[0].ToString(); if (strQuestion == "") continue;
				strSql = "select count(*) from " + strVTable + " where survey='" + Q(strSurvey) + "' and question='" + Q(strQuestion) + "'";
				strCount = oDB.ExecuteScalar(strSql); if (strCount == "") strCount = "0";
				strResult = strQuestion + " (" + A("attendee:") + strCount + ")";
				AddLabel(strResult);
				AddLabel("<br>");
				string rName="",rValue="";
				// The count is the last column, aliased to the translated word "total".
				strSql = "select " + c + ",count(*) as " + A("total") + " from " + strVTable + " where survey='" + Q(strSurvey) + "' and question='" + Q(strQuestion) + "' group by " + c;
				DataTable dtbResult;
				dtbResult = oDB.DataTable(strSql);
				foreach (DataRow drr in dtbResult.Rows) {
					string rn = "";
					// Every column but the last is joined into the caption, and the last is the
					// count: a row (yes, male, 5) gives caption "yes; male" and value 5.
					for (i=0;i<dtbResult.Columns.Count-1;i++) rn = cStr.Merge(rn,drr[i].ToString(),"; ");
					string rv = drr[dtbResult.Columns.Count-1].ToString();
					rName = cStr.Merge(rName,rn);
					rValue = cStr.Merge(rValue,rv);
				}
				// The captions go into a URL query string; UrlEncode writes spaces as "+", which
				// is rewritten to %20.
				rName = HttpUtility.UrlEncode(rName).Replace("+","%20");
				Label lbl = new Label();
				lbl.Text = "<img src=fImage.aspx?caption=" + rName + "&value=" + rValue + "></img><p>";
				// Position 3 in the page's top-level controls is where results land, so reordering
				// the .aspx markup moves or breaks the output.
				Page.Controls[3].Controls.Add(lbl);
			}
		}
		private void AddLabel(string strText) {
			Label label = new Label();
			label.Text = strText;
			label.Font.Size = FontUnit.XSmall;
			Page.Controls[3].Controls.Add(label);
		}

		protected override void OnInit(EventArgs e) {
			InitializeComponent();
			base.OnInit(e);
		}   
		private void InitializeComponent() {
			ddlSurvey.SelectedIndexChanged += new System.EventHandler(this.ddlSurvey_SelectedIndexChanged);
			cmdQuery.Click += new System.EventHandler(this.cmdQuery_Click);
			cmdQueryQuestion.Click += new System.EventHandler(this.cmdQueryQuestion_Click);
			cmdAddUpdate.Click += new System.EventHandler(this.cmdAddUpdate_Click);
			this.Unload += new System.EventHandler(this.Page_Unload);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		/// <summary>
		/// Opens the table editor on the results table, with a filter of the form "&lt;translated
		/// survey&gt; = &lt;survey name&gt;".
		/// </summary>
		private void cmdAddUpdate_Click(object sender, System.EventArgs e) {
			string strSql,strVTable;
			strSql = "select rtablename from zz_table_survey where tablename='" + Q(strTable) + "'";
			strVTable = oDB.ExecuteScalar(strSql);
			if (strVTable == "") return;
			if (ddlSurvey.SelectedIndex == -1) return;
			string strSurvey = ddlSurvey.SelectedItem.Text;
			string strFilter,strSessionPath;
			strFilter = A("survey")+ " = " + strSurvey;
			strSessionPath = "fTable.aspx?db=" + strDB + "&table=" + strVTable + "&filter=" +HttpUtility.UrlEncode(strFilter);
			Response.Redirect(strSessionPath);
		}
		private void cmdQueryQuestion_Click(object sender, System.EventArgs e) {
			if (ddlSurvey.SelectedIndex == -1) return;
			string strSurvey = ddlSurvey.SelectedItem.Text;
			string strSessionPath;
			strSessionPath = "fTableSurveyQuestion.aspx?db=" + strDB + "&table=" + strTable + "&survey=" + HttpUtility.UrlEncode(strSurvey);
			Response.Redirect(strSessionPath);
		}
		private void ddlSurvey_SelectedIndexChanged(object sender, System.EventArgs e) {
			// BuildClassList only appends, so the old questions must be cleared first.
			clstClass.Items.Clear();
			BuildClassList();
			BuildSurveyResult();
		}
		private void cmdQuery_Click(object sender, System.EventArgs e) {
			BuildSurveyResult();
		}

		private string A(string strName) {
			return oLG.Alias(strName);
		}
		private string N(string strAlias) {
			return oLG.Name(strAlias);
		}
		/// <summary>
		/// Doubles single quotes so a value can sit inside a '...' SQL literal; null becomes an
		/// empty string.
		/// </summary>
		private string Q(string strValue) {
			return strValue == null ? "" : strValue.Replace("'","''");
		}
		/// <summary>
		/// Wraps the name in brackets for SQL, and throws for null or for names that contain a
		/// bracket.
		/// </summary>
		private string T(string strName) {
			if (strName == null || strName.IndexOf("[") != -1 || strName.IndexOf("]") != -1) throw new Exception("invalid table");
			return "[" + strName + "]";
		}
	}
}
