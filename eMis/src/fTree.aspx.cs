/*
 * Shows the values of a hyphen-delimited hierarchy column of a table as a tree. zz_table_tree
 * names the column. BuildTree reads the distinct prefixes one level below the current node, from
 * approved rows of the user's company, and recurses into each. The user identity comes from the c
 * and e cookies, or is public/visitor, as in the other pages. The tree is built only on the first
 * load. SelectedNode and SearchNode find a node by its index path or by its full value.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Mail;
using Microsoft.Web.UI.WebControls;
using TreeView = Microsoft.Web.UI.WebControls.TreeView;
using TreeNode = Microsoft.Web.UI.WebControls.TreeNode;

namespace eMis {
	public class fTree : Page {
		protected Literal liTitle;
		protected TreeView tv;
		private cDB oDB = new cDB();
		private cLanguage oLG = new cLanguage();
		private string strDB,strC,strE,strTable;

		private void Page_Load(object sender, EventArgs e) {
			if (Request["db"] != null) strDB = cCheck.Name(Request["db"]); else strDB = "eb111";
			if (Request.Cookies["db"] != null && Request.Cookies["c"] != null && Request.Cookies["e"] != null && Request.Cookies["db"].Value == strDB) {
				strC = Request.Cookies["c"].Value;
				strE = Request.Cookies["e"].Value;
			} else {
				strC = "public";
				strE = "visitor";
			}
			if (Request["table"] != null) strTable = cCheck.Name(Request["table"]); else throw new Exception("no table");
			// The tree is built only on the first request; a postback only reconnects the
			// database.
			if (! IsPostBack) Initial(); else InitDB();
		}
		private void Page_Unload(object sender, EventArgs e) {
			oDB.CloseDatabase();
		}

		private void Initial() {
			InitDB();
			InitPage();
			string strSql,strDesc;
			strSql = "select description from zz_table where tablename='" + Q(strTable) + "'";
			strDesc = oDB.ExecuteScalar(strSql);
			liTitle.Text = liTitle.Text + "-" + HttpUtility.HtmlEncode(A(strTable)) + "-" + strDesc;
			BuildTreeView();
		}
		private void InitDB() {
			string strPath,strConn;
			strPath = this.Page.MapPath("") + "\\database\\" + strDB + ".mdb";
			strConn = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + strPath + ";User ID=Admin;Password=;";
			oDB.ConnectDatabase(strConn);
			oLG.Dictionary = oDB.BuildDictionary(oDB.Parameter("language"));
		}
		private void InitPage() {
			for (int i=0;i<this.Controls.Count;i++) {
				string strType = Controls[i].ToString();
				int intP1 = strType.LastIndexOf(".") + 1;
				int intP2 = strType.Length;
				strType = strType.Substring(intP1,intP2-intP1);
				if (strType == "Literal") {
					Literal liText = (Literal) this.Controls[i];
					liText.Text = A(liText.Text);
				}
				if (Controls[i].HasControls()) {
					for (int j=0;j<this.Controls[i].Controls.Count;j++) {
						strType = Controls[i].Controls[j].ToString();
						intP1 = strType.LastIndexOf(".") + 1;
						intP2 = strType.Length;
						strType = strType.Substring(intP1,intP2-intP1);
						string[] controlType = {"Label","Button","LinkButton","RadioButton","CheckBox","TextBox","HyperLink","ListBox","DropDownList","CheckBoxList","RadioButtonList","DataGrid"};
						if (Array.IndexOf(controlType,strType)==-1) continue;
						WebControl wcControl = (WebControl) this.Controls[i].Controls[j];
						wcControl.Font.Size = FontUnit.XSmall;
						if (strType == "Label") {
							Label laControl = (Label) this.Controls[i].Controls[j];
							laControl.Text = A(laControl.Text);
						} else if (strType == "Button") {
							Button btControl = (Button) this.Controls[i].Controls[j];
							btControl.Text = A(btControl.Text);
						} else if (strType == "LinkButton") {
							LinkButton lkControl = (LinkButton) this.Controls[i].Controls[j];
							lkControl.Text = A(lkControl.Text);
						} else if (strType == "RadioButton") {
							RadioButton rbControl = (RadioButton) this.Controls[i].Controls[j];
							rbControl.Text = A(rbControl.Text);
						} else if (strType == "CheckBox") {
							CheckBox cbControl = (CheckBox) this.Controls[i].Controls[j];
							cbControl.Text = A(cbControl.Text);
						} else if (strType == "TextBox") {
							TextBox tbControl = (TextBox) this.Controls[i].Controls[j];
							tbControl.Text = A(tbControl.Text);
						} else if (strType == "HyperLink") {
							HyperLink hlControl = (HyperLink) this.Controls[i].Controls[j];
							hlControl.Text = A(hlControl.Text);
						}
					}
				}
			}
		}
		protected override void OnInit(EventArgs e) {
			InitializeComponent();
			base.OnInit(e);
		}   
		private void InitializeComponent() {
			this.Unload += new System.EventHandler(this.Page_Unload);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		/// <summary>
		/// The root carries the translated word "root" and no NodeData; the first level hangs below
		/// it.
		/// </summary>
		private void BuildTreeView() {
			tv.Nodes.Clear();
			TreeNode treeRoot = new TreeNode();
			treeRoot.Text = A("root");
			tv.Nodes.Add(treeRoot);
			BuildTree(treeRoot,strTable,"");
		}
		/// <summary>
		/// The zz_table_tree lookup runs again for every node. Tracing a value "a-b-c": at the root
		/// strNode is "" and the first '-' is at position 2, giving "a". For node "a", strNode
		/// becomes "a-" (length 2), the search starts at position 3 and finds '-' at 4, giving
		/// "a-b". A value with no further '-' is returned whole.
		/// </summary>
		private void BuildTree(TreeNode tn,string strTable,string strNode) {
			string strSql,strNodeColumn;
			strSql = "select columnname from zz_table_tree where tablename='" + Q(strTable) + "'";
			strNodeColumn = oDB.ExecuteScalar(strSql);
			// When no tree column is registered, the node gets no children.
			if (strNodeColumn != "") {
				if (strNode != "") strNode = strNode + "-";
				strSql = "select distinct left(" + strNodeColumn + ",iif(inStr(1+" + strNode.Length.ToString()+","+strNodeColumn+",'-')>0,inStr(1+" + strNode.Length.ToString()+","+strNodeColumn+",'-')-1,len("+strNodeColumn+"))) from " + T(strTable) + " where s='approved' and c='" + Q(strC) + "' and " + strNodeColumn + " like '" + Q(strNode) + "%'";
				DataTable dtbNode;
				dtbNode = oDB.DataTable(strSql);
				foreach (DataRow dr in dtbNode.Rows) {
					string strFullNode,strSingleNode;
					strFullNode = dr[0].ToString();
					// The label shows only the last segment: "a-b" shows "b", while NodeData keeps
					// the full "a-b".
					int intP1 = strFullNode.LastIndexOf("-") + 1;
					int intP2 = strFullNode.Length;
					strSingleNode = strFullNode.Substring(intP1,intP2-intP1);
					TreeNode treeNew = new TreeNode();
					treeNew.NodeData = strFullNode;
					treeNew.Text = strSingleNode;
					tn.Nodes.Add(treeNew);
					BuildTree(treeNew,strTable,strFullNode);
				}
			}
		}
		/// <summary>
		/// SelectedNodeIndex is a dot-separated path from the top: "0.2.1" resolves to
		/// tv.Nodes[0].Nodes[2].Nodes[1]. An empty index returns null.
		/// </summary>
		private TreeNode SelectedNode() {
			TreeNode tn = null;
			string treeIndex;
			treeIndex = tv.SelectedNodeIndex;
			if (treeIndex != "") {
				string[] treeIndexes = treeIndex.Split('.');
				if (treeIndexes.Length >= 2) {
					int nodeIndex = int.Parse(treeIndexes[0]);
					tn = tv.Nodes[nodeIndex];
					for (int i=1;i<=treeIndexes.Length-1;i++) {
						nodeIndex = int.Parse(treeIndexes[i]);
						TreeNode tnPre = tn.Nodes[nodeIndex];
						tn = tnPre;
					}
				} else {
					int nodeIndex = int.Parse(treeIndex);
					tn = tv.Nodes[nodeIndex];
				}
			}
			return tn;
		}
		/// <summary>
		/// Descends into the first child whose NodeData is a prefix of strNode, and returns null
		/// when none matches. Each child checked needs NodeData no longer than strNode, because
		/// Substring takes that child's length from strNode.
		/// </summary>
		private TreeNode SearchNode(TreeNode tn,string strNode) {
			TreeNode tnFound=null,tnAt=null;
			if (tn.NodeData != strNode) {
				for (int i=0;i<tn.Nodes.Count;i++) {
					tnAt = tn.Nodes[i];
					if (tnAt.NodeData == strNode.Substring(0,tnAt.NodeData.Length)) {
						tnFound = SearchNode(tnAt,strNode);
						break;
					}
				}
			} else tnFound = tn;
			return tnFound;
		}
		private string A(string strName) {
			return oLG.Alias(strName);
		}
		private string N(string strAlias) {
			return oLG.Name(strAlias);
		}
		/// <summary>
		/// Doubles single quotes for SQL literals; null becomes an empty string.
		/// </summary>
		private string Q(string strValue) {
			return strValue == null ? "" : strValue.Replace("'","''");
		}
		/// <summary>
		/// Brackets the table name, and throws for null or for names that contain a bracket.
		/// </summary>
		private string T(string strName) {
			if (strName == null || strName.IndexOf("[") != -1 || strName.IndexOf("]") != -1) throw new Exception("invalid table");
			return "[" + strName + "]";
		}
	}
}
