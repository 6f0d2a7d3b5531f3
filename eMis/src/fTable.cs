/*
 * Serves one page that lists, filters, sorts, edits, copies, deletes and inserts the rows of one
 * table in an Access database, chosen by the db and table request values, with every query built
 * as SQL text through oDB. Page_Load picks the database and the user from the request and cookies.
 * On the first request Initial builds every list and the grid; on a postback the page reconnects
 * and rebuilds the per-user row predicates before the event handlers run. Read, update and delete
 * rights come from access and user_group rows, which Filter turns into SQL predicates that Where,
 * UpdateEnable and DeleteEnable append to queries. Text shown to the user passes through A, and
 * display aliases go back through N before they reach SQL, while each update runs a trigger chain
 * of status, name filling and table-specific rules for bookings, leave and stock.
 */
namespace eMis
{
    using System;
    using System.Data;
    using System.Drawing;
    using System.IO;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    /// <summary>
    /// Page state lives in fields that are rebuilt on every request; only control ViewState, the
    /// hidden lblSort text and the cookies carry anything from one postback to the next.
    /// </summary>
    public class fTable : Page
    {
        protected Literal liTitle;
        protected Label Label1;
        protected Label Label2;
        protected Label lblSort;
        protected CheckBoxList clstVColumn;
        protected DropDownList ddlFColumn;
        protected DropDownList ddlFormula;
        protected TextBox txtFValue;
        protected DropDownList ddlFValue;
        protected DropDownList ddlFMode;
        protected Button cmdAddFilter;
        protected ListBox lstFilter;
        protected Button cmdDeleteFilter;
        protected DataGrid dgClass;
        protected DataGrid dgData;
        protected DropDownList ddlMaxRecords;
        protected DropDownList ddlPageSize;
        protected Button cmdQuery;
        protected Button cmdSummary;
        protected Button cmdFunction;
        protected DropDownList ddlRTable;
        protected Button cmdApply;
        protected Button cmdInsert;
        protected DropDownList ddlUColumn;
        protected DropDownList ddlUValue;
        protected TextBox txtUValue;
        protected DropDownList ddlUMode;
        protected Button cmdUpdate;
        protected Button cmdDelete;
        protected Button cmdCopy;
        protected HtmlInputFile iFile;
        protected Button cmdUpload;
        protected Button cmdUnselectAll;
        protected Button cmdSelectAll;
        protected Label lblWelcome;
        protected LinkButton lbExit;
        protected LinkButton lbLogin;
        /// <summary>
        /// Cell indexes of the template columns in dgData: iIDX is the hidden id cell and the data
        /// columns start at iIDX + 1, which InitDropDownList, dgData_ItemDataBound and
        /// dgData_Update all rely on.
        /// </summary>
        private static int iFileX = 3;
        private static int iExecuteX = 4;
        private static int iApplyX = 5;
        private static int iReferX = 6;
        private static int iContactX = 7;
        private static int iIDX = 8;
        /// <summary>
        /// Divisor applied to page-size list entries and multiplier applied when page sizes go into
        /// links, so with the value 1 a size of 20 stays 20 both ways.
        /// </summary>
        private int iC = 1;
        private cDB oDB = new cDB();
        private cLanguage oLG = new cLanguage();
        /// <summary>
        /// Database name after cCheck.Name; it is used in the .mdb path and carried in every link
        /// this page builds.
        /// </summary>
        private string strDB;
        /// <summary>
        /// strC and strE identify the current user; the pair public/visitor stands for an anonymous
        /// user.
        /// </summary>
        private string strC;
        private string strE;
        private string strTable;
        /// <summary>
        /// ORDER BY text with a leading space, restored from lblSort on postbacks.
        /// </summary>
        private string strSort;
        /// <summary>
        /// Read, update and delete predicates built by InitFilter and appended to queries with '
        /// and '.
        /// </summary>
        private string strRFilter;
        private string strUFilter;
        private string strDFilter;

        /// <summary>
        /// Runs on every request after OnInit has wired the handlers. Order matters: strDB and the
        /// user must be set before InitDB opens the file and before InitFilter builds rights, and
        /// strTable must be known before any query. A missing table value stops the request with an
        /// exception.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            if (base.Request["db"] != null)
            {
                // cCheck.Name is applied to the request value before it is used in the file path
                // and in SQL.
                this.strDB = cCheck.Name(base.Request["db"]);
            }
            else
            {
                // Default database name used when the request carries none.
                this.strDB = "eb111";
            }
            // The cookie identity is honoured only when all three cookies exist and the db cookie
            // names the same database as this request; otherwise the user falls back to
            // public/visitor.
            if (((base.Request.Cookies["db"] != null) && (base.Request.Cookies["c"] != null)) && ((base.Request.Cookies["e"] != null) && (base.Request.Cookies["db"].Value == this.strDB)))
            {
                // Single quotes are doubled because strC and strE are pasted inside quoted SQL
                // literals in Filter, InsertEnable and elsewhere.
                this.strC = base.Request.Cookies["c"].Value.Replace("'", "''");
                this.strE = base.Request.Cookies["e"].Value.Replace("'", "''");
            }
            else
            {
                this.strC = "public";
                this.strE = "visitor";
            }
            if (base.Request["table"] != null)
            {
                this.strTable = cCheck.Name(base.Request["table"]);
            }
            else
            {
                throw new Exception("no table");
            }
            // The first request builds everything. On a postback the controls already hold their
            // items through ViewState, so only the connection, the rights predicates, the dynamic
            // edit dropdowns and the sort from the hidden label need restoring.
            if (!base.IsPostBack)
            {
                this.Initial();
            }
            else
            {
                this.InitDB();
                this.InitFilter();
                // Must run before the postback events so that dgData_Update finds the dropdown at
                // Controls[1] of each edit cell.
                this.InitDropDownList();
                this.strSort = this.lblSort.Text;
            }
        }

        /// <summary>
        /// Closes the connection opened by InitDB at the end of each request.
        /// </summary>
        private void Page_Unload(object sender, EventArgs e)
        {
            this.oDB.CloseDatabase();
        }

        /// <summary>
        /// Builds the page on the first request. BuildMaxRecordList and BuildPageSizeList must run
        /// before BuildDataGridClass, which reads their selected items. All lists, the filter list,
        /// the sort and the page index must be set before the final Query binds the grid.
        /// </summary>
        private void Initial()
        {
            this.InitDB();
            this.InitPage();
            this.InitFilter();
            // The title is the translated database name, the translated table name and the table's
            // description from zz_table.
            string strSQL = "select description from zz_table where tablename='" + this.strTable + "'";
            string strDescription = this.oDB.ExecuteScalar(strSQL);
            this.liTitle.Text = this.A(this.strDB) + "-" + this.A(this.strTable) + "-" + strDescription;
            // public/visitor is the anonymous identity set in Page_Load, so the page offers the
            // login link instead of the exit link.
            if ((this.strC == "public") && (this.strE == "visitor"))
            {
                this.lblWelcome.Text = this.A("Welcome1");
                this.lbLogin.Visible = true;
                this.lbExit.Visible = false;
            }
            else
            {
                this.lblWelcome.Text = this.A("Welcome2") + this.strC + " " + this.strE;
                this.lbLogin.Visible = false;
                this.lbExit.Visible = true;
            }
            // Columns 1 and 2 of dgData are the edit command column and the delete button column;
            // their captions are translated here once and then persist in ViewState.
            EditCommandColumn column = (EditCommandColumn) this.dgData.Columns[1];
            column.EditText = this.A(column.EditText);
            column.UpdateText = this.A(column.UpdateText);
            column.CancelText = this.A(column.CancelText);
            ButtonColumn buttonColumn = (ButtonColumn) this.dgData.Columns[2];
            buttonColumn.Text = this.A(buttonColumn.Text);
            this.BuildColumnList();
            this.BuildFilterMode();
            this.BuildUpdateMode();
            this.BuildFilterValueList();
            this.BuildUpdateValueList();
            this.BuildFormulaList();
            this.BuildMaxRecordList();
            this.BuildPageSizeList();
            this.BuildDataGridClass();
            this.BuildSummaryButton();
            this.BuildFunctionButton();
            this.BuildApplyList();
            // A filter passed in the URL, for example from a class link or another page, is split
            // on ' and ' into one list entry per condition, matching the format that cmdAddFilter
            // and Filter() produce.
            string strFilter = base.Request["filter"];
            if ((strFilter != null) && (strFilter != ""))
            {
                string[] strArray = cStr.Split(strFilter, " and ");
                for (int i = 0; i < strArray.Length; i++)
                {
                    this.lstFilter.Items.Add(strArray[i]);
                }
            }
            if (base.Request["Sort"] != null)
            {
                // cCheck.Sort screens the request value before it becomes the ORDER BY text.
                this.strSort = cCheck.Sort(base.Request["Sort"]);
            }
            else
            {
                // The default sort shows the newest ids first.
                this.strSort = " order by id desc";
            }
            // lblSort is hidden but kept in ViewState, so Page_Load can restore strSort on
            // postbacks.
            this.lblSort.Text = this.strSort;
            this.lblSort.Visible = false;
            if (base.Request["page"] != null)
            {
                // Page index passed back from a function page; int.Parse throws on a non-numeric
                // value.
                this.dgData.CurrentPageIndex = int.Parse(base.Request["page"]);
            }
            this.Query();
        }

        /// <summary>
        /// Opens the Jet OLE DB connection to database\&lt;strDB&gt;.mdb under the page's folder,
        /// then loads the translation dictionary built for oDB.Parameter("language"). A and N work
        /// only after this call.
        /// </summary>
        private void InitDB()
        {
            string strDBPath = this.Page.MapPath("") + @"\database\" + this.strDB + ".mdb";
            string strConnection = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + strDBPath + @";User ID=Admin;Password=;";
            this.oDB.ConnectDatabase(strConnection);
            this.oLG.Dictionary = this.oDB.BuildDictionary(this.oDB.Parameter("language"));
        }

        /// <summary>
        /// Translates design-time captions by walking the page's top-level controls and their
        /// direct children only. Each control is identified by the last segment of its ToString
        /// type name, so System.Web.UI.WebControls.Label becomes Label. Top-level Literals get
        /// their text translated. Child controls of the listed types get an extra-small font, and
        /// the Label, Button, LinkButton, RadioButton, CheckBox, TextBox and HyperLink ones also
        /// get their text translated. Deeper controls are left as they are.
        /// </summary>
        private void InitPage()
        {
            for (int i = 0; i < this.Controls.Count; i++)
            {
                string strControl = this.Controls[i].ToString();
                int nTemp = strControl.LastIndexOf(".") + 1;
                int nLen = strControl.Length;
                strControl = strControl.Substring(nTemp, nLen - nTemp);
                if (strControl == "Literal")
                {
                    Literal literal = (Literal) this.Controls[i];
                    literal.Text = this.A(literal.Text);
                }
                if (this.Controls[i].HasControls())
                {
                    for (int j = 0; j < this.Controls[i].Controls.Count; j++)
                    {
                        strControl = this.Controls[i].Controls[j].ToString();
                        nTemp = strControl.LastIndexOf(".") + 1;
                        nLen = strControl.Length;
                        strControl = strControl.Substring(nTemp, nLen - nTemp);
                        string[] array = new string[] { "Label", "Button", "LinkButton", "RadioButton", "CheckBox", "TextBox", "HyperLink", "ListBox", "DropDownList", "CheckBoxList", "RadioButtonList", "DataGrid" };
                        if (Array.IndexOf(array, strControl) != -1)
                        {
                            WebControl control = (WebControl) this.Controls[i].Controls[j];
                            control.Font.Size = FontUnit.XSmall;
                            if (strControl == "Label")
                            {
                                Label label = (Label) this.Controls[i].Controls[j];
                                label.Text = this.A(label.Text);
                            }
                            else if (strControl == "Button")
                            {
                                Button button = (Button) this.Controls[i].Controls[j];
                                button.Text = this.A(button.Text);
                            }
                            else if (strControl == "LinkButton")
                            {
                                LinkButton linkButton = (LinkButton) this.Controls[i].Controls[j];
                                linkButton.Text = this.A(linkButton.Text);
                            }
                            else if (strControl == "RadioButton")
                            {
                                RadioButton radioButton = (RadioButton) this.Controls[i].Controls[j];
                                radioButton.Text = this.A(radioButton.Text);
                            }
                            else if (strControl == "CheckBox")
                            {
                                CheckBox checkBox = (CheckBox) this.Controls[i].Controls[j];
                                checkBox.Text = this.A(checkBox.Text);
                            }
                            else if (strControl == "TextBox")
                            {
                                TextBox textBox = (TextBox) this.Controls[i].Controls[j];
                                textBox.Text = this.A(textBox.Text);
                            }
                            else if (strControl == "HyperLink")
                            {
                                HyperLink link = (HyperLink) this.Controls[i].Controls[j];
                                link.Text = this.A(link.Text);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dynamically added controls are not kept across postbacks. So while a row is in edit
        /// mode, the dropdowns ddl0, ddl1, ... that dgData_ItemDataBound added are created again
        /// here with the same IDs and placed in the same cells, one per edited column, so their
        /// posted selection can be read back.
        /// </summary>
        private void InitDropDownList()
        {
            if (this.dgData.EditItemIndex != -1)
            {
                // ColumnList0(false) returns the plain column names in the same order used when
                // the edit row was bound, so index i lines up with cell iIDX + 1 + i.
                string strColumns = this.ColumnList0(false);
                string[] arrColumn = cStr.Split(strColumns);
                for (int i = 0; i < arrColumn.Length; i++)
                {
                    DropDownList ddlValue = new DropDownList {
                        ID = "ddl" + i.ToString()
                    };
                    this.Page.Controls[3].Controls.Add(ddlValue);
                    this.dgData.Items[this.dgData.EditItemIndex].Cells[iIDX + 1 + i].Controls.Add(ddlValue);
                }
            }
        }

        /// <summary>
        /// Builds the three rights predicates once per request; by default every column family is
        /// checked. When zz_table_update holds a type list for this table and the table has an s
        /// column, approved rows are judged by that list for update and delete, while other rows
        /// keep the default. For example, a list of just 'c' means an approved row is editable only
        /// through a c-based access rule.
        /// </summary>
        private void InitFilter()
        {
            this.strRFilter = this.Filter("read", "a,c,d,e,cc,cd,ce,uc,ud,ue");
            this.strUFilter = this.Filter("update", "a,c,d,e,cc,cd,ce,uc,ud,ue");
            this.strDFilter = this.Filter("delete", "a,c,d,e,cc,cd,ce,uc,ud,ue");
            string strSQL = "select filter from zz_table_update where tablename='" + this.strTable + "'";
            string strFilter = this.oDB.ExecuteScalar(strSQL);
            if ((strFilter != "") && this.oDB.IsExist(this.strTable, "s"))
            {
                this.strUFilter = "((s<>'approved' and " + this.strUFilter + ") or (s='approved' and " + this.Filter("update", strFilter) + "))";
                this.strDFilter = "((s<>'approved' and " + this.strDFilter + ") or (s='approved' and " + this.Filter("delete", strFilter) + "))";
            }
        }

        /// <summary>
        /// Turns the access table into a SQL predicate for one permission. The user's approved
        /// user_group rows give their departments and sub-departments, and a superuser gets the
        /// always-true '1&gt;0'. Otherwise the predicate starts from the always-false '1&lt;0' and
        /// ORs in clauses for each matching access row, so a user with no rules sees no rows.
        /// strType lists which column families may be used, and each clause is added only when the
        /// table really has the column it compares.
        /// </summary>
        private string Filter(string strPermission, string strType)
        {
            string strD = "";
            string strSD = "";
            // Access rows with no department always apply. Each user department D also matches
            // rules whose cd equals D or is a parent prefix of it: cd 'A' matches department 'A-B'
            // because 'A-B' like 'A-%'.
            string strCD = "cd is null";
            string strSQL = "select d,sd from user_group where s='approved' and c='" + this.strC + "' and e='" + this.strE + "'";
            foreach (DataRow row in this.oDB.DataTable(strSQL).Rows)
            {
                string strDEach = row[0].ToString();
                string strSDEach = row[1].ToString();
                strD = cStr.Merge(strD, strDEach);
                strSD = cStr.Merge(strSD, strSDEach);
                strCD = cStr.Merge(strCD, "cd='" + strDEach + "' or '" + strDEach + "' like cd+'-%'", " or ");
            }
            // Checked after the group loop, so a superuser still costs one user_group query.
            if (cCheck.Superuser(this.strC, this.strE))
            {
                return "1>0";
            }
            string strMeta = "1<0";
            // Selects rules that are approved, whose cc, cd and ce are empty or match the user,
            // that name this table, and whose permission text contains the wanted word, e.g.
            // 'read'.
            strSQL = "select distinct c,d,e from access where s='approved'";
            strSQL = strSQL + " and ((cc is null or cc='" + this.strC + "') and (" + strCD + ") and (ce is null or ce='" + this.strE + "'))";
            strSQL = strSQL + " and tablename='" + this.strTable + "'";
            strSQL = strSQL + " and permission like '%" + strPermission + "%'";
            foreach (DataRow row in this.oDB.DataTable(strSQL).Rows)
            {
                string strFC = row[0].ToString();
                string strFD = row[1].ToString();
                string strFE = row[2].ToString();
                // Placeholders in a rule become the user's own values: %c% the user's c, %d% their
                // departments, %sd% their sub-departments, %e% the user's e. A %d% or %sd% rule is
                // skipped when the user has none.
                if (strFC == "%c%")
                {
                    strFC = this.strC;
                }
                if (strFD == "%d%")
                {
                    if (strD == "")
                    {
                        continue;
                    }
                    strFD = strD;
                }
                if (strFD == "%sd%")
                {
                    if (strSD == "")
                    {
                        continue;
                    }
                    strFD = strSD;
                }
                if (strFE == "%e%")
                {
                    strFE = this.strE;
                }
                string strThis = "";
                string strThisC = "";
                string strThisCC = "";
                string strThisUC = "";
                string[] strArray = cStr.Split(strType);
                // A rule with no c, d or e grants the whole table.
                if (((strFC == "") && (strFD == "")) && (strFE == ""))
                {
                    strThis = "1>0";
                }
                else if (((strFC != "") && (strFD == "")) && (strFE == ""))
                {
                    if ((Array.IndexOf(strArray, "c") != -1) && this.oDB.IsExist(this.strTable, "c"))
                    {
                        strThisC = "  c='" + strFC + "'";
                    }
                    if ((Array.IndexOf(strArray, "cc") != -1) && this.oDB.IsExist(this.strTable, "cc"))
                    {
                        strThisCC = " cc='" + strFC + "'";
                    }
                    if ((Array.IndexOf(strArray, "uc") != -1) && this.oDB.IsExist(this.strTable, "uc"))
                    {
                        strThisUC = " uc='" + strFC + "'";
                    }
                }
                else if ((strFC != "") && (strFD != ""))
                {
                    string strDWhere = "";
                    string[] arrD = cStr.Split(strFD);
                    for (int i = 0; i < arrD.Length; i++)
                    {
                        strDWhere = cStr.Merge(strDWhere, "d='" + arrD[i] + "' or d like '" + arrD[i] + "-%'", " or ");
                    }
                    // The d family compares the row's e column, so this clause depends on the
                    // table having e.
                    if ((Array.IndexOf(strArray, "d") != -1) && this.oDB.IsExist(this.strTable, "e"))
                    {
                        strThisC = "  c='" + strFC + "' and  e in (select e from user_group where s='approved' and (" + strDWhere + "))";
                    }
                    if ((Array.IndexOf(strArray, "cd") != -1) && this.oDB.IsExist(this.strTable, "ce"))
                    {
                        strThisCC = " cc='" + strFC + "' and ce in (select e from user_group where s='approved' and (" + strDWhere + "))";
                    }
                    if ((Array.IndexOf(strArray, "ud") != -1) && this.oDB.IsExist(this.strTable, "ue"))
                    {
                        strThisUC = " uc='" + strFC + "' and ue in (select e from user_group where s='approved' and (" + strDWhere + "))";
                    }
                }
                else if ((strFC != "") && (strFE != ""))
                {
                    if ((Array.IndexOf(strArray, "e") != -1) && this.oDB.IsExist(this.strTable, "e"))
                    {
                        strThisC = "  c='" + strFC + "' and  e='" + strFE + "'";
                    }
                    if ((Array.IndexOf(strArray, "ce") != -1) && this.oDB.IsExist(this.strTable, "ce"))
                    {
                        strThisCC = " cc='" + strFC + "' and ce='" + strFE + "'";
                    }
                    if ((Array.IndexOf(strArray, "ue") != -1) && this.oDB.IsExist(this.strTable, "ue"))
                    {
                        strThisUC = " uc='" + strFC + "' and ue='" + strFE + "'";
                    }
                }
                // Each non-empty clause is ORed in, wrapped in brackets. For a user with c 'X' and
                // a rule c='%c%' on a table with c and uc columns, the clauses (  c='X') and (
                // uc='X') are added. The result is bracketed as a whole so callers can join it
                // with ' and '.
                if (strThis != "")
                {
                    strMeta = cStr.Merge(strMeta, "(" + strThis + ")", " or ");
                }
                if (strThisC != "")
                {
                    strMeta = cStr.Merge(strMeta, "(" + strThisC + ")", " or ");
                }
                if (strThisCC != "")
                {
                    strMeta = cStr.Merge(strMeta, "(" + strThisCC + ")", " or ");
                }
                if (strThisUC != "")
                {
                    strMeta = cStr.Merge(strMeta, "(" + strThisUC + ")", " or ");
                }
            }
            return ("(" + strMeta + ")");
        }

        /// <summary>
        /// Reads the table schema by querying id=0, which returns the columns without needing a
        /// row. id and ir are never offered; file can be filtered on but is not shown or
        /// bulk-updated. Every visible column starts ticked except the owner columns cc, ce, uc and
        /// ue, compared by alias because the list holds translated names.
        /// </summary>
        private void BuildColumnList()
        {
            this.clstVColumn.Items.Clear();
            this.ddlFColumn.Items.Clear();
            this.ddlUColumn.Items.Clear();
            string cmdText = "select * from " + this.strTable + " where id=0";
            DataTable table = this.oDB.DataTable(cmdText);
            foreach (DataColumn column in table.Columns)
            {
                string strName = column.ColumnName.ToString();
                string strAlias = this.A(strName);
                string[] arrExclude = new string[] { "id", "file", "ir" };
                if (Array.IndexOf(arrExclude, strName) == -1)
                {
                    this.clstVColumn.Items.Add(strAlias);
                }
                arrExclude = new string[] { "id", "ir" };
                if (Array.IndexOf(arrExclude, strName) == -1)
                {
                    this.ddlFColumn.Items.Add(strAlias);
                }
                arrExclude = new string[] { "id", "file", "ir" };
                if (Array.IndexOf(arrExclude, strName) == -1)
                {
                    this.ddlUColumn.Items.Add(strAlias);
                }
            }
            string[] arrHidden = new string[] { this.A("cc"), this.A("ce"), this.A("uc"), this.A("ue") };
            for (int i = 0; i < this.clstVColumn.Items.Count; i++)
            {
                if (Array.IndexOf(arrHidden, this.clstVColumn.Items[i].Text) == -1)
                {
                    this.clstVColumn.Items[i].Selected = true;
                }
            }
        }

        /// <summary>
        /// Item 0 is free-text input and item 1 is a dropdown of values; BuildFilterValueList and
        /// BuildUpdateValueList rely on this order.
        /// </summary>
        private void BuildFilterMode()
        {
            this.ddlFMode.Items.Clear();
            this.ddlFMode.Items.Add(this.A("input"));
            this.ddlFMode.Items.Add(this.A("select"));
        }

        private void BuildUpdateMode()
        {
            this.ddlUMode.Items.Clear();
            this.ddlUMode.Items.Add(this.A("input"));
            this.ddlUMode.Items.Add(this.A("select"));
        }

        /// <summary>
        /// Clears the typed text, lets BuildValueList decide between text box and configured list,
        /// then sets the mode to match: input when the text box stayed visible, select otherwise.
        /// Does nothing when no column is selected.
        /// </summary>
        private void BuildFilterValueList()
        {
            if (this.ddlFColumn.SelectedIndex != -1)
            {
                string strColumn = this.N(this.ddlFColumn.SelectedItem.Text);
                this.txtFValue.Text = "";
                this.BuildValueList(strColumn, this.txtFValue, this.ddlFValue);
                if (this.txtFValue.Visible)
                {
                    this.ddlFMode.SelectedIndex = 0;
                }
                else
                {
                    this.ddlFMode.SelectedIndex = 1;
                }
            }
        }

        /// <summary>
        /// Same as the filter picker, except the mode dropdown is enabled only for free-text
        /// columns, so a column with a configured list cannot be switched to input.
        /// </summary>
        private void BuildUpdateValueList()
        {
            if (this.ddlUColumn.SelectedIndex != -1)
            {
                string strColumn = this.N(this.ddlUColumn.SelectedItem.Text);
                this.txtUValue.Text = "";
                this.BuildValueList(strColumn, this.txtUValue, this.ddlUValue);
                if (this.txtUValue.Visible)
                {
                    this.ddlUMode.Enabled = true;
                }
                else
                {
                    this.ddlUMode.Enabled = false;
                }
            }
        }

        /// <summary>
        /// These texts are the operator names Where expects after N; 'prefix like' and 'in' get
        /// special value formatting there.
        /// </summary>
        private void BuildFormulaList()
        {
            this.ddlFormula.Items.Clear();
            this.ddlFormula.Items.Add(this.A("like"));
            this.ddlFormula.Items.Add(this.A("prefix like"));
            this.ddlFormula.Items.Add(this.A("="));
            this.ddlFormula.Items.Add(this.A(">"));
            this.ddlFormula.Items.Add(this.A(">="));
            this.ddlFormula.Items.Add(this.A("<"));
            this.ddlFormula.Items.Add(this.A("<="));
            this.ddlFormula.Items.Add(this.A("<>"));
            this.ddlFormula.Items.Add(this.A("in"));
        }

        /// <summary>
        /// Row caps for the top clause in BuildDataGridData. A MaxRecords request value selects a
        /// matching entry; any other value leaves the first entry.
        /// </summary>
        private void BuildMaxRecordList()
        {
            this.ddlMaxRecords.Items.Clear();
            this.ddlMaxRecords.Items.Add("100");
            this.ddlMaxRecords.Items.Add("500");
            this.ddlMaxRecords.Items.Add("1000");
            this.ddlMaxRecords.Items.Add("5000");
            if (base.Request["MaxRecords"] != null)
            {
                string strMaxRecords = base.Request["MaxRecords"];
                ListItem item = this.ddlMaxRecords.Items.FindByValue(strMaxRecords);
                if (item != null)
                {
                    item.Selected = true;
                }
            }
        }

        /// <summary>
        /// Page sizes are divided by iC for display and multiplied back when written into links, so
        /// the two stay in step. A PageSize request value is divided the same way before lookup, so
        /// 50 with iC 1 selects '50'. Without the value the first size is chosen, and a non-numeric
        /// value makes int.Parse throw.
        /// </summary>
        private void BuildPageSizeList()
        {
            this.ddlPageSize.Items.Clear();
            int[] arrPageSize = new int[] { 10, 20, 50, 100 };
            for (int i = 0; i < arrPageSize.Length; i++)
            {
                arrPageSize[i] /= this.iC;
                string strPS = arrPageSize[i].ToString();
                this.ddlPageSize.Items.Add(strPS);
            }
            if (base.Request["PageSize"] != null)
            {
                string strPageSize = base.Request["PageSize"];
                int iPS = int.Parse(strPageSize) / this.iC;
                string strPS = iPS.ToString();
                ListItem item = this.ddlPageSize.Items.FindByValue(strPS);
                if (item != null)
                {
                    item.Selected = true;
                }
            }
            else
            {
                this.ddlPageSize.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Builds a grid of category links from the column named in zz_table_class. Each distinct
        /// non-empty value becomes a link that reloads this page filtered on that value with the
        /// current caps, opened in the frame named center. Values are laid out ten per row.
        /// </summary>
        private void BuildDataGridClass()
        {
            string strMaxRecords = this.ddlMaxRecords.SelectedItem.Text;
            string strPageSize = this.ddlPageSize.SelectedItem.Text;
            int iPageSize = int.Parse(strPageSize) * this.iC;
            string strPS = iPageSize.ToString();
            string cmdText = "select columnname from zz_table_class where tablename='" + this.strTable + "'";
            string strColumn = this.oDB.ExecuteScalar(cmdText);
            if (strColumn != "")
            {
                cmdText = "select distinct " + strColumn + " from " + this.strTable + " where " + strColumn + " is not null and " + strColumn + "<>''";
                DataTable table = this.oDB.DataTable(cmdText);
                if (table.Rows.Count > 0)
                {
                    int nResult = 10;
                    DataTable dtResult = new DataTable();
                    for (int i = 0; i < nResult; i++)
                    {
                        dtResult.Columns.Add("", Type.GetType("System.String"));
                    }
                    // Rows.Count / 10 + 1 rows are created, so 23 values give 3 rows.
                    for (int j = 0; j <= (table.Rows.Count / nResult); j++)
                    {
                        dtResult.Rows.Add(dtResult.NewRow());
                    }
                    for (int k = 0; k < table.Rows.Count; k++)
                    {
                        string strValue = table.Rows[k][0].ToString();
                        string strFilter = this.A(strColumn) + " " + this.A("=") + " " + strValue;
                        string strLink = "<a href='fTable.aspx?db=" + this.strDB + "&table=" + this.strTable + "&filter=" + strFilter + "&MaxRecords=" + strMaxRecords + "&PageSize=" + strPS + "' target='center'>" + strValue + "</a>";
                        // k - (k / 10) * 10 is k modulo 10, so value 13 lands in row 1, column 3.
                        dtResult.Rows[k / nResult][k - ((k / nResult) * nResult)] = strLink;
                    }
                    this.dgClass.DataSource = dtResult;
                    this.dgClass.DataBind();
                }
            }
        }

        /// <summary>
        /// The summary button appears only when zz_table_sum has a row for this table with both a
        /// sum column and a group column.
        /// </summary>
        private void BuildSummaryButton()
        {
            this.cmdSummary.Visible = false;
            string strSQL = "select id from zz_table_sum where tablename='" + this.strTable + "' and columnsum is not null and columngroup is not null";
            if (this.oDB.ExecuteScalar(strSQL) != "")
            {
                this.cmdSummary.Visible = true;
            }
        }

        /// <summary>
        /// Checks the function configuration tables in this fixed order and uses the first that
        /// lists this table. The button is labelled with the table's alias, and its CommandName
        /// keeps the target page that cmdFunction_Click uses as the URL.
        /// </summary>
        private void BuildFunctionButton()
        {
            this.cmdFunction.Visible = false;
            string[] strArrayTable = new string[] { "zz_table_file", "zz_table_book", "zz_table_survey", "zz_table_link", "zz_table_tree" };
            string[] strArrayURL = new string[] { "fTableFile.aspx", "fTableBook.aspx", "fTableSurveyQuestion.aspx", "fTableLink.aspx", "fTableTree.aspx" };
            for (int i = 0; i < strArrayTable.Length; i++)
            {
                string cmdText = "select id from " + strArrayTable[i] + " where tablename='" + this.strTable + "'";
                string strId = this.oDB.ExecuteScalar(cmdText);
                if (strId != "")
                {
                    this.cmdFunction.Text = this.A(this.strTable);
                    this.cmdFunction.CommandName = strArrayURL[i];
                    this.cmdFunction.Visible = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Target tables that rows can be applied to: those configured for this table plus those
        /// with no table name, which apply to every table. Empty names are dropped.
        /// </summary>
        private void BuildApplyList()
        {
            this.ddlRTable.Items.Clear();
            string cmdText = "select distinct rtablename from zz_table_apply where tablename='" + this.strTable + "' or tablename is null";
            foreach (DataRow row in this.oDB.DataTable(cmdText).Rows)
            {
                string strRTable = row[0].ToString();
                if (strRTable != "")
                {
                    this.ddlRTable.Items.Add(this.A(strRTable));
                }
            }
        }

        /// <summary>
        /// Decides whether a column is entered by free text or by a dropdown. zz_table_value may
        /// hold a SQL query, recognised by containing 'select', whose first column supplies the
        /// items, or a literal list split by cStr.Split; either way the items are translated. When
        /// a list exists it replaces the text box; otherwise the text box is shown. Used by the
        /// filter and update pickers and by each edit-row cell.
        /// </summary>
        private void BuildValueList(string strColumn, TextBox txtValue, DropDownList ddlValue)
        {
            ddlValue.Items.Clear();
            string cmdText = "select values from zz_table_value where (tablename is null or tablename='" + this.strTable + "') and columnname='" + strColumn + "'";
            string strValues = this.oDB.ExecuteScalar(cmdText);
            if (strValues != "")
            {
                if (strValues.IndexOf("select") != -1)
                {
                    foreach (DataRow row in this.oDB.DataTable(strValues).Rows)
                    {
                        string strValue = row[0].ToString();
                        ddlValue.Items.Add(this.A(strValue));
                    }
                }
                else
                {
                    string[] strArray = cStr.Split(strValues);
                    for (int i = 0; i < strArray.Length; i++)
                    {
                        ddlValue.Items.Add(this.A(strArray[i]));
                    }
                }
                // Items added from plain strings have their value equal to their text, so this
                // preselects the entry matching the current text.
                ListItem item = ddlValue.Items.FindByValue(txtValue.Text);
                if (item != null)
                {
                    item.Selected = true;
                }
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
        /// In 'select' mode fills the dropdown with up to 1000 distinct existing values of the
        /// column, taken from rows that the current filters and read rights allow. In input mode it
        /// hides the dropdown. Runs when the user switches the mode.
        /// </summary>
        private void BuildValueList(DropDownList ddlColumn, TextBox txtValue, DropDownList ddlValue, DropDownList ddlMode)
        {
            if (ddlColumn.SelectedIndex != -1)
            {
                string strColumn = this.N(ddlColumn.SelectedItem.Text);
                string strMode = this.N(ddlMode.SelectedItem.Text);
                if (strMode == "select")
                {
                    ddlValue.Items.Clear();
                    string cmdText = "select distinct top 1000 " + strColumn + " from " + this.strTable + this.Where();
                    foreach (DataRow row in this.oDB.DataTable(cmdText).Rows)
                    {
                        string strValue = row[0].ToString();
                        ddlValue.Items.Add(this.A(strValue));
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
        }

        /// <summary>
        /// InitializeComponent wires the handlers before base.OnInit, so the Load and Unload
        /// handlers are attached before those events fire.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            this.InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.ddlMaxRecords.SelectedIndexChanged += new EventHandler(this.ddlMaxRecords_SelectedIndexChanged);
            this.ddlPageSize.SelectedIndexChanged += new EventHandler(this.ddlPageSize_SelectedIndexChanged);
            this.cmdQuery.Click += new EventHandler(this.cmdQuery_Click);
            this.cmdSummary.Click += new EventHandler(this.cmdSummary_Click);
            this.cmdFunction.Click += new EventHandler(this.cmdFunction_Click);
            this.cmdApply.Click += new EventHandler(this.cmdApply_Click);
            this.cmdInsert.Click += new EventHandler(this.cmdInsert_Click);
            this.ddlUColumn.SelectedIndexChanged += new EventHandler(this.ddlUColumn_SelectedIndexChanged);
            this.ddlUMode.SelectedIndexChanged += new EventHandler(this.ddlUMode_SelectedIndexChanged);
            this.cmdUpdate.Click += new EventHandler(this.cmdUpdate_Click);
            this.cmdDelete.Click += new EventHandler(this.cmdDelete_Click);
            this.cmdCopy.Click += new EventHandler(this.cmdCopy_Click);
            this.cmdUpload.Click += new EventHandler(this.cmdUpload_Click);
            this.cmdSelectAll.Click += new EventHandler(this.cmdSelectAll_Click);
            this.cmdUnselectAll.Click += new EventHandler(this.cmdUnselectAll_Click);
            this.lbLogin.Click += new EventHandler(this.lbLoginRegister_Click);
            this.lbExit.Click += new EventHandler(this.lbExit_Click);
            this.ddlFColumn.SelectedIndexChanged += new EventHandler(this.ddlFColumn_SelectedIndexChanged);
            this.ddlFMode.SelectedIndexChanged += new EventHandler(this.ddlFMode_SelectedIndexChanged);
            this.cmdAddFilter.Click += new EventHandler(this.cmdAddFilter_Click);
            this.cmdDeleteFilter.Click += new EventHandler(this.cmdDeleteFilter_Click);
            base.Unload += new EventHandler(this.Page_Unload);
            base.Load += new EventHandler(this.Page_Load);
        }

        private void ddlFColumn_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.BuildFilterValueList();
        }

        /// <summary>
        /// Switching the mode lists the table's own values, whereas changing the column uses the
        /// configured value list.
        /// </summary>
        private void ddlFMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.BuildValueList(this.ddlFColumn, this.txtFValue, this.ddlFValue, this.ddlFMode);
        }

        private void ddlUColumn_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.BuildUpdateValueList();
        }

        private void ddlUMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.BuildValueList(this.ddlUColumn, this.txtUValue, this.ddlUValue, this.ddlUMode);
        }

        /// <summary>
        /// Adds a condition in the display form 'column formula value', using the translated column
        /// and formula; Where later parses it back at its two separators. A visible dropdown
        /// selection overrides typed text, and nothing is added when no value is given.
        /// </summary>
        private void cmdAddFilter_Click(object sender, EventArgs e)
        {
            string strColumn = this.ddlFColumn.SelectedItem.Text;
            string strFormula = this.ddlFormula.SelectedItem.Text;
            string strValue = "";
            if (this.txtFValue.Visible && (this.txtFValue.Text != ""))
            {
                strValue = this.txtFValue.Text;
            }
            if (this.ddlFValue.Visible && (this.ddlFValue.SelectedIndex != -1))
            {
                strValue = this.ddlFValue.SelectedItem.Text;
            }
            if (strValue != "")
            {
                string strFilter = strColumn + " " + strFormula + " " + strValue;
                this.lstFilter.Items.Add(strFilter);
            }
        }

        private void cmdDeleteFilter_Click(object sender, EventArgs e)
        {
            if (this.lstFilter.SelectedIndex != -1)
            {
                this.lstFilter.Items.RemoveAt(this.lstFilter.SelectedIndex);
            }
        }

        /// <summary>
        /// Changing a cap rebuilds the class links so they carry the new MaxRecords and PageSize;
        /// the data grid itself changes only on the next query.
        /// </summary>
        private void ddlMaxRecords_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.BuildDataGridClass();
        }

        private void ddlPageSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.BuildDataGridClass();
        }

        protected void dgClass_PageIndexChanged(object sender, DataGridPageChangedEventArgs e)
        {
            this.dgClass.CurrentPageIndex = e.NewPageIndex;
            this.BuildDataGridClass();
        }

        /// <summary>
        /// Passes the current filter text, sort and caps to the summary page, with the page size
        /// multiplied by iC back to its stored value.
        /// </summary>
        private void cmdSummary_Click(object sender, EventArgs e)
        {
            string strMaxRecords = this.ddlMaxRecords.SelectedItem.Text;
            string strPageSize = this.ddlPageSize.SelectedItem.Text;
            int iPageSize = int.Parse(strPageSize) * this.iC;
            string strPS = iPageSize.ToString();
            string strURL = "fTableSum.aspx?db=" + this.strDB + "&table=" + this.strTable;
            strURL = strURL + "&filter=" + this.Filter();
            strURL = strURL + "&Sort=" + this.strSort;
            strURL = strURL + "&MaxRecords=" + strMaxRecords + "&PageSize=" + strPS;
            base.Response.Redirect(strURL);
        }

        /// <summary>
        /// Like cmdSummary_Click, but goes to the page stored in CommandName and also carries the
        /// current grid page.
        /// </summary>
        private void cmdFunction_Click(object sender, EventArgs e)
        {
            string strMaxRecords = this.ddlMaxRecords.SelectedItem.Text;
            string strPage = this.dgData.CurrentPageIndex.ToString();
            string strPageSize = this.ddlPageSize.SelectedItem.Text;
            int iPageSize = int.Parse(strPageSize) * this.iC;
            string strPS = iPageSize.ToString();
            string strURL = this.cmdFunction.CommandName + "?db=" + this.strDB + "&table=" + this.strTable;
            strURL = strURL + "&filter=" + this.Filter();
            strURL = strURL + "&Sort=" + this.strSort;
            strURL = strURL + "&MaxRecords=" + strMaxRecords + "&PageSize=" + strPS;
            strURL = strURL + "&page=" + strPage;
            base.Response.Redirect(strURL);
        }

        /// <summary>
        /// A new query starts at the first page.
        /// </summary>
        private void cmdQuery_Click(object sender, EventArgs e)
        {
            this.dgData.CurrentPageIndex = 0;
            this.Query();
        }

        /// <summary>
        /// Standard list refresh: take the page size from the dropdown, leave edit mode, bind, hide
        /// every action control, then show only those that apply to this table and user.
        /// </summary>
        private void Query()
        {
            this.dgData.PageSize = int.Parse(this.ddlPageSize.SelectedItem.Text);
            this.dgData.EditItemIndex = -1;
            this.BuildDataGridData();
            this.HideListEditControls();
            this.ShowListControls();
        }

        /// <summary>
        /// Selects id plus the ticked columns aliased to their translated names, capped by the top
        /// count, limited by Where and ordered by strSort. Only rows on the current page are
        /// translated, since the others are not shown: page 2 with size 20 translates rows 40 to
        /// 59. zz_language is left untranslated so the dictionary itself can be edited.
        /// </summary>
        private void BuildDataGridData()
        {
            // Falls back to 100 when no cap is selected.
            string strMaxRecords = "100";
            if (this.ddlMaxRecords.SelectedIndex != -1)
            {
                strMaxRecords = this.ddlMaxRecords.SelectedItem.Text;
            }
            string strColumns = this.ColumnList0(true);
            string strFields = cStr.Merge("id as " + this.A("id"), strColumns, ",");
            string cmdText = "select top " + strMaxRecords + " " + strFields + " from " + this.strTable + " " + this.Where() + " " + this.strSort;
            DataTable table = this.oDB.DataTable(cmdText);
            int currentPageIndex = this.dgData.CurrentPageIndex;
            int pageSize = this.dgData.PageSize;
            int iStart = currentPageIndex * pageSize;
            int iEnd = (currentPageIndex + 1) * pageSize;
            if (this.strTable != "zz_language")
            {
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    // Only string columns carry translatable text, and empty values are left
                    // alone.
                    if (table.Columns[i].DataType.ToString() == "System.String")
                    {
                        for (int j = iStart; (j < iEnd) && (j < table.Rows.Count); j++)
                        {
                            if (table.Rows[j][i].ToString() != "")
                            {
                                table.Rows[j][i] = this.A(table.Rows[j][i].ToString());
                            }
                        }
                    }
                }
            }
            this.dgData.DataSource = table;
            this.dgData.DataBind();
        }

        /// <summary>
        /// Rebinds after deletes while keeping the user's page when it still exists. It binds at
        /// page 0 first so PageCount reflects the new row count, then clamps. If the user was on
        /// page 3 and pages 0 to 2 remain, it rebinds at page 2. Ending on page 0 needs no second
        /// bind.
        /// </summary>
        private void BuildDataGridData0()
        {
            int currentPageIndex = this.dgData.CurrentPageIndex;
            this.dgData.CurrentPageIndex = 0;
            this.BuildDataGridData();
            if (currentPageIndex > (this.dgData.PageCount - 1))
            {
                currentPageIndex = this.dgData.PageCount - 1;
            }
            if (currentPageIndex > 0)
            {
                this.dgData.CurrentPageIndex = currentPageIndex;
                this.BuildDataGridData();
            }
        }

        /// <summary>
        /// Returns a comma list of ticked columns in list order, converted from aliases back to
        /// names with N. With bAlias, each name whose alias differs becomes 'name as alias' with
        /// spaces in the alias replaced by underscores, so an alias 'Unit Price' gives 'price as
        /// Unit_Price'. While a row is being edited, file and ir are left out so the edited cells
        /// line up with this list.
        /// </summary>
        private string ColumnList0(bool bAlias)
        {
            string strColumns = "";
            foreach (ListItem item in this.clstVColumn.Items)
            {
                if (item.Selected)
                {
                    string strAlias = item.Text;
                    string strName = this.N(strAlias);
                    if (this.dgData.EditItemIndex != -1)
                    {
                        string[] strArray = new string[] { "file", "ir" };
                        if (Array.IndexOf(strArray, strName) != -1)
                        {
                            continue;
                        }
                    }
                    if (bAlias && (strAlias != strName))
                    {
                        strName = strName + " as " + strAlias.Replace(" ", "_");
                    }
                    strColumns = cStr.Merge(strColumns, strName, ",");
                }
            }
            return strColumns;
        }

        /// <summary>
        /// Builds the WHERE clause from the filter list plus strRFilter. Each entry is split at the
        /// two positions cCheck.Spaces returns: 'Name like abc' with positions 4 and 9 gives
        /// 'Name', 'like' and 'abc'. Column, formula and each comma-separated value are mapped back
        /// with N and quotes are doubled. An unknown column, or a value cCheck.Value rejects for
        /// the column's type, fails the request with 'invalid filter'.
        /// </summary>
        private string Where()
        {
            string strWhere = "";
            string strFilter = "";
            foreach (ListItem item in this.lstFilter.Items)
            {
                strFilter = item.Text;
                int[] iSpaces = cCheck.Spaces(strFilter, this.oLG);
                int p1 = iSpaces[0];
                int p2 = iSpaces[1];
                int length = strFilter.Length;
                string strColumn = strFilter.Substring(0, p1);
                string strFormula = strFilter.Substring(p1 + 1, p2 - p1 - 1);
                string strValue = strFilter.Substring(p2 + 1, (length - p2) - 1);
                strColumn = this.N(strColumn);
                strFormula = this.N(strFormula);
                string[] strArray = cStr.Split(strValue);
                strValue = "";
                for (int i = 0; i < strArray.Length; i++)
                {
                    strValue = cStr.Merge(strValue, this.N(strArray[i]));
                }
                strValue = strValue.Replace("'", "''");
                string strType = "System.String";
                if (this.oDB.IsExist(this.strTable, strColumn))
                {
                    strType = this.oDB.Type(this.strTable, strColumn);
                }
                if (!this.oDB.IsExist(this.strTable, strColumn) || !cCheck.Value(strFormula, strValue, strType))
                {
                    throw new Exception("invalid filter");
                }
                // like wraps the value in % and turns spaces into %, so 'red car' matches
                // '%red%car%'. prefix like becomes like 'v%'. Other strings are quoted, and dates
                // are put between # as Access SQL writes date literals.
                if (strFormula == "like")
                {
                    strValue = "'%" + strValue + "%'";
                    strValue = strValue.Replace(" ", "%");
                }
                else if (strFormula == "prefix like")
                {
                    strValue = "'" + strValue + "%'";
                    strFormula = "like";
                }
                else if (strType == "System.String")
                {
                    strValue = "'" + strValue + "'";
                }
                else if (strType == "System.DateTime")
                {
                    strValue = "#" + strValue + "#";
                }
                // For in, the already quoted value is split on commas: 'a,b' becomes ('a','b'),
                // #d1,d2# becomes (#d1#,#d2#), and numbers become (1,2).
                if (strFormula == "in")
                {
                    if (strType == "System.String")
                    {
                        strValue = strValue.Replace(",", "','");
                    }
                    else if (strType == "System.DateTime")
                    {
                        strValue = strValue.Replace(",", "#,#");
                    }
                    strValue = "(" + strValue + ")";
                }
                strFilter = " " + strColumn + " " + strFormula + " " + strValue;
                strWhere = cStr.Merge(strWhere, strFilter, " and ");
            }
            // The read predicate is always added, so even with no user filters every listing is
            // limited to readable rows.
            strWhere = cStr.Merge(strWhere, this.strRFilter, " and ");
            if (strWhere != "")
            {
                strWhere = " where " + strWhere;
            }
            return strWhere;
        }

        /// <summary>
        /// Joins the display text of the filter list with ' and ', the same format Initial splits
        /// when it arrives as a URL value.
        /// </summary>
        private string Filter()
        {
            string strFilter = "";
            foreach (ListItem item in this.lstFilter.Items)
            {
                strFilter = cStr.Merge(strFilter, item.Text, " and ");
            }
            return strFilter;
        }

        /// <summary>
        /// Runs for each grid row during binding. It hides the id cell while keeping its text for
        /// later lookups, and prepares edit rows with widths, value pickers and a multiline
        /// description. For normal rows it sets per-row action visibility and builds the file,
        /// execute, apply, refer and contact links, each with its own queries.
        /// </summary>
        protected void dgData_ItemDataBound(object sender, DataGridItemEventArgs e)
        {
            if (((e.Item.ItemType == ListItemType.Header) || (e.Item.ItemType == ListItemType.Item)) || ((e.Item.ItemType == ListItemType.AlternatingItem) || (e.Item.ItemType == ListItemType.EditItem)))
            {
                e.Item.Cells[iIDX].Visible = false;
            }
            if (e.Item.ItemType == ListItemType.EditItem)
            {
                // The bitmap at images\graphics.bmp provides a Graphics surface for MeasureString.
                // Each edit box is sized to its text in 10 pt Arial, with a minimum of 50 pixels,
                // so text measuring 32 pixels still gets 50.
                string strPath = this.Server.MapPath("images\\graphics.bmp");
                System.Drawing.Image image = System.Drawing.Image.FromFile(strPath);
                Graphics graphics = Graphics.FromImage(image);
                Font font = new Font("Arial", 10f);
                for (int i = iIDX; i < e.Item.Cells.Count; i++)
                {
                    TextBox box = (TextBox) e.Item.Cells[i].Controls[0];
                    int iWidth = (int) graphics.MeasureString(box.Text, font).Width;
                    if (iWidth < 50)
                    {
                        iWidth = 50;
                    }
                    box.Width = Unit.Pixel(iWidth);
                }
                // For each edited column j, a dropdown ddl<j> is added after the text box in cell
                // iIDX + 1 + j, with the same IDs InitDropDownList recreates on postback.
                // BuildValueList then shows either the dropdown or the text box.
                string[] strArray = cStr.Split(this.ColumnList0(false));
                for (int j = 0; j < strArray.Length; j++)
                {
                    string strColumn = strArray[j];
                    TextBox txtValue = (TextBox) e.Item.Cells[iIDX + 1 + j].Controls[0];
                    DropDownList child = new DropDownList {
                        ID = "ddl" + j.ToString()
                    };
                    this.Page.Controls[3].Controls.Add(child);
                    e.Item.Cells[iIDX + 1 + j].Controls.Add(child);
                    this.BuildValueList(strColumn, txtValue, child);
                    // description stores line breaks as <br>. In edit mode they become CR LF in a
                    // multiline box with at least 6 rows: 3 lines show 6 rows and 9 lines show 9.
                    // dgData_Update turns CR LF back into <br>.
                    if (strColumn == "description")
                    {
                        string text = txtValue.Text;
                        string[] arrLine = cStr.Split(text, "<br>");
                        txtValue.TextMode = TextBoxMode.MultiLine;
                        txtValue.Text = text.Replace("<br>", "\r\n");
                        txtValue.Rows = Math.Max(arrLine.Length, 6);
                        txtValue.Width = Unit.Pixel(600);
                    }
                }
            }
            if ((e.Item.ItemType == ListItemType.Item) || (e.Item.ItemType == ListItemType.AlternatingItem))
            {
                // The id is read from the hidden cell; it drives the per-row permission checks and
                // every link query below.
                string strID = e.Item.Cells[iIDX].Text;
                // The edit link and the file delete link follow the update right, and the delete
                // button follows the delete right. SelectedItemIDList later reads these
                // visibilities to decide which checked rows bulk update and bulk delete may touch.
                if (this.UpdateEnable(strID))
                {
                    e.Item.Cells[1].Controls[0].Visible = true;
                    e.Item.Cells[iFileX].Controls[5].Visible = true;
                }
                else
                {
                    e.Item.Cells[1].Controls[0].Visible = false;
                    e.Item.Cells[iFileX].Controls[5].Visible = false;
                }
                if (this.DeleteEnable(strID))
                {
                    e.Item.Cells[2].Controls[0].Visible = true;
                }
                else
                {
                    e.Item.Cells[2].Controls[0].Visible = false;
                }
                // The file cell template holds the dropdown, the open link and the delete link at
                // control indexes 1, 3 and 5. The file column holds a comma list of names; at most
                // the first 10 are offered, and with none the cell's controls are hidden.
                if (this.oDB.IsExist(this.strTable, "file"))
                {
                    DropDownList ddlFile = (DropDownList) e.Item.Cells[iFileX].Controls[1];
                    LinkButton lbOpen = (LinkButton) e.Item.Cells[iFileX].Controls[3];
                    LinkButton lbDelete = (LinkButton) e.Item.Cells[iFileX].Controls[5];
                    lbOpen.Text = this.A(lbOpen.Text);
                    lbDelete.Text = this.A(lbDelete.Text);
                    ddlFile.Items.Clear();
                    string strSQL = "select file from " + this.strTable + " where id=" + strID;
                    string strValue = this.oDB.ExecuteScalar(strSQL);
                    if (strValue != "")
                    {
                        string[] arrValue = cStr.Split(strValue);
                        for (int k = 0; (k < arrValue.Length) && (k < 10); k++)
                        {
                            ddlFile.Items.Add(arrValue[k]);
                        }
                    }
                    if (ddlFile.Items.Count == 0)
                    {
                        ddlFile.Visible = false;
                        lbOpen.Visible = false;
                        lbDelete.Visible = false;
                    }
                }
                // Only the application table gets an execute link, which carries the user,
                // database, table and row id.
                if (this.strTable == "application")
                {
                    HyperLink hlExecute = (HyperLink) e.Item.Cells[iExecuteX].Controls[1];
                    hlExecute.Text = this.A(hlExecute.Text);
                    string strURL = "fTableExecution.aspx?c=" + this.strC + "&e=" + this.strE + "&db=" + this.strDB + "&table=" + this.strTable + "&id=" + strID;
                    hlExecute.NavigateUrl = strURL;
                }
                // For each apply target, a link appears when some target row's ir equals
                // '<table>;<id>', meaning Apply produced it from this row; for table T and id 42
                // that is 'T;42'.
                Label label = (Label) e.Item.Cells[iApplyX].Controls[1];
                for (int m = 0; m < this.ddlRTable.Items.Count; m++)
                {
                    string strRTable = this.N(this.ddlRTable.Items[m].Text);
                    string strIR = this.strTable + ";" + strID;
                    string strSQL = "select id from " + strRTable + " where ir='" + strIR + "'";
                    string strValue = this.oDB.ExecuteScalar(strSQL);
                    if (strValue != "")
                    {
                        string strFilter = "ir " + this.A("=") + " " + strIR;
                        string strLink = "<a href='fTable.aspx?c=" + this.strC + "&e=" + this.strE + "&db=" + this.strDB + "&table=" + strRTable + "&filter=" + strFilter + "'>" + this.A(strRTable) + "</a>";
                        label.Text = cStr.Merge(label.Text, strLink, "<br>");
                    }
                }
                // The row's ir names its source as 'table;id'. The refer link opens that table
                // filtered to that id, and rows without ir hide the link.
                if (this.oDB.IsExist(this.strTable, "ir"))
                {
                    HyperLink hlRefer = (HyperLink) e.Item.Cells[iReferX].Controls[1];
                    hlRefer.Text = this.A(hlRefer.Text);
                    string strSQL = "select ir from " + this.strTable + " where id=" + strID;
                    string strValue = this.oDB.ExecuteScalar(strSQL);
                    if (strValue != "")
                    {
                        string[] arrValue = cStr.Split(strValue, ';');
                        string strIRTable = arrValue[0];
                        string strIRID = arrValue[1];
                        string strIRFilter = this.A("id") + " " + this.A("=") + " " + strIRID;
                        string strIRURL = "fTable.aspx?db=" + this.strDB + "&table=" + strIRTable + "&filter=" + strIRFilter;
                        hlRefer.NavigateUrl = strIRURL;
                    }
                    if (hlRefer.NavigateUrl == "")
                    {
                        hlRefer.Visible = false;
                    }
                }
                // Contact link: collects the owner values from c, cc and uc (skipping 'public')
                // and from e, ce and ue (skipping 'visitor'), then links to user_address filtered
                // on them when an address row matches.
                if ((((this.oDB.IsExist(this.strTable, "c") || this.oDB.IsExist(this.strTable, "e")) || (this.oDB.IsExist(this.strTable, "cc") || this.oDB.IsExist(this.strTable, "ce"))) || (this.oDB.IsExist(this.strTable, "uc") || this.oDB.IsExist(this.strTable, "ue"))))
                {
                    HyperLink hlContact = (HyperLink) e.Item.Cells[iContactX].Controls[1];
                    hlContact.Text = this.A(hlContact.Text);
                    string strCs = "";
                    string strEs = "";
                    if (this.oDB.IsExist(this.strTable, "c"))
                    {
                        string strSQL = "select  c from " + this.strTable + " where id=" + strID;
                        string strValue = this.oDB.ExecuteScalar(strSQL);
                        if ((strValue != "") && (strValue != "public"))
                        {
                            strCs = cStr.Merge(strCs, strValue);
                        }
                    }
                    if (this.oDB.IsExist(this.strTable, "cc"))
                    {
                        string strSQL = "select cc from " + this.strTable + " where id=" + strID;
                        string strValue = this.oDB.ExecuteScalar(strSQL);
                        if ((strValue != "") && (strValue != "public"))
                        {
                            strCs = cStr.Merge(strCs, strValue);
                        }
                    }
                    if (this.oDB.IsExist(this.strTable, "uc"))
                    {
                        string strSQL = "select uc from " + this.strTable + " where id=" + strID;
                        string strValue = this.oDB.ExecuteScalar(strSQL);
                        if ((strValue != "") && (strValue != "public"))
                        {
                            strCs = cStr.Merge(strCs, strValue);
                        }
                    }
                    if (this.oDB.IsExist(this.strTable, "e"))
                    {
                        string strSQL = "select  e from " + this.strTable + " where id=" + strID;
                        string strValue = this.oDB.ExecuteScalar(strSQL);
                        if ((strValue != "") && (strValue != "visitor"))
                        {
                            strEs = cStr.Merge(strEs, strValue);
                        }
                    }
                    if (this.oDB.IsExist(this.strTable, "ce"))
                    {
                        string strSQL = "select ce from " + this.strTable + " where id=" + strID;
                        string strValue = this.oDB.ExecuteScalar(strSQL);
                        if ((strValue != "") && (strValue != "visitor"))
                        {
                            strEs = cStr.Merge(strEs, strValue);
                        }
                    }
                    if (this.oDB.IsExist(this.strTable, "ue"))
                    {
                        string strSQL = "select ue from " + this.strTable + " where id=" + strID;
                        string strValue = this.oDB.ExecuteScalar(strSQL);
                        if ((strValue != "") && (strValue != "visitor"))
                        {
                            strEs = cStr.Merge(strEs, strValue);
                        }
                    }
                    string strWhere = "";
                    // Comma lists become quoted SQL lists, so X,Y becomes 'X','Y'.
                    string strCList = strCs.Replace(",", "','");
                    strCList = "'" + strCList + "'";
                    string strEList = strEs.Replace(",", "','");
                    strEList = "'" + strEList + "'";
                    if (strCList != "")
                    {
                        strWhere = cStr.Merge(strWhere, "c in (" + strCList + ")", " and ");
                    }
                    if (strEList != "")
                    {
                        strWhere = cStr.Merge(strWhere, "e in (" + strEList + ")", " and ");
                    }
                    if (strWhere != "")
                    {
                        string cmdText = "select id from user_address where " + strWhere;
                        string strId = this.oDB.ExecuteScalar(cmdText);
                        if (strId != "")
                        {
                            // The link filter uses the unquoted lists in display form, such as 'c
                            // in X,Y', which Where later parses.
                            string strContactFilter = "";
                            if (strCs != "")
                            {
                                strContactFilter = cStr.Merge(strContactFilter, "c in " + strCs, " and ");
                            }
                            if (strEs != "")
                            {
                                strContactFilter = cStr.Merge(strContactFilter, "e in " + strEs, " and ");
                            }
                            string strContactURL = "fTable.aspx?db=" + this.strDB + "&table=user_address&filter=" + strContactFilter;
                            hlContact.NavigateUrl = strContactURL;
                        }
                    }
                    if (hlContact.NavigateUrl == "")
                    {
                        hlContact.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Handles the file links in a row. Open redirects to file/&lt;table&gt;/&lt;name&gt;.
        /// Delete removes the selected file from disk if it exists, drops it from the list and
        /// writes the remaining names back as the row's comma list: a,b,c minus b stores a,c. When
        /// no files remain, the controls are hidden.
        /// </summary>
        protected void dgData_ItemCommand(object sender, DataGridCommandEventArgs e)
        {
            if (e.CommandName == "Open File")
            {
                DropDownList list = (DropDownList) e.Item.Cells[iFileX].Controls[1];
                if (list.SelectedIndex != -1)
                {
                    string strFile = list.SelectedItem.Text;
                    string strURL = "file/" + this.strTable + "/" + strFile;
                    base.Response.Redirect(strURL);
                }
            }
            else if (e.CommandName == "Delete File")
            {
                string strID = e.Item.Cells[iIDX].Text;
                DropDownList list = (DropDownList) e.Item.Cells[iFileX].Controls[1];
                LinkButton lbOpen = (LinkButton) e.Item.Cells[iFileX].Controls[3];
                LinkButton lbDelete = (LinkButton) e.Item.Cells[iFileX].Controls[5];
                if (list.SelectedIndex != -1)
                {
                    string strFile = list.SelectedItem.Text;
                    string path = this.Page.MapPath(@"file\" + this.strTable + @"\" + strFile);
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                    list.Items.RemoveAt(list.SelectedIndex);
                    string strFiles = "";
                    for (int i = 0; i < list.Items.Count; i++)
                    {
                        strFiles = cStr.Merge(strFiles, list.Items[i].Text, ",");
                    }
                    string strSQL = "update " + this.strTable + " set file='" + strFiles + "' where id=" + strID;
                    this.oDB.ExecuteNonQuery(strSQL);
                }
                if (list.Items.Count == 0)
                {
                    list.Visible = false;
                    lbOpen.Visible = false;
                    lbDelete.Visible = false;
                }
            }
        }

        /// <summary>
        /// Puts the clicked row in edit mode and shows only the edit column, so bulk actions are
        /// hidden while editing.
        /// </summary>
        protected void dgData_Edit(object sender, DataGridCommandEventArgs e)
        {
            this.dgData.EditItemIndex = e.Item.ItemIndex;
            this.BuildDataGridData();
            this.HideListEditControls();
            this.ShowEditControls();
        }

        /// <summary>
        /// Builds one UPDATE from the edit row. For each edited column i, cell iIDX + 1 + i holds
        /// the bound text box at Controls[0] and the added dropdown at Controls[1]. The value
        /// defaults to SQL null, and a visible dropdown selection wins over typed text. Strings and
        /// dates are mapped with N and quoted, while other types must pass cCheck.Value. The id
        /// must parse as a long, otherwise the update is refused.
        /// </summary>
        protected void dgData_Update(object sender, DataGridCommandEventArgs e)
        {
            string strSet = "";
            string strColumns = this.ColumnList0(false);
            if (strColumns != "")
            {
                string[] strArray = cStr.Split(strColumns);
                for (int i = 0; i < strArray.Length; i++)
                {
                    string name = strArray[i];
                    TextBox box = (TextBox) e.Item.Cells[iIDX + 1 + i].Controls[0];
                    DropDownList list = (DropDownList) e.Item.Cells[iIDX + 1 + i].Controls[1];
                    string strValue = "null";
                    if (box.Visible && (box.Text != ""))
                    {
                        strValue = box.Text;
                        // Typed text loses single quotes and CR LF becomes <br>, so "it's" on two
                        // lines with "ok" becomes its<br>ok.
                        strValue = strValue.Replace("'", "");
                        strValue = strValue.Replace("\r\n", "<br>");
                    }
                    if (list.Visible && (list.SelectedIndex != -1))
                    {
                        strValue = list.SelectedItem.Text;
                    }
                    string typeName = this.oDB.Type(this.strTable, name);
                    if ((typeName == "System.String") || (typeName == "System.DateTime"))
                    {
                        if (strValue != "null")
                        {
                            strValue = "'" + this.N(strValue) + "'";
                        }
                    }
                    else if (!cCheck.Value("=", strValue, typeName))
                    {
                        throw new Exception("invalid value");
                    }
                    strSet = cStr.Merge(strSet, name + "=" + strValue, ",");
                }
                TextBox txtID = (TextBox) e.Item.Cells[iIDX].Controls[0];
                string strID = txtID.Text;
                long lID;
                if (!long.TryParse(strID, out lID))
                {
                    throw new Exception("invalid id");
                }
                string cmdText = "update " + this.strTable + " set " + strSet + " where id=" + strID;
                this.oDB.ExecuteNonQuery(cmdText);
                // UpdateTrigger runs after the write, so the status, name filling and table rules
                // all see the new values.
                string strItem = "where id=" + strID;
                this.UpdateTrigger(strItem);
            }
            // Edit mode is left even when no columns are ticked and nothing was written.
            this.dgData.EditItemIndex = -1;
            this.BuildDataGridData();
            this.HideListEditControls();
            this.ShowListControls();
        }

        protected void dgData_Cancel(object sender, DataGridCommandEventArgs e)
        {
            this.dgData.EditItemIndex = -1;
            this.BuildDataGridData();
            this.HideListEditControls();
            this.ShowListControls();
        }

        /// <summary>
        /// Triggers run before the DELETE so they can still read the rows; the grid is then
        /// rebuilt, keeping the page when it still exists.
        /// </summary>
        protected void dgData_Delete(object sender, DataGridCommandEventArgs e)
        {
            string strID = e.Item.Cells[iIDX].Text;
            string strWhere = "where id=" + strID;
            this.DeleteTrigger(strWhere);
            string cmdText = "delete from " + this.strTable + " " + strWhere;
            this.oDB.ExecuteNonQuery(cmdText);
            this.BuildDataGridData0();
        }

        protected void dgData_PageIndexChanged(object sender, DataGridPageChangedEventArgs e)
        {
            this.dgData.CurrentPageIndex = e.NewPageIndex;
            this.dgData.EditItemIndex = -1;
            this.BuildDataGridData();
            this.HideListEditControls();
            this.ShowListControls();
        }

        /// <summary>
        /// Clicking a header sorts ascending; clicking the same header again while it is ascending
        /// switches to descending, so ' order by name asc' becomes ' order by name desc'. Any other
        /// previous sort gives ascending. The new clause is stored in lblSort for the next
        /// postback.
        /// </summary>
        protected void dgData_Sort(object sender, DataGridSortCommandEventArgs e)
        {
            string strName = this.N(e.SortExpression);
            string strPreSort = this.strSort;
            this.strSort = " order by " + strName + " asc";
            if (this.strSort == strPreSort)
            {
                this.strSort = " order by " + strName + " desc";
            }
            this.lblSort.Text = this.strSort;
            this.dgData.CurrentPageIndex = 0;
            this.dgData.EditItemIndex = -1;
            this.BuildDataGridData();
            this.HideListEditControls();
            this.ShowListControls();
        }

        /// <summary>
        /// Hides every list and action control; callers then show a subset through ShowListControls
        /// or ShowEditControls.
        /// </summary>
        private void HideListEditControls()
        {
            this.clstVColumn.Visible = false;
            this.dgData.Columns[0].Visible = false;
            this.dgData.Columns[1].Visible = false;
            this.dgData.Columns[2].Visible = false;
            this.dgData.Columns[iFileX].Visible = false;
            this.dgData.Columns[iExecuteX].Visible = false;
            this.dgData.Columns[iApplyX].Visible = false;
            this.dgData.Columns[iReferX].Visible = false;
            this.dgData.Columns[iContactX].Visible = false;
            this.ddlRTable.Visible = false;
            this.cmdApply.Visible = false;
            this.cmdInsert.Visible = false;
            this.ddlUColumn.Visible = false;
            this.txtUValue.Visible = false;
            this.ddlUValue.Visible = false;
            this.ddlUMode.Visible = false;
            this.cmdUpdate.Visible = false;
            this.cmdDelete.Visible = false;
            this.cmdCopy.Visible = false;
            this.iFile.Visible = false;
            this.cmdUpload.Visible = false;
            this.cmdSelectAll.Visible = false;
            this.cmdUnselectAll.Visible = false;
        }

        /// <summary>
        /// Shows only what the table and user support: file column and upload for tables with a
        /// file column, execute for application, apply column and target picker when targets exist,
        /// and refer for ir tables. Contact appears for tables with any owner column, insert and
        /// copy with insert rights, and bulk update only when an update column is selected, using
        /// the dropdown when it has a selection and the text box otherwise.
        /// </summary>
        private void ShowListControls()
        {
            this.clstVColumn.Visible = true;
            this.dgData.Columns[0].Visible = true;
            this.dgData.Columns[1].Visible = true;
            this.dgData.Columns[2].Visible = true;
            if (this.oDB.IsExist(this.strTable, "file"))
            {
                this.dgData.Columns[iFileX].Visible = true;
                this.iFile.Visible = true;
                this.cmdUpload.Visible = true;
            }
            if (this.strTable == "application")
            {
                this.dgData.Columns[iExecuteX].Visible = true;
            }
            if (this.ddlRTable.Items.Count > 0)
            {
                this.dgData.Columns[iApplyX].Visible = true;
            }
            if (this.oDB.IsExist(this.strTable, "ir"))
            {
                this.dgData.Columns[iReferX].Visible = true;
            }
            if ((((this.oDB.IsExist(this.strTable, "c") || this.oDB.IsExist(this.strTable, "e")) || (this.oDB.IsExist(this.strTable, "cc") || this.oDB.IsExist(this.strTable, "ce"))) || (this.oDB.IsExist(this.strTable, "uc") || this.oDB.IsExist(this.strTable, "ue"))))
            {
                this.dgData.Columns[iContactX].Visible = true;
            }
            if (this.InsertEnable())
            {
                this.cmdInsert.Visible = true;
                this.cmdCopy.Visible = true;
            }
            if (this.ddlUColumn.SelectedIndex != -1)
            {
                this.ddlUColumn.Visible = true;
                if (this.ddlUValue.SelectedIndex != -1)
                {
                    this.ddlUValue.Visible = true;
                }
                else
                {
                    this.txtUValue.Visible = true;
                }
                this.ddlUMode.Visible = true;
                this.cmdUpdate.Visible = true;
            }
            this.cmdDelete.Visible = true;
            if (this.ddlRTable.Items.Count > 0)
            {
                this.ddlRTable.Visible = true;
                this.cmdApply.Visible = true;
            }
            this.cmdSelectAll.Visible = true;
            this.cmdUnselectAll.Visible = true;
        }

        /// <summary>
        /// Only the edit command column is shown, which provides the Update and Cancel links.
        /// </summary>
        private void ShowEditControls()
        {
            this.dgData.Columns[1].Visible = true;
        }

        private bool InsertEnable()
        {
            return this.InsertEnable(this.strTable);
        }

        /// <summary>
        /// Returns true when an approved access rule for the given table grants 'insert' and
        /// matches the user's c and e and one of their departments, or has no department.
        /// Departments match parent prefixes the same way as in Filter.
        /// </summary>
        private bool InsertEnable(string strTable)
        {
            string strCD = "cd is null";
            string strSQL = "select d from user_group where s='approved' and c='" + this.strC + "' and e='" + this.strE + "'";
            foreach (DataRow row in this.oDB.DataTable(strSQL).Rows)
            {
                string strD = row[0].ToString();
                strCD = cStr.Merge(strCD, "cd='" + strD + "' or '" + strD + "' like cd+'-%'", " or ");
            }
            string strAccessSQL = "select id from access where s='approved' and ((cc is null or cc='" + this.strC + "') and (" + strCD + ") and (ce is null or ce='" + this.strE + "')) and tablename='" + strTable + "' and permission like '%insert%'";
            string strId = this.oDB.ExecuteScalar(strAccessSQL);
            return (strId != "");
        }

        /// <summary>
        /// Asks the database whether the row with this id satisfies strUFilter; called for each row
        /// from dgData_ItemDataBound.
        /// </summary>
        private bool UpdateEnable(string strID)
        {
            bool bEnable = true;
            string cmdText = "select id from " + this.strTable + " where id=" + strID + " and " + this.strUFilter;
            string strId = this.oDB.ExecuteScalar(cmdText);
            if (strId == "")
            {
                bEnable = false;
            }
            return bEnable;
        }

        /// <summary>
        /// Asks the database whether the row with this id satisfies strDFilter; called for each row
        /// from dgData_ItemDataBound.
        /// </summary>
        private bool DeleteEnable(string strID)
        {
            bool bEnable = true;
            string cmdText = "select id from " + this.strTable + " where id=" + strID + " and " + this.strDFilter;
            string strId = this.oDB.ExecuteScalar(cmdText);
            if (strId == "")
            {
                bEnable = false;
            }
            return bEnable;
        }

        /// <summary>
        /// Copies the checked rows into the chosen target table when the user may insert there,
        /// then opens the target filtered to the new rows.
        /// </summary>
        private void cmdApply_Click(object sender, EventArgs e)
        {
            string strID = this.SelectedItemIDList();
            if (strID != "")
            {
                string strItem = "where id in (" + strID + ")";
                string strRTable = this.N(this.ddlRTable.SelectedItem.Text);
                if (this.InsertEnable(strRTable))
                {
                    this.Apply(strRTable, strItem);
                    this.Open(strRTable);
                }
            }
        }

        /// <summary>
        /// Creates a row with id = max(id) + 1, so 42 when the largest id is 41. It stamps c and e
        /// with the current user if the table has both columns. It then replaces the filter list
        /// with 'id = 42' and opens that row, row 0 of page 0, in edit mode.
        /// </summary>
        private void cmdInsert_Click(object sender, EventArgs e)
        {
            string cmdText = "select max(ID) from " + this.strTable;
            int iID = this.oDB.ExecuteScalarI(cmdText);
            iID++;
            string strID = iID.ToString();
            string strColumns = "id";
            string strValues = strID;
            if (this.IsInclude(this.oDB.ColumnList(this.strTable), "c,e"))
            {
                strColumns = strColumns + ",c,e";
                strValues = strValues + ",'" + this.strC + "','" + this.strE + "'";
            }
            cmdText = "insert into " + this.strTable + "(" + strColumns + ") values(" + strValues + ")";
            this.oDB.ExecuteNonQuery(cmdText);
            this.InsertTriggerID(strID);
            this.lstFilter.Items.Clear();
            string strFilter = this.A("id") + " " + this.A("=") + " " + strID;
            this.lstFilter.Items.Add(strFilter);
            this.dgData.CurrentPageIndex = 0;
            this.dgData.EditItemIndex = 0;
            this.BuildDataGridData();
            this.HideListEditControls();
            this.ShowEditControls();
        }

        /// <summary>
        /// Sets one column to one value on every checked row whose edit link is visible, meaning
        /// its update right was confirmed during binding. Value handling matches dgData_Update, and
        /// the update triggers then run on the same rows.
        /// </summary>
        private void cmdUpdate_Click(object sender, EventArgs e)
        {
            if (this.ddlUColumn.SelectedIndex != -1)
            {
                string columnName = this.N(this.ddlUColumn.SelectedItem.Text);
                string strID = this.SelectedItemIDList("update");
                if (strID != "")
                {
                    string strWhere = "where id in (" + strID + ")";
                    string strValue = "null";
                    if (this.txtUValue.Visible && (this.txtUValue.Text != ""))
                    {
                        strValue = this.txtUValue.Text;
                        strValue = strValue.Replace("'", "");
                        strValue = strValue.Replace("\r\n", "<br>");
                    }
                    if (this.ddlUValue.Visible && (this.ddlUValue.SelectedIndex != -1))
                    {
                        strValue = this.ddlUValue.SelectedItem.Text;
                    }
                    string typeName = this.oDB.Type(this.strTable, columnName);
                    if ((typeName == "System.String") || (typeName == "System.DateTime"))
                    {
                        if (strValue != "null")
                        {
                            strValue = "'" + this.N(strValue) + "'";
                        }
                    }
                    else if (!cCheck.Value("=", strValue, typeName))
                    {
                        throw new Exception("invalid value");
                    }
                    string cmdText = "update " + this.strTable + " set " + columnName + "=" + strValue + " " + strWhere;
                    this.oDB.ExecuteNonQuery(cmdText);
                    this.UpdateTrigger(strWhere);
                    this.BuildDataGridData();
                }
            }
        }

        /// <summary>
        /// Deletes the checked rows whose delete button is visible, running the triggers first.
        /// </summary>
        private void cmdDelete_Click(object sender, EventArgs e)
        {
            string strID = this.SelectedItemIDList("delete");
            if (strID != "")
            {
                string strItem = "where id in (" + strID + ")";
                this.DeleteTrigger(strItem);
                string cmdText = "delete from " + this.strTable + " " + strItem;
                this.oDB.ExecuteNonQuery(cmdText);
                this.BuildDataGridData0();
            }
        }

        /// <summary>
        /// Duplicates checked rows with INSERT ... SELECT over the ticked columns. id is not in
        /// that list, and file and ir are never offered in it.
        /// </summary>
        private void cmdCopy_Click(object sender, EventArgs e)
        {
            string ids = this.SelectedItemIDList();
            if (ids != "")
            {
                string strColumns = this.ColumnList0(false);
                string cmdText = "insert into " + this.strTable + "(" + strColumns + ") select " + strColumns + " from " + this.strTable + " where id in (" + ids + ")";
                this.oDB.ExecuteNonQuery(cmdText);
                this.BuildDataGridData();
            }
        }

        /// <summary>
        /// Saves the upload under file\&lt;table&gt; and adds its name to the file list of each
        /// checked row the user may update. A file already on disk with that name is kept and only
        /// linked. The SELECT skips rows already listing the name as the only, first, middle or
        /// last entry; 'a.pdf' plus an upload 'b.pdf' becomes 'a.pdf,b.pdf'.
        /// </summary>
        private void cmdUpload_Click(object sender, EventArgs e)
        {
            string strIDs = this.SelectedItemIDList("update");
            if (strIDs != "")
            {
                string path = this.Page.MapPath(@"file\" + this.strTable);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                string postedFile = this.iFile.PostedFile.FileName;
                if (postedFile != "")
                {
                    string strFileName = cCheck.FileName(postedFile);
                    string strFile = strFileName.Replace("'", "");
                    string strFilePath = path + @"\" + strFile;
                    if (!File.Exists(strFilePath))
                    {
                        this.iFile.PostedFile.SaveAs(strFilePath);
                    }
                    string cmdText = "select id,file from " + this.strTable + " where id in (" + strIDs + ") and (file is null or not (file='" + strFile + "' or file like '" + strFile + ",%' or file like '%," + strFile + ",%' or file like '%," + strFile + "'))";
                    foreach (DataRow row in this.oDB.DataTable(cmdText).Rows)
                    {
                        string strID = row[0].ToString();
                        string strFiles = row[1].ToString();
                        strFiles = cStr.Merge(strFiles, strFile, ",");
                        cmdText = "update " + this.strTable + " set file='" + strFiles + "' where id=" + strID;
                        this.oDB.ExecuteNonQuery(cmdText);
                    }
                    this.BuildDataGridData();
                }
            }
        }

        /// <summary>
        /// The checkbox is control 1 of cell 0 in the row template.
        /// </summary>
        private void cmdSelectAll_Click(object sender, EventArgs e)
        {
            foreach (DataGridItem item in this.dgData.Items)
            {
                CheckBox box = (CheckBox) item.Cells[0].Controls[1];
                box.Checked = true;
            }
        }

        private void cmdUnselectAll_Click(object sender, EventArgs e)
        {
            foreach (DataGridItem item in this.dgData.Items)
            {
                CheckBox box = (CheckBox) item.Cells[0].Controls[1];
                box.Checked = false;
            }
        }

        /// <summary>
        /// For each zz_table_apply mapping for this table (or every table) and the target, inserts
        /// target rows selected from the source rows, with %c% and %e% in the value list replaced
        /// by the current user. ir is filled with '&lt;table&gt;;'+cstr(id) so each copy points
        /// back to its source, giving 'T;7' for id 7. An optional mapping filter is ANDed to the id
        /// condition, and UpdateName then fills the target's name columns.
        /// </summary>
        private void Apply(string strRTable, string strWhere)
        {
            foreach (DataRow row in this.oDB.DataTable("select columnlist,valuelist,filter from zz_table_apply where (tablename='" + this.strTable + "' or tablename is null) and rtablename='" + strRTable + "'").Rows)
            {
                string columnlist = row[0].ToString();
                string strValueList = row[1].ToString();
                string strFilter = row[2].ToString();
                strValueList = strValueList.Replace("%c%", this.strC);
                strValueList = strValueList.Replace("%e%", this.strE);
                columnlist = columnlist + ",ir";
                strValueList = strValueList + ",'" + this.strTable + ";'+cstr(id)";
                string cmdText = "insert into " + strRTable + "(" + columnlist + ") select " + strValueList + " from " + this.strTable + " " + strWhere;
                if (strFilter != "")
                {
                    cmdText = cmdText + " and " + strFilter;
                }
                this.oDB.ExecuteNonQuery(cmdText);
            }
            this.UpdateName(strRTable);
        }

        /// <summary>
        /// Redirects to the target table filtered on the ir values of the checked rows, using the
        /// translated 'ir' and 'in'; ids 3 and 5 give a filter on T;3 and T;5.
        /// </summary>
        private void Open(string strRTable)
        {
            string strIDs = this.SelectedItemIDList();
            if (strIDs != "")
            {
                string strIRs = "";
                string[] strArray = cStr.Split(strIDs);
                for (int i = 0; i < strArray.Length; i++)
                {
                    strIRs = cStr.Merge(strIRs, this.strTable + ";" + strArray[i]);
                }
                string strFilter = this.A("ir") + " " + this.A("in") + " " + strIRs + "";
                string strURL = "fTable.aspx?db=" + this.strDB + "&table=" + strRTable + "&filter=" + strFilter;
                base.Response.Redirect(strURL);
            }
        }

        private string SelectedItemIDList()
        {
            return this.SelectedItemIDList("");
        }

        /// <summary>
        /// Returns the ids of checked rows as a comma list such as '3,7,9', or an empty string when
        /// none are checked. With 'update' or 'delete', rows whose edit link or delete button was
        /// hidden during binding are skipped, so bulk actions respect per-row rights. An empty type
        /// takes every checked row.
        /// </summary>
        private string SelectedItemIDList(string strType)
        {
            string strIDs = "";
            foreach (DataGridItem item in this.dgData.Items)
            {
                CheckBox box = (CheckBox) item.Cells[0].Controls[1];
                LinkButton lbEdit = (LinkButton) item.Cells[1].Controls[0];
                LinkButton lbDelete = (LinkButton) item.Cells[2].Controls[0];
                if ((strType == "update") && !lbEdit.Visible)
                {
                    continue;
                }
                if ((strType == "delete") && !lbDelete.Visible)
                {
                    continue;
                }
                if (box.Checked)
                {
                    string strID = item.Cells[iIDX].Text;
                    if (strIDs == "")
                    {
                        strIDs = strIDs + strID;
                    }
                    else
                    {
                        strIDs = strIDs + "," + strID;
                    }
                }
            }
            return strIDs;
        }

        /// <summary>
        /// The login page receives the database, table and current filter so it can return to the
        /// same view.
        /// </summary>
        private void lbLoginRegister_Click(object sender, EventArgs e)
        {
            string strURL = "fLogin.aspx?db=" + this.strDB + "&table=" + this.strTable + "&filter=" + this.Filter();
            base.Response.Redirect(strURL);
        }

        /// <summary>
        /// The cookies are expired by sending them dated one day back, then the page reloads with
        /// the same filter as the anonymous user.
        /// </summary>
        private void lbExit_Click(object sender, EventArgs e)
        {
            base.Response.Cookies["db"].Expires = DateTime.Now.AddDays(-1.0);
            base.Response.Cookies["c"].Expires = DateTime.Now.AddDays(-1.0);
            base.Response.Cookies["e"].Expires = DateTime.Now.AddDays(-1.0);
            string strURL = "fTable.aspx?db=" + this.strDB + "&table=" + this.strTable + "&filter=" + this.Filter();
            base.Response.Redirect(strURL);
        }

        private void InsertTrigger(string strWhere)
        {
            foreach (DataRow row in this.oDB.DataTable("select id from " + this.strTable + " " + strWhere).Rows)
            {
                string strID = row[0].ToString();
                this.InsertTriggerID(strID);
            }
        }

        /// <summary>
        /// Status is reset first using the rights predicate, then empty name columns are filled,
        /// then each affected row runs its table rules.
        /// </summary>
        private void UpdateTrigger(string strWhere)
        {
            this.UpdateStatus(strWhere);
            this.UpdateName(this.strTable);
            foreach (DataRow row in this.oDB.DataTable("select id from " + this.strTable + " " + strWhere).Rows)
            {
                string strID = row[0].ToString();
                this.UpdateTriggerID(strID);
            }
        }

        private void DeleteTrigger(string strWhere)
        {
            foreach (DataRow row in this.oDB.DataTable("select id from " + this.strTable + " " + strWhere).Rows)
            {
                string strID = row[0].ToString();
                this.DeleteTriggerID(strID);
            }
        }

        private void InsertTriggerID(string strID)
        {
        }

        /// <summary>
        /// ValidateReservation runs for every table but does nothing unless zz_table_book lists
        /// this table; the other rules run only for their own table names.
        /// </summary>
        private void UpdateTriggerID(string strID)
        {
            this.ValidateReservation(strID);
            if (this.strTable == "leave_record")
            {
                this.UpdateTriggerID_Leave_Record(strID);
            }
            if (this.strTable == "store_in")
            {
                this.UpdateTriggerID_Store_In(strID);
            }
            if (this.strTable == "store_out")
            {
                this.UpdateTriggerID_Store_Out(strID);
            }
        }

        private void DeleteTriggerID(string strID)
        {
        }

        /// <summary>
        /// For tables with a status column s, the rows just written that no longer satisfy
        /// strUFilter are set to 'pending'. strWhere begins with 'where', so the extra condition is
        /// appended with 'and'.
        /// </summary>
        private void UpdateStatus(string strWhere)
        {
            if (this.oDB.IsExist(this.strTable, "s"))
            {
                string cmdText = "update " + this.strTable + " set s='pending' " + strWhere + " and not (" + this.strUFilter + ")";
                this.oDB.ExecuteNonQuery(cmdText);
            }
        }

        /// <summary>
        /// Fills a value column from a lookup table. For each zz_table_name mapping it takes one
        /// key whose value column is empty, reads the matching value from the related table, and
        /// writes it into every row with that key. Each call handles one such key per mapping.
        /// </summary>
        private void UpdateName(string strTable)
        {
            string cmdText = "select columnkey,columnvalue,rtablename,rcolumnkey,rcolumnvalue from zz_table_name where tablename='" + strTable + "'";
            foreach (DataRow row in this.oDB.DataTable(cmdText).Rows)
            {
                string strColumnKey = row[0].ToString();
                string strColumnValue = row[1].ToString();
                string strRTable = row[2].ToString();
                string strRColumnKey = row[3].ToString();
                string strRColumnValue = row[4].ToString();
                cmdText = "select distinct " + strColumnKey + " from " + strTable + " where " + strColumnValue + " is null";
                string strKey = this.oDB.ExecuteScalar(cmdText);
                if (strKey != "")
                {
                    cmdText = "select " + strRColumnValue + " from " + strRTable + " where " + strRColumnKey + "='" + strKey + "'";
                    string strValue = this.oDB.ExecuteScalar(cmdText);
                    if (strValue != "")
                    {
                        cmdText = "update " + strTable + " set " + strColumnValue + "='" + strValue + "' where " + strColumnKey + "='" + strKey + "'";
                        this.oDB.ExecuteNonQuery(cmdText);
                    }
                }
            }
        }

        /// <summary>
        /// Marks a booking 'unapproved' with description 'conflict' when another row that is not
        /// unapproved, for the same resource, overlaps it in time. The resource code joins the
        /// columns listed in zz_table_book with commas, with nulls as empty, so columns room,seat
        /// give room+','+seat.
        /// </summary>
        private void ValidateReservation(string strID)
        {
            string cmdText = "select columnname,bcolumnname,ecolumnname from zz_table_book where rtablename='" + this.strTable + "'";
            DataTable table = this.oDB.DataTable(cmdText);
            if (table.Rows.Count > 0)
            {
                string strColumns = table.Rows[0][0].ToString();
                string strBColumn = table.Rows[0][1].ToString();
                string strEColumn = table.Rows[0][2].ToString();
                string strCode = "";
                string[] strArray = cStr.Split(strColumns);
                for (int i = 0; i < strArray.Length; i++)
                {
                    strCode = cStr.Merge(strCode, "iif(" + strArray[i] + " is null,''," + strArray[i] + ")", "+','+");
                }
                cmdText = "select " + strCode + "," + strBColumn + "," + strEColumn + " from " + this.strTable + " where id=" + strID;
                table = this.oDB.DataTable(cmdText);
                if (table.Rows.Count > 0)
                {
                    string newCode = table.Rows[0][0].ToString();
                    string strBDate = table.Rows[0][1].ToString();
                    string strEDate = table.Rows[0][2].ToString();
                    // The stored begin and end come back as text and are turned back into dates
                    // with cdate.
                    strBDate = "cdate('" + strBDate + "')";
                    strEDate = "cdate('" + strEDate + "')";
                    // Overlap is tested in minutes in three ways: an existing begin strictly
                    // inside the new range, an existing end strictly inside it, or an existing
                    // range covering it. An existing 9:00-11:00 against a new 10:00-12:00
                    // conflicts, because 11:00 lies inside. An existing 12:00-13:00 only touches
                    // 12:00 and does not.
                    cmdText = "select id from " + this.strTable + " where id<>" + strID + " and " + strCode + "='" + newCode + "' and ((datediff('n'," + strBColumn + "," + strBDate + ")<0 and datediff('n'," + strBColumn + "," + strEDate + ")>0) or (datediff('n'," + strEColumn + "," + strBDate + ")<0 and datediff('n'," + strEColumn + "," + strEDate + ")>0) or (datediff('n'," + strBColumn + "," + strBDate + ")>=0 and datediff('n'," + strEColumn + "," + strEDate + ")<=0)) and s<>'unapproved'";
                    string strId = this.oDB.ExecuteScalar(cmdText);
                    if (strId != "")
                    {
                        cmdText = "update " + this.strTable + " set s='unapproved',description='conflict' where id=" + strID;
                        this.oDB.ExecuteNonQuery(cmdText);
                    }
                }
            }
        }

        /// <summary>
        /// Checks a pending leave request against the employee's rules and, on failure, marks it
        /// 'unapproved' with 'overflow'. Requested hours are inclusive days times daily hours, so 3
        /// to 5 March at 8 hours is 24.
        /// </summary>
        private void UpdateTriggerID_Leave_Record(string strID)
        {
            if (this.strTable == "leave_record")
            {
                string cmdText = "select c,e,leave,year(bdate),(datediff('d',bdate,edate)+1)*hours from leave_record where id=" + strID + " and s='pending'";
                DataTable table = this.oDB.DataTable(cmdText);
                if (table.Rows.Count != 0)
                {
                    string strLC = table.Rows[0][0].ToString();
                    string strLE = table.Rows[0][1].ToString();
                    string strLeave = table.Rows[0][2].ToString();
                    string strYear = table.Rows[0][3].ToString();
                    string strHours = table.Rows[0][4].ToString();
                    cmdText = "select hours,annual,either from leave_specification where s='approved' and c='" + strLC + "' and leave='" + strLeave + "'";
                    table = this.oDB.DataTable(cmdText);
                    if (table.Rows.Count != 0)
                    {
                        bool bAllow;
                        string strHoursFormula = table.Rows[0][0].ToString();
                        string strAnnual = table.Rows[0][1].ToString();
                        string strEither = table.Rows[0][2].ToString();
                        // Annual types allow one record that is not unapproved per employee, type
                        // and year. 'either' names a type whose record in the same year blocks
                        // this one.
                        if (strAnnual == "y")
                        {
                            string strSQLAnnual = "select id from leave_record where id<>" + strID + " and c='" + strLC + "' and e='" + strLE + "' and leave='" + strLeave + "' and year(bdate)=" + strYear + " and s<>'unapproved'";
                            string strAnnualId = this.oDB.ExecuteScalar(strSQLAnnual);
                            if (strAnnualId != "")
                            {
                                bAllow = false;
                            }
                            else
                            {
                                bAllow = true;
                            }
                        }
                        else
                        {
                            bAllow = true;
                        }
                        if (bAllow && (strEither != ""))
                        {
                            string strSQLEither = "select id from leave_record where id<>" + strID + " and c='" + strLC + "' and e='" + strLE + "' and leave='" + strEither + "' and year(bdate)=" + strYear + " and s<>'unapproved'";
                            string strEitherId = this.oDB.ExecuteScalar(strSQLEither);
                            if (strEitherId != "")
                            {
                                bAllow = false;
                            }
                            else
                            {
                                bAllow = true;
                            }
                        }
                        if (bAllow)
                        {
                            // Service years are the months since bdate in user_profession divided
                            // by 12, or 0 without a record. They replace %years% in the
                            // entitlement formula, which is run as its own SELECT.
                            string strSQLHours = "select datediff('m',bdate,date())/12 from user_profession where s='approved' and c='" + strLC + "' and e='" + strLE + "'";
                            string strYears = this.oDB.ExecuteScalar(strSQLHours);
                            if (strYears == "")
                            {
                                strYears = "0";
                            }
                            strSQLHours = "select " + strHoursFormula.Replace("%years%", strYears);
                            double dEntitled = this.oDB.ExecuteScalarD(strSQLHours);
                            strSQLHours = "select sum(hours) from leave_adjustment where s='approved' and c='" + strLC + "' and e='" + strLE + "' and leave='" + strLeave + "' and year(ddate)=" + strYear;
                            double dAdjusted = this.oDB.ExecuteScalarD(strSQLHours);
                            strSQLHours = "select sum((datediff('d',bdate,edate)+1)*hours) from leave where s='approved' and c='" + strLC + "' and e='" + strLE + "' and leave='" + strLeave + "' and year(bdate)=" + strYear;
                            double dUsed = this.oDB.ExecuteScalarD(strSQLHours);
                            double dRequested = double.Parse(strHours);
                            // The request is rejected when it exceeds entitlement plus adjustments
                            // minus the approved hours already in leave: 80 + 8 - 60 = 28 allows
                            // 24 but not 32.
                            if (dRequested > ((dEntitled + dAdjusted) - dUsed))
                            {
                                bAllow = false;
                            }
                        }
                        if (!bAllow)
                        {
                            cmdText = "update leave_record set s='unapproved',description='overflow' where id=" + strID;
                            this.oDB.ExecuteNonQuery(cmdText);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Posts an approved, not yet stored receipt to stock. A new store and code pair gets a
        /// fresh stock row. Otherwise the quantity is added and the price becomes the weighted
        /// average rounded to 4 places: 10 at 5 plus 30 at 7 gives 40 at (50 + 210) / 40 = 6.5, and
        /// a total of 0 gives price 0. instore is then set to 'y', so later updates of the same
        /// receipt do not post it again.
        /// </summary>
        private void UpdateTriggerID_Store_In(string strID)
        {
            string cmdText = "select store,code,product,quantity,price,ddate from store_in where s='approved' and instore='n' and id=" + strID;
            DataTable table = this.oDB.DataTable(cmdText);
            if (table.Rows.Count > 0)
            {
                string strStore = table.Rows[0][0].ToString();
                string strCode = table.Rows[0][1].ToString();
                string strProduct = table.Rows[0][2].ToString();
                string strQuantity = table.Rows[0][3].ToString();
                string strPrice = table.Rows[0][4].ToString();
                string strDate = table.Rows[0][5].ToString();
                cmdText = "select id from store_stock where s='approved' and store='" + strStore + "' and code='" + strCode + "'";
                string strId = this.oDB.ExecuteScalar(cmdText);
                if (strId == "")
                {
                    cmdText = "insert into store_stock(s,c,e,store,code,product,quantity,price,ddate) values('approved','" + this.strC + "','" + this.strE + "','" + strStore + "','" + strCode + "','" + strProduct + "'," + strQuantity + "," + strPrice + ",'" + strDate + "')";
                    this.oDB.ExecuteNonQuery(cmdText);
                }
                else
                {
                    cmdText = "select id,quantity,price from store_stock where s='approved' and store='" + strStore + "' and code='" + strCode + "'";
                    table = this.oDB.DataTable(cmdText);
                    if (table.Rows.Count > 0)
                    {
                        string strStockId = table.Rows[0][0].ToString();
                        string strStockQuantity = table.Rows[0][1].ToString();
                        string strStockPrice = table.Rows[0][2].ToString();
                        double dQuantity = double.Parse(strQuantity);
                        double dPrice = double.Parse(strPrice);
                        double dStockQuantity = double.Parse(strStockQuantity);
                        double dStockPrice = double.Parse(strStockPrice);
                        double dTotal = dQuantity + dStockQuantity;
                        double dAverage = 0.0;
                        if (dTotal != 0.0)
                        {
                            dAverage = ((dQuantity * dPrice) + (dStockQuantity * dStockPrice)) / dTotal;
                            dAverage = Math.Round(dAverage, 4);
                        }
                        string strTotal = dTotal.ToString();
                        string strAverage = dAverage.ToString();
                        cmdText = "update store_stock set quantity=" + strTotal + ",price=" + strAverage + ",ddate='" + strDate + "' where id=" + strStockId;
                        this.oDB.ExecuteNonQuery(cmdText);
                    }
                }
                cmdText = "update store_in set instore='y' where id=" + strID;
                this.oDB.ExecuteNonQuery(cmdText);
            }
        }

        /// <summary>
        /// Takes an approved issue with positive quantity and cost still 0 out of stock. With no
        /// stock row, or too little stock (stock 40, issue 50 leaves -10), the issue is marked
        /// 'unapproved'. Otherwise stock drops, 40 - 15 = 25, and cost records the stock price;
        /// when that price is non-zero the cost=0 condition excludes the issue from later runs.
        /// </summary>
        private void UpdateTriggerID_Store_Out(string strID)
        {
            string cmdText = "select store,code,product,quantity from store_out where s='approved' and quantity>0 and cost=0 and id=" + strID;
            DataTable table = this.oDB.DataTable(cmdText);
            if (table.Rows.Count > 0)
            {
                string strStore = table.Rows[0][0].ToString();
                string strCode = table.Rows[0][1].ToString();
                string strProduct = table.Rows[0][2].ToString();
                string strQuantity = table.Rows[0][3].ToString();
                cmdText = "select id,quantity,price from store_stock where s='approved' and store='" + strStore + "' and code='" + strCode + "'";
                table = this.oDB.DataTable(cmdText);
                if (table.Rows.Count == 0)
                {
                    cmdText = "update store_out set s='unapproved' where id=" + strID;
                    this.oDB.ExecuteNonQuery(cmdText);
                }
                else
                {
                    string strStockId = table.Rows[0][0].ToString();
                    string strStockQuantity = table.Rows[0][1].ToString();
                    string strPrice = table.Rows[0][2].ToString();
                    double dQuantity = double.Parse(strQuantity);
                    double dStockQuantity = double.Parse(strStockQuantity);
                    double dRest = dStockQuantity - dQuantity;
                    if (dRest >= 0.0)
                    {
                        string strRest = dRest.ToString();
                        cmdText = "update store_stock set quantity=" + strRest + " where id=" + strStockId;
                        this.oDB.ExecuteNonQuery(cmdText);
                        cmdText = "update store_out set cost=" + strPrice + " where id=" + strID;
                        this.oDB.ExecuteNonQuery(cmdText);
                    }
                    else
                    {
                        cmdText = "update store_out set s='unapproved' where id=" + strID;
                        this.oDB.ExecuteNonQuery(cmdText);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when every item of strB occurs in strA: 'id,c,e,name' includes 'c,e', and
        /// any missing item makes the result false.
        /// </summary>
        private bool IsInclude(string strA, string strB)
        {
            bool bInclude = true;
            string[] arrA = cStr.Split(strA);
            string[] arrB = cStr.Split(strB);
            for (int i = 0; i < arrB.Length; i++)
            {
                if (Array.IndexOf(arrA, arrB[i]) == -1)
                {
                    bInclude = false;
                }
            }
            return bInclude;
        }

        /// <summary>
        /// Writes a script that opens strURL in a new window, only for browsers that report
        /// JavaScript support.
        /// </summary>
        private void OpenWindow(string strURL)
        {
            if (this.Page.Request.Browser.JavaScript)
            {
                string strJS = "<script language='JavaScript'>wpointer=window.open('" + strURL + "','','toolbar=1,location=0,directories=0,status=1,menubar=1,scrollbars=1,resizable=1');wpointer.focus();</script>";
                this.Page.Response.Write(strJS);
            }
        }

        /// <summary>
        /// Display alias of a name, taken from the dictionary loaded in InitDB.
        /// </summary>
        private string A(string strName)
        {
            return this.oLG.Alias(strName);
        }

        /// <summary>
        /// Reverse of A: the name behind a display alias, applied before any alias goes into SQL.
        /// </summary>
        private string N(string strAlias)
        {
            return this.oLG.Name(strAlias);
        }
    }
}
