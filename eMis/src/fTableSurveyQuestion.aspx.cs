/*
 * Shows the questions of one survey stored in a table named by the query string, collects the
 * visitor's answers and writes them to a result table before redirecting to the result page.
 * Page_Load works out the database, the user identity (from cookies when the "db" cookie matches,
 * otherwise public/visitor) and the table. On the first request it also translates the page, sets
 * the title and fills the survey list, which is limited by the read filter that Filter builds from
 * the access table. BuildSurvey then recreates the question controls on every request, using
 * question row ids as control IDs. This lets ButtonClick find the posted answers with FindControl,
 * check that radio and check questions are answered, and insert rows.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.OleDb;

namespace eMis
{
	public class fTableSurveyQuestion : System.Web.UI.Page
	{
		/// <summary>
		/// Connected in InitDB on every request and closed again in Page_Unload, so each request
		/// opens its own connection.
		/// </summary>
		private cDB oDB=new cDB();
		private cLanguage oLG=new cLanguage();
		protected System.Web.UI.WebControls.Literal liTitle;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.DropDownList ddlSurvey;
		protected System.Web.UI.WebControls.Button cmdQueryResult;
		protected System.Web.UI.WebControls.Button cmdAddUpdate;

		/// <summary>
		/// strRFilter, strUFilter and strDFilter hold SQL where-clause fragments built by
		/// InitFilter for read, update and delete access; strC and strE are the user identity
		/// spliced into those queries.
		/// </summary>
		private string strDB,strC,strE,strTable,strRFilter,strUFilter,strDFilter;

		private void Page_Load(object sender, System.EventArgs e)
		{
            // Falls back to the "eb111" database when no db parameter is given.
            if (Request["db"] != null) strDB = cCheck.Name(Request["db"]); else strDB = "eb111";
			// Cookie identity is used only for the database it was issued for; quotes are doubled
			// because strC and strE are later placed inside SQL literals in Filter.
			if(Request.Cookies["db"]!=null && Request.Cookies["c"]!=null && Request.Cookies["e"]!=null && Request.Cookies["db"].Value==strDB)
			{
				strC=Request.Cookies["c"].Value.Replace("'","''");
				strE=Request.Cookies["e"].Value.Replace("'","''");
			}
			else
			{
				strC="public";
				strE="visitor";
			}

			// The page cannot work without a table, so a missing parameter throws.
			if(Request["table"]!=null)strTable=cCheck.Name(Request["table"]);else throw(new Exception("no table"));

			// On postback the dropdown items come back from view state, so only the connection and
			// the filters are rebuilt; translation and list filling happen once.
			if(!IsPostBack)
				Initial();
			else
			{
				InitDB();
				InitFilter();
			}

			// Runs on first load and on every postback, so the dynamic controls exist with the
			// same IDs before postback data and the apply button's Click are processed.
			BuildSurvey();
		}

		private void Page_Unload(object sender, System.EventArgs e)
		{
			oDB.CloseDatabase();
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
			this.ddlSurvey.SelectedIndexChanged += new System.EventHandler(this.ddlSurvey_SelectedIndexChanged);
			this.cmdQueryResult.Click += new System.EventHandler(this.cmdQueryResult_Click);
			this.cmdAddUpdate.Click += new System.EventHandler(this.cmdAddUpdate_Click);
			this.Unload += new System.EventHandler(this.Page_Unload);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void Initial()
		{
			// InitDB must come first because InitPage's translations through A need the dictionary
			// loaded there, and InitFilter queries oDB.
			InitDB();
			InitPage();
			InitFilter();

			string strSql="select description from zz_table where tablename='"+SqlText(strTable)+"'";
			string strTableDescription=oDB.ExecuteScalar(strSql);
			// Appends the translated table name and its description from zz_table to the
			// translated title.
			liTitle.Text=liTitle.Text+"-"+HttpUtility.HtmlEncode(A(strTable))+"-"+strTableDescription;
			BuildSurveyList();
		}

		private void cmdAddUpdate_Click(object sender, System.EventArgs e)
		{
			// Nothing is selected when the read filter matched no rows, so the button does
			// nothing.
			if(ddlSurvey.SelectedIndex==-1)return;
			string strSurvey=ddlSurvey.SelectedItem.Text;

			string filter = A("survey") + " = " +strSurvey;

			// Hands off to the generic table page, limited by the filter on the survey column.
			string url="fTable.aspx?db="+strDB+"&table="+strTable+"&filter="+HttpUtility.UrlEncode(filter);
			Response.Redirect(url);
		}

		private void cmdQueryResult_Click(object sender, System.EventArgs e)
		{
			if(ddlSurvey.SelectedIndex==-1)return;
			string strSurvey=ddlSurvey.SelectedItem.Text;
			string url="fTableSurveyResult.aspx?db="+strDB+"&table="+strTable+"&survey="+HttpUtility.UrlEncode(strSurvey);
			Response.Redirect(url);
		}

		private void InitDB()
		{
			// The .mdb file lives in a "database" folder under the page's directory, e.g.
			// database\eb111.mdb.
			string path=this.Page.MapPath("")+"\\database\\"+strDB+".mdb";
			string strConnection="Provider=Microsoft.Jet.OLEDB.4.0; Data Source="+path+";User ID=Admin;Password=;"; 
			oDB.ConnectDatabase(strConnection);
			// Loads the dictionary for the configured language; A and N translate through it.
			oLG.Dictionary=oDB.BuildDictionary(oDB.Parameter("language"));
		}

		/// <summary>
		/// Walks the top-level controls and one level of their children. The short type name comes
		/// from the text after the last dot, e.g. "System.Web.UI.WebControls.Label" gives "Label".
		/// Top-level Literals are translated; children of the listed types get an XSmall font, and
		/// only the text-bearing kinds from Label to HyperLink also get their text translated.
		/// </summary>
		private void InitPage()
		{
			//for the controls that has no controls
			for(int i=0;i<this.Controls.Count;i++)
			{
				string strType=this.Controls[i].ToString();
				int start=strType.LastIndexOf(".")+1;
				int end=strType.Length;
				strType=strType.Substring(start,end-start);

				if (strType=="Literal")
				{
					((System.Web.UI.WebControls.Literal)this.Controls[i]).Text=A(((System.Web.UI.WebControls.Literal)this.Controls[i]).Text);
				}

				//for other controls
				if(this.Controls[i].HasControls())
				{
					for(int c=0;c<this.Controls[i].Controls.Count;c++)
					{
						strType=this.Controls[i].Controls[c].ToString();
						start=strType.LastIndexOf(".")+1;
						end=strType.Length;
						strType=strType.Substring(start,end-start);

						string[] types=new string[]{"Label","Button","LinkButton","RadioButton","CheckBox","HyperLink",
													   "ListBox","DropDownList","CheckBoxList","RadioButtonList",
													   "DataGrid"};
						// List and grid types pass this check but only receive the font size.
						if(Array.IndexOf(types,strType)==-1)continue;

						WebControl webcontrol=((WebControl)this.Controls[i].Controls[c]);
						webcontrol.Font.Size=System.Web.UI.WebControls.FontUnit.XSmall;
					
						if(strType=="Label")
						{
							System.Web.UI.WebControls.Label lb=((System.Web.UI.WebControls.Label)this.Controls[i].Controls[c]);
							lb.Text=A(lb.Text);
						}
						else if(strType=="Button")
						{
							System.Web.UI.WebControls.Button bn=((System.Web.UI.WebControls.Button)this.Controls[i].Controls[c]);
							bn.Text=A(bn.Text);
						}
						else if(strType=="LinkButton")
						{
							System.Web.UI.WebControls.LinkButton lk=((System.Web.UI.WebControls.LinkButton)this.Controls[i].Controls[c]);
							lk.Text=A(lk.Text);
						}
						else if(strType=="RadioButton")
						{
							System.Web.UI.WebControls.RadioButton rb=((System.Web.UI.WebControls.RadioButton)this.Controls[i].Controls[c]);
							rb.Text=A(rb.Text);
						}
						else if(strType=="CheckBox")
						{
							System.Web.UI.WebControls.CheckBox ck=((System.Web.UI.WebControls.CheckBox)this.Controls[i].Controls[c]);
							ck.Text=A(ck.Text);
						}
						else if(strType=="HyperLink")
						{
							System.Web.UI.WebControls.HyperLink hl=((System.Web.UI.WebControls.HyperLink)this.Controls[i].Controls[c]);
							hl.Text=A(hl.Text);
						}
					}
				}
			}
		}

		private void InitFilter()
		{

			// Each permission gets the same list of column kinds that Filter may use to build
			// clauses.
			strRFilter=Filter("read","a,c,d,e,cc,cd,ce,uc,ud,ue");
			strUFilter=Filter("update","a,c,d,e,cc,cd,ce,uc,ud,ue");
			strDFilter=Filter("delete","a,c,d,e,cc,cd,ce,uc,ud,ue");

			string strSql="select filter from zz_table_update where tablename='"+SqlText(strTable)+"'";
			string strUDFilter=oDB.ExecuteScalar(strSql);
			// When zz_table_update holds a type list and the table has an s column, approved rows
			// are judged by that list while other rows keep the normal filter. For example, update
			// becomes "((s<>'approved' and F1) or (s='approved' and F2))".
			if(strUDFilter!="" && oDB.IsExist(strTable,"s"))
			{
				strUFilter="((s<>'approved' and "+strUFilter+")"+" or "+"(s='approved' and "+Filter("update",strUDFilter)+"))";
				strDFilter="((s<>'approved' and "+strDFilter+")"+" or "+"(s='approved' and "+Filter("delete",strUDFilter)+"))";
			}
		}

		/// <summary>
		/// Builds a where-clause fragment that limits rows of strTable for one permission. It first
		/// gathers the user's approved groups into strDs, strSDs and sCD. sCD lets access rows
		/// match when cd is null, equals a group d, or is a prefix of it, e.g. d "a-b" matches cd
		/// "a" through "'a-b' like 'a-%'". Superusers get "1&gt;0" (all rows); everyone else starts
		/// from "1&lt;0" (no rows), and each matching access row adds an OR clause.
		/// </summary>
		private string Filter(string strPermission,string strType)
		{
			string strDs="";
			string strSDs="";
			string sCD="cd is null";
			string strSql="select d,sd from user_group where s='approved' and c='"+strC+"' and e='"+strE+"'";

			System.Data.DataTable dtDE=oDB.DataTable(strSql);
			foreach(System.Data.DataRow row in dtDE.Rows)
			{
				string d=row[0].ToString();
				string sd=row[1].ToString();

				strDs=cStr.Merge(strDs,d);
				strSDs=cStr.Merge(strSDs,sd);
				sCD=cStr.Merge(sCD,"cd='"+d+"' or '"+d+"' like cd+'-%'"," or ");
			}

			if(cCheck.Superuser(strC,strE))return "1>0";

			string strFilter="1<0";
			strSql="select distinct c,d,e from access where s='approved'";
			strSql=strSql+" and ((cc is null or cc='"+strC+"') and ("+sCD+") and (ce is null or ce='"+strE+"'))";
			strSql=strSql+" and tablename='"+SqlText(strTable)+"'";
			strSql=strSql+" and permission like '%"+strPermission+"%'";

			System.Data.DataTable dt=oDB.DataTable(strSql);
			foreach(System.Data.DataRow row in dt.Rows)
			{
				string c=row[0].ToString();
				string d=row[1].ToString();
				string e=row[2].ToString();

				// Placeholders in access rows stand for the current user's values; %d% and %sd%
				// rows are skipped when the user has no groups.
				if(c=="%c%")c=strC;
				if(d=="%d%")if(strDs!="")d=strDs;else continue;
				if(d=="%sd%")if(strSDs!="")d=strSDs;else continue;
				if(e=="%e%")e=strE;

				string strThis="",strThisC="",strThisCC="",strThisUC="";
				string[] type=cStr.Split(strType);
				
				// An access row with no c, d or e grants the whole table.
				if(c=="" && d=="" && e=="")
				{
					strThis="1>0";
				}
				else if(c!="" && d=="" && e=="")
				{
					if(Array.IndexOf(type,"c")!=-1 && oDB.IsExist(strTable,"c"))strThisC="  c='"+c+"'";
					if(Array.IndexOf(type,"cc")!=-1 && oDB.IsExist(strTable,"cc"))strThisCC=" cc='"+c+"'";
					if(Array.IndexOf(type,"uc")!=-1 && oDB.IsExist(strTable,"uc"))strThisUC=" uc='"+c+"'";
				}
				else if(c!="" && d!="")
				{
					string wild=""; 
					string[] ds=cStr.Split(d);
					for(int i=0;i<ds.Length;i++)
						wild=cStr.Merge(wild,"d='"+ds[i]+"' or d like '"+ds[i]+"-%'"," or ");
				
					if(Array.IndexOf(type,"d")!=-1 && oDB.IsExist(strTable,"e"))strThisC="  c='"+c+"' and  e in (select e from user_group where s='approved' and ("+wild+"))";
					if(Array.IndexOf(type,"cd")!=-1 && oDB.IsExist(strTable,"ce"))strThisCC=" cc='"+c+"' and ce in (select e from user_group where s='approved' and ("+wild+"))";
					if(Array.IndexOf(type,"ud")!=-1 && oDB.IsExist(strTable,"ue"))strThisUC=" uc='"+c+"' and ue in (select e from user_group where s='approved' and ("+wild+"))";
				}
				else if(c!="" && e!="")
				{
					if(Array.IndexOf(type,"e")!=-1 && oDB.IsExist(strTable,"e"))strThisC="  c='"+c+"' and  e='"+e+"'";
					if(Array.IndexOf(type,"ce")!=-1 && oDB.IsExist(strTable,"ce"))strThisCC=" cc='"+c+"' and ce='"+e+"'";
					if(Array.IndexOf(type,"ue")!=-1 && oDB.IsExist(strTable,"ue"))strThisUC=" uc='"+c+"' and ue='"+e+"'";
				}

				// Each clause is added only if its column kind was requested and exists in the
				// table, and the clauses are ORed onto the running filter.
				if(strThis!="")strFilter=cStr.Merge(strFilter,"("+strThis+")"," or ");
				if(strThisC!="")strFilter=cStr.Merge(strFilter,"("+strThisC+")"," or ");
				if(strThisCC!="")strFilter=cStr.Merge(strFilter,"("+strThisCC+")"," or ");
				if(strThisUC!="")strFilter=cStr.Merge(strFilter,"("+strThisUC+")"," or ");
			}
			// Wrapped in parentheses so callers can combine the result with "and" or "or".
			strFilter="("+strFilter+")";
			return strFilter;
		}

		private void BuildSurveyList()
		{
			// Only surveys that have at least one row readable under strRFilter are listed.
			string strSql="select distinct survey from "+SqlTable(strTable)+" where "+strRFilter;
			System.Data.DataTable dt=oDB.DataTable(strSql);
            foreach(System.Data.DataRow row in dt.Rows)
			{
				string strS=row[0].ToString();
				ddlSurvey.Items.Add(strS);
			}

			//query parameters
            if(Request["survey"]!=null)
			{
                string strS = Request["survey"];
				// Items were added with identical text and value, so FindByValue matches a survey
				// name from the query string.
				ListItem li=ddlSurvey.Items.FindByValue(strS);
                if (li != null) li.Selected = true;
			}
		}


		/// <summary>
		/// Adds controls for each question of the selected survey to the fourth top-level page
		/// control, sorted by question. Each question gets its description and question text as
		/// labels, then an input chosen by mode. "radio" and "check" split the answer column into
		/// items, and "edit" gets a six-row text box. Other modes show only the labels.
		/// </summary>
		private void BuildSurvey()
		{
			if(ddlSurvey.SelectedIndex==-1)return;
			string strS=ddlSurvey.SelectedItem.Text;
			string strSql="select id,question,answer,mode,description from "+SqlTable(strTable)+" where survey='"+strS.Replace("'","''")+"' order by question";
			System.Data.DataTable dt=oDB.DataTable(strSql);
            foreach(System.Data.DataRow row in dt.Rows)
			{
				string strID=row[0].ToString();
				string strQuestion=row[1].ToString();
				string strAnswer=row[2].ToString();
				string strMode=row[3].ToString();
				string strQDescription=row[4].ToString();

				if(strQDescription!="")
				{
					AddLabel(strQDescription);
					// Label text is rendered without encoding, so "<br>" acts as a line break.
					AddLabel("<br>");
				}

				if(strQuestion!="")
				{
					AddLabel(strQuestion);
					AddLabel("<br>");
				}

				if(strAnswer!="" && strMode=="radio")
				{
					RadioButtonList rb=new RadioButtonList();
					string[] rbs=cStr.Split(strAnswer);
					for(int i=0;i<rbs.Length;i++)
						rb.Items.Add(rbs[i]);
					// The question row id becomes the control ID, and ButtonClick relies on it to
					// find the answer.
					rb.ID=strID;
					rb.RepeatDirection=RepeatDirection.Horizontal;
					rb.Font.Size=System.Web.UI.WebControls.FontUnit.XSmall;
					this.Page.Controls[3].Controls.Add(rb);
				}
				else if(strAnswer!="" && strMode=="check")
				{
					CheckBoxList ck=new CheckBoxList();
					string[] cks=cStr.Split(strAnswer);
					for(int i=0;i<cks.Length;i++)
						ck.Items.Add(cks[i]);
					ck.ID=strID;
					ck.RepeatDirection=RepeatDirection.Horizontal;
					ck.Font.Size=System.Web.UI.WebControls.FontUnit.XSmall;
					this.Page.Controls[3].Controls.Add(ck);
				}
				else if(strMode=="edit")
				{
					TextBox tb=new TextBox();
					tb.ID=strID;
					tb.TextMode=TextBoxMode.MultiLine;
					tb.Rows=6;
					tb.Width=Unit.Percentage(100);
					tb.Font.Size=System.Web.UI.WebControls.FontUnit.XSmall;
					this.Page.Controls[3].Controls.Add(tb);
					AddLabel("<br>");
				}

				AddLabel("<br>");
			}

			//button
			Button bn=new Button();
			// A fixed ID keeps the button the same across requests, so its Click reaches
			// ButtonClick.
			bn.ID="bn";
			bn.Text=A("apply");
			bn.Click+=new EventHandler(ButtonClick);
			this.Page.Controls[3].Controls.Add(bn);
		}

		private void AddLabel(string strText)
		{
			Label lb=new Label();
			lb.Text=strText;
			lb.Font.Size=System.Web.UI.WebControls.FontUnit.XSmall;
			this.Page.Controls[3].Controls.Add(lb);
		}

		/// <summary>
		/// Makes three passes over the questions. The first stops with an alert if a radio or check
		/// question is unanswered. The second collects up to ten classifiable answers as class0 to
		/// class9. The third inserts one result row per answer value and then redirects.
		/// </summary>
		private void ButtonClick(object sender, System.EventArgs e)
		{
			if(ddlSurvey.SelectedIndex==-1)return;
			string strS=ddlSurvey.SelectedItem.Text;

			string strSql="select id,question,answer,mode from "+SqlTable(strTable)+" where survey='"+strS.Replace("'","''")+"' order by question";
            System.Data.DataTable dtQuestion=oDB.DataTable(strSql);
            foreach(System.Data.DataRow row in dtQuestion.Rows)
			{
				string strID=row[0].ToString();
				string strQuestion=row[1].ToString();
				string strAnswer=row[2].ToString();
				string strMode=row[3].ToString();

				if(strAnswer!="" && strMode=="radio")
				{
					RadioButtonList rb=(RadioButtonList)this.Page.FindControl(strID);						
					if(rb.SelectedIndex==-1)
					{
						// Returns before anything is written, and the page re-renders with the
						// alert.
						OpenAlter(A("please finish")+" "+strQuestion);
						return;
					}
				}
				else if(strAnswer!="" && strMode=="check")
				{
					CheckBoxList ck=(CheckBoxList)this.Page.FindControl(strID);
					if(ck.SelectedIndex==-1)
					{
						OpenAlter(A("please finish")+" "+strQuestion);
						return;
					}
				}
			}

			int i=0;
			// Column and value lists shared by every insert. The user's c and e are literals,
			// while c, e, survey and question are selected from the question row to fill cc, ce,
			// survey and question.
			string strS4c="c,e,cc,ce,survey,question";
			string strV4c="'"+strC+"','"+strE+"',c,e,survey,question";

			strSql="select id,answer,mode from "+SqlTable(strTable)+" where survey='"+strS.Replace("'","''")+"' and classifiable='y' order by question";
            System.Data.DataTable dtAnswer=oDB.DataTable(strSql);
            foreach(System.Data.DataRow row in dtAnswer.Rows)
            {
                string strID = row[0].ToString();
                string strAnswer = row[1].ToString();
                string strMode = row[2].ToString();
                string strCValue = "";

                if (strAnswer != "" && strMode == "radio")
                {
                    RadioButtonList rb = (RadioButtonList)this.Page.FindControl(strID);
                    strCValue = rb.SelectedValue;
                }
                else if (strAnswer != "" && strMode == "check")
                {
                    CheckBoxList ck = (CheckBoxList)this.Page.FindControl(strID);
                    foreach (ListItem li in ck.Items)
                        if (li.Selected) strCValue = cStr.Merge(strCValue, li.Text, ";");
                }
                else if (strMode == "edit")
                {
                    TextBox tb = (TextBox)this.Page.FindControl(strID);
                    strCValue = tb.Text;
                    strCValue = strCValue.Replace("'", "");
                }

                // Only the first ten classifiable answers get a class column; later ones are read
                // but dropped.
                if (i < 10)
                {
                    strS4c = cStr.Merge(strS4c, "class" + i.ToString());
                    strV4c = cStr.Merge(strV4c, "'" + strCValue + "'");
                    i++;
                }
            
            }

			strSql="select rtablename from zz_table_survey where tablename='"+SqlText(strTable)+"'";
			string strRTable=oDB.ExecuteScalar(strSql);

			// Without a result table nothing is stored and no redirect happens.
			if(strRTable=="")return;

			strSql="select id,answer,mode from "+SqlTable(strTable)+" where survey='"+strS.Replace("'","''")+"' order by question";
			dtAnswer=oDB.DataTable(strSql);
			foreach(System.Data.DataRow row in dtAnswer.Rows)
			{
				string strID=row[0].ToString();
				string strAnswer=row[1].ToString();
				string strMode=row[2].ToString();
				
				string strCValue="";
				if(strAnswer!="" && strMode=="radio")
				{
					RadioButtonList rb=(RadioButtonList)this.Page.FindControl(strID);
					strCValue=rb.SelectedValue;
				}
				else if(strAnswer!="" && strMode=="check")
				{
					CheckBoxList ck=(CheckBoxList)this.Page.FindControl(strID);
					foreach(ListItem li in ck.Items)	
						if(li.Selected)strCValue=cStr.Merge(strCValue,li.Text,"'");
				}
				else if(strMode=="edit")
				{
					TextBox tb=(TextBox)this.Page.FindControl(strID);
					strCValue=tb.Text;
					strCValue=strCValue.Replace("'","");
				}

				string[] strVs=cStr.Split(strCValue,"'");
				for(int i2=0;i2<strVs.Length;i2++)
				{
					string strFields=strS4c+",answer";
					string strV=strV4c+",'"+strVs[i2]+"'";
					// For example: insert into R(c,e,cc,ce,survey,question,class0,answer) select
					// 'u','v',c,e,survey,question,'A','yes' from [T] where id=5.
					strSql="insert into "+strRTable+"("+strFields+") select "+strV+" from "+SqlTable(strTable)+" where id="+strID;
					oDB.ExecuteNonQuery(strSql);
				}
				
			}


			// Shows the results of the survey just answered.
			string url="fTableSurveyResult.aspx?db="+strDB+"&table="+strTable+"&survey="+HttpUtility.UrlEncode(strS);
			Response.Redirect(url);
		}

		private void ddlSurvey_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		
		}

		#region Misc

		private void OpenAlter(string strMessage)
		{
			// The script is written straight into the response, and only when the browser reports
			// JavaScript support.
			if(Page.Request.Browser.JavaScript)
			{
				string open="<script language='JavaScript'>window.alert('"+HttpUtility.JavaScriptStringEncode(strMessage)+"');</script>";
				Page.Response.Write(open);
			}
		}

		private string SqlText(string strValue)
		{
			// Doubles single quotes so the value can sit inside a SQL string literal.
			return strValue.Replace("'","''");
		}

		private string SqlTable(string strName)
		{
			// Brackets are refused because the name is itself wrapped in [ and ] for the query.
			if(strName.IndexOf("[")!=-1 || strName.IndexOf("]")!=-1)throw(new Exception("invalid table"));
			return "["+strName+"]";
		}
		#endregion

		#region Language Translation

		/// <summary>
		/// Returns oLG.Alias for the name.
		/// </summary>
		private string A(string strName)
		{
			return oLG.Alias(strName);;
		}

		/// <summary>
		/// Returns oLG.Name for the alias.
		/// </summary>
		private string N(string strAlias)
		{
			return oLG.Name(strAlias);;
		}
		#endregion
	}
}
