/*
 * Declares a user control whose only code is a settable helper factory property, with no logic of
 * its own.
 */
using System.Web;
using ShopingCart.Controls.ListHelpers;
using ShopingCart.Resource.RunTime;
using System.Web.UI;
using System.Web.UI.WebControls;
using RJ = ShopingCart.Controls.ListHelpers;

namespace ShopingCart.ControlTemplates.Cysarix.Shopping.Cart
{
    public class Logs : System.Web.UI.UserControl
    {
        #region Variables, Properties

        public HelperFactory Ctx { get; set; }
        
        #endregion
    }
}
