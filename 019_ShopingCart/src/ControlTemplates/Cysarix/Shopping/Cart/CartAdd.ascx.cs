/*
 * Declares a user control whose only code is two settable properties, a helper factory and a
 * product view mode, with no logic of its own.
 */
using System.Web;
using ShopingCart.Resource.RunTime;
using System.Web.UI;
using System.Web.UI.WebControls;
using RJ = ShopingCart.Controls.ListHelpers;

namespace ShopingCart.ControlTemplates.Cysarix.Shopping.Cart
{
    public class CartAdd : System.Web.UI.UserControl
    {
        #region Variables, Properties

        public HelperFactory Ctx { get; set; }

        public ProductView Mode { get; set; }

        #endregion
    }
}
