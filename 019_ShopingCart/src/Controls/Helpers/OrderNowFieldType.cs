using Microsoft.SharePoint.WebPartPages;
using System.Web.UI.WebControls;

namespace ShopingCart.Controls.Helpers
{
    /// <summary>
    /// The kinds of input field an order form field can use.
    /// </summary>
    public enum OrderNowFieldType
    {
        None,
        Text,
        TextMulti,
        Dropdown,
        Picker
    }
}
