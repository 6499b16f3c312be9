/*
 * Shows the cart's action buttons and formatted total, and starts a PayPal express checkout. The
 * host must set Ctx, View and Totals before OnInit runs, because OnInit reads them to choose which
 * buttons are visible and to write the total. In the Cart view the send-order button appears. When
 * PayPal is enabled, the PayPal button also appears and gets its click handler. A click sends Cart
 * and Totals to NVPAPICaller. It then stores the total and token in session and redirects either
 * to the returned PayPal URL or to the PayPal error view.
 */
using System;
using System.Collections.Generic;
using System.Web;
using ShopingCart.Resource.RunTime;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using ShopingCart.Controls.ListHelpers;
using RJ = ShopingCart.Controls.ListHelpers;
using ShopingCart.Controls.PayPal;

namespace ShopingCart.ControlTemplates.Cysarix.Shopping.Cart
{
    public class CartControls : System.Web.UI.UserControl
    {
        #region Variables, Properties

        protected PlaceHolder phCartTotal;
        protected PlaceHolder phBtnPayPal;
        protected PlaceHolder phBtnSendOrderNoPay;
        protected PlaceHolder phBtnPayPalConfirm;
        protected Button btnPayPal;
        protected HtmlInputButton btnSendOrderNoPay;
        protected HtmlInputButton btnPayPalConfirm;

        public HelperFactory Ctx { get; set; }

        public WebPartView View { get; set; }

        public List<ProductsEntity> Cart { get; set; }

        public double Totals { get; set; }

        /// <summary>
        /// Yields "hidden" in the PayPal review view and an empty string in any other view, for use
        /// as a CSS class name.
        /// </summary>
        public string HiddenClass
        {
            get
            {
                return View == WebPartView.PayPalReview ? "hidden" : "";
            }
        }
        
        #endregion

        #region Bindings

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // All three button holders start hidden and the checks below only turn some back on,
            // so a view other than Cart or PayPalReview shows none of them.
            phBtnPayPal.Visible = false;
            phBtnSendOrderNoPay.Visible = false;
            phBtnPayPalConfirm.Visible = false;

            if (View == WebPartView.Cart)
            {
                phBtnSendOrderNoPay.Visible = true;
                if (Ctx.Settings.IsPayPalEnabled)
                {
                    phBtnPayPal.Visible = true;
                    // The handler is attached on each request only when this button is shown, so a
                    // click is handled only in the Cart view with PayPal enabled.
                    btnPayPal.Click += btnPayPal_Click;
                }
            }

            if (View == WebPartView.PayPalReview)
            {
                phBtnPayPalConfirm.Visible = true;
            }

            // The new design wraps the formatted price in a span with class redcol; the old design
            // joins label and price with a plain space.
            if (Ctx.Settings.IsNewDesignEnabled)
            {
                phCartTotal.Controls.Add(
                    new LiteralControl(
                        Resource.RunTime.CysaRix_ShopingCart.Total + " <span class=\"redcol\">"
                            + Ctx.Formatter.FormatPrice(Totals) + "</span>"));
            }
            else
            {
                phCartTotal.Controls.Add(new LiteralControl(Resource.RunTime.CysaRix_ShopingCart.Total + " " + Ctx.Formatter.FormatPrice(Totals)));
            }
        }

        /// <summary>
        /// Catches any exception from the checkout and writes its detailed text through
        /// Ctx.ErrorWriter, so the page does not fail.
        /// </summary>
        private void btnPayPal_Click(object sender, EventArgs e)
        {
            try
            {
                BtnPayPalClick();
            }
            catch (Exception ex)
            {
                Ctx.ErrorWriter(ex.ToDetailedString());
            }
        }

        private void BtnPayPalClick()
        {
            var payPal = new NVPAPICaller(Ctx.Settings.GetPayPalSettings());

            string tokenUrl = "";
            string token = "";

            // GetViewUrl keeps only the path plus a single view value, so other query values of
            // the current request are dropped from both URLs.
            var url =
                    HelperUrl.ToAbsoluteUrl(Request.Url.GetViewUrl(WebPartView.PayPalReview));

            var cartUrl =
                    HelperUrl.ToAbsoluteUrl(Request.Url.GetViewUrl(WebPartView.Cart));

            // Totals goes out with default double ToString, which follows the current culture.
            // token and tokenUrl are filled through ref.
            var result = payPal.ShortcutExpressCheckout(Cart, Totals.ToString(), ref token, ref tokenUrl, url, cartUrl);
            if (result)
            {
                // Total and token are stored under "totals" and "token" before the redirect ends
                // this request.
                Session["totals"] = Totals;
                Session["token"] = token;
                Response.Redirect(tokenUrl);
            }
            else
            {
                // On failure tokenUrl is appended unencoded after "&" to the PayPal error view
                // URL.
                Response.RedirectToPayPalError(Request.Url, tokenUrl);
            }
        }

        #endregion
    }
}
