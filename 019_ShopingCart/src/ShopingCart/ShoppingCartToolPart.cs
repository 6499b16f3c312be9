/*
 * Declares an empty tool part whose behaviour comes from the ToolPart base class.
 */
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI.WebControls.WebParts;

namespace ShopingCart
{
    public class ShoppingCartToolPart : ToolPart
    {

    }
}
