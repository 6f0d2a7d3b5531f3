/*
 * Renders a booking grid for one table: each row is a record of that table, the leading columns
 * show its configured columns, and the remaining columns are time slots of a chosen day between a
 * configured start and end time. Page_Load resolves the database, the caller's c and e values and
 * the table. On a first request, Initial builds every list, runs a signed insert carried in the
 * query string and queries. On a postback, only the connection and permission filters are rebuilt,
 * and the sort is read back from the hidden lblSort. Free slots link back here with a signed
 * insert, booked slots link to fTable.aspx for the booking, and Page_Unload closes the connection.
 */
using System;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace eMis
{
	public class fTableBook : System.Web.UI.Page
	{
		/// <summary>
		/// Designer-declared controls; the DropDownLists and lstFilter keep their items across
		/// postbacks, which Where and BuildTableData read on every query.
		/// </summary>
		protected System.Web.UI.WebControls.Literal liTitle;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.Label Label4;
		protected System.Web.UI.WebControls.Label Label5;
		protected System.Web.UI.WebControls.DropDownList ddlYY;
		protected System.Web.UI.WebControls.DropDownList ddlMM;
		protected System.Web.UI.WebControls.DropDownList ddlDD;
		protected System.Web.UI.WebControls.DropDownList ddlFColumn;
		protected System.Web.UI.WebControls.DropDownList ddlFormula;
		protected System.Web.UI.WebControls.TextBox txtFValue;
		protected System.Web.UI.WebControls.DropDownList ddlFValue;
		protected System.Web.UI.WebControls.DropDownList ddlFMode;
		protected System.Web.UI.WebControls.ListBox lstFilter;
		protected System.Web.UI.WebControls.Button cmdAddFilter;
		protected System.Web.UI.WebControls.Button cmdDeleteFilter;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.DropDownList ddlMaxRecords;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.DropDownList ddlPageSize;
		protected System.Web.UI.WebControls.Button cmdQuery;
		protected System.Web.UI.WebControls.Button cmdAddUpdate;
		protected System.Web.UI.WebControls.DataGrid dgData;
		protected System.Web.UI.WebControls.Label lblSort;

		/// <summary>
		/// Database name; InitDB turns it into a .mdb file name under the page's database folder.
		/// </summary>
		private string strDB;
		/// <summary>
		/// Caller identity values taken from cookies, matched against c/e, cc/ce and uc/ue columns
		/// in permission and booking logic.
		/// </summary>
		private string strC;
		private string strE;
		private string strTable;
		/// <summary>
		/// Order-by clause, kept in lblSort between requests because fields are rebuilt on each
		/// request.
		/// </summary>
		private string strSort;
		/// <summary>
		/// Read, update and delete permission conditions built by InitFilter; Where appends the
		/// read one to every query.
		/// </summary>
		private string strRFilter;
		private string strUFilter;
		private string strDFilter;
		/// <summary>
		/// Page-size divisor: BuildPageSizeList divides by it and cmdAddUpdate_Click multiplies
		/// back, so with 1 both leave sizes unchanged.
		/// </summary>
		private int iC = 1;
		private cDB oDB = new cDB();
		private cLanguage oLG = new cLanguage();

		private void Page_Load(object sender, System.EventArgs e)
		{
			// The database name comes from the query string through cCheck.Name, otherwise a fixed
			// default.
			if (Request["db"] != null)
				strDB = cCheck.Name(Request["db"]);
			else
				strDB = "eb111";

			// Cookie identity counts only when the db cookie names the requested database;
			// otherwise the caller is treated as the public visitor.
			if (Request.Cookies["db"] != null && Request.Cookies["c"] != null && Request.Cookies["e"] != null && Request.Cookies["db"].Value == strDB)
			{
				strC = Request.Cookies["c"].Value;
				strE = Request.Cookies["e"].Value;
			}
			else
			{
				strC = "public";
				strE = "visitor";
			}

			// Every request must name a table; without one the page throws before anything is
			// built.
			if (Request["table"] != null)
				strTable = cCheck.Name(Request["table"]);
			else
				throw new Exception("no table");

			// InitDB must run before InitFilter because the permission queries need the open
			// connection and the language dictionary.
			if (!IsPostBack)
				Initial();
			else
			{
				InitDB();
				InitFilter();
				strSort = lblSort.Text;
			}
		}

		/// <summary>
		/// Closes the connection that InitDB opens on every request, postback or not.
		/// </summary>
		private void Page_Unload(System.Object sender, System.EventArgs e)
		{
			oDB.CloseDatabase();
		}

		/// <summary>
		/// The order matters: texts are translated once the dictionary is loaded;
		/// BuildFilterValueList reads the column and mode lists built just before it; BuildDDList
		/// reads the year and month selections; Query needs the page size, date, sort and filters.
		/// </summary>
		private void Initial()
		{
			InitDB();
			InitPage();
			InitFilter();

			// The title gets the translated table name plus its description from zz_table.
			string strSQL = "select description from zz_table where tablename='" + strTable + "'";
			string strTableAlias = oDB.ExecuteScalar(strSQL);
			liTitle.Text = liTitle.Text + "-" + HttpUtility.HtmlEncode(A(strTable)) + "-" + strTableAlias;

			BuildColumnList();
			BuildFilterMode();
			BuildFilterValueList();
			BuildFormulaList();
			BuildMaxRecordList();
			BuildPageSizeList();

			// The filter text is split on " and ", the same joiner Filter() uses, so links built
			// by this page round-trip into lstFilter items.
			string strFilter = Request["filter"];
			if (strFilter != null && strFilter != "") {
				string[] arrFilter = cStr.Split(strFilter, " and ");
				for (int i = 0; i < arrFilter.Length; i++)
					lstFilter.Items.Add(arrFilter[i]);
			}

			BuildYYList();
			BuildMMList();
			BuildDDList();

			// The statement runs only when its signature equals cCheck.Sign over the database,
			// caller and statement, which is what the slot links from BuildTableData carry.
			string strInsertSQL = Request["insertsql"];
			if (strInsertSQL != null && strInsertSQL != "" && Request["sign"] == cCheck.Sign(strDB, strC, strE, strInsertSQL))
				oDB.ExecuteNonQuery(strInsertSQL);

			// Without a Sort parameter, the newest id comes first; the clause is stored in the
			// hidden label so postbacks reuse it.
			if (Request["Sort"] != null)
				strSort = cCheck.Sort(Request["Sort"]);
			else
				strSort = " order by id desc";
			lblSort.Text = strSort;
			lblSort.Visible = false;

			// Restores the grid page carried by slot links and redirects; a non-numeric value
			// makes Int32.Parse throw.
			if (Request["page"] != null)
				dgData.CurrentPageIndex = Int32.Parse(Request["page"]);

			Query();
		}

		private void InitDB()
		{
			// Builds a Jet connection string for the .mdb file, then loads the dictionary named by
			// the database's "language" parameter, which A and N rely on.
			string strDBPath = this.Page.MapPath("") + "\\database\\" + strDB + ".mdb";
			string strConnect = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + strDBPath + ";User ID=Admin;Password=;";
			oDB.ConnectDatabase(strConnect);
			oLG.Dictionary = oDB.BuildDictionary(oDB.Parameter("language"));
		}

		/// <summary>
		/// Walks the top-level controls and one level of their children, taking each control's
		/// short type name from the last dot-separated part of ToString, so
		/// "System.Web.UI.WebControls.Label" becomes "Label". Top-level Literals are translated;
		/// listed child types get an extra-small font, and those with a Text property are
		/// translated. Controls nested deeper are not visited.
		/// </summary>
		private void InitPage()
		{
			for (int i = 0; i < this.Controls.Count; i++)
			{
				string strName = this.Controls[i].ToString();
				int p = strName.LastIndexOf(".") + 1;
				int l = strName.Length;
				strName = strName.Substring(p, l - p);

				if (strName == "Literal")
				{
					Literal ctl = (Literal)(this.Controls[i]);
					ctl.Text = A(ctl.Text);
				}

				if (this.Controls[i].HasControls())
				{
					for (int j = 0; j < this.Controls[i].Controls.Count; j++)
					{
						strName = this.Controls[i].Controls[j].ToString();
						p = strName.LastIndexOf(".") + 1;
						l = strName.Length;
						strName = strName.Substring(p, l - p);

						string[] arrControls = { "Label", "Button", "LinkButton", "RadioButton", "CheckBox", "HyperLink", "ListBox", "DropDownList", "CheckBoxList", "RadioButtonList", "DataGrid" };
						if (Array.IndexOf(arrControls, strName) == -1)
							continue;

						WebControl ctlW = (WebControl)(this.Controls[i].Controls[j]);
						ctlW.Font.Size = FontUnit.XSmall;

						if (strName == "Label")
						{
							Label ctl = (Label)(this.Controls[i].Controls[j]);
							ctl.Text = A(ctl.Text);
						}
						else if (strName == "Button")
						{
							Button ctl = (Button)(this.Controls[i].Controls[j]);
							ctl.Text = A(ctl.Text);
						}
						else if (strName == "LinkButton")
						{
							LinkButton ctl = (LinkButton)(this.Controls[i].Controls[j]);
							ctl.Text = A(ctl.Text);
						}
						else if (strName == "RadioButton")
						{
							RadioButton ctl = (RadioButton)(this.Controls[i].Controls[j]);
							ctl.Text = A(ctl.Text);
						}
						else if (strName == "CheckBox")
						{
							CheckBox ctl = (CheckBox)(this.Controls[i].Controls[j]);
							ctl.Text = A(ctl.Text);
						}
						else if (strName == "HyperLink")
						{
							HyperLink ctl = (HyperLink)(this.Controls[i].Controls[j]);
							ctl.Text = A(ctl.Text);
						}
					}
				}
			}
		}

		/// <summary>
		/// All three conditions allow every column kind; if zz_table_update holds a filter and the
		/// table has an s column, approved records are instead limited to the kinds in that filter
		/// for update and delete, while the read condition stays as built.
		/// </summary>
		private void InitFilter()
		{
			strRFilter = Filter("read", "a,c,d,e,cc,cd,ce,uc,ud,ue");
			strUFilter = Filter("update", "a,c,d,e,cc,cd,ce,uc,ud,ue");
			strDFilter = Filter("delete", "a,c,d,e,cc,cd,ce,uc,ud,ue");

			string strCode = "select filter from zz_table_update where tablename='" + strTable + "'";
			string strCode2 = oDB.ExecuteScalar(strCode);

			if (strCode2 != "" && oDB.IsExist(strTable, "s"))
			{
				strUFilter = "((s<>'approved' and " + strUFilter + ") or (s='approved' and " + Filter("update", strCode2) + "))";
				strDFilter = "((s<>'approved' and " + strDFilter + ") or (s='approved' and " + Filter("delete", strCode2) + "))";
			}
		}

		/// <summary>
		/// Returns an SQL condition granting the caller the permission over strTable, built by
		/// OR-ing one clause per matching access row, limited to the column kinds listed in
		/// strType.
		/// </summary>
		private string Filter(string strPermission, string strType)
		{
			//user group
			string strcd = "";
			string strsd = "";
			string strf = "cd is null";
			// Collects the caller's approved groups; strf then matches access rows whose cd is
			// null, equals a group, or is a parent of it, since "A-B" like "A-%" makes cd "A"
			// cover group "A-B".
			string strSQL = "select d,sd from user_group where s='approved' and c='" + strC.Replace("'", "''") + "' and e='" + strE.Replace("'", "''") + "'";
			DataTable dt = oDB.DataTable(strSQL);
			foreach (DataRow dr in dt.Rows)
			{
				string cd = dr[0].ToString();
				string sd = dr[1].ToString();
				strcd = cStr.Merge(strcd, cd);
				strsd = cStr.Merge(strsd, sd);
				strf = cStr.Merge(strf, "cd='" + cd + "' or '" + cd + "' like cd+'-%'", " or ");
			}

			//super user
			if (strE == "SUPERUSER_PLACEHOLDER" && cCheck.Superuser(strC, strE))
				return "1>0";

			//group permission filter
			string strFilter = "1<0";
			// Access rows qualify when approved, for this table, whose permission text contains
			// the requested word, and whose cc, cd and ce are null or fit the caller.
			strSQL = "select distinct c,d,e from access where s='approved'";
			strSQL = strSQL + " and ((cc is null or cc='" + strC.Replace("'", "''") + "') and (" + strf + ") and (ce is null or ce='" + strE.Replace("'", "''") + "'))";
			strSQL = strSQL + " and tablename='" + strTable + "'";
			strSQL = strSQL + " and permission like '%" + strPermission + "%'";

			DataTable dt2 = oDB.DataTable(strSQL);
			foreach (DataRow dr in dt2.Rows)
			{
				string c = dr[0].ToString();
				string d = dr[1].ToString();
				string e = dr[2].ToString();

				// Placeholders in a grant stand for the caller's own c, e, groups or sub-groups; a
				// group placeholder is skipped when the caller has none.
				if (c == "%c%")
					c = strC.Replace("'", "''");

				if (d == "%d%")
					if (strcd != "")
						d = strcd;
					else
						continue;

				if (d == "%sd%")
					if (strsd != "")
						d = strsd;
					else
						continue;

				if (e == "%e%")
					e = strE.Replace("'", "''");

				string strThis = "";
				string strThisC = "";
				string strThisCC = "";
				string strThisUC = "";
				string[] arrType = cStr.Split(strType);

				//all
				if (c == "" && d == "" && e == "")
					strThis = "1>0";
				//c
				else if (c != "" && d == "" && e == "")
				{
					if (Array.IndexOf(arrType, "c") != -1 && oDB.IsExist(strTable, "c"))
						strThisC = "  c='" + c + "'";

					if (Array.IndexOf(arrType, "cc") != -1 && oDB.IsExist(strTable, "cc"))
						strThisCC = " cc='" + c + "'";

					if (Array.IndexOf(arrType, "uc") != -1 && oDB.IsExist(strTable, "uc"))
						strThisUC = " uc='" + c + "'";
				}
				//c+d
				else if (c != "" && d != "")
				{
					// Each group value X becomes "d='X' or d like 'X-%'", so a grant on a group
					// also covers its sub-groups.
					string strdd = "";
					string[] arrd = cStr.Split(d);
					for (int i = 0; i < arrd.Length; i++)
						strdd = cStr.Merge(strdd, "d='" + arrd[i] + "' or d like '" + arrd[i] + "-%'", " or ");

					// The record's e, ce or ue must belong to an approved member of those groups;
					// the "d" kind is checked against the e column, because that is what it
					// compares.
					if (Array.IndexOf(arrType, "d") != -1 && oDB.IsExist(strTable, "e"))
						strThisC = "  c='" + c + "' and  e in (select e from user_group where s='approved' and (" + strdd + "))";

					if (Array.IndexOf(arrType, "cd") != -1 && oDB.IsExist(strTable, "ce"))
						strThisCC = " cc='" + c + "' and ce in (select e from user_group where s='approved' and (" + strdd + "))";

					if (Array.IndexOf(arrType, "ud") != -1 && oDB.IsExist(strTable, "ue"))
						strThisUC = " uc='" + c + "' and ue in (select e from user_group where s='approved' and (" + strdd + "))";
				}
				//c+e
				else if (c != "" && e != "")
				{
					if (Array.IndexOf(arrType, "e") != -1 && oDB.IsExist(strTable, "e"))
						strThisC = "  c='" + c + "' and  e='" + e + "'";

					if (Array.IndexOf(arrType, "ce") != -1 && oDB.IsExist(strTable, "ce"))
						strThisCC = " cc='" + c + "' and ce='" + e + "'";

					if (Array.IndexOf(arrType, "ue") != -1 && oDB.IsExist(strTable, "ue"))
						strThisUC = " uc='" + c + "' and ue='" + e + "'";
				}

				if (strThisC != "")
					strFilter = cStr.Merge(strFilter, "(" + strThisC + ")", " or ");
				if (strThisCC != "")
					strFilter = cStr.Merge(strFilter, "(" + strThisCC + ")", " or ");
				if (strThis != "")
					strFilter = cStr.Merge(strFilter, "(" + strThis + ")", " or ");
				if (strThisUC != "")
					strFilter = cStr.Merge(strFilter, "(" + strThisUC + ")", " or ");
			}

			// Wrapped in parentheses so it can be and-joined into Where and into InitFilter's
			// approved/unapproved split.
			strFilter = "(" + strFilter + ")";

			return strFilter;
		}

		private void BuildColumnList()
		{
			ddlFColumn.Items.Clear();

			// The first zz_table_book row for the table lists the columns offered for filtering,
			// shown translated.
			string strSQL = "select columnname from zz_table_book where tablename='" + strTable + "'";
			string strAllColumns = oDB.ExecuteScalar(strSQL);
			string[] arrAllColumns = cStr.Split(strAllColumns);
			for (int i = 0; i < arrAllColumns.Length; i++)
				ddlFColumn.Items.Add(A(arrAllColumns[i]));
		}

		/// <summary>
		/// Item 0 is input and item 1 is select; BuildFilterValueList sets the index by position,
		/// and BuildValueList compares the untranslated name.
		/// </summary>
		private void BuildFilterMode()
		{
			ddlFMode.Items.Clear();
			ddlFMode.Items.Add(A("input"));
			ddlFMode.Items.Add(A("select"));
		}

		private void BuildFilterValueList()
		{
			if (ddlFColumn.SelectedIndex == -1)
				return;

			// The text box is cleared first, so the preselect step in BuildValueList normally
			// finds nothing; the mode then follows whichever value control was made visible.
			string columnName = N(ddlFColumn.SelectedItem.Text);
			txtFValue.Text = "";
			BuildValueList(columnName, txtFValue, ddlFValue);

			if (txtFValue.Visible)
				ddlFMode.SelectedIndex = 0;
			else
				ddlFMode.SelectedIndex = 1;
		}

		/// <summary>
		/// Displayed translated; Where converts them back with N and gives "like", "prefix like"
		/// and "in" special handling.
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

			// A MaxRecords value that is not one of the four items is ignored, leaving the default
			// first item.
			if (Request["MaxRecords"] != null)
			{
				string strMaxRecord = Request["MaxRecords"];

				ListItem objMaxRecord = ddlMaxRecords.Items.FindByValue(strMaxRecord);
				if (objMaxRecord != null)
					objMaxRecord.Selected = true;
			}
		}

		private void BuildPageSizeList()
		{
			ddlPageSize.Items.Clear();

			int[] iPageSize = { 10, 20, 50, 100 };
			for (int i = 0; i < iPageSize.Length; i++)
			{
				iPageSize[i] = iPageSize[i] / iC;
				string strPageSize = iPageSize[i].ToString();
				ddlPageSize.Items.Add(strPageSize);
			}

			// The query value is divided like the list items, so PageSize=50 with iC 1 selects
			// "50"; an unlisted size leaves the default selection.
			if (Request["PageSize"] != null)
			{
				string strPageSize = Request["PageSize"];
				int iPSize = Int32.Parse(strPageSize) / iC;
				string strPSize = iPSize.ToString();

				ListItem objPageSize = ddlPageSize.Items.FindByValue(strPSize);
				if (objPageSize != null)
					objPageSize.Selected = true;
			}
			else
				ddlPageSize.SelectedIndex = 0;
		}

		/// <summary>
		/// Uses the zz_table_value entry for the column, either table-specific or shared (null
		/// tablename). Text containing "select" is run as a query, and its first column becomes the
		/// choices; otherwise the text is split into a fixed list. With no entry, free text input
		/// is shown.
		/// </summary>
		private void BuildValueList(string strColumn, TextBox txtValue, DropDownList ddlValue)
		{
			ddlValue.Items.Clear();

			string strSQL = "select values from zz_table_value where (tablename is null or tablename='" + strTable + "') and columnname='" + strColumn + "'";
			string strValues = oDB.ExecuteScalar(strSQL);
			if (strValues != "")
			{
				if (strValues.IndexOf("select") != -1)
				{
					DataTable dt = oDB.DataTable(strValues);
					foreach (DataRow dr in dt.Rows)
					{
						string strValue = dr[0].ToString();
						ddlValue.Items.Add(A(strValue));
					}
				}
				else
				{
					string[] arrValues = cStr.Split(strValues);
					for (int i = 0; i < arrValues.Length; i++)
						ddlValue.Items.Add(A(arrValues[i]));
				}

				ListItem objMaxRecord = ddlValue.Items.FindByValue(txtValue.Text);
				if (objMaxRecord != null)
					objMaxRecord.Selected = true;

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
		/// In select mode, offers up to 1000 distinct values of the column from rows the caller may
		/// read under the filters already listed; otherwise switches to free text.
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

				string strSQL = "select distinct top 1000 " + strColumn + " from " + strTable + Where();
				DataTable dt = oDB.DataTable(strSQL);
				foreach (DataRow dr in dt.Rows)
				{
					string strValue = dr[0].ToString();
					ddlValue.Items.Add(A(strValue));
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

		/// <summary>
		/// Stores display text "column operator value", which Where later splits apart; when the
		/// dropdown is visible, its choice overrides the text box, and an empty value adds nothing.
		/// </summary>
		private void cmdAddFilter_Click(object sender, System.EventArgs e)
		{
			string strColumn = ddlFColumn.SelectedItem.Text;
			string strMatch = ddlFormula.SelectedItem.Text;
			string strValue = "";
			if (txtFValue.Visible && txtFValue.Text != "")
				strValue = txtFValue.Text;
			if (ddlFValue.Visible && ddlFValue.SelectedIndex != -1)
				strValue = ddlFValue.SelectedItem.Text;

			if (strValue != "")
			{
				string strFilter = strColumn + " " + strMatch + " " + strValue;
				lstFilter.Items.Add(strFilter);
			}
		}

		private void cmdDeleteFilter_Click(object sender, System.EventArgs e)
		{
			if (lstFilter.SelectedIndex != -1)
				lstFilter.Items.RemoveAt(lstFilter.SelectedIndex);
		}

		/// <summary>
		/// The grid's data is not kept between requests, so changing page rebuilds the whole table
		/// before binding.
		/// </summary>
		protected void dgData_PageIndexChanged(object sender, DataGridPageChangedEventArgs e)
		{
			dgData.CurrentPageIndex = e.NewPageIndex;
			BuildDataGridData();
		}

		/// <summary>
		/// Eleven years, from five ahead down to five back, with the current year selected.
		/// </summary>
		private void BuildYYList()
		{
			ddlYY.Items.Clear();
			for (int i = DateTime.Now.Year + 5; i >= DateTime.Now.Year - 5; i--)
			{
				ListItem objItem = new ListItem(i.ToString());
				if (i == DateTime.Now.Year)
					objItem.Selected = true;
				ddlYY.Items.Add(objItem);
			}
		}

		private void BuildMMList()
		{
			ddlMM.Items.Clear();
			for (int i = 1; i <= 12; i++)
			{
				ListItem objItem = new ListItem(i.ToString());
				if (i == DateTime.Now.Month)
					objItem.Selected = true;
				ddlMM.Items.Add(objItem);
			}
		}

		/// <summary>
		/// Days follow the selected year and month; when today's day number does not exist in that
		/// month, nothing is marked and the first day stays selected.
		/// </summary>
		private void BuildDDList()
		{
			ddlDD.Items.Clear();

			string strYY = ddlYY.SelectedItem.Text;
			string strMM = ddlMM.SelectedItem.Text;
			for (int i = 1; i <= DateTime.DaysInMonth(int.Parse(strYY), int.Parse(strMM)); i++)
			{
				ListItem objItem = new ListItem(i.ToString());
				if (i == DateTime.Now.Day)
					objItem.Selected = true;
				ddlDD.Items.Add(objItem);
			}
		}

		private void ddlMM_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			BuildDDList();
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent attaches the handlers before base.OnInit, so they are in place
			// when Load runs.
			base.OnInit(e);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.ddlFColumn.SelectedIndexChanged += new System.EventHandler(this.ddlFColumn_SelectedIndexChanged);
			this.ddlFMode.SelectedIndexChanged += new System.EventHandler(this.ddlFMode_SelectedIndexChanged);
			this.cmdAddFilter.Click += new System.EventHandler(this.cmdAddFilter_Click);
			this.cmdDeleteFilter.Click += new System.EventHandler(this.cmdDeleteFilter_Click);
			this.ddlMM.SelectedIndexChanged += new System.EventHandler(this.ddlMM_SelectedIndexChanged);
			this.cmdQuery.Click += new System.EventHandler(this.cmdQuery_Click);
			this.cmdAddUpdate.Click += new System.EventHandler(this.cmdAddUpdate_Click);
			this.Unload += new System.EventHandler(this.Page_Unload);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		/// <summary>
		/// Hands the current filters, sort, record limit and page to fTable.aspx, multiplying the
		/// page size back by iC.
		/// </summary>
		private void cmdAddUpdate_Click(object sender, System.EventArgs e)
		{
			string strMaxRecords = ddlMaxRecords.SelectedItem.Text;
			string strPage = dgData.CurrentPageIndex.ToString();
			string strPageSize = ddlPageSize.SelectedItem.Text;

			int iPSize = Int32.Parse(strPageSize) * iC;
			string strPSize = iPSize.ToString();

			string strRedirect = "fTable.aspx?db=" + strDB + "&table=" + strTable + "&filter=" + HttpUtility.UrlEncode(Filter()) + "&Sort=" + HttpUtility.UrlEncode(strSort) + "&MaxRecords=" + strMaxRecords + "&PageSize=" + strPSize + "&page=" + strPage;
			Response.Redirect(strRedirect);
		}

		/// <summary>
		/// A new query starts at page 0, since the old index may exceed the page count of the new
		/// result.
		/// </summary>
		private void cmdQuery_Click(object sender, System.EventArgs e)
		{
			dgData.CurrentPageIndex = 0;
			Query();
		}

		/// <summary>
		/// The page size must be set before binding so the grid splits the rows correctly.
		/// </summary>
		private void Query()
		{
			dgData.PageSize = Int32.Parse(ddlPageSize.SelectedItem.Text);
			BuildDataGridData();
		}

		private void BuildDataGridData()
		{
			dgData.DataSource = BuildTableData();
			dgData.DataBind();
		}

		/// <summary>
		/// Builds a string table for the grid, or returns null when the table has no zz_table_book
		/// or zz_table_apply entry. Slot indices count intervals from midnight: with start 8:00,
		/// end 18:00 and interval 30, sindex is 16 and eindex is 36, giving 20 columns labelled
		/// 8:00 to 17:30.
		/// </summary>
		private DataTable BuildTableData()
		{
			// Despite their names, hh and mi hold the selected year and month.
			string hh = ddlYY.SelectedItem.Text;
			string mi = ddlMM.SelectedItem.Text;
			string dd = ddlDD.SelectedItem.Text;
			int h = int.Parse(hh);
			int m = int.Parse(mi);
			int d = int.Parse(dd);

			// header
			string strSQL = "select columnname,bcolumnname,ecolumnname,bhh,bmi,ehh,emi,iinterval,rtablename from zz_table_book where tablename='" + strTable + "'";
			DataTable dtTD = oDB.DataTable(strSQL);
			if (dtTD.Rows.Count == 0)
				return null;

			string strColumnName = dtTD.Rows[0][0].ToString();
			string strBColumnName = dtTD.Rows[0][1].ToString();
			string strEColumnName = dtTD.Rows[0][2].ToString();
			string strBHH = dtTD.Rows[0][3].ToString();
			string strBMI = dtTD.Rows[0][4].ToString();
			string strEHH = dtTD.Rows[0][5].ToString();
			string strEMI = dtTD.Rows[0][6].ToString();
			string strInterval = dtTD.Rows[0][7].ToString();
			string strRTableName = dtTD.Rows[0][8].ToString();

			DataTable dataTable = new DataTable();
			string[] arrColumnName = cStr.Split(strColumnName);
			for (int i = 0; i < arrColumnName.Length; i++)
				dataTable.Columns.Add(A(arrColumnName[i]), Type.GetType("System.String"));

			int iBHH = Int32.Parse(strBHH);
			int iBMI = Int32.Parse(strBMI);
			int iEHH = Int32.Parse(strEHH);
			int iEMI = Int32.Parse(strEMI);
			int iInterval = Int32.Parse(strInterval);

			int sindex = (iBHH * 60 + iBMI) / iInterval;
			int eindex = (iEHH * 60 + iEMI) / iInterval;

			for (int i = 0; i < eindex - sindex; i++)
			{
				int h1 = (i + sindex) * iInterval / 60;
				int m1 = (i + sindex) * iInterval - h1 * 60;
				string hh1 = h1.ToString();
				string mi1 = m1.ToString();
				if (mi1.Length == 1) mi1 = "0" + mi1;
				dataTable.Columns.Add(hh1 + ":" + mi1, Type.GetType("System.String"));
			}

			// body
			int minimum = (eindex - sindex) * iInterval;
			// Access expressions for the window start on the chosen day and for its end, minimum
			// minutes later (600 in the example).
			string dtBegin = "cdate('" + hh + "-" + mi + "-" + dd + " " + strBHH + ":" + strBMI + "')";
			string dtEnd = "dateadd('n'," + minimum + "," + dtBegin + ")";
			string strBody = "";
			string strBodyValue = "";

			strSQL = "select columnlist,valuelist from zz_table_apply where tablename='" + strTable + "' and rtablename='" + strRTableName + "'";
			DataTable dtBody = oDB.DataTable(strSQL);
			if (dtBody.Rows.Count == 0)
				return null;

			strBody = dtBody.Rows[0][0].ToString();
			strBodyValue = dtBody.Rows[0][1].ToString();
			strBodyValue = strBodyValue.Replace("%c%", strC.Replace("'", "''"));
			strBodyValue = strBodyValue.Replace("%e%", strE.Replace("'", "''"));

			string strMaxRecords = "100";
			if (ddlMaxRecords.SelectedIndex != -1)
				strMaxRecords = ddlMaxRecords.SelectedItem.Text;

			// Concatenates the leading columns, with nulls as '', into one key; it is read as the
			// record's key and compared on the booking table to find that record's bookings.
			string strOrder = "";
			for (int i = 0; i < arrColumnName.Length; i++)
				strOrder = cStr.Merge(strOrder, "iif(" + arrColumnName[i] + " is null,''," + arrColumnName[i] + ")", "+','+");

			// Result columns are the leading columns, then id at index n, then the key at n+1,
			// which the loop below reads by position.
			strSQL = "select top " + strMaxRecords + " " + strColumnName + ",id," + strOrder + " from " + strTable + " " + Where() + " " + strSort;
			DataTable dt = oDB.DataTable(strSQL);
			foreach (DataRow dr in dt.Rows)
			{
				DataRow newRow = dataTable.NewRow();
				for (int j = 0; j < arrColumnName.Length; j++)
					newRow[j] = dr[j].ToString();

				string strId = dr[arrColumnName.Length].ToString();
				string strIR = dr[arrColumnName.Length + 1].ToString();

				// Every slot first gets a "bookable" link whose signed insert copies the
				// configured values, the slot's start and start plus one interval, and "table;id"
				// into the booking table; Initial runs it when the link is followed.
				for (int j = 0; j < eindex - sindex; j++)
				{
					int h1 = (j + sindex) * iInterval / 60;
					int m1 = (j + sindex) * iInterval - h1 * 60;
					DateTime xx = new DateTime(h, m, d, h1, m1, 0);
					string value = xx.ToString();

					string strField = strBody + "," + strBColumnName + "," + strEColumnName + ",ir";
					string strValue = strBodyValue + ",cdate('" + value + "'),dateadd('n'," + strInterval + ",cdate('" + value + "')),'" + strTable + ";" + strId + "'";
					strSQL = "insert into " + strRTableName + "(" + strField + ") select " + strValue + " from " + strTable + " where id=" + strId;

					string strLink = "fTableBook.aspx?db=" + strDB + "&table=" + strTable + "&page=" + dgData.CurrentPageIndex.ToString() + "&filter=" + HttpUtility.UrlEncode(Filter()) + "&insertsql=" + HttpUtility.UrlEncode(strSQL) + "&sign=" + cCheck.Sign(strDB, strC, strE, strSQL);
					newRow[j + arrColumnName.Length] = "<a href=\"" + strLink + "\"><img src=images/bookable.gif border=0 height=14 width=14></a>";
				}

				// Finds bookings for this record that overlap the window, meaning they start
				// inside it, end inside it or cover it, while excluding those marked 'unapproved'.
				// Times outside the window are clipped to the configured start or end.
				strSQL = "select id,cc,ce,iif(" + strBColumnName + ">" + dtBegin + ",hour(" + strBColumnName + ")," + strBHH + "),iif(" + strBColumnName + ">" + dtBegin + ",minute(" + strBColumnName + ")," + strBMI + "),iif(" + strEColumnName + "<" + dtEnd + ",hour(" + strEColumnName + ")," + strEHH + "),iif(" + strEColumnName + "<" + dtEnd + ",minute(" + strEColumnName + ")," + strEMI + ") from " + strRTableName + " where " + strOrder + "='" + strIR.Replace("'", "''") + "' and ((" + strBColumnName + ">" + dtBegin + " and " + strBColumnName + "<" + dtEnd + ") or (" + strEColumnName + ">" + dtBegin + " and " + strEColumnName + "<" + dtEnd + ") or (" + strBColumnName + "<=" + dtBegin + " and " + strEColumnName + ">=" + dtEnd + ")) and s<>'unapproved'";
				DataTable dtC = oDB.DataTable(strSQL);
				foreach (DataRow drC in dtC.Rows)
				{
					string strBookingId = drC[0].ToString();
					string strBookingC = drC[1].ToString();
					string strBookingE = drC[2].ToString();
					string strBBHH = drC[3].ToString();
					string strBBMI = drC[4].ToString();
					string strEBHH = drC[5].ToString();
					string strEBMI = drC[6].ToString();
					int iBBHH = int.Parse(strBBHH);
					int iBBMI = int.Parse(strBBMI);
					int iEBHH = int.Parse(strEBHH);
					int iEBMI = int.Parse(strEBMI);
					// The start rounds down and the end rounds up: with interval 30, 9:10 to 10:20
					// gives slots 18 to 21, so the columns for 9:00, 9:30 and 10:00 are marked.
					int iSindex = (iBBHH * 60 + iBBMI) / iInterval;
					int iEindex = (iEBHH * 60 + iEBMI) / iInterval;
					if (iEBHH * 60 + iEBMI - iEindex * iInterval > 0)
						iEindex = iEindex + 1;

					// The caller's own bookings get a different image, and each marked slot links
					// to the booking through a translated "id = X" filter in the same format
					// lstFilter uses.
					string strImage = "booked.gif";
					if (strC == strBookingC && strE == strBookingE)
						strImage = "booking.gif";

					for (int j = iSindex - sindex; j < iEindex - sindex; j++)
					{
						string xxid = A("id") + " " + A("=") + " " + strBookingId;
						string strLink = "fTable.aspx?db=" + strDB + "&table=" + strRTableName + "&filter=" + xxid;
						newRow[j + arrColumnName.Length] = "<a href=\"" + strLink + "\"><img src=images/" + strImage + " border=0 height=14 width=14></a>";
					}
				}

				dataTable.Rows.Add(newRow);
			}

			return dataTable;
		}

		/// <summary>
		/// Rebuilds SQL from each "field operator value" item, using the two space positions from
		/// cCheck.Spaces. Names and values are translated back and quotes are doubled. A field that
		/// is not in the table, or a value cCheck.Value rejects, throws. The result is then
		/// and-joined with the read permission condition.
		/// </summary>
		private string Where()
		{
			string ret = "";
			string strFilter = "";
			foreach (ListItem objFilter in lstFilter.Items)
			{
				strFilter = objFilter.Text;
				int[] arrSpaces = cCheck.Spaces(strFilter, oLG);
				int p1 = arrSpaces[0];
				int p2 = arrSpaces[1];
				int pl = strFilter.Length;
				string strField = strFilter.Substring(0, p1);
				string strOperator = strFilter.Substring(p1 + 1, p2 - p1 - 1);
				string strValue = strFilter.Substring(p2 + 1, pl - p2 - 1);

				strField = N(strField);
				strOperator = N(strOperator);
				string[] arrValue = cStr.Split(strValue);
				strValue = "";
				for (int i = 0; i < arrValue.Length; i++)
					strValue = cStr.Merge(strValue, N(arrValue[i]));
				strValue = strValue.Replace("'", "''");

				string strValueType = "System.String";
				if (oDB.IsExist(strTable, strField))
					strValueType = oDB.Type(strTable, strField);
				if (!oDB.IsExist(strTable, strField) || !cCheck.Value(strOperator, strValue, strValueType))
					throw new Exception("invalid filter");

				// "like" matches anywhere with spaces as wildcards, so "red car" becomes
				// '%red%car%'; "prefix like" only adds a trailing %.
				if (strOperator == "like")
				{
					strValue = "'%" + strValue + "%'";
					strValue = strValue.Replace(" ", "%");
				}
				else if (strOperator == "prefix like")
				{
					strValue = "'" + strValue + "%'";
					strOperator = "like";
				}
				else if (strValueType == "System.String")
					strValue = "'" + strValue + "'";
				else if (strValueType == "System.DateTime")
					strValue = "#" + strValue + "#";

				// Strings and dates were already quoted whole, so inner commas become quote pairs:
				// 'a,b' becomes ('a','b').
				if (strOperator == "in")
				{
					if (strValueType == "System.String")
						strValue = strValue.Replace(",", "','");
					else if (strValueType == "System.DateTime")
						strValue = strValue.Replace(",", "#,#");
					strValue = "(" + strValue + ")";
				}

				strFilter = " " + strField + " " + strOperator + " " + strValue;
				ret = cStr.Merge(ret, strFilter, " and ");
			}
			ret = cStr.Merge(ret, strRFilter, " and ");
			if (ret != "")
				ret = " where " + ret;
			return ret;
		}

		/// <summary>
		/// Joins the display texts with " and ", which Initial splits again when the text comes
		/// back as the filter parameter.
		/// </summary>
		private string Filter()
		{
			string strF = "";
			foreach (ListItem objFilter in lstFilter.Items)
				strF = cStr.Merge(strF, objFilter.Text, " and ");
			return strF;
		}

		/// <summary>
		/// A passes names through oLG.Alias for display; N is applied to those display texts
		/// through oLG.Name to get back the names used in SQL.
		/// </summary>
		private string A(string strName)
		{ return oLG.Alias(strName); }

		private string N(string strAlias)
		{ return oLG.Name(strAlias); }
	}
}
