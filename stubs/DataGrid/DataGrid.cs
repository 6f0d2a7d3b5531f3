// Host fix, not part of eMis: three faults of Mono's DataGrid that the pages meet.
// 1. It saves its control style in view-state slot 9 but, on postback, reads slot 9 as its list of generated columns,
//    so every postback of a grid whose font was set (each page's InitPage sets it) throws InvalidCastException. The
//    style lives in the grid's ViewState too, so the slot is dropped.
// 2. In edit mode a generated column fills the text box of an empty value with "&nbsp;" (.NET leaves it empty), which
//    an update would store.
// 3. Its HtmlTextWriter indents the text of a multi-line text box, and the browser posts the indent back as text.
// Web.config maps <asp:DataGrid> to this class.
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DataGridFix
{
    public class DataGrid : System.Web.UI.WebControls.DataGrid
    {
        protected override object SaveViewState()
        {
            object[] state = (object[])base.SaveViewState();
            if (state != null) state[9] = null;
            return state;
        }

        protected override void OnItemDataBound(DataGridItemEventArgs e)
        {
            foreach (TableCell cell in e.Item.Cells)
                foreach (Control control in cell.Controls)
                    if (control is TextBox && ((TextBox)control).Text == "&nbsp;") ((TextBox)control).Text = "";
            base.OnItemDataBound(e);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(new HtmlTextWriter(writer.InnerWriter, ""));
        }
    }
}
