/*
 * Wraps a control's rendering with a license check. The control passes its own base render method
 * as a delegate; Render writes a status notice when there is one, then calls the delegate unless
 * the license is Expired. The first overload builds the return URL from the current request. The
 * coverage helpers test the product's coverage value as bit flags.
 */
namespace CysaRix.License
{
	using System.Web;
	using System.Web.UI;
	using Microsoft.SharePoint;
	using Microsoft.SharePoint.Administration;
	using Microsoft.SharePoint.Utilities;

	/// <summary>
	/// Provides license rendering functionality
	/// </summary>
	public class LicenseUtility
	{
		/// <summary>
		/// Renders product
		/// </summary>
		/// <param name="productInfo"></param>
		/// <param name="baseRenderFuction"></param>
		/// <param name="writer"></param>
		/// <param name="ctrl"></param>
		/// <param name="statusOnExpired"></param>
		public static void Render(
			ProductInfo productInfo,
			renderDelegate baseRenderFuction,
			HtmlTextWriter writer, 
			Control ctrl, 
			bool statusOnExpired)
        {
			// in case of Default App Pool
			if (HttpContext.Current == null)
			{
				// Without an HttpContext the content renders with no license check and no notice.
				baseRenderFuction(writer);
				return;
			}

			// The source is the full URL of the current request, encoded for use as a query value,
			// and is handed to the status hyperlink.
			string source = SPHttpUtility.UrlKeyValueEncode(SPContext.Current.Site.MakeFullUrl(ctrl.Page.Request.RawUrl));

			Render(productInfo, baseRenderFuction, writer, source, ctrl, statusOnExpired);
        }


		/// <summary>
		/// Renders product, with the notice written in place
		/// </summary>
		public static void Render(
			ProductInfo productInfo,
			renderDelegate baseRenderFuction,
			HtmlTextWriter writer,
			Control ctrl)
		{
			Render(productInfo, baseRenderFuction, writer, ctrl, false);
		}

		/// <summary>
		/// Renders
		/// </summary>
		/// <param name="productInfo"></param>
		/// <param name="baseRenderFuction"></param>
		/// <param name="writer"></param>
		/// <param name="source"></param>
		/// <param name="ctrl"></param>
		/// <param name="statusOnExpired"></param>
		public static void Render(
			ProductInfo productInfo, 
			renderDelegate baseRenderFuction, 
			HtmlTextWriter writer,
			string source,
			Control ctrl,
			bool statusOnExpired)
		{
            if (productInfo == null)
            {
                throw new ProductLicenceException();
            }

            // A state value of 0 writes no notice.
            if (productInfo.LicenseState != 0)
            {
                string status = productInfo.GetLicenseStatusAsHyperLink(source);
                if (!string.IsNullOrEmpty(status))
                {
                    // With statusOnExpired set, an Expired or Invalid status goes to the
                    // SharePoint status bar through a startup script instead of inline. Without a
                    // ScriptManager, or during an async postback, nothing is shown.
                    if (statusOnExpired && (productInfo.LicenseState == LicenseState.Expired || productInfo.LicenseState == LicenseState.Invalid))
                    {
						ScriptManager scriptMgr = ScriptManager.GetCurrent(ctrl.Page);
						if (scriptMgr != null && !scriptMgr.IsInAsyncPostBack)
						{
							// Encoding keeps quotes in the hyperlink markup from ending the
							// JavaScript string literal.
							string script = SPHttpUtility.EcmaScriptStringLiteralEncode(status);
							string scriptJS = string.Format("setStatusPriColor( addStatus('', \"<b>{0}</b>\"), 'red' );", script);
							// The control type and the fixed key identify the script, so repeated
							// calls from the same control type register it once per page.
							ctrl.Page.ClientScript.RegisterStartupScript(
									ctrl.GetType(),
									"licensekey",
									scriptJS,
									true);
						} 
                    }
                    else
                    {
                        writer.Write(status);
                        writer.Write("<br/><br/>");
                    }
                }
            }

            // Warning and Invalid still render content; only Expired suppresses it.
            if (productInfo.LicenseState != LicenseState.Expired)
            {
                baseRenderFuction(writer);
            }
		}

		/// <summary>
		/// Render delegate
		/// </summary>
		/// <param name="writer"></param>
		public delegate void renderDelegate(HtmlTextWriter writer);

		/// <summary>
		/// Checks coverage over enterprise
		/// </summary>
		/// <param name="pr"></param>
		/// <returns></returns>
		public static bool CoverageEnterpriseEdition(ProductInfo pr)
        {
            bool bRet = CoverageEdition(pr, LicenseCoverage.Enterprise);
            return bRet;
        }

		/// <summary>
		/// Checks coverage over profession
		/// </summary>
		/// <param name="pr"></param>
		/// <returns></returns>
		public static bool CoverageProfessionalEdition(ProductInfo pr)
        {
            bool bRet = CoverageEdition(pr, LicenseCoverage.Professional);
            return bRet;
        }

		/// <summary>
		/// Coverage license check
		/// </summary>
		/// <param name="pr">Product information</param>
		/// <param name="coverage">License coverage.</param>
		/// <returns>True if license is valid.</returns>
		private static bool CoverageEdition(ProductInfo pr, LicenseCoverage coverage)
        {
            // Since x AND c can never exceed c, this is true only when every bit of the requested
            // coverage is set. Example: requested 6 with product 7 gives 7 AND 6 = 6, and 6 <= 6
            // is true. Product 4 gives 4, and 6 <= 4 is false.
            bool bRet = ((int)coverage <= ((int)pr.LicenseCoverage & (int)coverage));
            return bRet;
        }

		/// <summary>
		/// Coverage for feature set
		/// </summary>
		/// <param name="pr"></param>
		/// <param name="featureSet"></param>
		/// <returns></returns>
		public static bool CoverageFeatureSet(ProductInfo pr, LicenseFeatureSet featureSet)
		{
			// True when the product's coverage shares at least one bit with the feature set.
			bool bRet = (0 != ((int)pr.LicenseCoverage & (int)featureSet));
			return bRet;
		}
	}
}
