// Stand-in for the feature collections of SharePoint's farm, web applications, site collections
// and webs, and for the installation of the feature definitions found in the feature folders.
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint.Administration
{
    public sealed partial class SPFarm
    {
        private SPFeatureDefinitionCollection _featureDefinitions;
        internal readonly List<SPFeature> _farmFeatures = new List<SPFeature>();
        internal readonly HashSet<Guid> _installedFeatures = new HashSet<Guid>();

        public SPFeatureDefinitionCollection FeatureDefinitions
        {
            get
            {
                if (_featureDefinitions == null)
                {
                    _featureDefinitions = new SPFeatureDefinitionCollection();
                }
                return _featureDefinitions;
            }
        }

        /// <summary>Stand-in only: the features active on the farm (Central Administration's farm features).</summary>
        internal SPFeatureCollection FarmFeatures
        {
            get { return new SPFeatureCollection(this, SPFeatureScope.Farm, _farmFeatures); }
        }

        /// <summary>
        /// Stand-in only: installs the definitions in the feature folders that the farm has not installed
        /// yet (calling each receiver's FeatureInstalled), as stsadm -o installfeature does, and returns them.
        /// </summary>
        internal List<SPFeatureDefinition> InstallFeatures()
        {
            List<SPFeatureDefinition> installed = new List<SPFeatureDefinition>();
            foreach (SPFeatureDefinition definition in FeatureDefinitions)
            {
                if (_installedFeatures.Add(definition.Id))
                {
                    SPFeatureReceiver receiver = definition.CreateReceiver();
                    if (receiver != null)
                    {
                        receiver.FeatureInstalled(new SPFeatureReceiverProperties { Definition = definition });
                    }
                    installed.Add(definition);
                }
            }
            Save();
            return installed;
        }
    }

    public partial class SPWebApplication
    {
        internal readonly List<SPFeature> _features = new List<SPFeature>();

        public SPFeatureCollection Features
        {
            get { return new SPFeatureCollection(this, SPFeatureScope.WebApplication, _features); }
        }
    }
}

namespace Microsoft.SharePoint
{
    public partial class SPSite
    {
        public SPFeatureCollection Features
        {
            get { return new SPFeatureCollection(this, SPFeatureScope.Site, RootWeb._siteFeatures); }
        }
    }

    public partial class SPWeb
    {
        // The site collection's features are kept on its root web.
        internal readonly List<SPFeature> _siteFeatures = new List<SPFeature>();
        internal readonly List<SPFeature> _webFeatures = new List<SPFeature>();

        public SPFeatureCollection Features
        {
            get { return new SPFeatureCollection(this, SPFeatureScope.Web, _webFeatures); }
        }
    }
}
