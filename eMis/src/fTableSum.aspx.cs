/*
 * Shows grouped summary totals for one table in an Access database picked by the request. The user
 * builds a list of column–formula–value filters and picks the columns to group by. Page_Load
 * resolves the database name, the caller's c/e identity and the table. A first request runs
 * Initial, which opens the database, translates captions, fills the lists from metadata tables and
 * the query string, then queries. A postback only reopens the database, rebuilds the permission
 * filters and restores the sort, because the lists come back from view state. Every query combines
 * the checked group columns, the configured columnsum expression, the user filters and the
 * read-permission condition; Page_Unload closes the connection.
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
	public class fTableSum : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Literal liTitle;
		protected System.Web.UI.WebControls.DropDownList ddlFColumn;
		protected System.Web.UI.WebControls.DropDownList ddlFormula;
		protected System.Web.UI.WebControls.TextBox txtFValue;
		protected System.Web.UI.WebControls.DropDownList ddlFValue;
		protected System.Web.UI.WebControls.DropDownList ddlFMode;
		protected System.Web.UI.WebControls.ListBox lstFilter;
		protected System.Web.UI.WebControls.Button cmdAddFilter;
		protected System.Web.UI.WebControls.Button cmdDeleteFilter;
		protected System.Web.UI.WebControls.CheckBoxList clstVColumn;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.DropDownList ddlMaxRecords;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.DropDownList ddlPageSize;
		protected System.Web.UI.WebControls.Button cmdQuery;
		protected System.Web.UI.WebControls.Button cmdAddUpdate;
		protected System.Web.UI.WebControls.DataGrid dgData;
		protected System.Web.UI.WebControls.Label lblSort;

		/// <summary>
		/// Divisor for the page-size choices shown in ddlPageSize, multiplied back in
		/// cmdAddUpdate_Click; with 1, a choice of 20 is shown as "20" and sent as "20".
		/// </summary>
		private int iC=1;
		cDB oDB=new cDB();
		cLanguage oLG=new cLanguage();
		string strDB;
		string strC, strE;
		string strTable;
		string strSort;
		string strRFilter;
		string strUFilter;
		string strDFilter;

		private void Page_Load(object sender, System.EventArgs e)
		{
			if(Request["db"]!=null)
			{
				strDB=cCheck.Name(Request["db"]);
			}
			else
			{
				strDB="eb111";
			}
			// Cookie identity is used only when the "db" cookie names the same database as this
			// request; otherwise the caller is treated as public/visitor.
			if(Request.Cookies["db"]!=null
				&& Request.Cookies["c"]!=null
				&& Request.Cookies["e"]!=null
				&&Request.Cookies["db"].Value==strDB)
			{
				strC=Q(Request.Cookies["c"].Value);
				strE=Q(Request.Cookies["e"].Value);
			}
			else
			{
				strC="public";
				strE="visitor";
			}
			if(Request["table"]!=null)
			{
				strTable=Q(cCheck.Name(Request["table"]));
			}
			else
			{
				throw new Exception("no table");
			}
			// Event handlers run after Page_Load, so on postback the connection, the permission
			// filters and strSort must be restored here before any handler builds a query.
			if(!IsPostBack)
			{
				Initial();
			}
			else
			{
				InitDB();
				InitFilter();
				// The sort was kept in the hidden lblSort on the first load and comes back with
				// the label's state.
				strSort=lblSort.Text;
			}
		}

		private void Page_Unload(object sender, System.EventArgs e)
		{
			oDB.CloseDatabase();
		}

		/// <summary>
		/// Order matters: InitDB opens the connection used by every later step, InitFilter sets
		/// strRFilter before Query calls Where, and BuildColumnList fills ddlFColumn before
		/// BuildFilterValueList reads its selection.
		/// </summary>
		private void Initial()
		{
			InitDB();
			InitPage();
			InitFilter();

			string strCommand="select description from zz_table where tablename='"+strTable+"'";
			string strDescription=oDB.ExecuteScalar(strCommand);
			liTitle.Text=liTitle.Text+"-"+A(strTable)+"-"+strDescription;

			BuildColumnList();
			BuildFilterMode();
			BuildFilterValueList();
			BuildFormulaList();
			BuildMaxRecordList();
			BuildPageSizeList();

			string[] strArray;
			int i;
			// The incoming filter is split on " and " into one list item per condition, the same
			// form Filter() joins them in for the redirect.
			string strFilter=Request["filter"];
			if(strFilter!=null&&strFilter!="")
			{
				strArray=cStr.Split(strFilter," and ");
				for(i=0;i<strArray.Length;i++)
				{
					lstFilter.Items.Add(strArray[i]);
				}
			}

			// strSort is not part of the summary query; it is only carried forward in the URL
			// built by cmdAddUpdate_Click.
			if(Request["Sort"]!=null)
			{
				strSort=cCheck.Sort(Request["Sort"]);
			}
			else
			{
				strSort=" order by id desc";
			}
			lblSort.Text=strSort;
			lblSort.Visible=false;

			if(Request["page"]!=null)
			{
				// int.Parse throws on a non-numeric page value.
				dgData.CurrentPageIndex=int.Parse(Request["page"]);
			}
			
			Query();
		}

		/// <summary>
		/// Opens database\&lt;db&gt;.mdb under the page's folder, loads the language dictionary
		/// named by the "language" parameter, and throws "no table" unless zz_table_sum holds a
		/// non-empty columnsum for this table.
		/// </summary>
		private void InitDB()
		{			
			string strMapPath=Page.MapPath("");
			string strDBFile=strMapPath+"\\database\\"+strDB+".mdb";
			string strODB="Provider=Microsoft.Jet.OLEDB.4.0; Data Source="+strDBFile+";User ID=Admin;Password=;"; 
			oDB.ConnectDatabase(strODB);
			oLG.Dictionary=oDB.BuildDictionary(oDB.Parameter("language"));
			string strCommand="select columnsum from zz_table_sum where tablename='"+strTable+"'";
			string strColumnSum=oDB.ExecuteScalar(strCommand);
			if(strColumnSum==null||strColumnSum=="")
				throw new Exception("no table");
		}

		/// <summary>
		/// Walks only the top-level controls and their direct children, naming each by the last
		/// segment of its type name: top-level Literals are translated, listed child controls get
		/// an extra-small font, and the text-bearing ones among them are also translated; deeper
		/// controls are untouched.
		/// </summary>
		private void InitPage()
		{
			int i;
			string strClass;
			int iStart, iEnd;
			for(i=0;i<this.Controls.Count;i++)
			{
				// A control's ToString returns its full type name, so
				// "System.Web.UI.WebControls.Label" becomes "Label".
				strClass=this.Controls[i].ToString();
				iStart=strClass.LastIndexOf(".")+1;
				iEnd=strClass.Length;
				strClass=strClass.Substring(iStart,iEnd-iStart);
				if(strClass=="Literal")
				{
					Literal liText=(Literal)this.Controls[i];
					liText.Text=A(liText.Text);
				}
				if(this.Controls[i].HasControls())
				{
					for(int j=0;j<this.Controls[i].Controls.Count;j++)
					{
						strClass=this.Controls[i].Controls[j].ToString();
						iStart=strClass.LastIndexOf(".")+1;
						iEnd=strClass.Length;
						strClass=strClass.Substring(iStart,iEnd-iStart);
						string[] ss=new string[]{
							"Label","Button","LinkButton","RadioButton","CheckBox","HyperLink",
							"ListBox","DropDownList","CheckBoxList","RadioButtonList","DataGrid"
												};
						// The WebControl cast below is only attempted for the listed types; others
						// are skipped.
						if(Array.IndexOf(ss,strClass)==-1)
						{
							continue;
						}
						WebControl wc=(WebControl)this.Controls[i].Controls[j];
						wc.Font.Size=FontUnit.XSmall;
						if(strClass=="Label")
						{
							Label lbl=(Label)this.Controls[i].Controls[j];
							lbl.Text=A(lbl.Text);
						}
						else if(strClass=="Button")
						{
							Button cmd=(Button)this.Controls[i].Controls[j];
							cmd.Text=A(cmd.Text);
						}
						else if(strClass=="LinkButton")
						{
							LinkButton lbn=(LinkButton)this.Controls[i].Controls[j];
							lbn.Text=A(lbn.Text);
						}
						else if(strClass=="RadioButton")
						{
							RadioButton rbt=(RadioButton)this.Controls[i].Controls[j];
							rbt.Text=A(rbt.Text);
						}
						else if(strClass=="CheckBox")
						{
							CheckBox cbx=(CheckBox)this.Controls[i].Controls[j];
							cbx.Text=A(cbx.Text);
						}
						else if(strClass=="HyperLink")
						{
							HyperLink hlk=(HyperLink)this.Controls[i].Controls[j];
							hlk.Text=A(hlk.Text);
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds read, update and delete conditions that allow every ownership column kind. When
		/// zz_table_update has a filter for the table and the table has column s, approved rows may
		/// only be changed through the restricted kinds named there, while other rows keep the
		/// normal rule.
		/// </summary>
		private void InitFilter()
		{
			strRFilter=Filter("read","a,c,d,e,cc,cd,ce,uc,ud,ue");
			strUFilter=Filter("update","a,c,d,e,cc,cd,ce,uc,ud,ue");
			strDFilter=Filter("delete","a,c,d,e,cc,cd,ce,uc,ud,ue");
			string strCommand="select filter from zz_table_update where tablename='"+strTable+"'";
			string strUpdateFilter=oDB.ExecuteScalar(strCommand);
			if(strUpdateFilter!=""&&oDB.IsExist(strTable,"s"))
			{
				strUFilter="((s<>'approved' and "+strUFilter+") or (s='approved' and "+Filter("update",strUpdateFilter)+"))";
				strDFilter="((s<>'approved' and "+strDFilter+") or (s='approved' and "+Filter("delete",strUpdateFilter)+"))";
			}
		}

		/// <summary>
		/// Returns SQL condition text for strPermission on strTable. First it merges the caller's
		/// approved group d and sd values into lists and builds strD2, which matches access rows
		/// with no cd or a cd equal to, or a parent of, one of those groups. A superuser gets
		/// "1&gt;0". Otherwise the result starts from the false "1&lt;0" and each matching access
		/// row ORs in its clauses.
		/// </summary>
		private string Filter(string strPermission, string strType)
		{
			string strC1="";
			string strD1="";
			string strD2="cd is null";
			string strCommand="select d,sd from user_group where s='approved' and c='"+strC+"' and e='"+strE+"'";
			DataTable dt=oDB.DataTable(strCommand);
			foreach(DataRow dr1 in dt.Rows)
			{
				string strD=dr1[0].ToString();
				string strSD=dr1[1].ToString();
				strC1=cStr.Merge(strC1, strD);
				strD1=cStr.Merge(strD1, strSD);
				// For group "sales-east" this adds "cd='sales-east' or 'sales-east' like cd+'-%'",
				// so an access row with cd "sales" also applies.
				strD2=cStr.Merge(strD2, "cd='"+strD+"' or '"+strD+"' like cd+'-%'", " or ");
			}
			if(cCheck.Superuser(strC,strE))
				return "1>0";
			string strF="1<0";
			strCommand="select distinct c,d,e from access where s='approved'";
			strCommand=strCommand+" and ((cc is null or cc='"+strC+"') and ("+strD2+") and (ce is null or ce='"+strE+"'))";
			strCommand=strCommand+" and tablename='"+strTable+"'";
			strCommand=strCommand+" and permission like '%"+strPermission+"%'";
			DataTable dt2=oDB.DataTable(strCommand);
			foreach(DataRow dr2 in dt2.Rows)
			{
				string strC2=dr2[0].ToString();
				string strD3=dr2[1].ToString();
				string strE2=dr2[2].ToString();
				// Placeholders in access rows stand for the caller's own c, group d list, sd list
				// or e; a %d% or %sd% row is skipped when the caller has no such groups.
				if(strC2=="%c%")
					strC2=strC;
				if(strD3=="%d%")
				{
					if(strC1!="")
						strD3=strC1;
					else
						continue;
				}
				if(strD3=="%sd%")
				{
					if(strD1!="")
						strD3=strD1;
					else
						continue;
				}
				if(strE2=="%e%")
					strE2=strE;
				string strOZ="";
				string strOC="";
				string strOCC="";
				string strOUC="";
				string[] strType2=cStr.Split(strType);
				// Cases: all empty grants every row; c only matches by c, cc or uc; c with d
				// matches rows whose owner e belongs to those departments; c with e matches an
				// exact owner. A kind is added only when listed in strType and its column exists;
				// d takes precedence over e, and rows with no c add nothing unless d and e are
				// also empty.
				if(strC2==""&&strD3==""&&strE2=="")
					strOZ="1>0";
				else if(strC2!=""&&strD3==""&&strE2=="")
				{
					if(Array.IndexOf(strType2,"c")!=-1&&oDB.IsExist(strTable,"c"))
						strOC="  c='"+strC2+"'";
					if(Array.IndexOf(strType2,"cc")!=-1&&oDB.IsExist(strTable,"cc"))
						strOCC=" cc='"+strC2+"'";
					if(Array.IndexOf(strType2,"uc")!=-1&&oDB.IsExist(strTable,"uc"))
						strOUC=" uc='"+strC2+"'";
				}
				else if(strC2!=""&&strD3!="")
				{
					string strD4="";
					// A list "x,y" gives "d='x' or d like 'x-%' or d='y' or d like 'y-%'".
					string[] strD5=cStr.Split(strD3);
					for(int i=0;i<strD5.Length;i++)
						strD4=cStr.Merge(strD4, "d='"+strD5[i]+"' or d like '"+strD5[i]+"-%'", " or ");
					if(Array.IndexOf(strType2,"d")!=-1&&oDB.IsExist(strTable,"e"))
						strOC="  c='"+strC2+"' and  e in (select e from user_group where s='approved' and ("+strD4+"))";
					if(Array.IndexOf(strType2,"cd")!=-1&&oDB.IsExist(strTable,"ce"))
						strOCC=" cc='"+strC2+"' and ce in (select e from user_group where s='approved' and ("+strD4+"))";
					if(Array.IndexOf(strType2,"ud")!=-1&&oDB.IsExist(strTable,"ue"))
						strOUC=" uc='"+strC2+"' and ue in (select e from user_group where s='approved' and ("+strD4+"))";
				}
				else if(strC2!=""&&strE2!="")
				{
					if(Array.IndexOf(strType2,"e")!=-1&&oDB.IsExist(strTable,"e"))
						strOC="  c='"+strC2+"' and  e='"+strE2+"'";
					if(Array.IndexOf(strType2,"ce")!=-1&&oDB.IsExist(strTable,"ce"))
						strOCC=" cc='"+strC2+"' and ce='"+strE2+"'";
					if(Array.IndexOf(strType2,"ue")!=-1&&oDB.IsExist(strTable,"ue"))
						strOUC=" uc='"+strC2+"' and ue='"+strE2+"'";
				}
				if(strOZ!="")
					strF=cStr.Merge(strF,"("+strOZ+")"," or ");
				if(strOC!="")
					strF=cStr.Merge(strF,"("+strOC+")"," or ");
				if(strOCC!="")
					strF=cStr.Merge(strF,"("+strOCC+")"," or ");
				if(strOUC!="")
					strF=cStr.Merge(strF,"("+strOUC+")"," or ");
			}
			// Parenthesised so it can be ANDed into a where clause; with no matching access rows
			// the result is "(1<0)", which selects nothing.
			strF="("+strF+")";
			return strF;
		}

		/// <summary>
		/// The columngroup list supplies the grouping candidates, shown by alias in both the filter
		/// dropdown and the checkbox list; all start checked, so the first query groups by every
		/// column.
		/// </summary>
		private void BuildColumnList()
		{
			ddlFColumn.Items.Clear();
			clstVColumn.Items.Clear();
			string strCommand="select columngroup from zz_table_sum where tablename='"+strTable+"'";
			string strColumnSum=oDB.ExecuteScalar(strCommand);
			string[] strArray=cStr.Split(strColumnSum);
			for(int i=0;i<strArray.Length;i++)
			{
				ddlFColumn.Items.Add(A(strArray[i]));
				clstVColumn.Items.Add(A(strArray[i]));
			}
			for(int i=0;i<clstVColumn.Items.Count;i++)
			{
				clstVColumn.Items[i].Selected=true;
			}
		}

		private void BuildFilterMode()
		{
			ddlFMode.Items.Clear();
			ddlFMode.Items.Add(A("input"));
			ddlFMode.Items.Add(A("select"));
		}

		/// <summary>
		/// Mode index 0 is "input" and 1 is "select", following the order in BuildFilterMode, so
		/// the mode follows whichever value control BuildValueList made visible.
		/// </summary>
		private void BuildFilterValueList()
		{
			if(ddlFColumn.SelectedIndex==-1)
				return;
			string strColumn=N(ddlFColumn.SelectedItem.Text);
			txtFValue.Text="";
			BuildValueList(strColumn,txtFValue,ddlFValue);
			if(txtFValue.Visible)
				ddlFMode.SelectedIndex=0;
			else
				ddlFMode.SelectedIndex=1;
		}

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
			// A requested value is preselected only when it equals one of the four choices.
			if(Request["MaxRecords"]!=null)
			{
				string str=Request["MaxRecords"];
				ListItem lit=ddlMaxRecords.Items.FindByValue(str);
				if(lit!=null)
					lit.Selected=true;
			}
		}

		private void BuildPageSizeList()
		{
			ddlPageSize.Items.Clear();
			int[] ia=new int[]{10,20,50,100};
			for(int i=0;i<ia.Length;i++)
			{
				ia[i]=ia[i]/iC;
				string s=ia[i].ToString();
				ddlPageSize.Items.Add(s);
			}
			// A requested size is divided by iC before matching; with iC=1, a request for 40
			// matches nothing and the first item stays selected.
			if(Request["PageSize"]!=null)
			{
				string s1=Request["PageSize"];
				int i1=int.Parse(s1)/iC;
				string s2=i1.ToString();
				ListItem lit=ddlPageSize.Items.FindByValue(s2);
				if(lit!=null)
					lit.Selected=true;
			}
			else
			{
				ddlPageSize.SelectedIndex=0;
			}
		}

		/// <summary>
		/// Looks up the allowed values for the column, preferring none over another table's list by
		/// accepting rows with no table name or this table. Text containing "select" is run as a
		/// query and its first column listed; otherwise it is split as a list. A non-empty lookup
		/// shows the dropdown and hides the text box; an empty one does the reverse.
		/// </summary>
		private void BuildValueList(string strColumn, TextBox txtValue, DropDownList ddlValue)
		{
			ddlValue.Items.Clear();
			string strCommand="select values from zz_table_value where (tablename is null or tablename='"+strTable+"') and columnname='"+strColumn+"'";
			string strValue=oDB.ExecuteScalar(strCommand);
			if(strValue!="")
			{
				if(strValue.IndexOf("select")!=-1)
				{
					DataTable dt=oDB.DataTable(strValue);
					foreach(DataRow dr in dt.Rows)
					{
						string str=dr[0].ToString();
						ddlValue.Items.Add(A(str));
					}
				}
				else
				{
					string[] strArray=cStr.Split(strValue);
					for(int i=0;i<strArray.Length;i++)
						ddlValue.Items.Add(A(strArray[i]));
				}
				// Preselects the item equal to the typed text; BuildFilterValueList clears the
				// text first, so nothing is preselected there.
				ListItem lit=ddlValue.Items.FindByValue(txtValue.Text);
				if(lit!=null)
					lit.Selected=true;
				ddlValue.Visible=true;
				txtValue.Visible=false;
			}
			else
			{
				ddlValue.Visible=false;
				txtValue.Visible=true;
			}
		}

		/// <summary>
		/// In "select" mode the dropdown is filled with up to 1000 distinct values of the column
		/// from rows that pass the current filters and the read permission.
		/// </summary>
		private void BuildValueList(DropDownList ddlColumn, TextBox txtValue, DropDownList ddlValue, DropDownList ddlMode)
		{
			if(ddlColumn.SelectedIndex==-1)
				return;
			string strColumn=N(ddlColumn.SelectedItem.Text);
			string strMode=N(ddlMode.SelectedItem.Text);
			if(strMode=="select")
			{
				ddlValue.Items.Clear();
				string strCommand="select distinct top 1000 "+strColumn+" from "+strTable+Where();
				DataTable dt=oDB.DataTable(strCommand);
				foreach(DataRow dr in dt.Rows)
				{
					string str=dr[0].ToString();
					ddlValue.Items.Add(A(str));
				}
				ddlValue.Visible=true;
				txtValue.Visible=false;
			}
			else
			{
				ddlValue.Items.Clear();
				ddlValue.Visible=false;
				txtValue.Visible=true;
			}
		}

		private void ddlFColumn_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			BuildFilterValueList();
		}

		private void ddlFMode_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			BuildValueList(ddlFColumn,txtFValue,ddlFValue,ddlFMode);
		}

		/// <summary>
		/// The item stores the displayed, translated texts separated by spaces; Where later splits
		/// it back and maps each part with N. When both value controls qualify, the dropdown wins
		/// because it is checked second.
		/// </summary>
		private void cmdAddFilter_Click(object sender, System.EventArgs e)
		{
			string strColumn=ddlFColumn.SelectedItem.Text;
			string strFormula=ddlFormula.SelectedItem.Text;
			string strValue="";
			if(txtFValue.Visible&&txtFValue.Text!="")
				strValue=txtFValue.Text;
			if(ddlFValue.Visible&&ddlFValue.SelectedIndex!=-1)
				strValue=ddlFValue.SelectedItem.Text;
			if(strValue!="")
			{
				string strToBeAdded=strColumn+" "+strFormula+" "+strValue;
				lstFilter.Items.Add(strToBeAdded);
			}
		}

		private void cmdDeleteFilter_Click(object sender, System.EventArgs e)
		{
			if(lstFilter.SelectedIndex!=-1)
				lstFilter.Items.RemoveAt(lstFilter.SelectedIndex);
		}

		protected void dgData_PageIndexChanged(object sender, System.Web.UI.WebControls.DataGridPageChangedEventArgs e)
		{
			dgData.CurrentPageIndex=e.NewPageIndex;
			BuildDataGridData();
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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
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

		/// <summary>
		/// Passes the raw filter list, sort, row limit and page size multiplied back by iC on to
		/// fTable.aspx for the same database and table.
		/// </summary>
		private void cmdAddUpdate_Click(object sender, System.EventArgs e)
		{
			string strMaxRecords=ddlMaxRecords.SelectedItem.Text;
			string strSize=ddlPageSize.SelectedItem.Text;
			int i=int.Parse(strSize)*iC;
			string strPageSize=i.ToString();
			string strURL="fTable.aspx?db="+strDB
				+"&table="+strTable
				+"&filter="+HttpUtility.UrlEncode(Filter())
				+"&Sort="+HttpUtility.UrlEncode(strSort)
				+"&MaxRecords="+strMaxRecords
				+"&PageSize="+strPageSize;
			Response.Redirect(strURL);
		}

		private void cmdQuery_Click(object sender, System.EventArgs e)
		{
			dgData.CurrentPageIndex=0;
			Query();
		}

		private void Query()
		{
			// The page size must be set before binding so the grid pages with the chosen size.
			dgData.PageSize=int.Parse(ddlPageSize.SelectedItem.Text);
			BuildDataGridData();
		}

		private void BuildDataGridData()
		{
			dgData.DataSource=BuildTableData();
			dgData.DataBind();
		}

		/// <summary>
		/// Each checked alias is mapped back to its column with N and selected as that column,
		/// aliased with spaces replaced by underscores ("Sales Area" becomes Sales_Area), and also
		/// listed in group by. With nothing checked the result is a single total row over the
		/// filtered records.
		/// </summary>
		private DataTable BuildTableData()
		{
			String strCommand="select columnsum from zz_table_sum where tablename='"+strTable+"'";
			String strColumnSum=oDB.ExecuteScalar(strCommand);
			String strColumnSumYS="";
			String strColumnBy="";
			foreach(ListItem lit in clstVColumn.Items)
			{
				if(lit.Selected)
				{
					String strCAliase=lit.Text;
					String strC=N(strCAliase);
					strColumnSumYS=cStr.Merge(strColumnSumYS, strC+" as "+strCAliase.Replace(" ","_"),",");
					strColumnBy=cStr.Merge(strColumnBy, strC,",");
				}
			}
			if(strColumnSumYS!="")
			{
				strCommand="select "+strColumnSumYS+","+strColumnSum+" from "+strTable+" "+Where()+" group by "+strColumnBy;
			}
			else
			{
				strCommand="select "+strColumnSum+" from "+strTable+" "+Where();
			}
			DataTable ds=oDB.DataTable(strCommand);
			return ds;
		}

		/// <summary>
		/// Each list item is cut at the two positions cCheck.Spaces returns into column, formula
		/// and value. Column and formula are mapped back with N; the value is split, each part
		/// mapped with N, rejoined with cStr.Merge and its quotes doubled. The formula must be one
		/// of nine, and the column must exist or be offered in ddlFColumn. The read-permission
		/// condition is always ANDed last.
		/// </summary>
		private string Where()
		{
			string strWhere="";
			string strFilter="";
			foreach(ListItem lit in lstFilter.Items)
			{
				strFilter=lit.Text;
				int[] iSpaces=cCheck.Spaces(strFilter,oLG);
				int i=iSpaces[0];
				int j=iSpaces[1];
				int k=strFilter.Length;
				String strC=strFilter.Substring(0,i);
				String strF=strFilter.Substring(i+1,j-i-1);
				String strV=strFilter.Substring(j+1,k-j-1);
				strC=N(strC);
				strF=N(strF);
				String[] strArray=cStr.Split(strV);
				strV="";
				for(i=0;i<strArray.Length;i++)
					strV=cStr.Merge(strV,N(strArray[i]));
				strV=Q(strV);
				if(Array.IndexOf(new string[]{"like","prefix like","=",">",">=","<","<=","<>","in"},strF)==-1)
					throw new Exception("invalid filter");
				if(!oDB.IsExist(strTable,strC)&&ddlFColumn.Items.FindByText(A(strC))==null)
					throw new Exception("invalid filter");
				String strType="System.String";
				if(oDB.IsExist(strTable,strC))
					strType=oDB.Type(strTable,strC);
				// "like" wraps and spreads the value: "new york" becomes '%new%york%'. "prefix
				// like" gives 'abc%' and is sent as like.
				if(strF=="like")
				{
					strV="'%"+strV+"%'";
					strV=strV.Replace(" ","%");
				}
				else if(strF=="prefix like")
				{
					strV="'"+strV+"%'";
					strF="like";
				}
				else if(strType=="System.String")
					strV="'"+strV+"'";
				else if(strType=="System.DateTime")
				{
					if(strV.IndexOf("#")!=-1)
						throw new Exception("invalid filter");
					strV="#"+strV+"#";
				}
				else if(!IsToken(strV))
					throw new Exception("invalid filter");
				// For "in", a string 'a,b' becomes ('a','b') and a date #d1,d2# becomes
				// (#d1#,#d2#).
				if(strF=="in")
				{
					if(strType=="System.String")
						strV=strV.Replace(",","','");
					else if(strType=="System.DateTime")
						strV=strV.Replace(",","#,#");
					strV="("+strV+")";
				}
				strFilter=" "+strC+" "+strF+" "+strV;
				strWhere=cStr.Merge(strWhere,strFilter," and ");
			}
			strWhere=cStr.Merge(strWhere,strRFilter," and ");
			if(strWhere!="")
				strWhere=" where "+strWhere;
			return strWhere;
		}

		/// <summary>
		/// Joins the raw list texts with " and ", the form Initial splits them back on.
		/// </summary>
		private string Filter()
		{
			string strWhere="";
			foreach(ListItem lit in lstFilter.Items)
				strWhere=cStr.Merge(strWhere,lit.Text," and ");
			return strWhere;
		}

		/// <summary>
		/// "12.5" passes and "1 2" fails on the space; an empty string passes.
		/// </summary>
		private bool IsToken(string str)
		{
			foreach(char ch in str)
			{
				if(!Char.IsLetterOrDigit(ch)&&".,-+".IndexOf(ch)==-1)
					return false;
			}
			return true;
		}

		/// <summary>
		/// A maps a stored name to its display alias through the dictionary InitDB loads into oLG,
		/// and N maps an alias back.
		/// </summary>
		private string A(string strName)
		{
			return oLG.Alias(strName);
		}

		private string N(string strAlias)
		{
			return oLG.Name(strAlias);
		}

		/// <summary>
		/// Doubles single quotes so a value can sit inside a quoted SQL literal: it's becomes
		/// it''s; null is returned unchanged.
		/// </summary>
		private string Q(string str)
		{
			if(str==null)
				return str;
			return str.Replace("'","''");
		}

	}
}
