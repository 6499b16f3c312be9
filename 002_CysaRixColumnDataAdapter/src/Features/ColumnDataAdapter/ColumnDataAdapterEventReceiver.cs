/*
 * Feature receiver that adds this assembly's HTTP module entry to the web application's
 * configuration on activation and removes it on deactivation. Both sides build the entry through
 * BuildModuleModification, so the entry removed is described exactly like the one added. Each side
 * queues its change on a WebConfigChanges object before a single Apply. Static helpers let other
 * code check whether the feature is active for a site's web application.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using CysaRix.SharePoint.Common;

namespace CysaRix.ColumnDataAdapter.Features.ColumnDataAdapter
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("8f360b0b-8783-4733-ae11-81e235cee039")]
    public class ColumnDataAdapterEventReceiver : SPFeatureReceiver
    {
        public static readonly Guid FEATURE_ColumnDataAdapter = new Guid("a880453c-b6ca-44c5-bea9-ea7dc6a93fd9");

        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // The parent is cast to a web application, and that web application's configuration
            // receives the change.
            SPWebApplication wfApp = properties.Feature.Parent as SPWebApplication;
 
            WebConfigChanges webConfigChanges = new WebConfigChanges();
            WebConfigModification modification;
            string xPath;

            modification = BuildModuleModification();
            xPath = "add[@name='SPRequestModule']";
            // The module entry is placed relative to the SPRequestModule entry, so the
            // rewrite sees the request in a fixed order within the modules list.
            webConfigChanges.InsertAsXmlNode(modification, xPath);

            webConfigChanges.Apply(wfApp);
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            SPWebApplication wfApp = properties.Feature.Parent as SPWebApplication;

            WebConfigChanges webConfigChanges = new WebConfigChanges();
            WebConfigModification modification;

            modification = BuildModuleModification();
            // Removal takes no anchor XPath, only the same description that activation built.
            webConfigChanges.RemoveAsXmlNode(modification);

            webConfigChanges.Apply(wfApp);
        }

        #region Helper functions

        public static bool IsColumnDAtaAdapterFeatureActivated(SPSite site)
        {
            return IsFeatureActivated(site.WebApplication, FEATURE_ColumnDataAdapter);
        }
        
        public static bool IsFeatureActivated(SPWebApplication wfApp, Guid featureID)
        {
            // The feature collection indexer returns null when the feature is not activated on
            // this web application, which becomes false here.
            SPFeature feature = wfApp.Features[featureID];
            return (null != feature);
        }

        private static WebConfigModification BuildModuleModification()
        {
            Type moduleType = typeof(ColumnDataAdapterModule);
            WebConfigModification modification;

            modification = new WebConfigModification();
            // Name is an XPath, relative to Path, that picks out the single add element this
            // modification stands for, so EnsureChildNode finds an existing entry instead of
            // adding a second one.
            modification.Name = "add[@name='ColumnDataAdapterModule']";
            modification.Path = "configuration/system.web/httpModules";
            // The assembly-qualified name lets ASP.NET load the module type from this assembly
            // rather than by type name alone.
            string assemblyInfo = moduleType.AssemblyQualifiedName;
            modification.Value = string.Format(@"<add name=""ColumnDataAdapterModule"" type=""{0}""/>", assemblyInfo);
            // Owner tags the entry with this assembly's full name.
            modification.Owner = typeof(ColumnDataAdapterEventReceiver).Assembly.FullName;
            modification.Sequence = 0;
            modification.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;

            return modification;
        }

        #endregion
    }
}
