/*
 * Login and registration form against an .mdb database chosen by the db query parameter. Every
 * request connects in Page_Load, loads the alias dictionary used to relabel controls, and closes
 * the connection in Page_Unload. Login checks the c, e and password fields against approved rows
 * of user_pwd. Register either stores a pending user for a c that already has an administrator, or
 * makes the user the first administrator and runs the setup statements. Either success ends in
 * Redirect, which writes 90-day db, c, e and sign cookies.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Security.Cryptography;
using System.Web;
using System.Web.Configuration;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace eMis
{
    public class fLogin : System.Web.UI.Page
    {
        /// <summary>
        /// One cDB and one cLanguage live for the request; InitDB must run before A, Login or
        /// Register touch them.
        /// </summary>
        cDB oDB = new cDB();
        cLanguage oLG = new cLanguage();
        
        private string strDB;
        /// <summary>
        /// Copied from the text boxes on every load, so the click handlers, which run after
        /// Page_Load, see the posted values.
        /// </summary>
        private string strC;
        private string strE;
        private string strPWD;

        protected System.Web.UI.WebControls.Literal liTitle;
        protected System.Web.UI.WebControls.Label Label1;
        protected System.Web.UI.WebControls.Label Label2;
        protected System.Web.UI.WebControls.Label Label3;
        protected System.Web.UI.WebControls.TextBox txtC;
        protected System.Web.UI.WebControls.TextBox txtE;
        protected System.Web.UI.WebControls.TextBox txtPWD;
        protected System.Web.UI.WebControls.Button cmdLogin;
        protected System.Web.UI.WebControls.Button cmdRegister;

        private void Page_Load(object sender, System.EventArgs e)
        {
            // Without a db parameter the page uses eb111; a given name passes through cCheck.Name
            // before it becomes part of the file path.
            if(Request["db"] != null) strDB = cCheck.Name(Request["db"]);
            else strDB = "eb111";
            strC = txtC.Text;
            strE = txtE.Text;
            strPWD = txtPWD.Text;
            // The first request also relabels controls; postbacks only reconnect so the click
            // handlers have a database.
            if(!IsPostBack) Initial();
            else            InitDB();
        }

        private void Page_Unload(object sender, System.EventArgs e)
        {
            // Closes the connection opened by InitDB at the end of every request.
            oDB.CloseDatabase();
        }

        private void Initial()
        {
            InitDB();
            InitPage();
        }

        private void InitDB()
        {
            // The file is database\<name>.mdb under the page's own folder.
            string strDBPath = Page.MapPath("") + "\\database\\" + strDB + ".mdb";
            string strConnection = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + strDBPath + ";User ID=Admin;Password=;";
            oDB.ConnectDatabase(strConnection);
            // The alias dictionary is built from the chosen database's language parameter, so
            // labels follow that database.
            oLG.Dictionary = oDB.BuildDictionary(oDB.Parameter("language"));
        }

        /// <summary>
        /// Walks top-level controls and their direct children only, taking the type name after the
        /// last dot of ToString; for example, System.Web.UI.WebControls.Label gives Label.
        /// Top-level Literals get their text replaced by its alias. Listed web controls get an
        /// extra-small font, and those among the seven handled kinds also get aliased text.
        /// ListBox, DropDownList, CheckBoxList, RadioButtonList and DataGrid are only resized.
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
                        // Any child not in the list, including plain HTML controls, is skipped;
                        // the WebControl cast below relies on this filter.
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
            this.cmdLogin.Click += new System.EventHandler(this.cmdLogin_Click);
            this.cmdRegister.Click += new System.EventHandler(this.cmdRegister_Click);
            this.Unload += new System.EventHandler(this.Page_Unload);
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion

        private void cmdLogin_Click(object sender, System.EventArgs e)
        {
            // All three fields must be non-empty, otherwise the click does nothing and no message
            // appears.
            if(strC != "" && strE != "" && strPWD != "") {
                if(Login()) { Redirect(); }
            }
        }

        private void cmdRegister_Click(object sender, System.EventArgs e)
        {
            if(strC != "" && strE != "" && strPWD != "") {
                if(Register()) { Redirect(); }
            }
        }

        private bool Login()
        {
            bool bLogin = false;

            // For this one e value the password is compared with the masterpwd application
            // setting, and neither user_pwd nor the c field is consulted.
            if(strE == "YOUR_MASTER_USER") bLogin = strPWD == WebConfigurationManager.AppSettings["masterpwd"];
            else {
                // Only approved rows match, so pending registrations cannot log in; Q doubles
                // single quotes inside the literals.
                string strSQL = "select pwd from user_pwd where s='approved' and c='" + Q(strC) + "' and e='" + Q(strE) + "'";
                string strPWD_D = oDB.ExecuteScalar(strSQL);
                // A stored value starting with pbkdf2: is hashed again with its own salt (the
                // second colon-separated field) and compared in full; any other stored value is
                // compared with the typed password as plain text.
                if(strPWD_D.StartsWith("pbkdf2:") ? strPWD_D == Hash(strPWD, strPWD_D.Split(':')[1]) : strPWD == strPWD_D) bLogin = true;
            }

            return bLogin;
        }

        private bool Register()
        {
            bool bLogin = false;
            // An existing row for the same c and e, whatever its status, blocks registration.
            string strSQL = "select id from user_pwd where c='" + Q(strC) + "' and e='" + Q(strE) + "'";
            string strT = oDB.ExecuteScalar(strSQL);
            
            if(strT != "") OpenAlter(A("sorry.user has existed."));
            else
            {
                // A non-empty result means this c already has an approved administrator, whose e
                // value is then shown in the confirmation message.
                strSQL = "select e from user_group where s='approved' and c='" + Q(strC) + "' and d='administrators'";
                string strMailList = oDB.ExecuteScalar(strSQL);

                if(strMailList != "")
                {
                    // The new user is stored as pending with a fresh salt; Register then returns
                    // false, so no cookies are written and no redirect happens.
                    strSQL = "insert into user_pwd(s,c,e,pwd) values('pending','" + Q(strC) + "','" + Q(strE) + "','" + Hash(strPWD, Salt()) + "')";
                    oDB.ExecuteNonQuery(strSQL);
                    OpenAlter(A("register successfully.please contact company administrator for approval,")+strMailList);
                }
                else
                {
                    // The first user for a c becomes an approved administrator and is logged in at
                    // once.
                    strSQL = "insert into user_group(s,c,e,d) values('approved','" + Q(strC) + "','" + Q(strE) + "','administrators')";
                    oDB.ExecuteNonQuery(strSQL);
                    strSQL = "insert into user_pwd(s,c,e,pwd) values('approved','" + Q(strC) + "','" + Q(strE) + "','" + Hash(strPWD, Salt()) + "')";
                    oDB.ExecuteNonQuery(strSQL);

                    // Each sql0 value of zz_table_init is executed as its own statement, in the
                    // order the query returns the rows.
                    strSQL = "select sql0 from zz_table_init";
                    DataTable oDT = oDB.DataTable(strSQL);

                    foreach(DataRow DR in oDT.Rows)
                    {
                        string strSQLAnother = DR[0].ToString();
                        oDB.ExecuteNonQuery(strSQLAnother);
                    }
                    
                    bLogin = true;
                }
            }

            return bLogin;
        }

        private void Redirect()
        {
            // Expiry dates are set on the db, c and e response cookies before new cookies with the
            // same names are added below.
            if(Request.Cookies["db"] != null && Request.Cookies["c"] != null && Request.Cookies["e"] != null)
            {
                Response.Cookies["db"].Expires = DateTime.Now.AddDays(-1);
                Response.Cookies["c"].Expires = DateTime.Now.AddDays(-1);
                Response.Cookies["e"].Expires = DateTime.Now.AddDays(-1);
            }
            HttpCookie oDB = new HttpCookie("db", strDB);
            oDB.Expires = DateTime.Now.AddDays(90);
            Response.Cookies.Add(oDB);
            HttpCookie oC  = new HttpCookie("c", strC);
            oC.Expires = DateTime.Now.AddDays(90);
            Response.Cookies.Add(oC);
            HttpCookie oE  = new HttpCookie("e", strE);
            oE.Expires = DateTime.Now.AddDays(90);
            Response.Cookies.Add(oE);
            // The sign value comes from cCheck.Sign over the same db, c and e values; fRole reads
            // c and e only when the db cookie equals its own db parameter.
            HttpCookie oSign = new HttpCookie("sign", cCheck.Sign(strDB, strC, strE));
            oSign.Expires = DateTime.Now.AddDays(90);
            Response.Cookies.Add(oSign);
            
            // The browser moves on to fTable.aspx only when both table and filter are in the
            // request; otherwise the login page renders again.
            if(Request["table"] != null && Request["filter"] != null) {
                string strTable = Request["table"];
                string strFilter = Request["filter"];
                string strURL = "fTable.aspx?db=" + strDB + "&table=" + strTable + "&filter=" + strFilter;
                Response.Redirect(strURL);
            }
        }

        /// <summary>
        /// 打开新页面.
        /// </summary>
        private void OpenWindow(string strURL)
        {
            // Nothing is written when the browser is not reported as supporting JavaScript.
            if(Page.Request.Browser.JavaScript)
            {
                string strJS = "<script language='JavaScript'>" + 
                    "wpointer=window.open('"+strURL+"','','toolbar=1,location=0,directories=0,status=1,menubar=1,scrollbars=1,resizable=1');wpointer.focus();" + 
                    "</script>";
                Page.Response.Write(strJS);
            }
        }

        /// <summary>
        /// 页面信息提示.
        /// </summary>
        private void OpenAlter(string strMessage)
        {
            if(Page.Request.Browser.JavaScript)
            {
                // The message is JavaScript-string-encoded, so quotes in an alias or an e value
                // cannot end the alert literal.
                string strJS = "<script language='JavaScript'>" + 
                    "window.alert('"+HttpUtility.JavaScriptStringEncode(strMessage)+"');" + 
                    "</script>";
                Page.Response.Write(strJS);
            }
        }

        /// <summary>
        /// Doubles each single quote for use inside an SQL string literal; null is returned as
        /// null.
        /// </summary>
        private static string Q(string strValue) { return strValue == null ? null : strValue.Replace("'", "''"); }

        // A registered password is stored as pbkdf2:<salt>:<hash>; one that an administrator types into the users table stays as typed.
        private static string Hash(string strPassword, string strSalt)
        {
            // PBKDF2 runs 10000 iterations over the base64-decoded salt to yield 32 bytes; the
            // salt stays in base64 form so Login can pass the stored field back unchanged.
            Rfc2898DeriveBytes oKey = new Rfc2898DeriveBytes(strPassword, Convert.FromBase64String(strSalt), 10000);
            return "pbkdf2:" + strSalt + ":" + Convert.ToBase64String(oKey.GetBytes(32));
        }

        private static string Salt()
        {
            // 16 random bytes from the cryptographic generator, which encode to 24 base64
            // characters.
            byte[] bSalt = new byte[16];
            new RNGCryptoServiceProvider().GetBytes(bSalt);
            return Convert.ToBase64String(bSalt);
        }

        /// <summary>
        /// A maps a name to its alias and N maps an alias back; both need InitDB to have set the
        /// dictionary first.
        /// </summary>
        private string A(string strName) { return oLG.Alias(strName); }
        private string N(string strAlias) { return oLG.Name(strAlias); }
    }
}
