/*
 * Wraps license checks for this solution by pairing a fixed solution GUID with major version 2. As
 * a control, it renders license information for the current page before its own children.
 */
using System;
using System.Web.UI;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint;
using CysaRix.License;
using System.Security;

namespace CysaRix.ColumnDataAdapter
{
    internal class LicenseProvider : Control
    {
        public const int ProductMajorVersion = 2;
        public static Guid SolutionGuid = new Guid("98108787-33b8-4402-9e11-d7c058ba3798");
        static LicenseUtility.renderDelegate renderDelegate = delegate(HtmlTextWriter output) { };

        public static bool IsLicenseExpired()
        {
            return !CysaRix.License.LicenseProvider.AllowProductRendering(SolutionGuid, ProductMajorVersion);
        }

        public static ProductInfo GetProductInfo()
        {
            return CysaRix.License.ProductInfo.GetProductInfo(SolutionGuid, ProductMajorVersion);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // The full URL of the current request is encoded as a URL key value and passed to the
            // license renderer together with an empty render delegate.
            String currentUrlParam = SPHttpUtility.UrlKeyValueEncode(SPContext.Current.Web.Site.MakeFullUrl(Page.Request.RawUrl));
            LicenseUtility.Render(GetProductInfo(), renderDelegate, writer, currentUrlParam, this, true);
            base.Render(writer);
        }
    }
}
