/*
 * A settings control that only carries a Ctx for its markup.
 */
namespace ShopingCart.ControlTemplates.Cysarix.Shopping.Cart
{
    public class SettsPayPal : System.Web.UI.UserControl
    {
        
        #region Props
         
        public HelperFactory Ctx { get; set; }

        #endregion

    }
}
