// Stand-in for the old IE Web Controls TreeView (Microsoft.Web.UI.WebControls), which no registry serves.
// Only the members that fTree (fTree.aspx.cs) calls; the tree renders as nested HTML lists of the nodes' Text.
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.Web.UI.WebControls
{
    public class TreeNodeCollection
    {
        private ArrayList items = new ArrayList();

        public int Count { get { return items.Count; } }
        public TreeNode this[int index] { get { return (TreeNode)items[index]; } }
        public void Add(TreeNode node) { items.Add(node); }
        public void Clear() { items.Clear(); }

        internal void Render(HtmlTextWriter writer)
        {
            if (items.Count == 0) return;
            writer.Write("<ul>");
            foreach (TreeNode node in items)
            {
                writer.Write("<li>" + HttpUtility.HtmlEncode(node.Text));
                node.Nodes.Render(writer);
                writer.Write("</li>");
            }
            writer.Write("</ul>");
        }
    }

    public class TreeNode
    {
        private TreeNodeCollection nodes = new TreeNodeCollection();

        public string Text;
        public string NodeData;
        public TreeNodeCollection Nodes { get { return nodes; } }
    }

    public class TreeView : WebControl
    {
        private TreeNodeCollection nodes = new TreeNodeCollection();
        private string selectedNodeIndex = "";

        public TreeNodeCollection Nodes { get { return nodes; } }
        /// <summary>
        /// Here the value is only stored: rendering ignores it and no click changes it, while the
        /// real control sets it when a node is clicked.
        /// </summary>
        public string SelectedNodeIndex { get { return selectedNodeIndex; } set { selectedNodeIndex = value; } }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            nodes.Render(writer);
        }
    }
}
