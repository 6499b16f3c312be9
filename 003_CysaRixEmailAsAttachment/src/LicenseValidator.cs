/*
 * Checks whether the product license allows rendering, and shows the license status message on
 * pages. The static helpers look up licensing by the fixed solution GUID and major version, and
 * the settings page and the email action control use them to decide whether to show a message.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using CysaRix.License;
using System.Web.UI.WebControls;
using System.Web.UI;
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;

namespace CysaRix.EmailAsAttachment
{
    class LicenseValidator : System.Web.UI.Control
    {
        public static Guid SolutionGuid = new Guid("018b3bf2-67b4-4b73-80c8-c65d2b1a7919");

        public const int ProductMajorVersion = 2;

        #region Licensing

        private static LicenseUtility.renderDelegate renderCore;

        /// <summary>
        /// Returns true if the license is expired or not valid
        /// </summary>
        public static bool IsLicenseExpired()
        {
            // True when the license provider refuses rendering for this GUID and version, which
            // covers both an expired license and an invalid one.
            return !LicenseProvider.AllowProductRendering(LicenseValidator.SolutionGuid, ProductMajorVersion);
        }

        /// <summary>
        /// Gets the product information for the current product
        /// </summary>
        public static ProductInfo GetProductInfo()
        {
            return ProductInfo.GetProductInfo(LicenseValidator.SolutionGuid, ProductMajorVersion);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // The current request URL is made absolute for the site and URL-encoded, so it can be
            // passed as a single redirect value to LicenseUtility.Render.
            string redirectUrl = SPHttpUtility.UrlKeyValueEncode(SPContext.Current.Web.Site.MakeFullUrl(this.Page.Request.RawUrl));
            // The empty delegate adds no content of its own; the license output comes from
            // LicenseUtility.Render, and base.Render then draws any child controls.
            LicenseUtility.Render(GetProductInfo(), delegate(HtmlTextWriter output) { }, writer, redirectUrl, this, true);
            base.Render(writer);
        }
        #endregion
    }
}
