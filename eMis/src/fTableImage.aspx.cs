/*
 * Renders a registered table of an Access database as a grid of file links, ten per row, with
 * image files shown as thumbnails. Each request resolves the database, the user's company and
 * employee from cookies, and the table from the query string. A first request builds the filter
 * controls, class links and grid; a postback only reconnects and rebuilds the permission filters
 * before its event handler runs. User filters are kept as translated text in lstFilter and turned
 * into SQL by Where(), together with the read permission filter. The same filter text is passed on
 * when redirecting to fTable.aspx.
 */
using System;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
namespace eMis
{
	public class fTableImage : System.Web.UI.Page
	{
    // 定義函式庫
    cDB oDB = new cDB() ;
    /// <summary>
    /// Translates between names and displayed aliases. Its dictionary is only filled in InitDB,
    /// which both the first-request and postback paths run before any translation.
    /// </summary>
    cLanguage oLG = new cLanguage() ;

    // 定義變數
    int iC = 10 ;
		/// <summary>
		/// None of these survive between requests, so each one is set again on every load. strC and
		/// strE identify the user, strRFilter, strUFilter and strDFilter hold the read, update and
		/// delete permission conditions, and strSort is restored from lblSort on postback.
		/// </summary>
		string strDB, strC, strE, strTable, strSort, strRFilter, strUFilter, strDFilter ;

    // 定義控制項 : 標題
    protected System.Web.UI.WebControls.Literal liTitle;

    // 定義控制項 : 條件限制
    protected System.Web.UI.WebControls.DropDownList ddlFColumn;
		protected System.Web.UI.WebControls.DropDownList ddlFormula;
    protected System.Web.UI.WebControls.TextBox txtFValue;
    protected System.Web.UI.WebControls.DropDownList ddlFValue;
    protected System.Web.UI.WebControls.DropDownList ddlFMode;
	  protected System.Web.UI.WebControls.ListBox lstFilter;
		protected System.Web.UI.WebControls.Button cmdAddFilter;
		protected System.Web.UI.WebControls.Button cmdDeleteFilter;

    // 定義控制項 : 分類
		protected System.Web.UI.WebControls.DataGrid dgClass;

		// 定義控制項 : 查詢結果
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.DropDownList ddlMaxRecords;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.DropDownList ddlPageSize;
		protected System.Web.UI.WebControls.Button cmdQuery;
		protected System.Web.UI.WebControls.Button cmdAddUpdate;
    protected System.Web.UI.WebControls.DataGrid dgData;
		protected System.Web.UI.WebControls.Label lblSort;

    /// <summary>
    /// Runs before the control events, so the fields and connection set here are ready for the
    /// handlers. A request without a table in the query string fails. On postback, the permission
    /// filters must be rebuilt here because Where() needs strRFilter.
    /// </summary>
    private void Page_Load(object sender, System.EventArgs e)
		{
			// 讀取查詢字串
			if(Request["db"] != null) strDB = cCheck.Name(Request["db"]) ;
      else strDB = "eb111" ;

      // 讀取 Cookie
      if(Request.Cookies["db"] != null && Request.Cookies["c"] != null && Request.Cookies["e"] != null 
        && Request.Cookies["db"].Value == strDB) {
        // The cookie identity is used only when the db cookie names the database of this request;
        // otherwise the user is the public visitor below.
        strC = Request.Cookies["c"].Value ;
        strE = Request.Cookies["e"].Value ;
      }
      else {
        strC = "public" ;
        strE = "visitor" ;
      }  

      // 讀取查詢字串
			if(Request["table"] != null) strTable = Request["table"] ;
			else throw new Exception("no table") ;

      //初始設定
			if(!IsPostBack) {

        // 定義函式庫
        Initial() ;
      }
      else {
        // 定義函式庫
        InitDB() ;

        // 讀取 FILTER
        InitFilter() ;

        // 讀取 SORT
        strSort = lblSort.Text ;
      }
    }
    
		/// <summary>
		/// Closes the connection opened in InitDB at the end of every request.
		/// </summary>
		private void Page_Unload(object sender, System.EventArgs e)
		{
			// 關閉資料庫連線
			oDB.CloseDatabase() ;
		}

    #region Web Form Designer generated code
    /// <summary>
    /// InitializeComponent attaches the load, unload and control handlers before the base Init
    /// runs.
    /// </summary>
    protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: 此為 ASP.NET Web Form 設計工具所必須的呼叫。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// 此為設計工具支援所必須的方法 - 請勿使用程式碼編輯器修改
		/// 這個方法的內容。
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
    
    #region 公用函數
    // 初始設定
    private void Initial()
		{
      // 初始函式庫
      InitDB() ;

      // 初始設定
			InitPage() ;
    
      // 初始過濾機制
      InitFilter() ;
    
      // 填寫上方標題
      string strSql = "select description from zz_table where tablename='"+strTable+"'" ;
			// The title becomes the existing literal text, the translated table name and the
			// description from zz_table. A missing description leaves a trailing dash.
			string strResult = oDB.ExecuteScalar(strSql) ;
			liTitle.Text = liTitle.Text + "-" + A(strTable) + "-" + strResult ;

      // 設定條件控制項初始值
      BuildColumnList() ;
			// The mode list must be filled before BuildFilterValueList, which sets its
			// SelectedIndex. Both record lists must be filled before BuildDataGridClass and Query,
			// which read their selected text.
			BuildFilterMode() ;
      BuildFilterValueList() ;
			BuildFormulaList() ;
      BuildMaxRecordList() ;
			BuildPageSizeList() ;

      // 讀取分類
			BuildDataGridClass() ;

      // 讀取連結條件
      string strLinkFilter = Request["filter"] ;
			// A linked filter uses the same " and " joining as Filter(), so splitting on it
			// restores one list item per condition.
			if(strLinkFilter != null && strLinkFilter!="") {
				string[] aRecords = cStr.Split(strLinkFilter," and ") ;
				for(int i=0 ; i<aRecords.Length ; i++) lstFilter.Items.Add(aRecords[i]) ;
			}

      // 讀取連結排序
			if(Request["Sort"] != null) strSort = cCheck.Sort(Request["Sort"]) ;
      else strSort = " order by id desc" ;
			// The sort is kept in a hidden label so Page_Load can read it back on postback. The
			// default shows the newest ids first.
			lblSort.Text = strSort ;
			lblSort.Visible = false ;

      // 讀取連結頁碼
			if(Request["page"] != null) {
				// Restores the grid page from the link; a non-numeric value makes int.Parse throw.
				dgData.CurrentPageIndex = int.Parse(Request["page"]) ;
			}

      // 更新列表
      Query() ;
		}

    // 初始設定
  	private void InitDB()
		{
      // 開啟資料庫
			string strServerPath = Page.MapPath("") ;

			// The database file is looked up in a database folder under the page's directory,
			// named after strDB, and opened with the Jet OLE DB provider.
			string strDataSource0 = strServerPath + @"\database\" + strDB + ".mdb" ;
			string strDataSource  = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" 
        					        + strDataSource0 + ";User ID=Admin;Password=;" ;
			oDB.ConnectDatabase(strDataSource) ; 

      // 初始字典檔
      oLG.Dictionary = oDB.BuildDictionary(oDB.Parameter("language")) ;

      // 檢查資料表是否已登錄
      string strRegistered = oDB.ExecuteScalar("select tablename from zz_table_file where tablename='" + Q(strTable) + "'") ;
      // Only tables listed in zz_table_file may be shown. The name is compared without regard to
      // case, so "Photo" passes when "photo" is registered; anything else throws.
      if(strRegistered == null || !string.Equals(strRegistered,strTable,StringComparison.OrdinalIgnoreCase))
        throw new Exception("no table") ;
		}

  	/// <summary>
  	/// Translates static texts and shrinks fonts. A control's ToString gives its type's full name,
  	/// so the text after the last dot is the short type name used for matching.
  	/// </summary>
  	private void InitPage()
    {
      // 掃瞄所有控制項
			for(int i=0 ; i<this.Controls.Count ; i++) {
        string sTemp0 = this.Controls[i].ToString() ;
				int iStart = sTemp0.LastIndexOf(".")+1 ;
				int iEnd = sTemp0.Length ;
				string strType = sTemp0.Substring(iStart,iEnd-iStart) ;
        if(strType == "Literal") {
          Literal oLI = (Literal) this.Controls[i] ;
          oLI.Text = A(oLI.Text) ;
        }

        // 掃瞄所有次控制項
        if(this.Controls[i].HasControls()) {
			    for(int j=0 ; j<this.Controls[i].Controls.Count ;j++) {
            string sTemp = this.Controls[i].Controls[j].ToString() ;
				    int iS = sTemp.LastIndexOf(".")+1 ;
				    int iE = sTemp.Length ;
				    string strT = sTemp.Substring(iS,iE-iS) ;
            string [] aControl = new string []{"Label","Button","LinkButton","RadioButton","CheckBox","HyperLink","ListBox",
                                                                    "DropDownList","CheckBoxList","RadioButtonList","DataGrid"} ;
            
            // Only the listed types get the small font. Of these, only Label, Button, LinkButton,
            // RadioButton, CheckBox and HyperLink also get their text translated. Only children
            // one level below the top-level controls are visited.
            if(Array.IndexOf(aControl,strT) == -1) continue ;

            WebControl swcControl = (WebControl) this.Controls[i].Controls[j] ;
            swcControl.Font.Size = FontUnit.XSmall ;           
                          				
				    if(strT == "Label"){
                Label mController = (Label) this.Controls[i].Controls[j] ;
                mController.Text = A(mController.Text) ;
				    } 
				    else if(strT == "Button") {
                Button mController = (Button) this.Controls[i].Controls[j] ;
                mController.Text = A(mController.Text) ;
            }
				    else if(strT == "LinkButton"){
                LinkButton mController = (LinkButton) this.Controls[i].Controls[j] ;
                mController.Text = A(mController.Text) ;
            }
            else if(strT == "RadioButton"){
					      RadioButton mController = (RadioButton) this.Controls[i].Controls[j] ;
                mController.Text = A(mController.Text) ;
				    }
				    else if(strT == "CheckBox") {
					      CheckBox mController = (CheckBox) this.Controls[i].Controls[j] ;
                mController.Text = A(mController.Text) ;
				    }
				    else if(strT == "HyperLink") {
					      HyperLink mController = (HyperLink) this.Controls[i].Controls[j] ;
                mController.Text = A(mController.Text) ;
				    }
          } // 掃瞄控制項迴圈

        } // 控制項有次控制項
      } // 掃瞄控制項迴圈
    }

    /// <summary>
    /// Each condition covers the c/d/e, cc/cd/ce and uc/ud/ue column groups that exist in the
    /// table.
    /// </summary>
    private void InitFilter() 
    {
      // 使用者條件限制
      strRFilter = Filter("read","a,c,d,e,cc,cd,ce,uc,ud,ue") ;
      strUFilter = Filter("update","a,c,d,e,cc,cd,ce,uc,ud,ue") ;
      strDFilter = Filter("delete","a,c,d,e,cc,cd,ce,uc,ud,ue") ;

      // 自訂條件限制(更新)
      string strSql = "select filter from zz_table_update where tablename='" + strTable + "'" ;
      string strFilter = oDB.ExecuteScalar(strSql) ;

      // 自訂條件限制(刪除)
      if(strFilter != "" && oDB.IsExist(strTable,"s")) {
        // When zz_table_update holds a custom type list and the table has an s column, approved
        // rows get update and delete rights computed from that list. All other rows keep the
        // default rights.
        strUFilter = "((s<>'approved' and " + strUFilter + ") or (s='approved' and " + Filter("update",strFilter) + "))" ;
        strDFilter = "((s<>'approved' and " + strDFilter + ") or (s='approved' and " + Filter("delete",strFilter) + "))" ;
      }
    }

    // 建立條件限制
    private string Filter(string strPermission,string strType) 
    {
      // 找出使用者權限(d,sd)
      string strGroup = "" ;
      string strSubGroup = "" ;
      // Starts with "cd is null" so access rows without a department always match. Each group adds
      // cd='D' or 'D' like cd+'-%', so a user in group "A-1" also matches rules written for
      // cd='A'.
      string strUGroup = "cd is null" ;
      
      // The user's approved groups supply departments d and sub-departments sd. They are merged
      // into lists that replace the %d% and %sd% placeholders below.
      string strSql = "select d,sd from user_group where s='approved' and c='" + Q(strC) + "' and e='" + Q(strE) + "'" ;
      DataTable drdReader = oDB.DataTable(strSql) ;
			foreach(DataRow drdRecord in drdReader.Rows)  {
        string strD = drdRecord[0].ToString() ;
        string strSD = drdRecord[1].ToString() ;
        strGroup = cStr.Merge(strGroup,strD) ;
        strSubGroup = cStr.Merge(strSubGroup,strSD) ;
        strUGroup = cStr.Merge(strUGroup,"cd='" + strD + "' or '" + strD + "' like cd+'-%'"," or ") ;
      }

      // 檢查使用者是否為設定中的超級使用者
      if(cCheck.Superuser(strC,strE))  return "1>0" ;

      // Superusers get the always-true "1>0" whatever the access rows say. Everyone else starts
      // from the always-false "1<0", to which each grant is joined with or, so no matching rule
      // means no rows.
      string strFilter = "1<0" ;
      
      // 找出其他權限(tCompanyCode,tDepartmentCode,tEmpID,cCompanyCode,cDepartmentCode,cEmpID,uCompanyCode,uDepartmentCode,uEmpID)
      strSql = "select distinct c,d,e from access where s='approved'" 
                + " and ((cc is null or cc='" + Q(strC) + "') and (" + strUGroup + ") and (ce is null or ce='" + Q(strE) + "'))" ;
      strSql += " and tablename='" + strTable + "'" ;
      strSql += " and permission like '%" + strPermission + "%'" ;

      DataTable drdControl = oDB.DataTable(strSql) ;
      // Each access row names a company, department and employee scope. %c% and %e% become the
      // user's own values, and a row needing %d% or %sd% is skipped when the user has none.
      foreach(DataRow drdControlItem in drdControl.Rows) {
        string strTC = drdControlItem[0].ToString() ;
        if(strTC == "%c%") strTC = Q(strC) ;
        string strTD = drdControlItem[1].ToString() ;
        if(strTD == "%d%") if(strGroup!="") strTD = strGroup ; else continue ;
  		  if(strTD == "%sd%") if(strSubGroup!="") strTD = strSubGroup ; else continue ;

        string strTE = drdControlItem[2].ToString() ;
        if(strTE == "%e%") strTE = Q(strE) ;

        string strThis = "" ;
        string strThisC = "" ;
        string strThisCC = "" ;
        string strThisUC = "" ;
        string [] aType = cStr.Split(strType) ;

        // The order of cases matters. All-empty grants everything, and company alone grants by
        // company. Company with department wins over company with employee, and an empty company
        // with a department or employee adds nothing. Each grant needs its letter in strType and
        // its column in the table.
        if(strTC == "" && strTD == "" && strTE == "") strThis = "1>0" ;
        
        else if(strTC != "" && strTD == "" && strTE == "") {
          if(Array.IndexOf(aType,"c")!=-1 && oDB.IsExist(strTable,"c")) strThisC = "  c='" + strTC + "'" ;
          if(Array.IndexOf(aType,"cc")!=-1 && oDB.IsExist(strTable,"cc")) strThisCC = " cc='" + strTC + "'" ;
          if(Array.IndexOf(aType,"uc")!=-1 && oDB.IsExist(strTable,"uc")) strThisUC = " uc='" + strTC + "'" ;
        }
        
        else if(strTC != "" && strTD != "") {
          // Departments match hierarchically: entry "A" allows d='A' or d like 'A-%'. Employees in
          // approved groups of those departments are then matched through the e, ce or ue column.
          string strUserD = "" ;
          string [] aD = cStr.Split(strTD) ;
          for(int j=0 ; j<aD.Length ; j++) strUserD = cStr.Merge(strUserD,"d='"+aD[j]+"' or d like '"+aD[j]+"-%'"," or ") ;

          if(Array.IndexOf(aType,"d")!=-1 && oDB.IsExist(strTable,"e")) strThisC = "  c='" + strTC + "' and  e in (select e from user_group where s='approved' and (" + strUserD + "))" ;
          if(Array.IndexOf(aType,"cd")!=-1 && oDB.IsExist(strTable,"ce")) strThisCC = " cc='" + strTC + "' and ce in (select e from user_group where s='approved' and (" + strUserD + "))" ;
          if(Array.IndexOf(aType,"ud")!=-1 && oDB.IsExist(strTable,"ue")) strThisUC = " uc='" + strTC + "' and ue in (select e from user_group where s='approved' and (" + strUserD + "))" ;
        }
        
        else if(strTC != "" && strTE != "") {
          if(Array.IndexOf(aType,"e")!=-1 && oDB.IsExist(strTable,"e")) strThisC = "  c='" + strTC + "' and  e='" + strTE + "'" ;
          if(Array.IndexOf(aType,"ce")!=-1 && oDB.IsExist(strTable,"ce")) strThisCC = " cc='" + strTC + "' and ce='" + strTE + "'" ;
          if(Array.IndexOf(aType,"ue")!=-1 && oDB.IsExist(strTable,"ue")) strThisUC = " uc='" + strTC + "' and ue='" + strTE + "'" ;
        }

        if(strThis!="") strFilter = cStr.Merge(strFilter,"("+strThis+")"," or ") ;
        if(strThisC!="") strFilter = cStr.Merge(strFilter,"("+strThisC+")"," or ") ;
        if(strThisCC!="") strFilter = cStr.Merge(strFilter,"("+strThisCC+")"," or ") ;
        if(strThisUC!="") strFilter = cStr.Merge(strFilter,"("+strThisUC+")"," or ") ;
      }

			// The parentheses keep the or-chain intact when the result is joined with and in
			// Where() or InitFilter.
			strFilter = "(" + strFilter + ")" ;
			return strFilter ;
		}

    // 建立下拉選單 : 欄位
    private void BuildColumnList()
		{
			// 取出字串
			ddlFColumn.Items.Clear() ;
			// zz_table_file stores the table's column names as one delimited value, which is split
			// into list items shown as aliases.
			string strSql = "select columnname from zz_table_file where tablename='" + strTable + "'" ;
			string strResult = oDB.ExecuteScalar(strSql) ;
			
			// 設定
			string[] aRecords = cStr.Split(strResult) ;
			for(int i=0 ; i<aRecords.Length ; i++) ddlFColumn.Items.Add(A(aRecords[i])) ;
    }

    // 建立下拉選單 : 公式
    private void BuildFormulaList()
		{	
			// 設定
			ddlFormula.Items.Clear() ;
      // Operators are shown translated. Where() converts them back with N and relies on the names
      // like, prefix like and in.
      ddlFormula.Items.Add(A("like")) ;
			ddlFormula.Items.Add(A("prefix like")) ;
      ddlFormula.Items.Add(A("=")) ;
			ddlFormula.Items.Add(A(">")) ;
			ddlFormula.Items.Add(A(">=")) ;
			ddlFormula.Items.Add(A("<")) ;
			ddlFormula.Items.Add(A("<=")) ;
			ddlFormula.Items.Add(A("<>")) ;
      ddlFormula.Items.Add(A("in")) ;
    }

    // 建立下拉選單 : filter mode
    private void BuildFilterMode()
		{
			// 設定
			ddlFMode.Items.Clear() ;
			// Index 0 is free-text input and index 1 is the value drop-down; BuildFilterValueList
			// sets the mode by these positions.
			ddlFMode.Items.Add(A("input")) ;
			ddlFMode.Items.Add(A("select")) ;
    }

    // 建立下拉選單 : filter value
    private void BuildFilterValueList()
		{
      // Loads the predefined values for the column, then sets the mode to match whichever input
      // BuildValueList left visible.
      if(ddlFColumn.SelectedIndex == -1) return ;
      string strColumn = N(ddlFColumn.SelectedItem.Text );

      txtFValue.Text = "" ;
      BuildValueList(strColumn,txtFValue,ddlFValue) ;
      if(txtFValue.Visible) ddlFMode.SelectedIndex = 0 ;
      else ddlFMode.SelectedIndex = 1 ;
    }
    
    // 建立下拉選單 : filter value
    private void BuildValueList(string strColumn,TextBox txtValue,DropDownList ddlValue)
		{
      // 初始化
      ddlValue.Items.Clear() ;

			// 取出值
      string sSql, sTemp ;
			// Values may be defined for this table or for all tables (null tablename). The setting
			// is either a delimited list or, when it contains "select", a query whose first column
			// supplies the items.
			sSql = "select values from zz_table_value where (tablename is null or tablename='" + strTable 
        + "') and columnname='" + strColumn + "'" ;
			sTemp = oDB.ExecuteScalar(sSql) ;
			if(sTemp != "") {
        if(sTemp.IndexOf("select")!=-1) {
				  DataTable drdReader = oDB.DataTable(sTemp) ;
				  foreach(DataRow drdRecord in drdReader.Rows) {
					  string sValue = drdRecord[0].ToString() ;
					  ddlValue.Items.Add(A(sValue)) ;
				  }
 			  }
        else {
 				  string[] aRecords = cStr.Split(sTemp) ;
				  for(int i=0 ; i<aRecords.Length ; i++) ddlValue.Items.Add(A(aRecords[i])) ;
        }
        ListItem ddliValue = ddlValue.Items.FindByValue(txtValue.Text) ;
          if(ddliValue!=null) ddliValue.Selected = true ;
        ddlValue.Visible = true ;
        txtValue.Visible = false ;
			}
      else {
        ddlValue.Visible = false ;
        txtValue.Visible = true ;
      }
    }
    
    // 建立下拉選單 : filter value
    private void BuildValueList(DropDownList ddlColumn,TextBox txtValue,
      DropDownList ddlValue,DropDownList ddlMode)
		{
			// 檢查欄位是否有選擇
      if(ddlColumn.SelectedIndex == -1) return ;

      string strColumn = N(ddlColumn.SelectedItem.Text );
      // In select mode the list gets up to 1000 distinct values of the column, taken only from
      // rows passing the current filters and the read permissions through Where(). Otherwise the
      // text box is used.
      string strMode = N(ddlMode.SelectedItem.Text );

			// 只有下拉式選單才有值
			if(strMode == "select") {

        // 初始化
        ddlValue.Items.Clear() ;

				// 取出值
				string strSql = "select distinct top 1000 " + strColumn + " from " + strTable + Where() ;
				DataTable drdReader = oDB.DataTable(strSql) ;
				foreach(DataRow drdRecord in drdReader.Rows) {
					string strResult = drdRecord[0].ToString() ;
					ddlValue.Items.Add(A(strResult)) ;
				}

        ddlValue.Visible = true ;
        txtValue.Visible = false ;
 			}
      else {
        ddlValue.Items.Clear() ;
        ddlValue.Visible = false ;
        txtValue.Visible = true ;
      }		
    }

		// 建立下拉選單 : 每頁筆數
		private void BuildMaxRecordList()
		{
			// 取出值
			ddlMaxRecords.Items.Clear() ;
      // These limit the data query. A MaxRecords link value is selected only when it matches one
      // of them exactly.
      ddlMaxRecords.Items.Add("100") ;
      ddlMaxRecords.Items.Add("500") ;
      ddlMaxRecords.Items.Add("1000") ;
      ddlMaxRecords.Items.Add("5000") ;

			// 讀取連結資料
      if(Request["MaxRecords"] != null) {
        string strMaxRecords = Request["MaxRecords"] ;
        ListItem ddliMaxRecords = ddlMaxRecords.Items.FindByValue(strMaxRecords) ;
        if(ddliMaxRecords!=null) ddliMaxRecords.Selected = true ;
      }
    }
    
    // 建立下拉選單 : 每頁筆數
		private void BuildPageSizeList()
		{
			// 取出值
			ddlPageSize.Items.Clear() ;
      int [] aData = new int[] {10,20,50,100} ;
      for(int i=0 ; i<aData.Length ; i++) {
        // Shown sizes count grid rows, not files: 10, 20, 50 and 100 divided by iC give 1, 2, 5
        // and 10.
        aData[i] = aData[i] / iC ;
        string strData = aData[i].ToString() ;
 			  ddlPageSize.Items.Add(strData) ;
      }
  
			// 讀取連結資料
      if(Request["PageSize"] != null) {
        string strPageSize = Request["PageSize"] ;
        // A linked PageSize counts files, so PageSize=50 becomes 5 and selects "5". Values not in
        // the list select nothing here, and non-numeric ones throw.
        int iPageSize = int.Parse(strPageSize) / iC ;
        string strData2 = iPageSize.ToString() ;
        ListItem ddliPageSize = ddlPageSize.Items.FindByValue(strData2) ;
        if(ddliPageSize!=null) ddliPageSize.Selected = true ;
      }
      else ddlPageSize.SelectedIndex = 0 ;
    }

    // DataGird for Class
    protected void dgClass_PageIndexChanged(object sender, System.Web.UI.WebControls.DataGridPageChangedEventArgs e)
		{
			dgClass.CurrentPageIndex = e.NewPageIndex;
			BuildDataGridClass();
		}

		/// <summary>
		/// Lists the distinct non-empty values of the class column named in zz_table_class as
		/// links, ten per grid row. With no class column nothing is bound.
		/// </summary>
		private void BuildDataGridClass()
		{
      // 找每一頁大小
      string strMaxRecords = ddlMaxRecords.SelectedItem.Text ;

      // 找每一頁大小
      int tempPageSize = int.Parse(ddlPageSize.SelectedItem.Text) * iC ;
      string strPageSize = tempPageSize.ToString() ;

      // 找類別名稱
      string strSql = "select columnname from zz_table_class where tablename='" + strTable + "'" ;
			string strColumn = oDB.ExecuteScalar(strSql) ;
			if(strColumn != "") {
        strSql = "select distinct " + strColumn + " from " + strTable + " where " + strColumn + " is not null and " + strColumn + "<>''" ;

        // 找類別
        DataTable drdReader = oDB.DataTable(strSql) ;

        // 建立表格 - 每 index 筆為一行
			  int cellCount = 10 ;
			  DataTable dtbData = new DataTable() ;
			  // Binds enough empty rows for all values: 25 values give 25/10+1 = 3 rows, and 20
			  // values also give 3, with the last one empty.
			  for(int j=0 ; j<= (drdReader.Rows.Count/cellCount) ; j++) dtbData.Rows.Add(dtbData.NewRow()) ;
			  dgClass.DataSource = dtbData ;
			  dgClass.DataBind() ;

			  // 將類別填入字串中
			  for(int i=0 ; i<drdReader.Rows.Count ; i++) {
				  string strTemp = drdReader.Rows[i][0].ToString() ;
				  // Value i goes to row i/10, cell i%10, so value 23 lands in row 2, cell 3, using
				  // the cell's second control as its link. The raw value is kept in CommandName
				  // for filtering and encoded only for display.
				  LinkButton lnkbtn = (LinkButton) dgClass.Items[i/cellCount].Cells[i-(i/cellCount)*cellCount].Controls[1] ;
				  lnkbtn.Text = HttpUtility.HtmlEncode(strTemp) ;
				  lnkbtn.CommandName = strTemp ;
				  lnkbtn.CommandArgument = strColumn ;
			  }
      }    
    }

    protected void dgClass_ItemCommand(object sender, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			// 設定連結條件
			string strTemp = A(e.CommandArgument.ToString()) + " = " + e.CommandName ;
			// A class click replaces all filters with "alias = value", the same text form
			// cmdAddFilter builds, so Where() can parse it. It then restarts at the first page.
			lstFilter.Items.Clear() ;
			lstFilter.Items.Add(strTemp) ;
			dgData.CurrentPageIndex = 0 ;
			Query() ;
		}

		/// <summary>
		/// Filters are stored as "column operator value" in the displayed aliases, and Where()
		/// later splits and translates them back. An empty value adds nothing.
		/// </summary>
		private void cmdAddFilter_Click(object sender, System.EventArgs e)
		{
			// 檢查完整性
			string strColumn = ddlFColumn.SelectedItem.Text ;
			string strFunc = ddlFormula.SelectedItem.Text ;
			string strValue = "" ;

			// 設定搜尋文字
			if(txtFValue.Visible && txtFValue.Text != "") strValue = txtFValue.Text ;
			// If both inputs were visible, the drop-down value overrides the typed one.
			if(ddlFValue.Visible && ddlFValue.SelectedIndex != -1) strValue = ddlFValue.SelectedItem.Text ;

			// 新增限制
			if(strValue != "") {
				string strTemp = strColumn + " " + strFunc + " " + strValue ;
				lstFilter.Items.Add(strTemp) ;
			}
		}

		/// <summary>
		/// Removing the item is enough, because every query rebuilds its SQL from lstFilter.
		/// </summary>
		private void cmdDeleteFilter_Click(object sender, System.EventArgs e)
		{
			// 刪除限制
			if(lstFilter.SelectedIndex != -1)
				lstFilter.Items.RemoveAt(lstFilter.SelectedIndex) ;
		}

		/// <summary>
		/// Rebinding reruns the data query for the new page.
		/// </summary>
		protected void dgData_PageIndexChanged(object sender, System.Web.UI.WebControls.DataGridPageChangedEventArgs e)
		{
			dgData.CurrentPageIndex = e.NewPageIndex;
			BuildDataGridData();
		}

    private void ddlFColumn_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// 建立動態選單
			BuildFilterValueList() ;
		}

		/// <summary>
		/// Switching between input and select mode reloads or hides the value list.
		/// </summary>
		private void ddlFMode_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// 建立動態選單
			BuildValueList(ddlFColumn,txtFValue,ddlFValue,ddlFMode) ;
		}

    /// <summary>
    /// Opens fTable.aspx with the current filters, sort, limit and page. The page size is converted
    /// back to files, so "5" becomes 50.
    /// </summary>
    private void cmdAddUpdate_Click(object sender, System.EventArgs e)
    {
			// 找每一頁大小
			string strMaxRecords = ddlMaxRecords.SelectedItem.Text ;

			// 重算每一頁大小
			string strPageIndex = dgData.CurrentPageIndex.ToString() ;

			// 找每一頁大小
			string strSize0 = ddlPageSize.SelectedItem.Text ;
      int iSize = int.Parse(strSize0) * iC ;
      string strSize = iSize.ToString() ;

			// 新增單筆
			string strLink ;
			// Filter text and sort are URL-encoded because they contain spaces, quotes and
			// operators.
			strLink = "fTable.aspx?db=" + strDB + "&table=" + strTable + "&filter=" + HttpUtility.UrlEncode(Filter()) + "&Sort=" + HttpUtility.UrlEncode(strSort) 
				+ "&MaxRecords=" + strMaxRecords + "&PageSize=" + strSize + "&page=" + strPageIndex ;
			Response.Redirect(strLink) ;
    }

    // 查詢
		private void cmdQuery_Click(object sender, System.EventArgs e)
		{
			// 查詢
      dgData.CurrentPageIndex = 0 ;
			// A new query starts at the first page.
			Query() ;
		}

    #region 查詢及 DataGrid 繫結
    // 查詢
		private void Query()
		{
			// 讀取每頁連結資料
			dgData.PageSize = int.Parse(ddlPageSize.SelectedItem.Text) ;

			// 資料繫結
			BuildDataGridData() ;
		}

		private void BuildDataGridData()
		{
			dgData.DataSource = BuildTableData() ;
			dgData.DataBind() ;
		}

		/// <summary>
		/// Builds iC string columns whose cells hold ready-made anchor HTML, one cell per file.
		/// </summary>
		private DataTable BuildTableData()
		{
			// 讀取最大筆數
			string strMax = "100" ;
			// Limits rows to the selected maximum, or to 100 when nothing is selected.
			if(ddlMaxRecords.SelectedIndex!=-1) strMax = ddlMaxRecords.SelectedItem.Text ;

			// 讀取欄位
			string strSql = "select columntitle from zz_table_file where tablename='" + strTable + "'" ; 
			DataTable drdResult = oDB.DataTable(strSql) ;
			// Reads the title column configured for the table. InitDB has already checked that
			// zz_table_file lists the table.
			string strColumn = drdResult.Rows[0][0].ToString() ;

      // 建立表格 - 每 iC 筆為一行
			DataTable dtbData = new DataTable() ;
			for(int j=0 ; j<iC ; j++) dtbData.Columns.Add("",System.Type.GetType("System.String")) ;
			
			// 建立表格 - 每 cellCount 筆為一行
      DataRow drwData = null ;
			int iCount = 0 ;
			// Only the id, the title column and the file column are read. Rows are limited by the
			// filters and read permissions, and ordered by the kept sort.
			strSql = "select top " + strMax + " id," + strColumn + ",file from " + strTable + " " 
               + Where() + " " + strSort ;
			drdResult = oDB.DataTable(strSql) ;
			foreach(DataRow drwResult in drdResult.Rows) {
				string sId = drwResult[0].ToString() ;
				string sTitle = drwResult[1].ToString() ;
				string sFile = drwResult[2].ToString() ;
				
				// One record may list several files, each getting its own cell, so iCount counts
				// files rather than records.
				string[] sFiles = cStr.Split(sFile) ;
				for(int j=0 ; j<sFiles.Length; j++) {
					int iRow = (int) iCount/iC ;
					// A new row starts every iC files, and the finished row is added at that
					// point. iCount 20 gives iRow 2, closes row 1 and fills cell 0 of the new row;
					// iCount 23 fills cell 3.
					if(iCount == iRow*iC) {
						if(drwData != null) dtbData.Rows.Add(drwData) ; 
						drwData = dtbData.NewRow() ;
					}					
			
					string sLink = "file/" + strTable + "/" + sFiles[j] ;
					string strTemp = A("id") + " " + A("=") + " " + sId ;
					string sDetail = "fTable.aspx?db=" + strDB + "&table=" + strTable + "&filter=" + strTemp ;
					// The extension is the text after the last dot; a name without a dot yields
					// the whole name.
					string strType = sFiles[j].Substring(sFiles[j].LastIndexOf(".")+1,sFiles[j].Length-sFiles[j].LastIndexOf(".")-1) ;
					string [] aType = new string [] {"jpg","jpeg","gif","bmp","tif"} ;
					sLink = "\"" + HttpUtility.HtmlAttributeEncode(sLink) + "\"" ;
					string sText = HttpUtility.HtmlEncode(sTitle) ;
					// jpg, jpeg, gif, bmp and tif files, in any case such as "photo.JPG", show as
					// a 90x90 thumbnail. Other files show the encoded title, and both link to the
					// file under file/<table>/.
					if(Array.IndexOf(aType,strType.ToLower()) != -1) sText = "<img src=" + sLink + " height=90 width=90></img>" ;
					drwData[iCount-iRow*iC] = "<a href=" + sLink + ">" + sText + "</a>" ;
					iCount++;
			  }
		  }
			// Adds the last, possibly partial row; with no files the table has no rows.
			if(drwData != null) dtbData.Rows.Add(drwData) ;

			return dtbData ;
    }
    #endregion

    #region 轉換函數
    // Filter-函數 : 建立條件
    private string Where() 
		{
			// 將 ListItem 轉成String
			string strWhere = "" ;
			string strTemp = "" ;
			// Each item is "column operator value" in aliases. cCheck.Spaces gives the positions
			// of the two separating spaces, and the three parts are cut at them.
			foreach(ListItem Items in lstFilter.Items) {
				strTemp = Items.Text ;
				int[] aSpaces = cCheck.Spaces(strTemp,oLG) ;
				int iStart = aSpaces[0] ;
				int iMiddle = aSpaces[1] ;
				int iEnd = strTemp.Length ;
				// This local strC hides the user's company field of the same name inside this
				// loop.
				string strC = strTemp.Substring(0,iStart) ;
				string strF = strTemp.Substring(iStart+1,iMiddle-iStart-1) ;
				string strV = strTemp.Substring(iMiddle+1,iEnd-iMiddle-1) ;
        strC = N(strC) ;
				strF = N(strF) ;
        string[] aValues = cStr.Split(strV) ;
        strV = "" ;
        // A value may hold several items. Each is translated back to a name and has its quotes
        // doubled before merging.
        for(int i=0 ; i<aValues.Length ; i++) strV = cStr.Merge(strV,Q(N(aValues[i]))) ;
				
				// 判斷符號左右是否要加 ''
        string strType = "System.String" ;
        if(oDB.IsExist(strTable,strC)) strType = oDB.Type(strTable,strC) ;
        // The column must exist in the table and cCheck.Value must accept the operator and value
        // for its type; otherwise the request fails.
        if(!oDB.IsExist(strTable,strC) || !cCheck.Value(strF,strV,strType)) throw new Exception("invalid filter") ;
				// like wraps the value in % and turns spaces into %, so "ab c" becomes '%ab%c%'.
				// prefix like becomes like 'value%'. Other strings get quotes and dates get Jet's
				// # delimiters, while numbers stay bare.
				if(strF == "like") {
          strV = "'%" + strV + "%'" ;
          strV = strV.Replace(" ","%") ;
        }
        else if(strF == "prefix like") {
          strV = "'" + strV + "%'" ;
          strF = "like" ;
        }
				else if(strType == "System.String") strV = "'" + strV + "'" ;
        else if(strType == "System.DateTime") strV = "#" + strV + "#" ;
 
				if(strF == "in") {
          // For in, each comma gets its own delimiters, so 'a,b' becomes ('a','b') and #d1,d2#
          // becomes (#d1#,#d2#).
          if(strType == "System.String") strV = strV.Replace(",","','") ;
          else if(strType == "System.DateTime") strV = strV.Replace(",","#,#") ;
          strV = "(" + strV + ")" ;
        }

				strTemp = " " + strC + " " + strF + " " + strV ;
				strWhere = cStr.Merge(strWhere,strTemp," and ") ;
			} // 每筆過濾

			// The read permission filter is added to every query, and Filter never returns it
			// empty.
			strWhere = cStr.Merge(strWhere,strRFilter," and ") ;
			if(strWhere != "") strWhere = " where " + strWhere ;	
			return strWhere ;
		}

    // Filter-函數 : 建立過濾字串，傳遞至下頁使用
    private string Filter()
		{
			// 將 ListItem 轉成 String
			string strListFilter = "" ;
			// Joins the list with " and ", the separator Initial splits on when the filter comes
			// back in a link.
			foreach(ListItem Items in lstFilter.Items) strListFilter = cStr.Merge(strListFilter,Items.Text," and ") ;
			return strListFilter ;
    }

    // 字串中的單引號跳脫
    private string Q(string strValue)
    {
      // Doubles single quotes so a value can sit inside a '...' literal; null is returned
      // unchanged.
      if(strValue == null) return strValue ;
      return strValue.Replace("'","''") ;
    }
    
    // translation from name to alias
		private string A(string strName) 
		{
			// Name to alias through the dictionary built in InitDB. N does the reverse, so stored
			// filter texts built with A can be read back.
			return oLG.Alias(strName) ;
		}

		// translation from alias to name
		private string N(string strAlias)
		{
			return oLG.Name(strAlias) ;
		}
    #endregion 

    #endregion
  }
}
