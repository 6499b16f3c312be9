using Microsoft.SharePoint.WebPartPages;
using System.Web.UI.WebControls.WebParts;

namespace ShopingCart.ShopingCart
{
    public class ShoppingCartToolPart : ToolPart
    {

    }
}
