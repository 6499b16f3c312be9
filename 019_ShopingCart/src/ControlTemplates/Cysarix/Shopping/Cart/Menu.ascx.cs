/*
 * Builds the shop's three view links (products, cart, history) from the current request URL and
 * marks the one for the current view with a " selected" CSS class. The Selected* properties expose
 * the same class suffix so the markup can bind to it.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;

namespace ShopingCart.ControlTemplates.Cysarix.Shopping.Cart
{
    //ascx class
    public class Menu : UserControl
    {
        protected HtmlAnchor btnProducts;
        protected HtmlAnchor btnCart;
        protected HtmlAnchor btnHistory;

        public HelperFactory Ctx { get; set; }
        public int CartProductsNumber { get; set; }
        public string SelectedProducts => (HelperUrl.IsProductsView(Request)) ? " selected" : "";
        public string SelectedCart => (HelperUrl.IsCartView(Request)) ? " selected" : "";
        public string SelectedHistory => (HelperUrl.IsHistoryView(Request)) ? " selected" : "";

        protected void Page_Load(object sender, EventArgs e)
        {
            btnProducts.HRef = HelperUrl.GetViewUrl(Request.Url, WebPartView.Products);
            // The suffix is appended rather than assigned, so classes set in the markup are kept.
            // When the attribute is unset, the result is just " selected".
            btnProducts.Attributes["class"] += (HelperUrl.IsProductsView(Request)) ? " selected" : "";

            btnCart.HRef = HelperUrl.GetViewUrl(Request.Url, WebPartView.Cart);
            btnCart.Attributes["class"] += (HelperUrl.IsCartView(Request)) ? " selected" : "";

            btnHistory.HRef = HelperUrl.GetViewUrl(Request.Url, WebPartView.History);
            btnHistory.Attributes["class"] += (HelperUrl.IsHistoryView(Request)) ? " selected" : "";
        }
    }
}
