/*
 * Extends SPObject with an optional Title carried inside the serialized value.
 * LinkToObjectCollection swaps in LinkToObjectFactory, so the entries it creates are LinkToObject
 * instances. The static Deserialize methods hide the SPObject ones with new, so callers get a
 * LinkToObject only when they call through the LinkToObject type or the factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;

using CysaRix.SharePoint.Common;
using Microsoft.SharePoint;

namespace CysaRix.SiteColumns
{
    public class LinkToObject : SPObject
    {
        const string TITLE_KEY = "Title";

        string _title = string.Empty;

        protected LinkToObject(string serializedValue)
            : base(serializedValue)
        { }

        protected LinkToObject(string serializedValue, Guid siteID)
            : base(serializedValue, siteID)
        {
        }

        protected LinkToObject(string serializedValue, SPSite site)
            : base(serializedValue, site)
        { }

        #region SPObject ctors
        public LinkToObject(SPWeb web)
            : base(web)
        { }

        public LinkToObject(SPList list)
            : base(list)
        { }

        public LinkToObject(SPFolder folder)
            : base(folder)
        { }

        public LinkToObject(SPFile file)
            : base(file)
        { }
        #endregion

        #region ISPObject Members
        /// <summary>
        /// Deserializes a reference to the SharePoint entry.
        /// </summary>
        /// <param name="serializedValue">Serialized SharePoint entry.</param>
        /// <returns>Entry's reference.</returns>
        public static new SPObject Deserialize(string serializedValue)
        {
            return new LinkToObject(serializedValue);
        }

        /// <summary>
        /// Deserializes a reference to the SharePoint entry.
        /// </summary>
        /// <param name="serializedValue">Serialized SharePoint entry.</param>
        /// <param name="siteID">Site ID.</param>
        /// <returns>Entry's reference.</returns>
        public static new SPObject Deserialize(string serializedValue, Guid siteID)
        {
            return new LinkToObject(serializedValue, siteID);
        }

        /// <summary>
        /// Deserializes a reference to the SharePoint entry.
        /// </summary>
        /// <param name="serializedValue">Serialized SharePoint entry.</param>
        /// <param name="site">SPSite object.</param>
        /// <returns>Entry's reference.</returns>
        public static new SPObject Deserialize(string serializedValue, SPSite site)
        {
            return new LinkToObject(serializedValue, site);
        }
        
        public override string Serialize()
        {
            var val = base.Serialize();

            // The title is appended only when the base serialization is empty: with _title
            // "Report", the result is "Title:Report?". Because _title is filled only by the Title
            // getter, this happens only after Title has been read.
            if (string.IsNullOrEmpty(val) && !string.IsNullOrEmpty(_title))
            {
                val += TITLE_KEY + ":" + _title + "?";
            }

            return val;
        }

        /// <summary>
        /// Gets Title of the entry.
        /// </summary>
        public override string Title
        {
            get
            {
                // The parsed title is cached in _title. While it stays empty, every read parses
                // again and then falls back to the base Title.
                if (string.IsNullOrEmpty(_title))
                    _title = base.DeserializeParameter(TITLE_KEY);

                if (!string.IsNullOrEmpty(_title))
                    return _title;

                return base.Title;
            }
        }

        /// <summary>
        /// Tries to parse Title from the serialized value.
        /// </summary>
        /// <param name="data">Serialized value.</param>
        /// <returns>Extracted Title.</returns>
        internal static string TryParseTitle(string data)
        {
            // A temporary instance is built from the data through the single-argument constructor,
            // only so that the Title parameter can be parsed from it.
            var res = new LinkToObject(data);
            return res.DeserializeParameter(TITLE_KEY);
            
        }
        #endregion
    }

    public class LinkToObjectCollection : SPObjectCollection
    {
        public LinkToObjectCollection(Guid siteID)
            : base(siteID)
        {
        }

        public LinkToObjectCollection(IEnumerable<string> collection, Guid siteID)
            : base(collection, siteID)
        {
        }

        public LinkToObjectCollection(int capacity, Guid siteID)
            : base(capacity, siteID)
        {
        }

        ISPObjectFactory i_objectFactory;
        /// <summary>
        /// The factory is created on first use and reused for the life of the collection, so every
        /// entry the collection deserializes or creates is a LinkToObject.
        /// </summary>
        protected override ISPObjectFactory ObjectFactory
        {
            get
            {
                if (i_objectFactory == null)
                    i_objectFactory = new LinkToObjectFactory();

                return i_objectFactory;
            }
        }
    }
}
