// Stand-in for SharePoint's SPGridView: an ASP.NET GridView in SharePoint's list style. As in
// SharePoint, its columns are the ones the markup declares (it generates none of its own).
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    public class SPGridView : GridView
    {
        public SPGridView()
        {
            AutoGenerateColumns = false;
            CssClass = "ms-listviewtable";
            GridLines = GridLines.None;
            HeaderStyle.CssClass = "ms-vh2";
            RowStyle.CssClass = "ms-vb2";
        }
    }
}
