using System;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using CysaRix.SharePoint.Common;

namespace CysaRix.SiteColumns
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("07124395-f911-49df-8aca-e87ba3993fab")]
    public sealed class CascadedLookupFeatureReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// ScriptResourceHandler is registered in the web application's web.config so that ASP.NET
        /// AJAX script resources, including the embedded cascadedlookup.js, can be served.
        /// </summary>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            SPWebApplication webApplication = GetCurentWebApplication(properties);
            CysaRix.SharePoint.Common.Utility.WebConfig.EnsureAddScriptHandlers(webApplication,
                typeof (System.Web.Handlers.ScriptResourceHandler));
        }

        SPWebApplication GetCurentWebApplication(SPFeatureReceiverProperties properties)
        {
            // This assumes the feature is site-collection scoped. Any other scope makes curentSite
            // null and activation throws.
            SPSite curentSite = properties.Feature.Parent as SPSite;
            SPWebApplication webApplication = curentSite.WebApplication;
            return webApplication;
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
        }

        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }
    }
}
