/*
 * Confirms a PayPal checkout before the order is placed. Without a token in the session it sends
 * the user back to the cart. Otherwise it fetches the checkout details for that token, stores the
 * payer ID and refreshed token in the session, and puts the serialized checkout fields in a hidden
 * field. Totals must be set before load, since it is compared with both the session total and
 * PayPal's total.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using ShopingCart.Controls.Helpers;
using ShopingCart.Resource.RunTime;

namespace ShopingCart.ControlTemplates.Cysarix.Shopping.Cart
{
    public class PayPalReview : UserControl
    {
        protected HiddenField hdnPayPalInfo;

        public HelperFactory Ctx { get; set; }
        public double Totals { get; set; }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (Session["token"] == null)
            {
                HelperUrl.RedirectToView(Response, Request.Url, WebPartView.Cart);
            }
            else
            {
                var checkouDetails = new Controls.PayPal.PayPalCheckoutDetails(Ctx.Settings.GetPayPalSettings(), Session["token"].ToString());
                if (checkouDetails.IsValid)
                {
                    Session["payerId"] = checkouDetails.PayerId;
                    Session["token"] = checkouDetails.Token;
                    try
                    {
                        double total = Session["totals"].ToString().ParseAsDouble();
                        // The comparison is exact double equality, so any difference among the
                        // three amounts redirects to the error view.
                        if (total != checkouDetails.PayPalTotals || total != Totals)
                        {
                            HelperUrl.RedirectToPayPalError(Response, Request.Url, $"Desc=Amount%20total%20mismatch.");
                        }
                        hdnPayPalInfo.Value = checkouDetails.Fields.Serialize();
                    }
                    catch (Exception)
                    {
                        // Parse failures and a missing session total end in the same mismatch
                        // error.
                        HelperUrl.RedirectToPayPalError(Response, Request.Url, $"Desc=Amount%20total%20mismatch.");
                    }
                }
                else
                {
                    HelperUrl.RedirectToPayPalError(Response, Request.Url, checkouDetails.RetMsg);
                }
            }
        }
    }
}
