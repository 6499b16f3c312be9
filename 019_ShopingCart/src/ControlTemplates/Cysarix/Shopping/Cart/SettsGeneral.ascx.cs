/*
 * A settings control whose PayPal section is hidden at render time whenever Ctx.IsSP2010 is true.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ShopingCart.ControlTemplates.Cysarix.Shopping.Cart
{
    public class SettsGeneral : UserControl
    {

        #region Controls

        protected PlaceHolder phPayPal;

        #endregion
        
        #region Props
         
        public HelperFactory Ctx { get; set; }

        #endregion

        #region Page Events

        protected override void OnPreRender(EventArgs e)
        {
            // This is decided in OnPreRender, so Ctx must be assigned before rendering.
            phPayPal.Visible = !Ctx.IsSP2010;

            base.OnPreRender(e);
        }

        #endregion

    }
}
