/*
 * Hosts the shop's user control. When the request names no view, it first redirects to the
 * products view. When the stored Version differs from "24", it runs a one-time migration. It then
 * loads and adds the control.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Web;
using CysaRix.SharePoint;
using Microsoft.SharePoint.Administration;
using ShopingCart.Controls.Entities;

namespace ShopingCart
{
    [ToolboxItemAttribute(false)]
    public class ShopingCartWebpart : Microsoft.SharePoint.WebPartPages.WebPart
    {
        [WebDescription("Version")]
        [WebBrowsable(false)]
        [WebDisplayName("Version")]
        [Personalizable(PersonalizationScope.Shared)]
        [Category("Custom")]
        public string Version { get; set; }


        private const string _ascxPath = @"~/_controltemplates/ShopingCart/ShopingCart/ShopingCartUserControl.ascx";

        protected override void CreateChildControls()
        {
            if(string.IsNullOrEmpty(HelperUrl.GetView(Page.Request)))
                HelperUrl.RedirectToView(Page.Response, Page.Request.Url, WebPartView.Products);

            // Version is shared-scope and hidden from editing. Setting SaveProperties persists
            // "24", so Migration1 runs again only while the stored value differs, including null
            // on first use.
            if(Version != "24"){ // the latest version
                Migrations.Migration1();
                Version = "24";
                SaveProperties = true;
            }

            var control = Page.LoadControl(_ascxPath) as ShopingCartUserControl;
            Controls.Add(control);
        }
    }
}
