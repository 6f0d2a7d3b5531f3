/*
 * Builds a grid of links to the tables the current user may open. Page_Load picks the database
 * from the db parameter and takes c and e from cookies only when the db cookie matches it, falling
 * back to public and visitor. On the first request the page connects, relabels controls and fills
 * the grid; postbacks only reconnect. BuildTableData reads the user's approved groups. It then
 * selects enabled zz_table rows that the access table grants to the user's c, group and e, and
 * lays out one link per table, 16 to a row.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Data.OleDb;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace eMis
{
    public class fRole : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.Literal liTitle;
        protected System.Web.UI.WebControls.DataGrid dgData;

        private cDB oDB = new cDB();
        private cLanguage oLG = new cLanguage();

        private string strDB;
        private string strC;
        private string strE;

        private void Page_Load(object sender, System.EventArgs e)
        {
            if(Request["db"] != null) strDB = cCheck.Name(Request["db"]);
            else strDB = "eb111";

            // Cookies written for a different database are ignored, so a login on one database
            // does not carry over to another.
            if(Request.Cookies["db"] != null && Request.Cookies["c"] != null && Request.Cookies["e"] != null
                && Request.Cookies["db"].Value == strDB)
            { strC = Request.Cookies["c"].Value; strE = Request.Cookies["e"].Value; }
            else { strC = "public"; strE = "visitor"; }

            if(!IsPostBack) Initial();
            else            InitDB();
        }

        private void Page_Unload(object sender, System.EventArgs e)
        {
            // Closes the connection opened by InitDB at the end of every request.
            oDB.CloseDatabase();
        }

        /// <summary>
        /// Order matters: the dictionary loaded by InitDB is used by InitPage and by the link
        /// texts.
        /// </summary>
        private void Initial()
        {
            InitDB();
            InitPage();
            BuildDataGridData();
        }

        private void InitDB()
        {
            string strDBPath = Page.MapPath("") + "\\database\\" + strDB + ".mdb";
            string strConnection = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + strDBPath + ";User ID=Admin;Password=;";
            oDB.ConnectDatabase(strConnection);
            oLG.Dictionary = oDB.BuildDictionary(oDB.Parameter("language"));
        }

        /// <summary>
        /// The same two-level relabelling as the login form: top-level Literals and direct children
        /// among the listed web control types.
        /// </summary>
        private void InitPage() {
            for(int i=0; i<Controls.Count; i++) {
                string strControl = Controls[i].ToString();
                int nTemp = strControl.LastIndexOf(".")+1;
                int nLen = strControl.Length;
                strControl = strControl.Substring(nTemp, nLen-nTemp);
                if(strControl == "Literal") {
                    Literal liControl = (Literal)Controls[i];
                    liControl.Text = A(liControl.Text);
                }
                if(Controls[i].HasControls())
                {
                    for(int j=0; j<Controls[i].Controls.Count; j++)
                    {
                        strControl = Controls[i].Controls[j].ToString();
                        nTemp = strControl.LastIndexOf(".") + 1;
                        nLen = strControl.Length;
                        strControl = strControl.Substring(nTemp, nLen-nTemp);
                        string[] strArraySystemWeb = {"Label", "Button", "LinkButton", "RadioButton", "CheckBox",
                                                         "TextBox", "HyperLink", "ListBox", "DropDownList", "CheckBoxList", "RadioButtonList", "DataGrid" };
                        if(Array.IndexOf(strArraySystemWeb, strControl) == -1) continue;
                    
                        WebControl oC = (WebControl)Controls[i].Controls[j];

                        oC.Font.Size = FontUnit.XSmall;

                        if(strControl == "Label")            {   Label         lC = (Label)Controls[i].Controls[j];         lC.Text = A(lC.Text); }
                        else if(strControl == "Button")      {   Button        bC = (Button)Controls[i].Controls[j];        bC.Text = A(bC.Text); }
                        else if(strControl == "LinkButton")  {   LinkButton    lkC = (LinkButton)Controls[i].Controls[j];   lkC.Text = A(lkC.Text); }
                        else if(strControl == "RadioButton") {   RadioButton   rbC = (RadioButton)Controls[i].Controls[j];  rbC.Text = A(rbC.Text); }
                        else if(strControl == "CheckBox")    {   CheckBox      cbC = (CheckBox)Controls[i].Controls[j];     cbC.Text = A(cbC.Text); }
                        else if(strControl == "TextBox")     {   TextBox       tC = (TextBox)Controls[i].Controls[j];       tC.Text = A(tC.Text); }
                        else if(strControl == "HyperLink")   {   HyperLink     hlC = (HyperLink)Controls[i].Controls[j];    hlC.Text = A(hlC.Text); }
                    }
                }
            }
        }

        private void BuildDataGridData()
        {
            dgData.DataSource = BuildTableData();
            dgData.DataBind();
        }

        private DataTable BuildTableData()
        {
            // Starting with cd is null lets access rows without a group restriction match every
            // user, including a visitor with no groups.
            string strSQLMiddle = "cd is null";
            string strSQL = "select d from user_group where s='approved' and c='" + Q(strC) + "' and e='" + Q(strE) + "'";
            DataTable oDT = oDB.DataTable(strSQL);

            foreach(DataRow DR in oDT.Rows)
            {
                string strD = DR[0].ToString();

                // Each group adds an exact match, or a prefix match where the group name starts
                // with cd followed by a hyphen; a row with cd sales therefore also matches group
                // sales-north. The pieces are combined by cStr.Merge with the separator ' or '.
                strSQLMiddle = cStr.Merge(strSQLMiddle, "cd='" + Q(strD) + "' or '" + Q(strD) + "' like cd+'-%'", " or ");
            }

            strSQL = "select tablename,description from zz_table where enable='y'";
            // An access row grants its table when cc and ce are null or equal to the user's values
            // and its cd passes the group test; distinct keeps each table name once.
            strSQL += " and tablename in (select distinct tablename from access where s='approved' and ((cc is null or cc='" + Q(strC) + "') and (" + strSQLMiddle + ") and (ce is null or ce='" + Q(strE) + "')))";
            strSQL += " order by rank,tablename";
            DataTable oDTT = oDB.DataTable(strSQL);

            // The grid has 16 unnamed string columns and Count/16+1 rows: 20 tables give 2 rows,
            // 32 give 3 with the last one empty, and none gives a single empty row.
            int nResult = 16;
            DataTable oDTResult = new DataTable();

            for(int i=0; i<nResult; i++) oDTResult.Columns.Add("", System.Type.GetType("System.String"));
            for(int i=0; i<oDTT.Rows.Count/nResult+1; i++) oDTResult.Rows.Add(oDTResult.NewRow());

            for(int i=0; i<oDTT.Rows.Count; i++)
            {
                string strTablename = oDTT.Rows[i][0].ToString();
                string strDescription = oDTT.Rows[i][1].ToString();
                string strURL = "fTable.aspx";
                string[] strArrayTable = {"zz_table_book", "zz_table_file", "zz_table_survey", "zz_table_link"};
                string[] strArrayURL = {"fTableBook.aspx", "fTableFile.aspx", "fTableSurveyQuestion.aspx", "fTableLink.aspx"};

                // A table listed in one of the four special tables links to the matching page,
                // with the first match in this order winning; otherwise it links to fTable.aspx.
                // Each table costs up to four extra queries.
                for(int j=0; j<strArrayTable.Length; j++)
                {
                    strSQL = "select id from " + strArrayTable[j] + " where tablename='" + Q(strTablename) + "'";
                    string strId = oDB.ExecuteScalar(strSQL);

                    if(strId != "")
                    {
                        strURL = strArrayURL[j];
                        break;
                    }
                }

                // The description and the alias are HTML-encoded, and the link opens in the frame
                // named center.
                string strResult = "<a href='" + strURL + "?db=" + strDB + "&table=" + strTablename + "' target='center' title='" + HttpUtility.HtmlAttributeEncode(strDescription) + "'>" + HttpUtility.HtmlEncode(A(strTablename)) + "</a>";

                // Table i goes to row i/16, column i mod 16; for example, i=17 lands in row 1,
                // column 1.
                oDTResult.Rows[i/nResult][i-i/nResult*nResult] = strResult;
            }
            
            return oDTResult;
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
            this.Unload += new System.EventHandler(this.Page_Unload);
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion

        /// <summary>
        /// Doubles each single quote for use inside an SQL string literal; null is returned as
        /// null.
        /// </summary>
        private static string Q(string strValue) { return strValue == null ? null : strValue.Replace("'", "''"); }

        /// <summary>
        /// A and N need InitDB to have set the dictionary before use.
        /// </summary>
        private string A(string strName) { return oLG.Alias(strName); }
        private string N(string strAlias) { return oLG.Name(strAlias); }
    }
}
