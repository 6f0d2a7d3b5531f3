/*
 * Builds and runs a form for one configured operation, chosen by the table and id in the query
 * string, inside the Access database named by db. Page_Load checks the request and picks the
 * caller's identity. The first request opens the database, translates the static captions and
 * builds one input per parameter. A postback reopens the database and rebuilds the same inputs so
 * that the button click can read them. ButtonClick passes the database path, the caller identity
 * and the entered values to a method loaded by name from a library in the bin folder.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace eMis
{
	public class fTableExecution : System.Web.UI.Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
            // The c and e query values only have to be present here; the identity comes from the
            // cookie check below.
            if ((Request["c"] != null) && (Request["e"] != null) && (Request["db"] != null)
                && (Request["table"] != null) && (Request["id"] != null))
            {
                strDB = Request["db"];
                // who runs it: the signed login cookies of that database, as on every page, not the link's c and e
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
                strTable = Request["table"];
                strID = Request["id"];
            }
            else throw new Exception("no c,e,db,table,id");

            long lID;
            // strTable and strID are joined straight into SQL text later, so only word characters
            // are allowed in the table name and id must parse as a long. For example, "Jobs"
            // passes, but "Jobs x" throws.
            if (!Regex.IsMatch(strTable, "^\\w+$") || !long.TryParse(strID, out lID))
                throw new Exception("invalid table,id");

            // On a postback the dynamic inputs and the button must be rebuilt before events run,
            // or FindControl and the Click handler have nothing to attach to. InitPage is not
            // repeated on postback.
            if (!IsPostBack)
            {
                Initial();
            }
            else
            {
                InitDB();
                InitControls();
            }
		}

        private string strDB;
        private string strC;
        private string strE;
        private string strTable;
        private string strID;

        /// <summary>
        /// The connection is opened in InitDB and closed in Page_Unload.
        /// </summary>
        private cDB oDB = new cDB();
        private cLanguage oLG = new cLanguage();

        private void Page_Unload(object sender, System.EventArgs e)
        {
            oDB.CloseDatabase();
        }

        // ------------ initial -------------
        private void Initial()
        {
            InitDB();
            InitPage();
            InitControls();
        }

        private void InitDB()
        {
            string strDBPath = DBPath();

            string connectionstring
	            = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + strDBPath + ";User ID=Admin;Password=;";

            oDB.ConnectDatabase(connectionstring);
            // The dictionary must be built before InitPage calls A, because A looks up aliases
            // through oLG.
            oLG.Dictionary = oDB.BuildDictionary(oDB.Parameter("language"));
        }

        private void InitPage()
        {
            // Visits only the top-level controls and their direct children; anything nested deeper
            // is neither translated nor resized.
            for (int i=0;i<this.Controls.Count;i++)
            {
                string sType = this.Controls[i].ToString();
                int iStart = sType.LastIndexOf(".") + 1;
                int iLength =sType.Length;
                // Keeps the text after the last dot of the type name, e.g.
                // "System.Web.UI.WebControls.Label" becomes "Label".
                sType = sType.Substring(iStart, iLength - iStart);

                if (sType == "Literal")
                {
                    Literal oControl = (Literal)this.Controls[i];
                    oControl.Text = A(oControl.Text);                    
                }

                if (this.Controls[i].HasControls())
                {
                    for (int j = 0; j < this.Controls[i].Controls.Count; j++)
                    {
                        sType = this.Controls[i].Controls[j].ToString();
                        iStart = sType.LastIndexOf(".") + 1;
                        iLength = sType.Length;
                        sType = sType.Substring(iStart, iLength - iStart);

                        string[] sAllow = { "Label", "Button", "LinkButton", "RadioButton", "CheckBox", "HyperLink", "ListBox", "DropDownList", "CheckBoxList", "RadioButtonList", "DataGrid" };
                        // Every listed type gets the small font, but only the six text-bearing
                        // types below get their Text translated; list and grid controls are only
                        // resized.
                        if (Array.IndexOf(sAllow, sType) == -1) continue;

                        WebControl oControl = (WebControl)this.Controls[i].Controls[j];
                        oControl.Font.Size = FontUnit.XSmall;

                        if (sType == "Label")
                        {
                            Label oc = (Label)this.Controls[i].Controls[j];
                            oc.Text = A(oc.Text);
                        }

                        if (sType == "Button")
                        {
                            Button oc = (Button)this.Controls[i].Controls[j];
                            oc.Text = A(oc.Text);
                        }


                        if (sType == "LinkButton")
                        {
                            LinkButton oc = (LinkButton)this.Controls[i].Controls[j];
                            oc.Text = A(oc.Text);
                        }

                        if (sType == "RadioButton")
                        {
                            RadioButton oc = (RadioButton)this.Controls[i].Controls[j];
                            oc.Text = A(oc.Text);
                        }


                        if (sType == "CheckBox")
                        {
                            CheckBox oc = (CheckBox)this.Controls[i].Controls[j];
                            oc.Text = A(oc.Text);
                        }

                        if (sType == "HyperLink")
                        {
                            HyperLink oc = (HyperLink)this.Controls[i].Controls[j];
                            oc.Text = A(oc.Text);
                        }
                    }
                }
            }

        }

        private void InitControls()
        {
            string sql = "select application,parameterlist,valuelist from " + strTable + " where id="
                + strID;
            DataTable table = oDB.DataTable(sql);
            // Expects exactly one matching row; if none matches, Rows[0] throws here, while
            // ButtonClick returns quietly instead.
            string sApplication = table.Rows[0][0].ToString();
            string sParameters = table.Rows[0][1].ToString();
            string list = table.Rows[0][2].ToString();

            // The two split arrays are parallel: entry i of the value list belongs to parameter i,
            // so the value list needs at least as many entries as there are parameters.
            string[] sName = cStr.Split(sParameters);
            string[] sList = cStr.Split(list);


            for (int i = 0; i < sName.Length; i++)
            {
                Label oLabel = new Label();
                // The ll, ddl and txt prefixes plus the index are the IDs that ButtonClick later
                // looks up.
                oLabel.ID = "ll" + i.ToString();
                oLabel.Text = sName[i];
                // All generated controls go into the fourth top-level control, the same container
                // ButtonClick searches.
                this.Controls[3].Controls.Add(oLabel);

                if (sList[i] != "")
                {
                    DropDownList oList = new DropDownList();
                    oList.ID = "ddl" + i.ToString();
                    // A non-empty value list becomes a drop-down, one item per ';' part, e.g.
                    // "Low;High" gives two items; an empty list gives a free-text box.
                    string[] sL = cStr.Split(sList[i], ';');
                    for (int j = 0; j < sL.Length; j++) oList.Items.Add(sL[j]);
                    this.Controls[3].Controls.Add(oList);
                }
                else // textbox
                {
                    TextBox oText = new TextBox();
                    oText.ID = "txt" + i.ToString();
                    this.Controls[3].Controls.Add(oText);
                }                

            }


            // Button

            Button oButton = new Button();
            oButton.ID = "bn";
            // The caption is the application column from the same row.
            oButton.Text = sApplication;
            oButton.Click += new EventHandler(ButtonClick);
            this.Controls[3].Controls.Add(oButton);

        }

        private void ButtonClick(object sender, System.EventArgs e)
        {
            string sql = "select parameterlist,valuelist,library,class,method from " + strTable + " where id="
                + strID;
            DataTable table = oDB.DataTable(sql);
            // Re-reads the row instead of reusing InitControls' data, and does nothing when the
            // row is missing or any of library, class or method is blank.
            if (table.Rows.Count == 0) return;

            string sParameters = table.Rows[0][0].ToString();
            string list = table.Rows[0][1].ToString();
            string library = table.Rows[0][2].ToString();
            string classname = table.Rows[0][3].ToString();
            string methodname = table.Rows[0][4].ToString();

            if ((library == "") || (classname == "") || (methodname == "")) return;

            // The library name is resolved inside the bin folder under the page's directory.
            library = this.Page.MapPath("bin\\" + library);

            string[] sName = cStr.Split(sParameters);
            string[] sList = cStr.Split(list);

             
            // The first three arguments are fixed: database path, then strC and strE. The entered
            // values follow in parameter order, so two parameters give a five-element array.
            string[] sArg = new string[3 + sName.Length];
            sArg[0] = DBPath();
            sArg[1] = strC;
            sArg[2] = strE;
            


            for (int i = 0; i < sName.Length; i++)
            {
                if (sList[i] != "")
                {
                    string sId = "ddl" + i.ToString();
                    DropDownList oList = (DropDownList)this.Controls[3].FindControl(sId);
                    // Passes the shown text of the chosen item, not a separate value.
                    sArg[3 + i] = oList.SelectedItem.Text;
                }
                else
                {
                    string sId = "txt" + i.ToString();
                    TextBox oText = (TextBox)this.Controls[3].FindControl(sId);
                    sArg[3 + i] = oText.Text;
                }
            }
            cDynamicCall.Call(library, classname, methodname, sArg);

            return;
        }

        private string DBPath()
        {
            // GetFullPath resolves any ".." segments before the check, so a db name that climbs
            // out of the database folder throws. For example, "sales" maps to database\sales.mdb,
            // but "..\sales" fails.
            string strBase = Path.GetFullPath(this.Page.MapPath("") + "\\database\\");
            string strDBPath = Path.GetFullPath(strBase + strDB + ".mdb");
            if (!strDBPath.StartsWith(strBase, StringComparison.OrdinalIgnoreCase))
                throw new Exception("invalid db");
            return strDBPath;
        }

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent wires Load and Unload before the base OnInit runs.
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

        private string A(string strName)
        {
	        // Gives the display alias for a stored name; InitPage passes every caption through
	        // this.
	        return oLG.Alias(strName);
        }

        private string N(string strAlias)
        {
	        // Goes the other way, from alias back to name, through the same dictionary.
	        return oLG.Name(strAlias);
        }
	}
}
