using System;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Administration;
using static CysaRix.SharePoint.Common.Utility;
using System.Web.UI;
using System.Web.Handlers;

namespace CysaRix.WebParts
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("13617f4f-e421-4c07-99b5-8242a7c1cffe")]
    public class CalendarFeatureReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Runs per site collection being activated, but the handlers go into the configuration of
        /// the whole hosting web application, so every site collection in that application gets
        /// them.
        /// </summary>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // The feature parent is cast to SPSite, so this assumes a site-collection-scoped
            // feature; any other parent makes site null and the next line throws.
            SPWebApplication webApplication = GetCurentWebApplication(properties);

            WebConfig.EnsureAddScriptHandlers(webApplication, typeof(ScriptResourceHandler));
        }

        /// <summary>
        /// Deactivation leaves the script handlers registered, since other site collections in the
        /// same web application may still rely on them.
        /// </summary>
        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
        }

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }

        public static readonly Guid _guidCalendarWebPartFeatureId = new Guid("9408f4e5-be8f-494b-87ff-7cb44b943a01");

        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }
        private SPWebApplication GetCurentWebApplication(SPFeatureReceiverProperties properties)
        {
            SPSite site = properties.Feature.Parent as SPSite;
            SPWebApplication webApplication = site.WebApplication;
            return webApplication;
        }
    }
}
