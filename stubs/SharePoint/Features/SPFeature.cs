// Stand-in for SharePoint's features: activation and deactivation of an installed feature
// definition on a farm, web application, site collection or web (calling the feature's
// receiver), kept in the farm's data file; and the elements (Control, CustomAction, Module, ...)
// of the features active for a web.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public sealed class SPFeature
    {
        private readonly Dictionary<string, string> _properties;

        internal SPFeature(SPFeatureDefinition definition, object parent, DateTime timeActivated)
        {
            Definition = definition;
            Parent = parent;
            TimeActivated = timeActivated;
            _properties = new Dictionary<string, string>(definition.DefaultProperties, StringComparer.OrdinalIgnoreCase);
        }

        public SPFeatureDefinition Definition { get; private set; }

        public Guid DefinitionId { get { return Definition.Id; } }

        /// <summary>The SPFarm, SPWebApplication, SPSite or SPWeb the feature is active on.</summary>
        public object Parent { get; private set; }

        public DateTime TimeActivated { get; private set; }

        /// <summary>
        /// Real SPFeature.Properties is an SPFeaturePropertyCollection of SPFeatureProperty
        /// objects; here it is a plain case-insensitive dictionary, filled from the definition's
        /// default properties when the feature is made.
        /// </summary>
        public IDictionary<string, string> Properties { get { return _properties; } }
    }

    public class SPFeatureReceiverProperties
    {
        public SPFeature Feature { get; internal set; }

        public SPFeatureDefinition Definition { get; internal set; }
    }

    public abstract class SPFeatureReceiver
    {
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties)
        {
        }

        public virtual void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
        }

        public virtual void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }

        public virtual void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }
    }

    public sealed class SPFeatureCollection : IEnumerable<SPFeature>
    {
        private readonly object _parent;
        private readonly SPFeatureScope _scope;
        private readonly List<SPFeature> _items;

        internal SPFeatureCollection(object parent, SPFeatureScope scope, List<SPFeature> items)
        {
            _parent = parent;
            _scope = scope;
            _items = items;
        }

        public int Count { get { return _items.Count; } }

        /// <summary>The active feature of this definition, or null when it is not active here.</summary>
        public SPFeature this[Guid featureId] { get { return _items.Find(f => f.DefinitionId == featureId); } }

        public SPFeature Add(Guid featureId)
        {
            return Add(featureId, false);
        }

        /// <summary>Activates the feature here and calls its receiver's FeatureActivated.</summary>
        public SPFeature Add(Guid featureId, bool force)
        {
            SPFeatureDefinition definition = SPFarm.Local.FeatureDefinitions[featureId];
            if (definition == null)
            {
                throw new SPException("Feature '" + featureId + "' is not installed in this farm, and cannot be added to this scope.");
            }
            // This stub does not read or check activation dependencies from feature.xml.
            // SharePoint refuses activation when a visible dependency is not active, and it
            // activates hidden dependencies itself.
            if (definition.Scope != _scope)
            {
                throw new SPException("Feature '" + definition.DisplayName + "' is scoped to " + definition.Scope + " and cannot be activated at scope " + _scope + ".");
            }
            SPFeature feature = this[featureId];
            if (feature != null && !force)
            {
                throw new SPException("Feature '" + definition.DisplayName + "' (ID: " + featureId + ") is already activated at scope " + _scope + ".");
            }
            if (feature == null)
            {
                feature = new SPFeature(definition, _parent, DateTime.Now);
                _items.Add(feature);
            }
            try
            {
                SPListInstances.Provision(feature);
                SPFeatureReceiver receiver = definition.CreateReceiver();
                if (receiver != null)
                {
                    receiver.FeatureActivated(new SPFeatureReceiverProperties { Feature = feature, Definition = definition });
                }
            }
            catch
            {
                _items.Remove(feature);
                throw;
            }
            SPFarm.Local.Save();
            return feature;
        }

        public void Remove(Guid featureId)
        {
            Remove(featureId, false);
        }

        /// <summary>Calls the receiver's FeatureDeactivating and deactivates the feature here.</summary>
        public void Remove(Guid featureId, bool force)
        {
            SPFeature feature = this[featureId];
            if (feature == null)
            {
                if (force)
                {
                    return;
                }
                throw new SPException("Feature '" + featureId + "' is not activated at this scope.");
            }
            try
            {
                SPFeatureReceiver receiver = feature.Definition.CreateReceiver();
                if (receiver != null)
                {
                    receiver.FeatureDeactivating(new SPFeatureReceiverProperties { Feature = feature, Definition = feature.Definition });
                }
            }
            catch
            {
                if (!force)
                {
                    throw;
                }
            }
            _items.Remove(feature);
            SPFarm.Local.Save();
        }

        public IEnumerator<SPFeature> GetEnumerator() { return new List<SPFeature>(_items).GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>Stand-in only: the elements of the features active for a web, at every scope above it.</summary>
    internal static class SPFeatureElements
    {
        internal static IEnumerable<KeyValuePair<SPFeature, XElement>> Find(SPWeb web, string elementName)
        {
            List<SPFeature> features = new List<SPFeature>(SPFarm.Local._farmFeatures);
            features.AddRange(web.Site.WebApplication._features);
            features.AddRange(web.SiteRootWeb._siteFeatures);
            features.AddRange(web._webFeatures);
            foreach (SPFeature feature in features)
            {
                foreach (XElement element in feature.Definition.ElementNodes)
                {
                    if (element.Name.LocalName == elementName)
                    {
                        yield return new KeyValuePair<SPFeature, XElement>(feature, element);
                    }
                }
            }
        }
    }
}
