/*
 * A page for granting table permissions. The user picks a scope and a permission, sees a checklist
 * of table names taken from zz_table, and has ticks placed on the tables that already have a
 * matching row in the access table. Apply deletes every access row for that scope and permission,
 * then inserts one approved row per ticked table, so the ticks replace the stored set. Displayed
 * texts go through A and are mapped back through N before they are compared or put into SQL. The
 * cLanguage dictionary loaded in InitDB must therefore exist before any list is built. The
 * connection opened on every request is closed in Page_Unload.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;


namespace eMis
{
	public class zzAccess : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.DropDownList ddlScope;
		protected System.Web.UI.WebControls.DropDownList ddlPermission;
		protected System.Web.UI.WebControls.CheckBoxList clstTable;
		protected System.Web.UI.WebControls.Button cmdApply;
		protected System.Web.UI.WebControls.Button cmdSelectAll;
		protected System.Web.UI.WebControls.Button cmdUnselectAll;

		cDB oDB = new cDB();
		cLanguage oLG = new cLanguage();
		String strDB;

		private void Page_Load(object sender, System.EventArgs e)
		{
			strDB = "torlezo";
			// On first load the lists are built and ticked. On postback the controls keep their
			// items through view state, so only the connection and dictionary are reopened for the
			// event handlers.
			if (!IsPostBack) Initial(); else InitDB();
		}

		private void Page_Unload(object sender, System.EventArgs e)
		{
			oDB.CloseDatabase();
		}

		private void Initial()
		{
			InitDB();
			InitPage();
			BuildScopeList();
			BuildPermissionList();
			BuildTableList();
			CheckTable();
		}

		private void InitDB()
		{
			String strPath     = this.Page.MapPath("") + "\\database\\" + strDB + ".mdb";
			String strProvider = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + strPath + ";User ID=" + "Admin" + ";Password=;";

			oDB.ConnectDatabase(strProvider);
			// The language dictionary depends on a parameter read from this same database, so it
			// can only be built after ConnectDatabase.
			oLG.Dictionary = oDB.BuildDictionary(oDB.Parameter("language"));
		}

		/// <summary>
		/// Translates the page's texts, going only two levels deep: top-level Literals and the
		/// direct children of each top-level control. A control's kind is the last segment of its
		/// ToString() type name, e.g. "System.Web.UI.WebControls.Label" becomes "Label".
		/// </summary>
		private void InitPage()
		{
			int i, j;
			String strObject;
			for (i=0; i<this.Controls.Count; i++)
			{
				strObject = this.Controls[i].ToString();
				int k = strObject.LastIndexOf(".") + 1;
				int l = strObject.Length;
				strObject = strObject.Substring(k, l-k);
				if (strObject == "Literal")
				{
					Literal oLL = (Literal)this.Controls[i];
					oLL.Text = A(oLL.Text);
				}
				if (this.Controls[i].HasControls())
				{
					for (j=0; j<this.Controls[i].Controls.Count; j++)
					{
						strObject = this.Controls[i].Controls[j].ToString();
						k = strObject.LastIndexOf(".") + 1;
						l = strObject.Length;
						strObject = strObject.Substring(k, l-k);
						String[] strControls = {"Label", "Button", "LinkButton",
							"RadioButton", "CheckBox", "TextBox", "HyperLink", "ListBox",
							"DropDownList", "CheckBoxList", "RadioButtonList", "DataGrid"};
						// Children whose kind is not in the list are skipped. Every listed kind
						// gets the small font, but only the seven text-bearing kinds below also
						// get their Text translated.
						if (Array.IndexOf(strControls, strObject) == -1)
						{
							continue;
						}
						WebControl oWC = (WebControl)this.Controls[i].Controls[j];
						oWC.Font.Size = FontUnit.XSmall;
						if (strObject == "Label")
						{
							Label oLB = (Label)this.Controls[i].Controls[j];
							oLB.Text = A(oLB.Text);
						}
						else if (strObject == "Button")
						{
							Button oBT = (Button)this.Controls[i].Controls[j];
							oBT.Text = A(oBT.Text);
						}
						else if (strObject == "LinkButton")
						{
							LinkButton oLB = (LinkButton)this.Controls[i].Controls[j];
							oLB.Text = A(oLB.Text);
						}
						else if (strObject == "RadioButton")
						{
							RadioButton oRB = (RadioButton)this.Controls[i].Controls[j];
							oRB.Text = A(oRB.Text);
						}
						else if (strObject == "CheckBox")
						{
							CheckBox oCB = (CheckBox)this.Controls[i].Controls[j];
							oCB.Text = A(oCB.Text);
						}
						else if (strObject == "TextBox")
						{
							TextBox oTB = (TextBox)this.Controls[i].Controls[j];
							oTB.Text = A(oTB.Text);
						}
						else if (strObject == "HyperLink")
						{
							HyperLink oHL = (HyperLink)this.Controls[i].Controls[j];
							oHL.Text = A(oHL.Text);
						}
					}
				}
			}
		}

		private void BuildScopeList()
		{
			// Items show aliases of the scope codes, and CheckTable and cmdApply_Click recover the
			// codes with N. The first item, dbo, is the selection on first load.
			ddlScope.Items.Add(A("dbo"));
			ddlScope.Items.Add(A("public"));
			ddlScope.Items.Add(A("c"));
			ddlScope.Items.Add(A("d"));
			ddlScope.Items.Add(A("sd"));
			ddlScope.Items.Add(A("e"));
		}

		private void BuildPermissionList()
		{
			ddlPermission.Items.Add(A("read"));
			// The second permission is one combined string, stored and matched as a whole value,
			// not split on the semicolons.
			ddlPermission.Items.Add(A("read;insert;update;delete"));
		}

		private void BuildTableList()
		{
			String strSQL = "select distinct tablename from zz_table";
			DataTable dt = oDB.DataTable(strSQL);
			foreach (DataRow dr in dt.Rows)
			{
				String strValue = dr[0].ToString();
				clstTable.Items.Add(A(strValue));
			}
		}

		/// <summary>
		/// For each listed table, builds a query for the selected scope and permission and ticks
		/// the item when ExecuteScalar returns a non-empty id. This overwrites any unsaved ticks.
		/// </summary>
		private void CheckTable()
		{
			String strScope      = N(ddlScope.SelectedItem.Text);
			String strPermission = Quote(N(ddlPermission.SelectedItem.Text));

			foreach (ListItem li in clstTable.Items)
			{
				String strTable = Quote(N(li.Text));
				String strSQL = "";
				// Markers such as %c% are compared with =, not LIKE, so they only match rows
				// stored with exactly those strings, as cmdApply_Click inserts them.
				if (strScope == "dbo")  {strSQL = "select id from access where cc='dbo' and ce='dbo'           and permission='" + strPermission + "' and tablename='" + strTable + "'";}
				if (strScope == "public") {strSQL = "select id from access where c='public'                      and permission='" + strPermission + "' and tablename='" + strTable + "'";}
				// Scope c is split by permission: read rows match on c alone, while the combined
				// permission also requires cd='administrators'.
				if (strScope == "c"      && strPermission == "read") {strSQL = "select id from access where c='%c%'                         and permission='" + strPermission + "' and tablename='" + strTable + "'";}
				if (strScope == "c"      && strPermission != "read") {strSQL = "select id from access where c='%c%' and cd='administrators' and permission='" + strPermission + "' and tablename='" + strTable + "'";}
				if (strScope == "d")  {strSQL = "select id from access where c='%c%' and d='%d%'             and permission='" + strPermission + "' and tablename='" + strTable + "'";}
				if (strScope == "sd") {strSQL = "select id from access where c='%c%' and d='%sd%'            and permission='" + strPermission + "' and tablename='" + strTable + "'";}
				if (strScope == "e")  {strSQL = "select id from access where c='%c%' and e='%e%'             and permission='" + strPermission + "' and tablename='" + strTable + "'";}
				String strValue = oDB.ExecuteScalar(strSQL);
				if (strValue != "") li.Selected = true; else li.Selected = false;
			}
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.ddlScope.SelectedIndexChanged += new System.EventHandler(this.ddlCategory_SelectedIndexChanged);
			this.ddlPermission.SelectedIndexChanged += new System.EventHandler(this.ddlPermission_SelectedIndexChanged);
			this.cmdApply.Click += new System.EventHandler(this.cmdApply_Click);
			this.cmdSelectAll.Click += new System.EventHandler(this.cmdSelectAll_Click);
			this.cmdUnselectAll.Click += new System.EventHandler(this.cmdUnselectAll_Click);
			this.Unload += new System.EventHandler(this.Page_Unload);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void ddlCategory_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			CheckTable();
		}

		private void ddlPermission_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			CheckTable();
		}

		private void cmdApply_Click(object sender, System.EventArgs e)
		{
			String strScope      = N(ddlScope.SelectedItem.Text);
			String strPermission = Quote(N(ddlPermission.SelectedItem.Text));

			String strSQL = "";
			// The delete covers every table for this scope and permission, not only the ticked
			// ones. It must run before the inserts; otherwise the new rows would be removed too.
			// For example, scope d with permission read and tables X and Y ticked removes all read
			// rows having c='%c%' and d='%d%', then inserts two rows.
			if (strScope == "dbo")  {strSQL = "delete from access where cc='dbo' and ce='dbo'        and permission='" + strPermission + "'";}
			if (strScope == "public") {strSQL = "delete from access where c='public'                   and permission='" + strPermission + "'";}
			if (strScope == "c"      && strPermission == "read") {strSQL = "delete from access where c='%c%'                      and permission='" + strPermission + "'";}
			if (strScope == "c"      && strPermission != "read") {strSQL = "delete from access where c='%c%' and cd='administrators' and permission='" + strPermission + "'";}
			if (strScope == "d")  {strSQL = "delete from access where c='%c%' and d='%d%'          and permission='" + strPermission + "'";}
			if (strScope == "sd") {strSQL = "delete from access where c='%c%' and d='%sd%'         and permission='" + strPermission + "'";}
			if (strScope == "e")  {strSQL = "delete from access where c='%c%' and e='%e%'          and permission='" + strPermission + "'";}
			oDB.ExecuteNonQuery(strSQL);

			foreach (ListItem li in clstTable.Items) if (li.Selected)
			{
				String strTable = Quote(N(li.Text));
				// Each insert writes the same column and marker combination the matching
				// CheckTable query looks for, so the page shows the saved state when it is
				// reloaded.
				if (strScope == "dbo")  {strSQL = "insert into access(s,cc,ce,permission,tablename) values('approved','dbo','dbo','"               + strPermission + "','" + strTable + "')";}
				if (strScope == "public") {strSQL = "insert into access(s,c,permission,tablename)     values('approved','public','"                 + strPermission + "','" + strTable + "')";}
				if (strScope == "c"      && strPermission == "read") {strSQL = "insert into access(s,c,permission,tablename)     values('approved','%c%','"         + strPermission + "','" + strTable + "')";}
				if (strScope == "c"      && strPermission != "read") {strSQL = "insert into access(s,c,cd,permission,tablename)  values('approved','%c%','administrators','" + strPermission + "','" + strTable + "')";}
				if (strScope == "d")  {strSQL = "insert into access(s,c,d,permission,tablename)   values('approved','%c%','%d%','"                  + strPermission + "','" + strTable + "')";}
				if (strScope == "sd") {strSQL = "insert into access(s,c,d,permission,tablename)   values('approved','%c%','%sd%','"                 + strPermission + "','" + strTable + "')";}
				if (strScope == "e")  {strSQL = "insert into access(s,c,e,permission,tablename)   values('approved','%c%','%e%','"                  + strPermission + "','" + strTable + "')";}
				oDB.ExecuteNonQuery(strSQL);
			}
		}

		/// <summary>
		/// Select all and unselect all change only the checklist. Nothing is stored until Apply is
		/// clicked.
		/// </summary>
		private void cmdSelectAll_Click(object sender, System.EventArgs e)
		{
			foreach (ListItem li in clstTable.Items) li.Selected = true;
		}

		private void cmdUnselectAll_Click(object sender, System.EventArgs e)
		{
			foreach (ListItem li in clstTable.Items) li.Selected = false;
		}

		/// <summary>
		/// Doubles single quotes so a value can sit inside a quoted SQL literal. A null value is
		/// returned unchanged.
		/// </summary>
		private String Quote(String strValue) {return strValue == null ? strValue : strValue.Replace("'", "''");}

		#region Language
		private String A(String strName)  {return oLG.Alias(strName);}
		#endregion

		#region Language
		private String N(String strAlias) {return oLG.Name (strAlias);}
		#endregion
	}
}
