/*
 * Lists the values of one column of a table in a Jet (.mdb) database as a grid of ten cells per
 * row, limited by filter conditions the user builds and by read rules from the access table for
 * the current user. The first request connects, translates control texts, fills the filter, limit
 * and page-size lists from request parameters and runs the query. Postbacks reconnect and rebuild
 * the permission filters before the event handlers run, and the sort clause travels between
 * requests in a hidden label. Conditions are kept as display text in a list box and turned back
 * into SQL in Where, where they are ANDed with the read filter. One button redirects to
 * fTable.aspx with the same database, table, filters, sort, limit, page size and page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;

namespace eMis
{
    public class fTableLink : Page
    {
        #region Web 表單設計工具建立的控制項宣告

        protected Literal liTitle;
        /// <summary>
        /// Filled by BuildURLCode with the description text of the table's row whose link column is
        /// empty.
        /// </summary>
        protected TextBox txtURLCode;
        protected DropDownList ddlFColumn;
        protected DropDownList ddlFormula;
        protected TextBox txtFValue;
        protected DropDownList ddlFValue;
        protected DropDownList ddlFMode;
        protected ListBox lstFilter;
        protected Button cmdAddFilter;
        protected Button cmdDeleteFilter;
        protected Label Label1;
        protected DropDownList ddlMaxRecords;
        protected Label Label2;
        /// <summary>
        /// Entries count grid rows of ten values each, not records; see BuildPageSizeList.
        /// </summary>
        protected DropDownList ddlPageSize;
        protected Button cmdQuery;
        protected Button cmdAddUpdate;
        protected DataGrid dgData;
        /// <summary>
        /// Kept hidden; it holds the sort clause so postbacks can restore it.
        /// </summary>
        protected Label lblSort;

        #endregion

        /// <summary>
        /// Number of cells per grid row, and the factor between record counts and grid rows in the
        /// page-size list and the redirect URL.
        /// </summary>
        private int iC = 10;
        /// <summary>
        /// Per-request state: database name, user identity (c, e), table, sort clause, and the
        /// read, update and delete permission conditions built by InitFilter.
        /// </summary>
        private string strDB, strC, strE, strTable, strSort, strRFilter, strUFilter, strDFilter;
        private cDB oDB = new cDB();
        private cLanguage oLG = new cLanguage();

        private void Page_Load(object sender, System.EventArgs e)
        {
            // The database name picks the .mdb file opened in InitDB; without a db parameter it
            // falls back to eb111.
            if (Request["db"] != null)
                strDB = cCheck.Name(Request["db"]);
            else
                strDB = "eb111";

            // The c and e cookies identify the user only when the db cookie names this same
            // database; otherwise the user is public/visitor. Their quotes are doubled because
            // Filter places them inside SQL string literals.
            if (Request.Cookies["db"] != null && Request.Cookies["c"] != null && Request.Cookies["e"] != null && Request.Cookies["db"].Value == strDB)
            {
                strC = Q(Request.Cookies["c"].Value);
                strE = Q(Request.Cookies["e"].Value);
            }
            else
            {
                strC = "public";
                strE = "visitor";
            }

            // A table is required; without it the request ends with an exception.
            if (Request["table"] != null)
                strTable = cCheck.Name(Request["table"]);
            else
                throw new Exception("no table");

            //在此加入使用者程式碼以初始化網頁
            if (!IsPostBack)
            {
                Initial();
            }
            else
            {
                // Fields are not kept between requests, so the connection, dictionary and read
                // filter are rebuilt here, before ASP.NET calls the click and change handlers that
                // query the table.
                InitDB();
                InitFilter();
                strSort = lblSort.Text;
            }
        }
        private void Page_Unload(object sender, System.EventArgs e)
        {
            // Closes the connection opened by InitDB on every request.
            oDB.CloseDatabase();
        }
        private void Initial()
        {
            // InitDB must come first: it loads the dictionary that A uses in InitPage and for the
            // title, and InitFilter queries the database.
            InitDB();
            InitPage();
            InitFilter();

            liTitle.Text = liTitle.Text + "-" + HttpUtility.HtmlEncode(A(strTable));
            // The column list must exist before BuildFilterValueList reads its selection, and the
            // limit and page-size lists before Query reads theirs.
            BuildColumnList();
            BuildFilterMode();
            BuildFilterValueList();
            BuildFormulaList();
            BuildMaxRecordList();
            BuildPageSizeList();
            string strFilter = Request["filter"];
            if (strFilter != null && strFilter != "")
            {
                // The filter parameter carries list-box texts joined with " and " by Filter(), so
                // splitting on the same separator restores one item per condition.
                string[] filter = cStr.Split(strFilter, " and ");
                for (int i = 0; i < filter.Length; i++)
                    lstFilter.Items.Add(filter[i]);
            }
            if (Request["Sort"] != null)
                strSort = cCheck.Sort(Request["Sort"]);
            else
                strSort = " order by id desc";
            lblSort.Text = strSort;
            lblSort.Visible = false;

            // int.Parse throws if page is not a number.
            if (Request["page"] != null)
                dgData.CurrentPageIndex = int.Parse(Request["page"]);

            Query();

            BuildURLCode();
        }
        private void InitDB()
        {
            // The file is <strDB>.mdb in a database folder below the page's directory.
            string strPath = this.Page.MapPath(@"") + @"\database\" + strDB + ".mdb";
            string strConnect = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + strPath + ";User ID=Admin;Password=;";

            oDB.ConnectDatabase(strConnect);
            // Loads the alias dictionary named by the language parameter; A and N depend on it.
            oLG.Dictionary = oDB.BuildDictionary(oDB.Parameter("language"));
        }
        private void InitPage()
        {
            // Translates the text of top-level Literal controls and of certain controls one level
            // further down, and gives those controls an extra-small font; deeper controls are not
            // visited.
            for (int i = 0; i < this.Controls.Count; i++)
            {
                // The kind of control is the text after the last dot of ToString(), which is the
                // full type name, so System.Web.UI.WebControls.Label gives Label.
                string strObject = this.Controls[i].ToString();
                int iB = strObject.LastIndexOf(".") + 1;
                int iL = strObject.Length;
                strObject = strObject.Substring(iB, iL - iB);
                if (strObject == "Literal")
                {
                    Literal lit = (Literal)this.Controls[i];
                    lit.Text = A(lit.Text);
                }

                if (this.Controls[i].HasControls())
                {
                    for (int j = 0; j < this.Controls[i].Controls.Count; j++)
                    {
                        strObject = this.Controls[i].Controls[j].ToString();
                        iB = strObject.LastIndexOf(".") + 1;
                        iL = strObject.Length;
                        strObject = strObject.Substring(iB, iL - iB);
                        // Only these kinds are handled; list controls and the DataGrid get the
                        // small font but keep their text.
                        string[] controls = { "Label",
                                              "Button",
                                              "LinkButton",
                                              "RadioButton",
                                              "CheckBox",
                                              "HyperLink",
                                             "ListBox", 
                                             "DropDownList", 
                                             "CheckBoxList", 
                                             "RadioButtonList",
                                             "DataGrid"
                                         };
                        if (Array.IndexOf(controls, strObject) == -1)
                            continue;

                        // Every listed kind derives from WebControl, so this cast succeeds.
                        WebControl ctrl = (WebControl)this.Controls[i].Controls[j];
                        ctrl.Font.Size = FontUnit.XSmall;

                        if (strObject == "Label")
                        {
                            Label lab = (Label)this.Controls[i].Controls[j];
                            lab.Text = A(lab.Text);
                        }
                        else if (strObject == "Button")
                        {
                            Button but = (Button)this.Controls[i].Controls[j];
                            but.Text = A(but.Text);
                        }
                        else if (strObject == "LinkButton")
                        {
                            LinkButton linkbut = (LinkButton)this.Controls[i].Controls[j];
                            linkbut.Text = A(linkbut.Text);
                        }
                        else if (strObject == "RadioButton")
                        {
                            RadioButton rad = (RadioButton)this.Controls[i].Controls[j];
                            rad.Text = A(rad.Text);
                        }
                        else if (strObject == "CheckBox")
                        {
                            CheckBox check = (CheckBox)this.Controls[i].Controls[j];
                            check.Text = A(check.Text);
                        }
                        else if (strObject == "HyperLink")
                        {
                            HyperLink hyper = (HyperLink)this.Controls[i].Controls[j];
                            hyper.Text = A(hyper.Text);
                        }
                    }
                }
            }
        }
        private void InitFilter()
        {
            // The type list names which column families (c, d, e and their cc/ce and uc/ue
            // counterparts) a permission rule may be matched against.
            strRFilter = Filter("read", "a,c,d,e,cc,cd,ce,uc,ud,ue");
            strUFilter = Filter("update", "a,c,d,e,cc,cd,ce,uc,ud,ue");
            strDFilter = Filter("delete", "a,c,d,e,cc,cd,ce,uc,ud,ue");
            string strSQL = "select filter from zz_table_update where tablename='" + Q(strTable) + "'";
            string strFilter = oDB.ExecuteScalar(strSQL);
            // When zz_table_update holds a type list for this table and the table has column s,
            // update and delete rights split by status: rows not approved use the normal rules,
            // approved rows only the stored type list, e.g. ((s<>'approved' and X) or
            // (s='approved' and Y)).
            if (strFilter != "" && oDB.IsExist(strTable, "s"))
            {
                strUFilter = "((s<>'approved' and " + strUFilter + ") or (s='approved' and " + Filter("update", strFilter) + "))";
                strDFilter = "((s<>'approved' and " + strDFilter + ") or (s='approved' and " + Filter("delete", strFilter) + "))";
            }
        }
        /// <summary>
        /// Builds a SQL condition granting strPermission on strTable to the current user, ORing one
        /// term per matching approved access row; superusers get a condition that is always true.
        /// </summary>
        private string Filter(string strPermission, string strType)
        {
            string strD = "";
            string strSD = "";
            // Access rows with no cd apply to everyone; each group of the user adds cd equal to it
            // or cd as a dash-separated prefix, so group A-B matches rows with cd A or A-B.
            string strCD = "cd is null";
            string strSQL = "select d,sd from user_group where s='approved' and c='" + strC + "' and e='" + strE + "'";
            DataTable dtDE = oDB.DataTable(strSQL);
            foreach (DataRow dr in dtDE.Rows)
            {
                string strDEach = dr[0].ToString();
                string strSDEach = dr[1].ToString();
                strD = cStr.Merge(strD, (strDEach));
                strSD = cStr.Merge(strSD, (strSDEach));
                strCD = cStr.Merge(strCD, "cd='" + strDEach + "' or '" + strDEach + "' like cd+'-%'", " or ");
            }
            //系統管理者可存取此資料表
            if (cCheck.Superuser(strC, strE)) return "1>0";

            // Starts from a condition that is always false, so a user with no matching rule sees
            // no rows.
            string strMeta = "1<0";
            strSQL = "select distinct c,d,e from access where s='approved'";
            // A rule applies when its cc is empty or the user's c, its cd matches the user's
            // groups, and its ce is empty or the user's e.
            strSQL = strSQL + " and ((cc is null or cc='" + strC + "') and (" + strCD + ") and (ce is null or ce='" + strE + "'))";
            strSQL = strSQL + " and tablename='" + Q(strTable) + "'";
            strSQL = strSQL + " and permission like '%" + strPermission + "%'";
            DataTable dt = oDB.DataTable(strSQL);
            foreach (DataRow dr in dt.Rows)
            {
                string strFC = dr[0].ToString();
                string strFD = dr[1].ToString();
                string strFE = dr[2].ToString();
                // Placeholders stand for the current user: %c% and %e% become c and e, %d% and
                // %sd% the user's d and sd lists; a row needing groups the user lacks is skipped.
                if (strFC == "%c%") strFC = strC;
                if (strFD == "%d%") if (strD != "") strFD = strD; else continue;
                if (strFD == "%sd%") if (strSD != "") strFD = strSD; else continue;
                if (strFE == "%e%") strFE = strE;

                string strThis = "";
                string strThisC = "";
                string strThisCC = "";
                string strThisUC = "";
                string[] strTypes = cStr.Split(strType);
                // Each branch fills up to three terms, for the c/e, cc/ce and uc/ue families, only
                // when the type list allows it and the table has the column; a rule with empty c
                // but non-empty d or e adds nothing.
                if (strFC == "" && strFD == "" && strFE == "")
                    strThis = "1>0";
                else if (strFC != "" && strFD == "" && strFE == "")
                {
                    // A rule with only c set grants rows whose c, cc or uc column equals it.
                    if (Array.IndexOf(strTypes, "c") != -1 && oDB.IsExist(strTable, "c"))
                        strThisC = "  c='" + strFC + "'";
                    if (Array.IndexOf(strTypes, "cc") != -1 && oDB.IsExist(strTable, "cc"))
                        strThisCC = " cc='" + strFC + "'";
                    if (Array.IndexOf(strTypes, "uc") != -1 && oDB.IsExist(strTable, "uc"))
                        strThisUC = " uc='" + strFC + "'";
                }
                else if (strFC != "" && strFD != "")
                {
                    // This local hides the field of the same name; the field is not changed here.
                    string strDFilter = "";
                    string[] strs = cStr.Split(strFD);
                    for (int j = 0; j < strs.Length; j++)
                        strDFilter = cStr.Merge(strDFilter, "d='" + strs[j] + "' or d like '" + strs[j] + "-%'", " or ");
                    // Grants rows of the rule's c whose e, ce or ue belongs to a user in those
                    // departments.
                    if (Array.IndexOf(strTypes, "d") != -1 && oDB.IsExist(strTable, "e"))
                        strThisC = "  c='" + strFC + "' and  e in (select e from user_group where s='approved' and (" + strDFilter + "))";
                    if (Array.IndexOf(strTypes, "cd") != -1 && oDB.IsExist(strTable, "ce"))
                        strThisCC = " cc='" + strFC + "' and ce in (select e from user_group where s='approved' and (" + strDFilter + "))";
                    if (Array.IndexOf(strTypes, "ud") != -1 && oDB.IsExist(strTable, "ue"))
                        strThisUC = " uc='" + strFC + "' and ue in (select e from user_group where s='approved' and (" + strDFilter + "))";
                }
                else if (strFC != "" && strFE != "")
                {
                    // A rule with c and e grants rows owned by exactly that c and e in the chosen
                    // family.
                    if (Array.IndexOf(strTypes, "e") != -1 && oDB.IsExist(strTable, "e"))
                        strThisC = "  c='" + strFC + "' and  e='" + strFE + "'";
                    if (Array.IndexOf(strTypes, "ce") != -1 && oDB.IsExist(strTable, "ce"))
                        strThisCC = " cc='" + strFC + "' and ce='" + strFE + "'";
                    if (Array.IndexOf(strTypes, "ue") != -1 && oDB.IsExist(strTable, "ue"))
                        strThisUC = " uc='" + strFC + "' and ue='" + strFE + "'";
                }
                if (strThis != "")
                    strMeta = cStr.Merge(strMeta, "(" + strThis + ")", " or ");
                if (strThisC != "")
                    strMeta = cStr.Merge(strMeta, "(" + strThisC + ")", " or ");
                if (strThisCC != "")
                    strMeta = cStr.Merge(strMeta, "(" + strThisCC + ")", " or ");
                if (strThisUC != "")
                    strMeta = cStr.Merge(strMeta, "(" + strThisUC + ")", " or ");
            }
            // Parenthesised so callers can AND or OR it with other conditions.
            strMeta = "(" + strMeta + ")";
            return strMeta;
        }
        private void BuildColumnList()
        {
            ddlFColumn.Items.Clear();
            // The column names come from the table's zz_table_link row and are shown as aliases.
            string strSQL = "select columnname from zz_table_link where tablename='" + Q(strTable) + "'";
            string strCols = oDB.ExecuteScalar(strSQL);
            string[] cols = cStr.Split(strCols);
            for (int i = 0; i < cols.Length; i++)
                ddlFColumn.Items.Add(A(cols[i]));
        }
        private void BuildFilterMode()
        {
            ddlFMode.Items.Clear();
            ddlFMode.Items.Add(A("input"));
            ddlFMode.Items.Add(A("select"));
        }
        /// <summary>
        /// Switches the value input for the chosen column between free text and a preset list, and
        /// sets the mode to match: input (0) when the text box is shown, select (1) otherwise.
        /// </summary>
        private void BuildFilterValueList()
        {
            if (ddlFColumn.SelectedIndex == -1)
                return;
            string strColumn = N(ddlFColumn.SelectedItem.Text);
            txtFValue.Text = "";

            BuildValueList(strColumn, txtFValue, ddlFValue);
            if (txtFValue.Visible)
                ddlFMode.SelectedIndex = 0;
            else
                ddlFMode.SelectedIndex = 1;
        }
        /// <summary>
        /// Operators are shown as aliases; Where maps them back with N and handles like and prefix
        /// like itself.
        /// </summary>
        private void BuildFormulaList()
        {
            ddlFormula.Items.Clear();
            ddlFormula.Items.Add(A("like"));
            ddlFormula.Items.Add(A("prefix like"));
            ddlFormula.Items.Add(A("="));
            ddlFormula.Items.Add(A(">"));
            ddlFormula.Items.Add(A(">="));
            ddlFormula.Items.Add(A("<"));
            ddlFormula.Items.Add(A("<="));
            ddlFormula.Items.Add(A("<>"));
            ddlFormula.Items.Add(A("in"));
        }
        private void BuildMaxRecordList()
        {
            ddlMaxRecords.Items.Clear();
            ddlMaxRecords.Items.Add("100");
            ddlMaxRecords.Items.Add("500");
            ddlMaxRecords.Items.Add("1000");
            ddlMaxRecords.Items.Add("5000");
            // A MaxRecords value matching an entry selects it; otherwise the first entry, 100,
            // stays selected.
            if (Request["MaxRecords"] != null)
            {
                string strMR = Request["MaxRecords"];
                ListItem item = ddlMaxRecords.Items.FindByValue(strMR);
                if (item != null)
                    item.Selected = true;
            }
        }
        private void BuildPageSizeList()
        {
            ddlPageSize.Items.Clear();
            // Divided by iC, 10, 20, 50, 100 become 1, 2, 5, 10 grid rows per page.
            int[] ps = { 10, 20, 50, 100 };
            for (int i = 0; i < ps.Length; i++)
            {
                ps[i] = ps[i] / iC;
                string strPS = ps[i].ToString();
                ddlPageSize.Items.Add(strPS);
            }
            if (Request["PageSize"] != null)
            {
                string strPS = Request["PageSize"];
                // The request value counts records, e.g. 50 gives entry 5; int.Parse throws on
                // non-numeric input.
                int iPS = int.Parse(strPS) / iC;
                strPS = iPS.ToString();
                ListItem item = ddlPageSize.Items.FindByValue(strPS);
                if (item != null)
                    item.Selected = true;
            }
            else
                ddlPageSize.SelectedIndex = ps.Length - 1;
        }
        /// <summary>
        /// Fills the value list from zz_table_value and shows it in place of the text box when
        /// preset values exist, or shows the text box when none do.
        /// </summary>
        private void BuildValueList(string strColumn, TextBox txtValue, DropDownList ddlValue)
        {
            ddlValue.Items.Clear();
            // Rows with no tablename apply to that column in every table.
            string strSQL = "select values from zz_table_value where (tablename is null or tablename='" + Q(strTable) + "') and columnname='" + Q(strColumn) + "'";
            string strVals = oDB.ExecuteScalar(strSQL);
            if (strVals != "")
            {
                // A stored text containing select is run as a query and its first column listed;
                // any other text is split into items.
                if (strVals.IndexOf("select") != -1)
                {
                    DataTable dt = oDB.DataTable(strVals);
                    foreach (DataRow dr in dt.Rows)
                    {
                        string strVal = dr[0].ToString();
                        ddlValue.Items.Add(A(strVal));
                    }
                }
                else
                {
                    string[] vals = cStr.Split(strVals);
                    for (int j = 0; j < vals.Length; j++)
                        ddlValue.Items.Add(A(vals[j]));
                }
                // Keeps the value already typed selected when it appears in the list.
                ListItem item = ddlValue.Items.FindByValue(txtValue.Text);
                if (item != null)
                    item.Selected = true;
                ddlValue.Visible = true;
                txtValue.Visible = false;
            }
            else
            {
                ddlValue.Visible = false;
                txtValue.Visible = true;
            }
        }
        /// <summary>
        /// In select mode, lists up to 1000 distinct values of the column actually present in the
        /// table; in input mode, shows the text box.
        /// </summary>
        private void BuildValueList(DropDownList ddlColumn, TextBox txtValue, DropDownList ddlValue, DropDownList ddlMode)
        {
            if (ddlColumn.SelectedIndex == -1)
                return;
            string strColumn = N(ddlColumn.SelectedItem.Text);
            string strMode = N(ddlMode.SelectedItem.Text);
            if (strMode == "select")
            {
                ddlValue.Items.Clear();
                // Uses Where, so the values offered are limited by the current conditions and the
                // read filter.
                string strSQL = "select distinct top 1000 " + strColumn + " from " + strTable + Where();
                DataTable dt = oDB.DataTable(strSQL);
                foreach (DataRow dr in dt.Rows)
                {
                    string strVal = dr[0].ToString();
                    ddlValue.Items.Add(A(strVal));
                }
                ddlValue.Visible = true;
                txtValue.Visible = false;
            }
            else
            {
                ddlValue.Items.Clear();
                ddlValue.Visible = false;
                txtValue.Visible = true;
            }
        }
        private void ddlFColumn_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            BuildFilterValueList();
        }
        private void ddlFMode_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            BuildValueList(ddlFColumn, txtFValue, ddlFValue, ddlFMode);
        }
        private void cmdAddFilter_Click(object sender, System.EventArgs e)
        {
            // Builds a condition from the column, operator and value as display text; an empty
            // value adds nothing.
            string strPreColumn = ddlFColumn.SelectedItem.Text;
            string strPreFormula = ddlFormula.SelectedItem.Text;
            string strPreValue = "";
            if (txtFValue.Visible && txtFValue.Text != "")
                strPreValue = txtFValue.Text;
            // When the value list is shown its selection wins over the text box.
            if (ddlFValue.Visible && ddlFValue.SelectedIndex != -1)
                strPreValue = ddlFValue.SelectedItem.Text;
            if (strPreValue != "")
            {
                // Single spaces separate the three parts; Where finds them again with
                // cCheck.Spaces.
                string strPreItem = strPreColumn + " " + strPreFormula + " " + strPreValue;
                lstFilter.Items.Add(strPreItem);
            }
        }
        private void cmdDeleteFilter_Click(object sender, System.EventArgs e)
        {
            if (lstFilter.SelectedIndex != -1)
                lstFilter.Items.RemoveAt(lstFilter.SelectedIndex);
        }

        /// <summary>
        /// The grid keeps no data, so each page change queries the table again.
        /// </summary>
        protected void dgData_PageIndexChanged(object sender, DataGridPageChangedEventArgs e)
        {
            dgData.CurrentPageIndex = e.NewPageIndex;
            BuildDataGridData();
        }

        private void BuildURLCode()
        {
            string strSQL = "select columnurl from zz_table_link where tablename='" + Q(strTable) + "'";
            // Reads which column holds the links for this table, then takes the description of the
            // row where that column is empty.
            string strCol = oDB.ExecuteScalar(strSQL);
            strSQL = "select description from " + strTable + " where " + strCol + " is null";
            string strURL = oDB.ExecuteScalar(strSQL);
            // Stored line breaks are <br>; the text box needs real newlines.
            strURL = strURL.Replace("<br>", "\r\n");
            txtURLCode.Text = strURL;
        }
        #region Web 表單設計工具產生的程式碼
        override protected void OnInit(EventArgs e)
        {
            //
            // 設計工具支援所必須的
            //
            InitializeComponent();
            // Handlers are wired in InitializeComponent before the base page raises its init
            // event.
            base.OnInit(e);
        }
        
        /// <summary>
        /// 此為設計工具支援所必須的方法 - 請勿使用程式碼編輯器
        /// 修改這個方法的內容。
        /// </summary>
        private void InitializeComponent()
        {    
            this.ddlFColumn.SelectedIndexChanged += new System.EventHandler(this.ddlFColumn_SelectedIndexChanged);
            this.ddlFMode.SelectedIndexChanged += new System.EventHandler(this.ddlFMode_SelectedIndexChanged);
            this.cmdAddFilter.Click += new System.EventHandler(this.cmdAddFilter_Click);
            this.cmdDeleteFilter.Click += new System.EventHandler(this.cmdDeleteFilter_Click);
            this.cmdQuery.Click += new System.EventHandler(this.cmdQuery_Click);
            this.cmdAddUpdate.Click += new System.EventHandler(this.cmdAddUpdate_Click);
            this.Unload += new System.EventHandler(this.Page_Unload);
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion
        private void cmdAddUpdate_Click(object sender, System.EventArgs e)
        {
            string strIndex = ddlMaxRecords.SelectedItem.Text;
            string strPage = dgData.CurrentPageIndex.ToString();
            string strPS = ddlPageSize.SelectedItem.Text;
            // Page sizes are stored in grid rows, so 5 becomes 50 records, the inverse of
            // BuildPageSizeList.
            int iPS = int.Parse(strPS) * iC;
            strPS = iPS.ToString();
            
            // Carries the current state so the target page can open with the same filters, sort,
            // limit, page size and page.
            string strPath = "fTable.aspx?db=" + strDB + "&table=" + strTable + "&filter=" + HttpUtility.UrlEncode(Filter()) + "&Sort=" + HttpUtility.UrlEncode(strSort) + "&MaxRecords=" + strIndex + "&PageSize=" + strPS + "&page=" + strPage;
            Response.Redirect(strPath);
        }
        private void cmdQuery_Click(object sender, System.EventArgs e)
        {
            // Returns to the first page, since the new result may have fewer pages than the
            // current index.
            dgData.CurrentPageIndex = 0;
            Query();
        }
        private void Query()
        {
            // PageSize counts grid rows of iC values each.
            dgData.PageSize = int.Parse(ddlPageSize.SelectedItem.Text);
            BuildDataGridData();
        }
        private void BuildDataGridData()
        {
            dgData.DataSource = BuildTableData();
            dgData.DataBind();
        }
        /// <summary>
        /// Reads up to the chosen limit of values from the table's link column and lays them out
        /// row by row, iC values per grid row; returns null when the table has no zz_table_link
        /// row.
        /// </summary>
        private DataTable BuildTableData()
        {
            string strIndex = "100";
            if (ddlMaxRecords.SelectedIndex != -1)
                strIndex = ddlMaxRecords.SelectedItem.Text;
            string strSQL = "select columnurl from zz_table_link where tablename='" + Q(strTable) + "'";
            DataTable dtB = oDB.DataTable(strSQL);
            if (dtB.Rows.Count == 0)
                return null;
            string strB = dtB.Rows[0][0].ToString();
            // Only the link column is selected, with the user's conditions, the read filter and
            // the sort clause.
            strSQL = "select top " + strIndex + " " + strB + " from " + strTable + " " + Where() + " " + strSort;
            DataTable dtC = oDB.DataTable(strSQL);
            DataTable dt = new DataTable();
            // Ten string columns; empty names make DataTable give them default names.
            for (int i = 0; i < iC; i++)
                dt.Columns.Add("", System.Type.GetType("System.String"));
            // Allocates Count/iC+1 rows: 23 values give 3 rows, 20 values also 3 with the last one
            // empty.
            for (int i = 0; i <= dtC.Rows.Count / iC; i++)
                dt.Rows.Add(dt.NewRow());
            for (int i = 0; i < dtC.Rows.Count; i++)
            {
                string strCell = dtC.Rows[i][0].ToString();
                // An empty value leaves its cell null, but later values keep their positions.
                if (strCell == "")
                    continue;
                // Value i goes to row i/iC and column i mod iC, e.g. 23 to row 2, column 3.
                dt.Rows[i / iC][i - i / iC * iC] = strCell;
            }
            return dt;
        }
        /// <summary>
        /// Turns each list-box condition into SQL and ANDs them with the read filter, returning a
        /// where clause.
        /// </summary>
        private string Where()
        {
            string strWhereStones = "";
            string strWhere = "";
            foreach (ListItem item in lstFilter.Items)
            {
                strWhere = item.Text;
                // Positions of the two spaces separating column, operator and value.
                int[] iBs = cCheck.Spaces(strWhere, oLG);
                int iB1 = iBs[0];
                int iB2 = iBs[1];
                int iL = strWhere.Length;
                string strColumn = strWhere.Substring(0, iB1);
                string strFormula = strWhere.Substring(iB1 + 1, iB2 - iB1 - 1);
                string strValue = strWhere.Substring(iB2 + 1, iL - iB2 - 1);
                // Column and operator aliases are mapped back to names, and each comma-separated
                // value separately before rejoining; quotes are doubled last.
                strColumn = N(strColumn);
                strFormula = N(strFormula);
                string[] strValues = cStr.Split(strValue);
                strValue = "";
                for (int i = 0; i < strValues.Length; i++)
                    strValue = cStr.Merge(strValue, N(strValues[i]));
                strValue = Q(strValue);

                string strType = "System.String";
                // A column missing from the table, or a value cCheck.Value rejects for the
                // operator and type, stops the request with an exception.
                if (oDB.IsExist(strTable, strColumn))
                    strType = oDB.Type(strTable, strColumn);
                if (!oDB.IsExist(strTable, strColumn) || !cCheck.Value(strFormula, strValue, strType))
                    throw new Exception("invalid filter");
                if (strFormula == "like")
                {
                    // like matches anywhere, with spaces as wildcards: ab cd becomes '%ab%cd%'.
                    strValue = "'%" + strValue + "%'";
                    strValue = strValue.Replace(" ", "%");
                }
                else if (strFormula == "prefix like")
                {
                    // prefix like becomes like with a trailing wildcard: ab becomes 'ab%'.
                    strValue = "'" + strValue + "%'";
                    strFormula = "like";
                }
                else if (strType == "System.String")
                    strValue = "'" + strValue + "'";
                else if (strType == "System.DateTime")
                    strValue = "#" + strValue + "#";
                // For in, the quoting is split at commas: 'a,b' becomes ('a','b') and #d1,d2#
                // becomes (#d1#,#d2#).
                if (strFormula == "in")
                {
                    if (strType == "System.String")
                        strValue = strValue.Replace(",", "','");
                    else if (strType == "System.DateTime")
                        strValue = strValue.Replace(",", "#,#");
                    strValue = "(" + strValue + ")";
                }
                strWhere = " " + strColumn + " " + strFormula + " " + strValue;
                strWhereStones = cStr.Merge(strWhereStones, strWhere, " and ");
            }
            // Appending the read filter limits both the grid and the select-mode value list to
            // rows the user may read.
            strWhereStones = cStr.Merge(strWhereStones, strRFilter, " and ");
            if (strWhereStones != "")
                strWhereStones = " where " + strWhereStones;
            return strWhereStones;
        }
        /// <summary>
        /// Joins the list-box texts with " and ", the separator Initial splits on, so the list
        /// survives the redirect.
        /// </summary>
        private string Filter()
        {
            string strWhereStones = "";
            foreach (ListItem item in lstFilter.Items)
                strWhereStones = cStr.Merge(strWhereStones, item.Text, " and ");
            return strWhereStones;
        }
        /// <summary>
        /// Display alias of an internal name, from the dictionary loaded in InitDB.
        /// </summary>
        private string A(string strName)
        {
            return oLG.Alias(strName);
        }
        /// <summary>
        /// Internal name for a display alias; the reverse of A.
        /// </summary>
        private string N(string strAlias)
        {
            return oLG.Name(strAlias);
        }
        /// <summary>
        /// Doubles single quotes so the value can sit inside a SQL string literal; null stays null.
        /// </summary>
        private string Q(string strValue)
        {
            if (strValue == null)
                return null;
            return strValue.Replace("'", "''");
        }
    }
}
