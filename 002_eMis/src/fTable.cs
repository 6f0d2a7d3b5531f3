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
        private static int iFileX = 3;
        private static int iExecuteX = 4;
        private static int iApplyX = 5;
        private static int iReferX = 6;
        private static int iContactX = 7;
        private static int iIDX = 8;
        private int iC = 1;
        private cDB oDB = new cDB();
        private cLanguage oLG = new cLanguage();
        private string strDB;
        private string strC;
        private string strE;
        private string strTable;
        private string strSort;
        private string strRFilter;
        private string strUFilter;
        private string strDFilter;

        private void Page_Load(object sender, EventArgs e)
        {
            if (base.Request["db"] != null)
            {
                this.strDB = cCheck.Name(base.Request["db"]);
            }
            else
            {
                this.strDB = "eb111";
            }
            if (((base.Request.Cookies["db"] != null) && (base.Request.Cookies["c"] != null)) && ((base.Request.Cookies["e"] != null) && (base.Request.Cookies["db"].Value == this.strDB)))
            {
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
            if (!base.IsPostBack)
            {
                this.Initial();
            }
            else
            {
                this.InitDB();
                this.InitFilter();
                this.InitDropDownList();
                this.strSort = this.lblSort.Text;
            }
        }

        private void Page_Unload(object sender, EventArgs e)
        {
            this.oDB.CloseDatabase();
        }

        private void Initial()
        {
            this.InitDB();
            this.InitPage();
            this.InitFilter();
            string str = "select description from zz_table where tablename='" + this.strTable + "'";
            string str2 = this.oDB.ExecuteScalar(str);
            this.liTitle.Text = this.A(this.strDB) + "-" + this.A(this.strTable) + "-" + str2;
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
            EditCommandColumn column = (EditCommandColumn) this.dgData.Columns[1];
            column.EditText = this.A(column.EditText);
            column.UpdateText = this.A(column.UpdateText);
            column.CancelText = this.A(column.CancelText);
            ButtonColumn column2 = (ButtonColumn) this.dgData.Columns[2];
            column2.Text = this.A(column2.Text);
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
            string strExpr = base.Request["filter"];
            if ((strExpr != null) && (strExpr != ""))
            {
                string[] strArray = cStr.Split(strExpr, " and ");
                for (int i = 0; i < strArray.Length; i++)
                {
                    this.lstFilter.Items.Add(strArray[i]);
                }
            }
            if (base.Request["Sort"] != null)
            {
                this.strSort = cCheck.Sort(base.Request["Sort"]);
            }
            else
            {
                this.strSort = " order by id desc";
            }
            this.lblSort.Text = this.strSort;
            this.lblSort.Visible = false;
            if (base.Request["page"] != null)
            {
                this.dgData.CurrentPageIndex = int.Parse(base.Request["page"]);
            }
            this.Query();
        }

        private void InitDB()
        {
            string str = this.Page.MapPath("") + @"\database\" + this.strDB + ".mdb";
            string strConnection = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + str + @";User ID=Admin;Password=;";
            this.oDB.ConnectDatabase(strConnection);
            this.oLG.Dictionary = this.oDB.BuildDictionary(this.oDB.Parameter("language"));
        }

        private void InitPage()
        {
            for (int i = 0; i < this.Controls.Count; i++)
            {
                string str = this.Controls[i].ToString();
                int index = str.LastIndexOf(".") + 1;
                int num4 = str.Length;
                str = str.Substring(index, num4 - index);
                if (str == "Literal")
                {
                    Literal literal = (Literal) this.Controls[i];
                    literal.Text = this.A(literal.Text);
                }
                if (this.Controls[i].HasControls())
                {
                    for (int j = 0; j < this.Controls[i].Controls.Count; j++)
                    {
                        str = this.Controls[i].Controls[j].ToString();
                        index = str.LastIndexOf(".") + 1;
                        num4 = str.Length;
                        str = str.Substring(index, num4 - index);
                        string[] array = new string[] { "Label", "Button", "LinkButton", "RadioButton", "CheckBox", "TextBox", "HyperLink", "ListBox", "DropDownList", "CheckBoxList", "RadioButtonList", "DataGrid" };
                        if (Array.IndexOf(array, str) != -1)
                        {
                            WebControl control = (WebControl) this.Controls[i].Controls[j];
                            control.Font.Size = FontUnit.XSmall;
                            if (str == "Label")
                            {
                                Label label = (Label) this.Controls[i].Controls[j];
                                label.Text = this.A(label.Text);
                            }
                            else if (str == "Button")
                            {
                                Button button = (Button) this.Controls[i].Controls[j];
                                button.Text = this.A(button.Text);
                            }
                            else if (str == "LinkButton")
                            {
                                LinkButton button2 = (LinkButton) this.Controls[i].Controls[j];
                                button2.Text = this.A(button2.Text);
                            }
                            else if (str == "RadioButton")
                            {
                                RadioButton button3 = (RadioButton) this.Controls[i].Controls[j];
                                button3.Text = this.A(button3.Text);
                            }
                            else if (str == "CheckBox")
                            {
                                CheckBox box = (CheckBox) this.Controls[i].Controls[j];
                                box.Text = this.A(box.Text);
                            }
                            else if (str == "TextBox")
                            {
                                TextBox box2 = (TextBox) this.Controls[i].Controls[j];
                                box2.Text = this.A(box2.Text);
                            }
                            else if (str == "HyperLink")
                            {
                                HyperLink link = (HyperLink) this.Controls[i].Controls[j];
                                link.Text = this.A(link.Text);
                            }
                        }
                    }
                }
            }
        }

        private void InitDropDownList()
        {
            if (this.dgData.EditItemIndex != -1)
            {
                string expression = this.ColumnList0(false);
                string[] strArray = cStr.Split(expression);
                for (int i = 0; i < strArray.Length; i++)
                {
                    DropDownList child = new DropDownList {
                        ID = "ddl" + i.ToString()
                    };
                    this.Page.Controls[3].Controls.Add(child);
                    this.dgData.Items[this.dgData.EditItemIndex].Cells[iIDX + 1 + i].Controls.Add(child);
                }
            }
        }

        private void InitFilter()
        {
            this.strRFilter = this.Filter("read", "a,c,d,e,cc,cd,ce,uc,ud,ue");
            this.strUFilter = this.Filter("update", "a,c,d,e,cc,cd,ce,uc,ud,ue");
            this.strDFilter = this.Filter("delete", "a,c,d,e,cc,cd,ce,uc,ud,ue");
            string str = "select filter from zz_table_update where tablename='" + this.strTable + "'";
            string expr = this.oDB.ExecuteScalar(str);
            if ((expr != "") && this.oDB.IsExist(this.strTable, "s"))
            {
                this.strUFilter = "((s<>'approved' and " + this.strUFilter + ") or (s='approved' and " + this.Filter("update", expr) + "))";
                this.strDFilter = "((s<>'approved' and " + this.strDFilter + ") or (s='approved' and " + this.Filter("delete", expr) + "))";
            }
        }

        private string Filter(string strPermission, string strType)
        {
            string str = "";
            string str2 = "";
            string str3 = "cd is null";
            string str4 = "select d,sd from user_group where s='approved' and c='" + this.strC + "' and e='" + this.strE + "'";
            foreach (DataRow row in this.oDB.DataTable(str4).Rows)
            {
                string str6 = row[0].ToString();
                string str7 = row[1].ToString();
                str = cStr.Merge(str, str6);
                str2 = cStr.Merge(str2, str7);
                str3 = cStr.Merge(str3, "cd='" + str6 + "' or '" + str6 + "' like cd+'-%'", " or ");
            }
            if (cCheck.Superuser(this.strC, this.strE))
            {
                return "1>0";
            }
            string str8 = "1<0";
            str4 = "select distinct c,d,e from access where s='approved'";
            str4 = str4 + " and ((cc is null or cc='" + this.strC + "') and (" + str3 + ") and (ce is null or ce='" + this.strE + "'))";
            str4 = str4 + " and tablename='" + this.strTable + "'";
            str4 = str4 + " and permission like '%" + strPermission + "%'";
            foreach (DataRow row2 in this.oDB.DataTable(str4).Rows)
            {
                string str9 = row2[0].ToString();
                string str10 = row2[1].ToString();
                string str11 = row2[2].ToString();
                if (str9 == "%c%")
                {
                    str9 = this.strC;
                }
                if (str10 == "%d%")
                {
                    if (str == "")
                    {
                        continue;
                    }
                    str10 = str;
                }
                if (str10 == "%sd%")
                {
                    if (str2 == "")
                    {
                        continue;
                    }
                    str10 = str2;
                }
                if (str11 == "%e%")
                {
                    str11 = this.strE;
                }
                string str12 = "";
                string str13 = "";
                string str14 = "";
                string str15 = "";
                string[] strArray = cStr.Split(strType);
                if (((str9 == "") && (str10 == "")) && (str11 == ""))
                {
                    str12 = "1>0";
                }
                else if (((str9 != "") && (str10 == "")) && (str11 == ""))
                {
                    if ((Array.IndexOf(strArray, "c") != -1) && this.oDB.IsExist(this.strTable, "c"))
                    {
                        str13 = "  c='" + str9 + "'";
                    }
                    if ((Array.IndexOf(strArray, "cc") != -1) && this.oDB.IsExist(this.strTable, "cc"))
                    {
                        str14 = " cc='" + str9 + "'";
                    }
                    if ((Array.IndexOf(strArray, "uc") != -1) && this.oDB.IsExist(this.strTable, "uc"))
                    {
                        str15 = " uc='" + str9 + "'";
                    }
                }
                else if ((str9 != "") && (str10 != ""))
                {
                    string str16 = "";
                    string[] strArray2 = cStr.Split(str10);
                    for (int i = 0; i < strArray2.Length; i++)
                    {
                        str16 = cStr.Merge(str16, "d='" + strArray2[i] + "' or d like '" + strArray2[i] + "-%'", " or ");
                    }
                    if ((Array.IndexOf(strArray, "d") != -1) && this.oDB.IsExist(this.strTable, "e"))
                    {
                        str13 = "  c='" + str9 + "' and  e in (select e from user_group where s='approved' and (" + str16 + "))";
                    }
                    if ((Array.IndexOf(strArray, "cd") != -1) && this.oDB.IsExist(this.strTable, "ce"))
                    {
                        str14 = " cc='" + str9 + "' and ce in (select e from user_group where s='approved' and (" + str16 + "))";
                    }
                    if ((Array.IndexOf(strArray, "ud") != -1) && this.oDB.IsExist(this.strTable, "ue"))
                    {
                        str15 = " uc='" + str9 + "' and ue in (select e from user_group where s='approved' and (" + str16 + "))";
                    }
                }
                else if ((str9 != "") && (str11 != ""))
                {
                    if ((Array.IndexOf(strArray, "e") != -1) && this.oDB.IsExist(this.strTable, "e"))
                    {
                        str13 = "  c='" + str9 + "' and  e='" + str11 + "'";
                    }
                    if ((Array.IndexOf(strArray, "ce") != -1) && this.oDB.IsExist(this.strTable, "ce"))
                    {
                        str14 = " cc='" + str9 + "' and ce='" + str11 + "'";
                    }
                    if ((Array.IndexOf(strArray, "ue") != -1) && this.oDB.IsExist(this.strTable, "ue"))
                    {
                        str15 = " uc='" + str9 + "' and ue='" + str11 + "'";
                    }
                }
                if (str12 != "")
                {
                    str8 = cStr.Merge(str8, "(" + str12 + ")", " or ");
                }
                if (str13 != "")
                {
                    str8 = cStr.Merge(str8, "(" + str13 + ")", " or ");
                }
                if (str14 != "")
                {
                    str8 = cStr.Merge(str8, "(" + str14 + ")", " or ");
                }
                if (str15 != "")
                {
                    str8 = cStr.Merge(str8, "(" + str15 + ")", " or ");
                }
            }
            return ("(" + str8 + ")");
        }

        private void BuildColumnList()
        {
            this.clstVColumn.Items.Clear();
            this.ddlFColumn.Items.Clear();
            this.ddlUColumn.Items.Clear();
            string cmdText = "select * from " + this.strTable + " where id=0";
            DataTable table = this.oDB.DataTable(cmdText);
            foreach (DataColumn column in table.Columns)
            {
                string str4 = column.ColumnName.ToString();
                string str5 = this.A(str4);
                string[] strArray = new string[] { "id", "file", "ir" };
                if (Array.IndexOf(strArray, str4) == -1)
                {
                    this.clstVColumn.Items.Add(str5);
                }
                strArray = new string[] { "id", "ir" };
                if (Array.IndexOf(strArray, str4) == -1)
                {
                    this.ddlFColumn.Items.Add(str5);
                }
                strArray = new string[] { "id", "file", "ir" };
                if (Array.IndexOf(strArray, str4) == -1)
                {
                    this.ddlUColumn.Items.Add(str5);
                }
            }
            string[] strArray2 = new string[] { this.A("cc"), this.A("ce"), this.A("uc"), this.A("ue") };
            for (int i = 0; i < this.clstVColumn.Items.Count; i++)
            {
                if (Array.IndexOf(strArray2, this.clstVColumn.Items[i].Text) == -1)
                {
                    this.clstVColumn.Items[i].Selected = true;
                }
            }
        }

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

        private void BuildMaxRecordList()
        {
            this.ddlMaxRecords.Items.Clear();
            this.ddlMaxRecords.Items.Add("100");
            this.ddlMaxRecords.Items.Add("500");
            this.ddlMaxRecords.Items.Add("1000");
            this.ddlMaxRecords.Items.Add("5000");
            if (base.Request["MaxRecords"] != null)
            {
                string str = base.Request["MaxRecords"];
                ListItem item = this.ddlMaxRecords.Items.FindByValue(str);
                if (item != null)
                {
                    item.Selected = true;
                }
            }
        }

        private void BuildPageSizeList()
        {
            this.ddlPageSize.Items.Clear();
            int[] numArray = new int[] { 10, 20, 50, 100 };
            for (int i = 0; i < numArray.Length; i++)
            {
                numArray[i] /= this.iC;
                string str = numArray[i].ToString();
                this.ddlPageSize.Items.Add(str);
            }
            if (base.Request["PageSize"] != null)
            {
                string str2 = base.Request["PageSize"];
                int num3 = int.Parse(str2) / this.iC;
                string str3 = num3.ToString();
                ListItem item = this.ddlPageSize.Items.FindByValue(str3);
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

        private void BuildDataGridClass()
        {
            string str = this.ddlMaxRecords.SelectedItem.Text;
            string str2 = this.ddlPageSize.SelectedItem.Text;
            int num = int.Parse(str2) * this.iC;
            string str3 = num.ToString();
            string cmdText = "select columnname from zz_table_class where tablename='" + this.strTable + "'";
            string str5 = this.oDB.ExecuteScalar(cmdText);
            if (str5 != "")
            {
                cmdText = string.Concat(new object[] { "select distinct ", str5, " from ", this.strTable, " where ", str5, " is not null and ", str5, "<>''" });
                DataTable table = this.oDB.DataTable(cmdText);
                if (table.Rows.Count > 0)
                {
                    int num2 = 10;
                    DataTable table2 = new DataTable();
                    for (int i = 0; i < num2; i++)
                    {
                        table2.Columns.Add("", Type.GetType("System.String"));
                    }
                    for (int j = 0; j <= (table.Rows.Count / num2); j++)
                    {
                        table2.Rows.Add(table2.NewRow());
                    }
                    for (int k = 0; k < table.Rows.Count; k++)
                    {
                        string str7 = table.Rows[k][0].ToString();
                        string str8 = this.A(str5) + " " + this.A("=") + " " + str7;
                        string str9 = string.Concat(new object[] { "<a href='fTable.aspx?db=", this.strDB, "&table=", this.strTable, "&filter=", str8, "&MaxRecords=", str, "&PageSize=", str3, "' target='center'>", str7, "</a>" });
                        table2.Rows[k / num2][k - ((k / num2) * num2)] = str9;
                    }
                    this.dgClass.DataSource = table2;
                    this.dgClass.DataBind();
                }
            }
        }

        private void BuildSummaryButton()
        {
            this.cmdSummary.Visible = false;
            string str = "select id from zz_table_sum where tablename='" + this.strTable + "' and columnsum is not null and columngroup is not null";
            if (this.oDB.ExecuteScalar(str) != "")
            {
                this.cmdSummary.Visible = true;
            }
        }

        private void BuildFunctionButton()
        {
            this.cmdFunction.Visible = false;
            string[] strArray = new string[] { "zz_table_file", "zz_table_book", "zz_table_survey", "zz_table_link", "zz_table_tree" };
            string[] strArray2 = new string[] { "fTableFile.aspx", "fTableBook.aspx", "fTableSurveyQuestion.aspx", "fTableLink.aspx", "fTableTree.aspx" };
            for (int i = 0; i < strArray.Length; i++)
            {
                string cmdText = "select id from " + strArray[i] + " where tablename='" + this.strTable + "'";
                string str2 = this.oDB.ExecuteScalar(cmdText);
                if (str2 != "")
                {
                    this.cmdFunction.Text = this.A(this.strTable);
                    this.cmdFunction.CommandName = strArray2[i];
                    this.cmdFunction.Visible = true;
                    break;
                }
            }
        }

        private void BuildApplyList()
        {
            this.ddlRTable.Items.Clear();
            string cmdText = "select distinct rtablename from zz_table_apply where tablename='" + this.strTable + "' or tablename is null";
            foreach (DataRow row in this.oDB.DataTable(cmdText).Rows)
            {
                string str2 = row[0].ToString();
                if (str2 != "")
                {
                    this.ddlRTable.Items.Add(this.A(str2));
                }
            }
        }

        private void BuildValueList(string strColumn, TextBox txtValue, DropDownList ddlValue)
        {
            ddlValue.Items.Clear();
            string cmdText = "select values from zz_table_value where (tablename is null or tablename='" + this.strTable + "') and columnname='" + strColumn + "'";
            string expr = this.oDB.ExecuteScalar(cmdText);
            if (expr != "")
            {
                if (expr.IndexOf("select") != -1)
                {
                    foreach (DataRow row in this.oDB.DataTable(expr).Rows)
                    {
                        string str3 = row[0].ToString();
                        ddlValue.Items.Add(this.A(str3));
                    }
                }
                else
                {
                    string[] strArray = cStr.Split(expr);
                    for (int i = 0; i < strArray.Length; i++)
                    {
                        ddlValue.Items.Add(this.A(strArray[i]));
                    }
                }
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

        private void BuildValueList(DropDownList ddlColumn, TextBox txtValue, DropDownList ddlValue, DropDownList ddlMode)
        {
            if (ddlColumn.SelectedIndex != -1)
            {
                string strColumn = this.N(ddlColumn.SelectedItem.Text);
                string str2 = this.N(ddlMode.SelectedItem.Text);
                if (str2 == "select")
                {
                    ddlValue.Items.Clear();
                    string cmdText = "select distinct top 1000 " + strColumn + " from " + this.strTable + this.Where();
                    foreach (DataRow row in this.oDB.DataTable(cmdText).Rows)
                    {
                        string str4 = row[0].ToString();
                        ddlValue.Items.Add(this.A(str4));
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

        private void cmdAddFilter_Click(object sender, EventArgs e)
        {
            string str = this.ddlFColumn.SelectedItem.Text;
            string str2 = this.ddlFormula.SelectedItem.Text;
            string str3 = "";
            if (this.txtFValue.Visible && (this.txtFValue.Text != ""))
            {
                str3 = this.txtFValue.Text;
            }
            if (this.ddlFValue.Visible && (this.ddlFValue.SelectedIndex != -1))
            {
                str3 = this.ddlFValue.SelectedItem.Text;
            }
            if (str3 != "")
            {
                string str4 = str + " " + str2 + " " + str3;
                this.lstFilter.Items.Add(str4);
            }
        }

        private void cmdDeleteFilter_Click(object sender, EventArgs e)
        {
            if (this.lstFilter.SelectedIndex != -1)
            {
                this.lstFilter.Items.RemoveAt(this.lstFilter.SelectedIndex);
            }
        }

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

        private void cmdSummary_Click(object sender, EventArgs e)
        {
            string str = this.ddlMaxRecords.SelectedItem.Text;
            string str2 = this.ddlPageSize.SelectedItem.Text;
            int num = int.Parse(str2) * this.iC;
            string str3 = num.ToString();
            string str4 = "fTableSum.aspx?db=" + this.strDB + "&table=" + this.strTable;
            str4 = str4 + "&filter=" + this.Filter();
            str4 = str4 + "&Sort=" + this.strSort;
            str4 = str4 + "&MaxRecords=" + str + "&PageSize=" + str3;
            base.Response.Redirect(str4);
        }

        private void cmdFunction_Click(object sender, EventArgs e)
        {
            string str = this.ddlMaxRecords.SelectedItem.Text;
            string str2 = this.dgData.CurrentPageIndex.ToString();
            string str3 = this.ddlPageSize.SelectedItem.Text;
            int num = int.Parse(str3) * this.iC;
            string str4 = num.ToString();
            string str5 = this.cmdFunction.CommandName + "?db=" + this.strDB + "&table=" + this.strTable;
            str5 = str5 + "&filter=" + this.Filter();
            str5 = str5 + "&Sort=" + this.strSort;
            str5 = str5 + "&MaxRecords=" + str + "&PageSize=" + str4;
            str5 = str5 + "&page=" + str2;
            base.Response.Redirect(str5);
        }

        private void cmdQuery_Click(object sender, EventArgs e)
        {
            this.dgData.CurrentPageIndex = 0;
            this.Query();
        }

        private void Query()
        {
            this.dgData.PageSize = int.Parse(this.ddlPageSize.SelectedItem.Text);
            this.dgData.EditItemIndex = -1;
            this.BuildDataGridData();
            this.HideListEditControls();
            this.ShowListControls();
        }

        private void BuildDataGridData()
        {
            string str = "100";
            if (this.ddlMaxRecords.SelectedIndex != -1)
            {
                str = this.ddlMaxRecords.SelectedItem.Text;
            }
            string expression = this.ColumnList0(true);
            string str3 = cStr.Merge("id as " + this.A("id"), expression, ",");
            string cmdText = "select top " + str + " " + str3 + " from " + this.strTable + " " + this.Where() + " " + this.strSort;
            DataTable table = this.oDB.DataTable(cmdText);
            int currentPageIndex = this.dgData.CurrentPageIndex;
            int pageSize = this.dgData.PageSize;
            int num3 = currentPageIndex * pageSize;
            int num4 = (currentPageIndex + 1) * pageSize;
            if (this.strTable != "zz_language")
            {
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    if (table.Columns[i].DataType.ToString() == "System.String")
                    {
                        for (int j = num3; (j < num4) && (j < table.Rows.Count); j++)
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

        private string ColumnList0(bool bAlias)
        {
            string str = "";
            foreach (ListItem item in this.clstVColumn.Items)
            {
                if (item.Selected)
                {
                    string str2 = item.Text;
                    string strName = this.N(str2);
                    if (this.dgData.EditItemIndex != -1)
                    {
                        string[] strArray = new string[] { "file", "ir" };
                        if (Array.IndexOf(strArray, strName) != -1)
                        {
                            continue;
                        }
                    }
                    if (bAlias && (str2 != strName))
                    {
                        strName = strName + " as " + str2.Replace(" ", "_");
                    }
                    str = cStr.Merge(str, strName, ",");
                }
            }
            return str;
        }

        private string Where()
        {
            string str = "";
            string str2 = "";
            foreach (ListItem item in this.lstFilter.Items)
            {
                str2 = item.Text;
                int[] numArray = cCheck.Spaces(str2, this.oLG);
                int index = numArray[0];
                int num2 = numArray[1];
                int length = str2.Length;
                string strColumn = str2.Substring(0, index);
                string str4 = str2.Substring(index + 1, num2 - index - 1);
                string str5 = str2.Substring(num2 + 1, (length - num2) - 1);
                strColumn = this.N(strColumn);
                str4 = this.N(str4);
                string[] strArray = cStr.Split(str5);
                str5 = "";
                for (int i = 0; i < strArray.Length; i++)
                {
                    str5 = cStr.Merge(str5, this.N(strArray[i]));
                }
                str5 = str5.Replace("'", "''");
                string str6 = "System.String";
                if (this.oDB.IsExist(this.strTable, strColumn))
                {
                    str6 = this.oDB.Type(this.strTable, strColumn);
                }
                if (!this.oDB.IsExist(this.strTable, strColumn) || !cCheck.Value(str4, str5, str6))
                {
                    throw new Exception("invalid filter");
                }
                if (str4 == "like")
                {
                    str5 = "'%" + str5 + "%'";
                    str5 = str5.Replace(" ", "%");
                }
                else if (str4 == "prefix like")
                {
                    str5 = "'" + str5 + "%'";
                    str4 = "like";
                }
                else if (str6 == "System.String")
                {
                    str5 = "'" + str5 + "'";
                }
                else if (str6 == "System.DateTime")
                {
                    str5 = "#" + str5 + "#";
                }
                if (str4 == "in")
                {
                    if (str6 == "System.String")
                    {
                        str5 = str5.Replace(",", "','");
                    }
                    else if (str6 == "System.DateTime")
                    {
                        str5 = str5.Replace(",", "#,#");
                    }
                    str5 = "(" + str5 + ")";
                }
                str2 = " " + strColumn + " " + str4 + " " + str5;
                str = cStr.Merge(str, str2, " and ");
            }
            str = cStr.Merge(str, this.strRFilter, " and ");
            if (str != "")
            {
                str = " where " + str;
            }
            return str;
        }

        private string Filter()
        {
            string str = "";
            foreach (ListItem item in this.lstFilter.Items)
            {
                str = cStr.Merge(str, item.Text, " and ");
            }
            return str;
        }

        protected void dgData_ItemDataBound(object sender, DataGridItemEventArgs e)
        {
            string str4;
            LinkButton button;
            LinkButton button2;
            string str5;
            string str6;
            string[] strArray2;
            Label label;
            string str7;
            string str8;
            HyperLink link;
            HyperLink link2;
            if (((e.Item.ItemType == ListItemType.Header) || (e.Item.ItemType == ListItemType.Item)) || ((e.Item.ItemType == ListItemType.AlternatingItem) || (e.Item.ItemType == ListItemType.EditItem)))
            {
                e.Item.Cells[iIDX].Visible = false;
            }
            if (e.Item.ItemType == ListItemType.EditItem)
            {
                string str = this.Server.MapPath("images\\graphics.bmp");
                System.Drawing.Image image = System.Drawing.Image.FromFile(str);
                Graphics graphics = Graphics.FromImage(image);
                Font font = new Font("Arial", 10f);
                for (int i = iIDX; i < e.Item.Cells.Count; i++)
                {
                    TextBox box = (TextBox) e.Item.Cells[i].Controls[0];
                    int num2 = (int) graphics.MeasureString(box.Text, font).Width;
                    if (num2 < 50)
                    {
                        num2 = 50;
                    }
                    box.Width = Unit.Pixel(num2);
                }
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
                    if (strColumn == "description")
                    {
                        string text = txtValue.Text;
                        string[] strArray3 = cStr.Split(text, "<br>");
                        txtValue.TextMode = TextBoxMode.MultiLine;
                        txtValue.Text = text.Replace("<br>", "\r\n");
                        txtValue.Rows = Math.Max(strArray3.Length, 6);
                        txtValue.Width = Unit.Pixel(600);
                    }
                }
            }
            if ((e.Item.ItemType == ListItemType.Item) || (e.Item.ItemType == ListItemType.AlternatingItem))
            {
                string strID = e.Item.Cells[iIDX].Text;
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
                if (this.oDB.IsExist(this.strTable, "file"))
                {
                    DropDownList list3 = (DropDownList) e.Item.Cells[iFileX].Controls[1];
                    button = (LinkButton) e.Item.Cells[iFileX].Controls[3];
                    button2 = (LinkButton) e.Item.Cells[iFileX].Controls[5];
                    button.Text = this.A(button.Text);
                    button2.Text = this.A(button2.Text);
                    list3.Items.Clear();
                    str5 = "select file from " + this.strTable + " where id=" + strID;
                    str6 = this.oDB.ExecuteScalar(str5);
                    if (str6 != "")
                    {
                        strArray2 = cStr.Split(str6);
                        for (int k = 0; (k < strArray2.Length) && (k < 10); k++)
                        {
                            list3.Items.Add(strArray2[k]);
                        }
                    }
                    if (list3.Items.Count == 0)
                    {
                        list3.Visible = false;
                        button.Visible = false;
                        button2.Visible = false;
                    }
                }
                if (this.strTable == "application")
                {
                    link = (HyperLink) e.Item.Cells[iExecuteX].Controls[1];
                    link.Text = this.A(link.Text);
                    string str9 = "fTableExecution.aspx?c=" + this.strC + "&e=" + this.strE + "&db=" + this.strDB + "&table=" + this.strTable + "&id=" + strID;
                    link.NavigateUrl = str9;
                }
                label = (Label) e.Item.Cells[iApplyX].Controls[1];
                for (int m = 0; m < this.ddlRTable.Items.Count; m++)
                {
                    string str10 = this.N(this.ddlRTable.Items[m].Text);
                    string str11 = this.strTable + ";" + strID;
                    str5 = "select id from " + str10 + " where ir='" + str11 + "'";
                    str6 = this.oDB.ExecuteScalar(str5);
                    if (str6 != "")
                    {
                        str7 = "ir " + this.A("=") + " " + str11;
                        str8 = string.Concat(new object[] { "<a href='fTable.aspx?c=", this.strC, "&e=", this.strE, "&db=", this.strDB, "&table=", str10, "&filter=", str7, "'>", this.A(str10), "</a>" });
                        label.Text = cStr.Merge(label.Text, str8, "<br>");
                    }
                }
                if (this.oDB.IsExist(this.strTable, "ir"))
                {
                    link2 = (HyperLink) e.Item.Cells[iReferX].Controls[1];
                    link2.Text = this.A(link2.Text);
                    str5 = "select ir from " + this.strTable + " where id=" + strID;
                    str6 = this.oDB.ExecuteScalar(str5);
                    if (str6 != "")
                    {
                        strArray2 = cStr.Split(str6, ';');
                        str7 = strArray2[0];
                        string str12 = strArray2[1];
                        str8 = this.A("id") + " " + this.A("=") + " " + str12;
                        string str13 = "fTable.aspx?db=" + this.strDB + "&table=" + str7 + "&filter=" + str8;
                        link2.NavigateUrl = str13;
                    }
                    if (link2.NavigateUrl == "")
                    {
                        link2.Visible = false;
                    }
                }
                if ((((this.oDB.IsExist(this.strTable, "c") || this.oDB.IsExist(this.strTable, "e")) || (this.oDB.IsExist(this.strTable, "cc") || this.oDB.IsExist(this.strTable, "ce"))) || (this.oDB.IsExist(this.strTable, "uc") || this.oDB.IsExist(this.strTable, "ue"))))
                {
                    HyperLink link3 = (HyperLink) e.Item.Cells[iContactX].Controls[1];
                    link3.Text = this.A(link3.Text);
                    string str14 = "";
                    string str15 = "";
                    if (this.oDB.IsExist(this.strTable, "c"))
                    {
                        string str16 = "select  c from " + this.strTable + " where id=" + strID;
                        string str17 = this.oDB.ExecuteScalar(str16);
                        if ((str17 != "") && (str17 != "public"))
                        {
                            str14 = cStr.Merge(str14, str17);
                        }
                    }
                    if (this.oDB.IsExist(this.strTable, "cc"))
                    {
                        string str18 = "select cc from " + this.strTable + " where id=" + strID;
                        string str19 = this.oDB.ExecuteScalar(str18);
                        if ((str19 != "") && (str19 != "public"))
                        {
                            str14 = cStr.Merge(str14, str19);
                        }
                    }
                    if (this.oDB.IsExist(this.strTable, "uc"))
                    {
                        string str20 = "select uc from " + this.strTable + " where id=" + strID;
                        string str21 = this.oDB.ExecuteScalar(str20);
                        if ((str21 != "") && (str21 != "public"))
                        {
                            str14 = cStr.Merge(str14, str21);
                        }
                    }
                    if (this.oDB.IsExist(this.strTable, "e"))
                    {
                        string str22 = "select  e from " + this.strTable + " where id=" + strID;
                        string str23 = this.oDB.ExecuteScalar(str22);
                        if ((str23 != "") && (str23 != "visitor"))
                        {
                            str15 = cStr.Merge(str15, str23);
                        }
                    }
                    if (this.oDB.IsExist(this.strTable, "ce"))
                    {
                        string str24 = "select ce from " + this.strTable + " where id=" + strID;
                        string str25 = this.oDB.ExecuteScalar(str24);
                        if ((str25 != "") && (str25 != "visitor"))
                        {
                            str15 = cStr.Merge(str15, str25);
                        }
                    }
                    if (this.oDB.IsExist(this.strTable, "ue"))
                    {
                        string str26 = "select ue from " + this.strTable + " where id=" + strID;
                        string str27 = this.oDB.ExecuteScalar(str26);
                        if ((str27 != "") && (str27 != "visitor"))
                        {
                            str15 = cStr.Merge(str15, str27);
                        }
                    }
                    string str28 = "";
                    str4 = str14.Replace(",", "','");
                    str4 = "'" + str4 + "'";
                    string str29 = str15.Replace(",", "','");
                    str29 = "'" + str29 + "'";
                    if (str4 != "")
                    {
                        str28 = cStr.Merge(str28, "c in (" + str4 + ")", " and ");
                    }
                    if (str29 != "")
                    {
                        str28 = cStr.Merge(str28, "e in (" + str29 + ")", " and ");
                    }
                    if (str28 != "")
                    {
                        string cmdText = "select id from user_address where " + str28;
                        string str31 = this.oDB.ExecuteScalar(cmdText);
                        if (str31 != "")
                        {
                            string str32 = "";
                            if (str14 != "")
                            {
                                str32 = cStr.Merge(str32, "c in " + str14, " and ");
                            }
                            if (str15 != "")
                            {
                                str32 = cStr.Merge(str32, "e in " + str15, " and ");
                            }
                            string str33 = "fTable.aspx?db=" + this.strDB + "&table=user_address&filter=" + str32;
                            link3.NavigateUrl = str33;
                        }
                    }
                    if (link3.NavigateUrl == "")
                    {
                        link3.Visible = false;
                    }
                }
            }
        }

        protected void dgData_ItemCommand(object sender, DataGridCommandEventArgs e)
        {
            if (e.CommandName == "Open File")
            {
                DropDownList list = (DropDownList) e.Item.Cells[iFileX].Controls[1];
                if (list.SelectedIndex != -1)
                {
                    string str = list.SelectedItem.Text;
                    string str2 = "file/" + this.strTable + "/" + str;
                    base.Response.Redirect(str2);
                }
            }
            else if (e.CommandName == "Delete File")
            {
                string str3 = e.Item.Cells[iIDX].Text;
                DropDownList list2 = (DropDownList) e.Item.Cells[iFileX].Controls[1];
                LinkButton button = (LinkButton) e.Item.Cells[iFileX].Controls[3];
                LinkButton button2 = (LinkButton) e.Item.Cells[iFileX].Controls[5];
                if (list2.SelectedIndex != -1)
                {
                    string str4 = list2.SelectedItem.Text;
                    string path = this.Page.MapPath(@"file\" + this.strTable + @"\" + str4);
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                    list2.Items.RemoveAt(list2.SelectedIndex);
                    string str6 = "";
                    for (int i = 0; i < list2.Items.Count; i++)
                    {
                        str6 = cStr.Merge(str6, list2.Items[i].Text, ",");
                    }
                    string str7 = "update " + this.strTable + " set file='" + str6 + "' where id=" + str3;
                    this.oDB.ExecuteNonQuery(str7);
                }
                if (list2.Items.Count == 0)
                {
                    list2.Visible = false;
                    button.Visible = false;
                    button2.Visible = false;
                }
            }
        }

        protected void dgData_Edit(object sender, DataGridCommandEventArgs e)
        {
            this.dgData.EditItemIndex = e.Item.ItemIndex;
            this.BuildDataGridData();
            this.HideListEditControls();
            this.ShowEditControls();
        }

        protected void dgData_Update(object sender, DataGridCommandEventArgs e)
        {
            string str = "";
            string expression = this.ColumnList0(false);
            if (expression != "")
            {
                string[] strArray = cStr.Split(expression);
                for (int i = 0; i < strArray.Length; i++)
                {
                    string name = strArray[i];
                    TextBox box = (TextBox) e.Item.Cells[iIDX + 1 + i].Controls[0];
                    DropDownList list = (DropDownList) e.Item.Cells[iIDX + 1 + i].Controls[1];
                    string str3 = "null";
                    if (box.Visible && (box.Text != ""))
                    {
                        str3 = box.Text;
                        str3 = str3.Replace("'", "");
                        str3 = str3.Replace("\r\n", "<br>");
                    }
                    if (list.Visible && (list.SelectedIndex != -1))
                    {
                        str3 = list.SelectedItem.Text;
                    }
                    string typeName = this.oDB.Type(this.strTable, name);
                    if ((typeName == "System.String") || (typeName == "System.DateTime"))
                    {
                        if (str3 != "null")
                        {
                            str3 = "'" + this.N(str3) + "'";
                        }
                    }
                    else if (!cCheck.Value("=", str3, typeName))
                    {
                        throw new Exception("invalid value");
                    }
                    str = cStr.Merge(str, name + "=" + str3, ",");
                }
                TextBox box2 = (TextBox) e.Item.Cells[iIDX].Controls[0];
                string str5 = box2.Text;
                long num;
                if (!long.TryParse(str5, out num))
                {
                    throw new Exception("invalid id");
                }
                string cmdText = "update " + this.strTable + " set " + str + " where id=" + str5;
                this.oDB.ExecuteNonQuery(cmdText);
                string strItem = "where id=" + str5;
                this.UpdateTrigger(strItem);
            }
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

        protected void dgData_Delete(object sender, DataGridCommandEventArgs e)
        {
            string str = e.Item.Cells[iIDX].Text;
            string str2 = "where id=" + str;
            this.DeleteTrigger(str2);
            string cmdText = "delete from " + this.strTable + " " + str2;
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

        protected void dgData_Sort(object sender, DataGridSortCommandEventArgs e)
        {
            string strName = this.N(e.SortExpression);
            string str2 = this.strSort;
            this.strSort = " order by " + strName + " asc";
            if (this.strSort == str2)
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

        private void HideListEditControls()
        {
            this.clstVColumn.Visible = false;
            this.dgData.Columns[0].Visible = false;
            this.dgData.Columns[1].Visible = false;
            this.dgData.Columns[2].Visible = false;
            this.dgData.Columns[3].Visible = false;
            this.dgData.Columns[4].Visible = false;
            this.dgData.Columns[5].Visible = false;
            this.dgData.Columns[6].Visible = false;
            this.dgData.Columns[7].Visible = false;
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

        private void ShowEditControls()
        {
            this.dgData.Columns[1].Visible = true;
        }

        private bool InsertEnable()
        {
            return this.InsertEnable(this.strTable);
        }

        private bool InsertEnable(string strTable)
        {
            string str = "cd is null";
            string str2 = "select d from user_group where s='approved' and c='" + this.strC + "' and e='" + this.strE + "'";
            foreach (DataRow row in this.oDB.DataTable(str2).Rows)
            {
                string str4 = row[0].ToString();
                str = cStr.Merge(str, "cd='" + str4 + "' or '" + str4 + "' like cd+'-%'", " or ");
            }
            string str5 = "select id from access where s='approved' and ((cc is null or cc='" + this.strC + "') and (" + str + ") and (ce is null or ce='" + this.strE + "')) and tablename='" + strTable + "' and permission like '%insert%'";
            str2 = this.oDB.ExecuteScalar(str5);
            return (str2 != "");
        }

        private bool UpdateEnable(string strID)
        {
            bool flag = true;
            string cmdText = "select id from " + this.strTable + " where id=" + strID + " and " + this.strUFilter;
            string str2 = this.oDB.ExecuteScalar(cmdText);
            if (str2 == "")
            {
                flag = false;
            }
            return flag;
        }

        private bool DeleteEnable(string strID)
        {
            bool flag = true;
            string cmdText = "select id from " + this.strTable + " where id=" + strID + " and " + this.strDFilter;
            string str2 = this.oDB.ExecuteScalar(cmdText);
            if (str2 == "")
            {
                flag = false;
            }
            return flag;
        }

        private void cmdApply_Click(object sender, EventArgs e)
        {
            string strID = this.SelectedItemIDList();
            if (strID != "")
            {
                string strItem = "where id in (" + strID + ")";
                string str2 = this.N(this.ddlRTable.SelectedItem.Text);
                if (this.InsertEnable(str2))
                {
                    this.Apply(str2, strItem);
                    this.Open(str2);
                }
            }
        }

        private void cmdInsert_Click(object sender, EventArgs e)
        {
            string cmdText = "select max(ID) from " + this.strTable;
            int num = this.oDB.ExecuteScalarI(cmdText);
            num++;
            string str2 = num.ToString();
            string expression = "id";
            string str4 = str2;
            if (this.IsInclude(this.oDB.ColumnList(this.strTable), "c,e"))
            {
                expression = expression + ",c,e";
                str4 = str4 + ",'" + this.strC + "','" + this.strE + "'";
            }
            cmdText = string.Concat(new object[] { "insert into ", this.strTable, "(", expression, ") values(", str4, ")" });
            this.oDB.ExecuteNonQuery(cmdText);
            this.InsertTriggerID(str2);
            this.lstFilter.Items.Clear();
            string str5 = this.A("id") + " " + this.A("=") + " " + str2;
            this.lstFilter.Items.Add(str5);
            this.dgData.CurrentPageIndex = 0;
            this.dgData.EditItemIndex = 0;
            this.BuildDataGridData();
            this.HideListEditControls();
            this.ShowEditControls();
        }

        private void cmdUpdate_Click(object sender, EventArgs e)
        {
            if (this.ddlUColumn.SelectedIndex != -1)
            {
                string columnName = this.N(this.ddlUColumn.SelectedItem.Text);
                string str2 = this.SelectedItemIDList("update");
                if (str2 != "")
                {
                    string str3 = "where id in (" + str2 + ")";
                    string str4 = "null";
                    if (this.txtUValue.Visible && (this.txtUValue.Text != ""))
                    {
                        str4 = this.txtUValue.Text;
                        str4 = str4.Replace("'", "");
                        str4 = str4.Replace("\r\n", "<br>");
                    }
                    if (this.ddlUValue.Visible && (this.ddlUValue.SelectedIndex != -1))
                    {
                        str4 = this.ddlUValue.SelectedItem.Text;
                    }
                    string typeName = this.oDB.Type(this.strTable, columnName);
                    if ((typeName == "System.String") || (typeName == "System.DateTime"))
                    {
                        if (str4 != "null")
                        {
                            str4 = "'" + this.N(str4) + "'";
                        }
                    }
                    else if (!cCheck.Value("=", str4, typeName))
                    {
                        throw new Exception("invalid value");
                    }
                    string cmdText = "update " + this.strTable + " set " + columnName + "=" + str4 + " " + str3;
                    this.oDB.ExecuteNonQuery(cmdText);
                    this.UpdateTrigger(str3);
                    this.BuildDataGridData();
                }
            }
        }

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

        private void cmdCopy_Click(object sender, EventArgs e)
        {
            string ids = this.SelectedItemIDList();
            if (ids != "")
            {
                string str2 = this.ColumnList0(false);
                string cmdText = string.Concat(new object[] { "insert into ", this.strTable, "(", str2, ") select ", str2, " from ", this.strTable, " where id in (", ids, ")" });
                this.oDB.ExecuteNonQuery(cmdText);
                this.BuildDataGridData();
            }
        }

        private void cmdUpload_Click(object sender, EventArgs e)
        {
            string str = this.SelectedItemIDList("update");
            if (str != "")
            {
                string path = this.Page.MapPath(@"file\" + this.strTable);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                string postedFile = this.iFile.PostedFile.FileName;
                if (postedFile != "")
                {
                    string str3 = cCheck.FileName(postedFile);
                    string str4 = str3.Replace("'", "");
                    string str5 = path + @"\" + str4;
                    if (!File.Exists(str5))
                    {
                        this.iFile.PostedFile.SaveAs(str5);
                    }
                    string cmdText = "select id,file from " + this.strTable + " where id in (" + str + ") and (file is null or not (file='" + str4 + "' or file like '" + str4 + ",%' or file like '%," + str4 + ",%' or file like '%," + str4 + "'))";
                    foreach (DataRow row in this.oDB.DataTable(cmdText).Rows)
                    {
                        string str7 = row[0].ToString();
                        string str8 = row[1].ToString();
                        str8 = cStr.Merge(str8, str4, ",");
                        cmdText = "update " + this.strTable + " set file='" + str8 + "' where id=" + str7;
                        this.oDB.ExecuteNonQuery(cmdText);
                    }
                    this.BuildDataGridData();
                }
            }
        }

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

        private void Apply(string strRTable, string strWhere)
        {
            foreach (DataRow row in this.oDB.DataTable("select columnlist,valuelist,filter from zz_table_apply where (tablename='" + this.strTable + "' or tablename is null) and rtablename='" + strRTable + "'").Rows)
            {
                string columnlist = row[0].ToString();
                string str2 = row[1].ToString();
                string str3 = row[2].ToString();
                str2 = str2.Replace("%c%", this.strC);
                str2 = str2.Replace("%e%", this.strE);
                columnlist = columnlist + ",ir";
                str2 = str2 + ",'" + this.strTable + ";'+cstr(id)";
                string cmdText = "insert into " + strRTable + "(" + columnlist + ") select " + str2 + " from " + this.strTable + " " + strWhere;
                if (str3 != "")
                {
                    cmdText = string.Concat(new object[] { cmdText, " and ", str3 });
                }
                this.oDB.ExecuteNonQuery(cmdText);
            }
            this.UpdateName(strRTable);
        }

        private void Open(string strRTable)
        {
            string str = this.SelectedItemIDList();
            if (str != "")
            {
                string str2 = "";
                string[] strArray = cStr.Split(str);
                for (int i = 0; i < strArray.Length; i++)
                {
                    str2 = cStr.Merge(str2, this.strTable + ";" + strArray[i]);
                }
                string str3 = this.A("ir") + " " + this.A("in") + " " + str2 + "";
                string str4 = "fTable.aspx?db=" + this.strDB + "&table=" + strRTable + "&filter=" + str3;
                base.Response.Redirect(str4);
            }
        }

        private string SelectedItemIDList()
        {
            return this.SelectedItemIDList("");
        }

        private string SelectedItemIDList(string strType)
        {
            string str = "";
            foreach (DataGridItem item in this.dgData.Items)
            {
                CheckBox box = (CheckBox) item.Cells[0].Controls[1];
                LinkButton button = (LinkButton) item.Cells[1].Controls[0];
                LinkButton button2 = (LinkButton) item.Cells[2].Controls[0];
                if ((strType == "update") && !button.Visible)
                {
                    continue;
                }
                if ((strType == "delete") && !button2.Visible)
                {
                    continue;
                }
                if (box.Checked)
                {
                    string str2 = item.Cells[iIDX].Text;
                    if (str == "")
                    {
                        str = str + str2;
                    }
                    else
                    {
                        str = str + "," + str2;
                    }
                }
            }
            return str;
        }

        private void lbLoginRegister_Click(object sender, EventArgs e)
        {
            string str = "fLogin.aspx?db=" + this.strDB + "&table=" + this.strTable + "&filter=" + this.Filter();
            base.Response.Redirect(str);
        }

        private void lbExit_Click(object sender, EventArgs e)
        {
            base.Response.Cookies["db"].Expires = DateTime.Now.AddDays(-1.0);
            base.Response.Cookies["c"].Expires = DateTime.Now.AddDays(-1.0);
            base.Response.Cookies["e"].Expires = DateTime.Now.AddDays(-1.0);
            string str = "fTable.aspx?db=" + this.strDB + "&table=" + this.strTable + "&filter=" + this.Filter();
            base.Response.Redirect(str);
        }

        private void InsertTrigger(string strWhere)
        {
            foreach (DataRow row in this.oDB.DataTable("select id from " + this.strTable + " " + strWhere).Rows)
            {
                string strID = row[0].ToString();
                this.InsertTriggerID(strID);
            }
        }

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

        private void UpdateStatus(string strWhere)
        {
            if (this.oDB.IsExist(this.strTable, "s"))
            {
                string cmdText = "update " + this.strTable + " set s='pending' " + strWhere + " and not (" + this.strUFilter + ")";
                this.oDB.ExecuteNonQuery(cmdText);
            }
        }

        private void UpdateName(string strTable)
        {
            string cmdText = "select columnkey,columnvalue,rtablename,rcolumnkey,rcolumnvalue from zz_table_name where tablename='" + strTable + "'";
            foreach (DataRow row in this.oDB.DataTable(cmdText).Rows)
            {
                string str2 = row[0].ToString();
                string str3 = row[1].ToString();
                string str4 = row[2].ToString();
                string str5 = row[3].ToString();
                string str6 = row[4].ToString();
                cmdText = "select distinct " + str2 + " from " + strTable + " where " + str3 + " is null";
                string expr = this.oDB.ExecuteScalar(cmdText);
                if (expr != "")
                {
                    cmdText = string.Concat(new object[] { "select ", str6, " from ", str4, " where ", str5, "='", expr, "'" });
                    string str7 = this.oDB.ExecuteScalar(cmdText);
                    if (str7 != "")
                    {
                        cmdText = string.Concat(new object[] { "update ", strTable, " set ", str3, "='", str7, "' where ", str2, "='", expr, "'" });
                        this.oDB.ExecuteNonQuery(cmdText);
                    }
                }
            }
        }

        private void ValidateReservation(string strID)
        {
            string cmdText = "select columnname,bcolumnname,ecolumnname from zz_table_book where rtablename='" + this.strTable + "'";
            DataTable table = this.oDB.DataTable(cmdText);
            if (table.Rows.Count > 0)
            {
                string expression = table.Rows[0][0].ToString();
                string str3 = table.Rows[0][1].ToString();
                string str4 = table.Rows[0][2].ToString();
                string str5 = "";
                string[] strArray = cStr.Split(expression);
                for (int i = 0; i < strArray.Length; i++)
                {
                    str5 = cStr.Merge(str5, "iif(" + strArray[i] + " is null,''," + strArray[i] + ")", "+','+");
                }
                cmdText = string.Concat(new object[] { "select ", str5, ",", str3, ",", str4, " from ", this.strTable, " where id=", strID });
                table = this.oDB.DataTable(cmdText);
                if (table.Rows.Count > 0)
                {
                    string newCode = table.Rows[0][0].ToString();
                    string str8 = table.Rows[0][1].ToString();
                    string str9 = table.Rows[0][2].ToString();
                    str8 = "cdate('" + str8 + "')";
                    str9 = "cdate('" + str9 + "')";
                    cmdText = string.Concat(new object[] { 
                        "select id from ", this.strTable, " where id<>", strID, " and ", str5, "='", newCode, "' and ((datediff('n',", str3, ",", str8, ")<0 and datediff('n',", str3, ",", str9, ")>0) or (datediff('n',", str4, ",", str8, ")<0 and datediff('n',", str4, 
                        ",", str9, ")>0) or (datediff('n',", str3, ",", str8, ")>=0 and datediff('n',", str4, ",", str9, ")<=0)) and s<>'unapproved'"
                     });
                    string str10 = this.oDB.ExecuteScalar(cmdText);
                    if (str10 != "")
                    {
                        cmdText = "update " + this.strTable + " set s='unapproved',description='conflict' where id=" + strID;
                        this.oDB.ExecuteNonQuery(cmdText);
                    }
                }
            }
        }

        private void UpdateTriggerID_Leave_Record(string strID)
        {
            if (this.strTable == "leave_record")
            {
                string cmdText = "select c,e,leave,year(bdate),(datediff('d',bdate,edate)+1)*hours from leave_record where id=" + strID + " and s='pending'";
                DataTable table = this.oDB.DataTable(cmdText);
                if (table.Rows.Count != 0)
                {
                    string str2 = table.Rows[0][0].ToString();
                    string str3 = table.Rows[0][1].ToString();
                    string str4 = table.Rows[0][2].ToString();
                    string str5 = table.Rows[0][3].ToString();
                    string str6 = table.Rows[0][4].ToString();
                    cmdText = "select hours,annual,either from leave_specification where s='approved' and c='" + str2 + "' and leave='" + str4 + "'";
                    table = this.oDB.DataTable(cmdText);
                    if (table.Rows.Count != 0)
                    {
                        bool flag;
                        string str7 = table.Rows[0][0].ToString();
                        string str8 = table.Rows[0][1].ToString();
                        string str9 = table.Rows[0][2].ToString();
                        if (str8 == "y")
                        {
                            string str10 = "select id from leave_record where id<>" + strID + " and c='" + str2 + "' and e='" + str3 + "' and leave='" + str4 + "' and year(bdate)=" + str5 + " and s<>'unapproved'";
                            string expression = this.oDB.ExecuteScalar(str10);
                            if (expression != "")
                            {
                                flag = false;
                            }
                            else
                            {
                                flag = true;
                            }
                        }
                        else
                        {
                            flag = true;
                        }
                        if (flag && (str9 != ""))
                        {
                            string str12 = "select id from leave_record where id<>" + strID + " and c='" + str2 + "' and e='" + str3 + "' and leave='" + str9 + "' and year(bdate)=" + str5 + " and s<>'unapproved'";
                            string str13 = this.oDB.ExecuteScalar(str12);
                            if (str13 != "")
                            {
                                flag = false;
                            }
                            else
                            {
                                flag = true;
                            }
                        }
                        if (flag)
                        {
                            string str15 = "select datediff('m',bdate,date())/12 from user_profession where s='approved' and c='" + str2 + "' and e='" + str3 + "'";
                            string expr = this.oDB.ExecuteScalar(str15);
                            if (expr == "")
                            {
                                expr = "0";
                            }
                            str15 = "select " + str7.Replace("%years%", expr);
                            double num = this.oDB.ExecuteScalarD(str15);
                            str15 = "select sum(hours) from leave_adjustment where s='approved' and c='" + str2 + "' and e='" + str3 + "' and leave='" + str4 + "' and year(ddate)=" + str5;
                            double num2 = this.oDB.ExecuteScalarD(str15);
                            str15 = "select sum((datediff('d',bdate,edate)+1)*hours) from leave where s='approved' and c='" + str2 + "' and e='" + str3 + "' and leave='" + str4 + "' and year(bdate)=" + str5;
                            double num3 = this.oDB.ExecuteScalarD(str15);
                            double num4 = double.Parse(str6);
                            if (num4 > ((num + num2) - num3))
                            {
                                flag = false;
                            }
                        }
                        if (!flag)
                        {
                            cmdText = "update leave_record set s='unapproved',description='overflow' where id=" + strID;
                            this.oDB.ExecuteNonQuery(cmdText);
                        }
                    }
                }
            }
        }

        private void UpdateTriggerID_Store_In(string strID)
        {
            string cmdText = "select store,code,product,quantity,price,ddate from store_in where s='approved' and instore='n' and id=" + strID;
            DataTable table = this.oDB.DataTable(cmdText);
            if (table.Rows.Count > 0)
            {
                string str2 = table.Rows[0][0].ToString();
                string str3 = table.Rows[0][1].ToString();
                string str4 = table.Rows[0][2].ToString();
                string str5 = table.Rows[0][3].ToString();
                string str6 = table.Rows[0][4].ToString();
                string str7 = table.Rows[0][5].ToString();
                cmdText = "select id from store_stock where s='approved' and store='" + str2 + "' and code='" + str3 + "'";
                string str8 = this.oDB.ExecuteScalar(cmdText);
                if (str8 == "")
                {
                    cmdText = string.Concat(new object[] { 
                        "insert into store_stock(s,c,e,store,code,product,quantity,price,ddate) values('approved','", this.strC, "','", this.strE, "','", str2, "','", str3, "','", str4, "',", str5, ",", str6, ",'", str7, "')"
                     });
                    this.oDB.ExecuteNonQuery(cmdText);
                }
                else
                {
                    double y;
                    string str9;
                    string str10;
                    cmdText = "select id,quantity,price from store_stock where s='approved' and store='" + str2 + "' and code='" + str3 + "'";
                    table = this.oDB.DataTable(cmdText);
                    if (table.Rows.Count > 0)
                    {
                        str9 = table.Rows[0][0].ToString();
                        str10 = table.Rows[0][1].ToString();
                        string s = table.Rows[0][2].ToString();
                        double num2 = double.Parse(str5);
                        y = double.Parse(str6);
                        double num4 = double.Parse(str10);
                        double num5 = double.Parse(s);
                        double num6 = num2 + num4;
                        double num7 = 0.0;
                        if (num6 != 0.0)
                        {
                            num7 = ((num2 * y) + (num4 * num5)) / num6;
                            num7 = Math.Round(num7, 4);
                        }
                        string str11 = num6.ToString();
                        string str12 = num7.ToString();
                        cmdText = string.Concat(new object[] { "update store_stock set quantity=", str11, ",price=", str12, ",ddate='", str7, "' where id=", str9 });
                        this.oDB.ExecuteNonQuery(cmdText);
                    }
                }
                cmdText = "update store_in set instore='y' where id=" + strID;
                this.oDB.ExecuteNonQuery(cmdText);
            }
        }

        private void UpdateTriggerID_Store_Out(string strID)
        {
            string cmdText = "select store,code,product,quantity from store_out where s='approved' and quantity>0 and cost=0 and id=" + strID;
            DataTable table = this.oDB.DataTable(cmdText);
            if (table.Rows.Count > 0)
            {
                string str2 = table.Rows[0][0].ToString();
                string str3 = table.Rows[0][1].ToString();
                string str4 = table.Rows[0][2].ToString();
                string s = table.Rows[0][3].ToString();
                cmdText = "select id,quantity,price from store_stock where s='approved' and store='" + str2 + "' and code='" + str3 + "'";
                table = this.oDB.DataTable(cmdText);
                if (table.Rows.Count == 0)
                {
                    cmdText = "update store_out set s='unapproved' where id=" + strID;
                    this.oDB.ExecuteNonQuery(cmdText);
                }
                else
                {
                    string str5 = table.Rows[0][0].ToString();
                    string str6 = table.Rows[0][1].ToString();
                    string str7 = table.Rows[0][2].ToString();
                    double num = double.Parse(s);
                    double num2 = double.Parse(str6);
                    double num3 = num2 - num;
                    if (num3 >= 0.0)
                    {
                        string str8 = num3.ToString();
                        cmdText = "update store_stock set quantity=" + str8 + " where id=" + str5;
                        this.oDB.ExecuteNonQuery(cmdText);
                        cmdText = "update store_out set cost=" + str7 + " where id=" + strID;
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

        private bool IsInclude(string strA, string strB)
        {
            bool flag = true;
            string[] strArray = cStr.Split(strA);
            string[] strArray2 = cStr.Split(strB);
            for (int i = 0; i < strArray2.Length; i++)
            {
                if (Array.IndexOf(strArray, strArray2[i]) == -1)
                {
                    flag = false;
                }
            }
            return flag;
        }

        private void OpenWindow(string strURL)
        {
            if (this.Page.Request.Browser.JavaScript)
            {
                string str = "<script language='JavaScript'>wpointer=window.open('" + strURL + "','','toolbar=1,location=0,directories=0,status=1,menubar=1,scrollbars=1,resizable=1');wpointer.focus();</script>";
                this.Page.Response.Write(str);
            }
        }

        private string A(string strName)
        {
            return this.oLG.Alias(strName);
        }

        private string N(string strAlias)
        {
            return this.oLG.Name(strAlias);
        }
    }
}
