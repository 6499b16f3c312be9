using System;
using System.Collections.Generic;
using System.Text;

namespace CysaRix.SharePoint.Common.Common
{
    /// <summary>
    /// Descriptor for jQuery components.
    /// </summary>
    public class jQueryComponentDescriptor
    {
        /// <summary>
        /// jQuery component type.
        /// </summary>
        private string _type;

        /// <summary>
        /// Identifier of the element associated with this jQuery component.
        /// </summary>
        private string _elementID;

        /// <summary>
        /// Client-side properties of this component.
        /// </summary>
        private SortedList<string, object> _properties;

        /// <summary>
        /// Client-side events of this component with attached JavaScript functions.
        /// </summary>
        private SortedList<string, string> _events;

        #region Constructors
        public jQueryComponentDescriptor(string type)
        {
            _type = type;
            _properties = new SortedList<string, object>();
            _events = new SortedList<string, string>();
        }

        public jQueryComponentDescriptor(string type, string elementID) : this(type)
        {
            _elementID = elementID;
        }
        #endregion

        /// <summary>
        /// Identifier of the element associated with this jQuery component.
        /// </summary>
        public string ElementID
        {
            get
            {
                return _elementID;
            }
        }

        /// <summary>
        /// Adds a client-side property.
        /// </summary>
        /// <param name="propertyName">Name of the client-side property.</param>
        /// <param name="value">Value of the client-side property.</param>
        public void AddProperty(string propertyName, object value)
        {
            // An empty or null name throws NullReferenceException, not ArgumentException.
            if (String.IsNullOrEmpty(propertyName))
            {
                throw new NullReferenceException();
            }
            _properties[propertyName] = value;
        }

        /// <summary>
        /// Adds a client-side event handler.
        /// </summary>
        /// <param name="eventName">Name of the client-side event to handle.</param>
        /// <param name="fn">
        /// Client-side script that invokes when the client-side event is raised.
        /// </param>
        public void AddEvent(string eventName, string fn)
        {
            if (String.IsNullOrEmpty(eventName))
            {
                throw new NullReferenceException();
            }
            _events[eventName] = fn;
        }

        public static string GetjQueryShortDateFormat( string shortDateFormat )
        {
            string jQueryShortDateFormat = shortDateFormat.ToLowerInvariant( );
            // Lower-cases the pattern and then turns "yy" into "y". For example, "M/d/yyyy"
            // becomes "m/d/yy".
            jQueryShortDateFormat = jQueryShortDateFormat.Replace( "yy", "y" );

            return jQueryShortDateFormat;
        }

        public override string ToString()
        {
            return GetScript();
        }

        /// <summary>
        /// Renders this descriptor as the script in the ECMAScript.
        /// </summary>
        /// <returns>Script in the ECMAScript.</returns>
        protected string GetScript()
        {
            StringBuilder sb = new StringBuilder();
            
            sb.Append("jQuery(function() {");
            // ElementID is placed into the selector without escaping. A null id gives the selector
            // '#'.
            sb.Append("jQuery('#" + ElementID + "')");
            sb.Append("." + _type);
            sb.Append("(");

            // Properties and events definitions
            if (_properties.Count > 0 || _events.Count > 0)
            {
                // Open definitions tag
                sb.Append("{");

                // Properties
                if (_properties.Count > 0)
                {
                    bool first = true;
                    foreach (KeyValuePair<string, object> pair in _properties)
                    {
                        if (first)
                        {
                            first = false;
                        }
                        else
                        {
                            sb.Append(",");
                        }
                        sb.Append(pair.Key);
                        sb.Append(":");
                        sb.Append(JavaScriptSerializer.Serialize(pair.Value));
                    }
                }

                // Events
                if (_events.Count > 0)
                {
                    if (_properties.Count > 0)
                    {
                        sb.Append(",");
                    }

                    bool first = true;
                    foreach (KeyValuePair<string, string> pair in _events)
                    {
                        if (first)
                        {
                            first = false;
                        }
                        else
                        {
                            sb.Append(",");
                        }
                        sb.Append(pair.Key);
                        sb.Append(":");
                        // Event handlers are appended as is, so the fn text itself becomes the code.
                        sb.Append(pair.Value);
                    }
                }

                // Close definitions tag
                sb.Append("}");
            }

            // Close component parameters tag
            sb.Append(");");

            // Close component instantiation
            sb.Append("});");
            return sb.ToString();
        }
    }
}
