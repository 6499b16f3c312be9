/*
 * Wraps a licensing library for one product, keyed by a fixed solution GUID and major version 1.
 * Static helpers report whether rendering is refused and fetch the product info. Render writes the
 * library's license output before the control's own children.
 */
using CysaRix.License;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System;
using System.Web.UI;

namespace ShopingCart
{
    class LicenseProvider : Control
    {
        public static Guid SolutionGuid = new Guid("b7d39338-a6f4-4e27-af89-cbbd22adfc4b");
        public const int ProductMajorVersion = 1;

        public static bool IsLicenseExpired()
        {
            return !CysaRix.License.LicenseProvider.AllowProductRendering(SolutionGuid, ProductMajorVersion);
        }

        public static ProductInfo GetProductInfo()
        {
            return ProductInfo.GetProductInfo(SolutionGuid, ProductMajorVersion);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Makes the current request's raw URL absolute against the current site, then
            // URL-encodes it so it can be passed as a key-value parameter.
            var link = SPHttpUtility.UrlKeyValueEncode(SPContext.Current.Web.Site.MakeFullUrl(Page.Request.RawUrl));

            LicenseUtility.Render(GetProductInfo(), output => { }, writer, link, this, true);

            base.Render(writer);
        }

        private static LicenseUtility.renderDelegate er;
    }
}
