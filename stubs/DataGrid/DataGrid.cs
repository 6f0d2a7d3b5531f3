// Host fix, not part of eMis: Mono's DataGrid saves its control style in view-state slot 9 but, on postback, reads
// slot 9 as its list of generated columns, so every postback of a grid whose font was set (each page's InitPage
// sets it) throws InvalidCastException. The style lives in the grid's ViewState too, so the slot is dropped.
// Web.config maps <asp:DataGrid> to this class.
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
    }
}
