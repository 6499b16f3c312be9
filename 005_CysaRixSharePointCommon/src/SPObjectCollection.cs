/*
 * Holds SPObject values as serialized strings and moves them to and from the browser. Serialize
 * joins them with '|' and Deserialize splits them back. ToJavaScriptArrayString rebuilds each
 * entry as an SPObject through a factory, using the collection's site ID. It passes each object to
 * a handler, collects the non-empty results into a JavaScript array literal, and disposes the
 * object after its handler returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Microsoft.SharePoint;

namespace CysaRix.SharePoint.Common
{
    /// <summary>
    /// Collection of SPObject. This class is used to contain and transfer multiple SPObjects.
    /// It is serialized to be send to the browser client.
    /// </summary>
    public class SPObjectCollection : List<string>
    {
        /// <summary>
        /// Serialize writes this after every entry, including the last. For example, "a" and "b"
        /// become "a|b|", so Deserialize gets a trailing empty piece, which it skips.
        /// </summary>
        private const char OBJECT_SEPARATOR = '|';

        private ISPObjectFactory _objectSerializer;

        private Guid _siteID = Guid.Empty;

        public delegate string SPObjectToJavaScriptHandler(SPObject obj);

        public SPObjectCollection(Guid siteID) : base()
        {
            this._siteID = siteID;
        }

        public SPObjectCollection(IEnumerable<string> collection, Guid siteID) : base(collection)
        {
            this._siteID = siteID;
        }
        
        public SPObjectCollection(int capacity, Guid siteID) : base(capacity)
        {
            this._siteID = siteID;
        }

        public Guid SiteID
        {
            get
            {
                return _siteID;
            }
        }

        protected virtual ISPObjectFactory ObjectFactory
        {
            get
            {
                // The factory is created on first use and then reused; subclasses can override
                // this property to supply another factory.
                if (this._objectSerializer == null)
                {
                    this._objectSerializer = new SPObjectFactory();
                }
                return this._objectSerializer;
            }
        }

        /// <summary>
        /// Deserializes values into this instance
        /// </summary>
        /// <param name="serialisedString">serialized values</param>
        public void Deserialize(string serialisedString)
        {
            // Entries are appended to any already in the list, not replacing them; null or empty
            // input leaves the collection unchanged.
            if (!string.IsNullOrEmpty(serialisedString))
            {
                string[] values = serialisedString.Split(OBJECT_SEPARATOR);
                foreach (string val in values)
                {
                    if (!string.IsNullOrEmpty(val))
                        this.Add(val);
                }
            }
        }

        /// <summary>
        /// Serializes collection into a string that can be later deserialized
        /// </summary>
        /// <returns>Serialized instance</returns>
        public string Serialize()
        {
            StringBuilder result = new StringBuilder();

            foreach (string node in this)
            {
                result.Append(node + OBJECT_SEPARATOR);
            }

            return result.ToString();
        }

        public string ToJavaScriptArrayString()
        {
            return this.ToJavaScriptArrayString(delegate(SPObject obj) { return obj.ToJavaScript(); });
        }

        /// <summary>The client DocItem of one object of this collection.</summary>
        public string SPObjectToJavaScript(SPObject obj)
        {
            return obj.ToJavaScript();
        }

        public string ToJavaScriptArrayString(SPObjectToJavaScriptHandler handler)
        {
            string result = string.Empty;

            if (Count > 0)
            {
                StringBuilder output = new StringBuilder();
                output.Append("[");
                int beginningLength = output.Length;
                foreach (string value in this)
                {
                    // Disposal releases any web or site the object opened, so the handler's string
                    // must be complete before it returns.
                    using (SPObject obj = ObjectFactory.Deserialize(value, this.SiteID))
                    {
                        string nodeJavaScript = handler(obj);
                        // SPObject.ToJavaScript returns an empty string for an invalid object, so
                        // such entries add neither text nor a comma.
                        if (string.IsNullOrEmpty(nodeJavaScript))
                            continue;

                        output.Append(nodeJavaScript);
                        output.Append(",");
                    }
                }

                // Drops only the trailing comma. For example, "[x,y," becomes "[x,y]". If every
                // entry was skipped, only "[" is present and the result is "[]".
                if (output.Length > beginningLength)
                    output.Remove(output.Length - 1, 1);

                output.Append("]");

                result = output.ToString();
            }
            else
            {
                result = "[]";
            }
            return (result);
        }
    }
}
