/*
 * Declares a two-state editing mode and two factory contracts. One builds SPObject values from a
 * serialized string or a live web, list, folder or file. The other builds site-bound
 * SPObjectCollection values.
 */
using System.Collections.Generic;

using Microsoft.SharePoint;
// ReSharper disable CheckNamespace

namespace CysaRix.SharePoint.Common
{
    public enum DatabaseMode
    {
        /// <summary>
        /// ReadOnly is 0, so an unset DatabaseMode field means read-only.
        /// </summary>
        ReadOnly = 0,
        AllowEditing = 1
    }

    
    public interface ISPObjectFactory
    {
        SPObject Deserialize(string serializedValue);
        SPObject Deserialize(string serializedValue, System.Guid siteID);
        SPObject Deserialize(string serializedValue, SPSite site);

        SPObject NewInstance(SPWeb web);
        SPObject NewInstance(SPList list);
        SPObject NewInstance(SPFolder folder);
        SPObject NewInstance(SPFile file);
    }
    public interface ISPObjectCollectionFactory
    {
        SPObjectCollection NewInstance(System.Guid siteID);
        SPObjectCollection NewInstance(IEnumerable<string> collection, System.Guid siteID);
        SPObjectCollection NewInstance(int capacity, System.Guid siteID);
    }
}
