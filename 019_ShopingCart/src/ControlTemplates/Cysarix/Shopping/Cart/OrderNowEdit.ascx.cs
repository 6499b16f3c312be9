/*
 * Only carries the HelperFactory context for binding in its markup.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ShopingCart.ControlTemplates.Cysarix.Shopping.Cart
{
    //ascx class
    public class OrderNowEdit : UserControl
    {
        public HelperFactory Ctx { get; set; }
    }
}
