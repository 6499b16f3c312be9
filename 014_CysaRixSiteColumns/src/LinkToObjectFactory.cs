/*
 * Implements ISPObjectFactory so that each deserialize and new-instance request produces a
 * LinkToObject; LinkToObjectCollection supplies it as its ObjectFactory. Each method simply
 * forwards to the matching LinkToObject constructor or static method.
 */
using System;
using Microsoft.SharePoint;
using CysaRix.SharePoint.Common;

namespace CysaRix.SiteColumns
{
    public class LinkToObjectFactory : ISPObjectFactory
    {
        #region ISPObjectFactory Members

        public SPObject Deserialize(string serializedValue)
        {
            // The call goes through LinkToObject's static methods because they hide the SPObject
            // methods of the same name.
            return LinkToObject.Deserialize(serializedValue);
        }

        public SPObject Deserialize(string serializedValue, Guid siteId)
        {
            return LinkToObject.Deserialize(serializedValue, siteId);
        }

        public SPObject Deserialize(string serializedValue, SPSite site)
        {
            return LinkToObject.Deserialize(serializedValue, site);
        }

        public SPObject NewInstance(SPWeb web)
        {
            return new LinkToObject(web);
        }

        public SPObject NewInstance(SPList list)
        {
            return new LinkToObject(list);
        }

        public SPObject NewInstance(SPFolder folder)
        {
            return new LinkToObject(folder);
        }

        public SPObject NewInstance(SPFile file)
        {
            return new LinkToObject(file);
        }

        #endregion
    }
}
