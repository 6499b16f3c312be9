/*
 * Holds the display settings that every aggregation source shares: colors, a name, a visibility
 * flag and an account list. It also converts a config to a string and back. Serialize stores the
 * runtime class name next to the object's XML form as a two-entry StringSerializer list.
 * Deserialize reads that pair back, maps the name to one of three concrete config classes and
 * XML-deserializes the payload as that class. The color helpers turn stored hex values into
 * "#"-prefixed HTML colors and derive a border color by darkening the back color.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.WebControls;
using CysaRix.SharePoint.Common;
using System.Drawing;

namespace CysaRix.WebParts
{
    [System.CLSCompliant(false)]
    public abstract class AggregationConfigBase
    {
        string _backColor = "";
        string _textColor = "";
        string _name = "";
        bool _visibleForAll = true;
        /// <summary>
        /// Created lazily by the Accounts getter; there is no setter, so callers change the list in
        /// place.
        /// </summary>
        List<string> _accounts;
        
        public AggregationConfigBase()
        {
        }

        public string BackColor
        {
            get { return _backColor; }
            set { _backColor = value; }
        }

        public string TextColor
        {
            get { return _textColor; }
            set { _textColor = value; }
        }


        
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public bool VisibleForAll
        {
            get { return _visibleForAll; }
            set { _visibleForAll = value; }
        }

        /// <summary>
        /// The list is built on first read, so this getter never returns null.
        /// </summary>
        public List<String> Accounts
        {
            get
            {
                if (_accounts == null)
                {
                    _accounts = new List<string>();
                }
                return _accounts;
            }
        }



        public abstract string ID { get; }

        public abstract AggregationBase CreateRelatedAggregation(SPCalendarViewType viewType);


        public string Serialize()
        {
            return Serialize(this);
        }
        /// <summary>
        /// type.Name is the short class name, which Deserialize's switch must match; a new concrete
        /// config class needs a matching case there or its data cannot be read back.
        /// </summary>
        public static string Serialize(AggregationConfigBase config)
        {

            Type type = config.GetType();
            string data = XMLSerializer.Serialize(config, type);
            return StringSerializer.Serialize(new string[] { type.Name, data });
        }

        public static AggregationConfigBase Deserialize(string data)
        {

            AggregationConfigBase config = null;
            List<string> list = StringSerializer.Deserialize(data);
            // Input that does not split into exactly two entries yields null instead of an
            // exception; an unrecognised type name does throw NotSupportedException.
            if (2 == list.Count)
            {
                string typeName = list[0];
                string configText = list[1];

                Type type = null;
                switch (typeName)
                {
                    case "AggregationConfigList":
                        type = typeof(AggregationConfigList);
                        break;
                    case "AggregationConfigCalendarList":
                        type = typeof(AggregationConfigCalendarList);
                        break;
                    case "AggregationConfigSQL":
                        type = typeof(AggregationConfigSQL);
                        break;
                    default:
                        throw new NotSupportedException(typeName);
                }

                // The "as" cast gives null if the XML result is not an AggregationConfigBase.
                config = XMLSerializer.Deserialize(configText, type) as AggregationConfigBase;
            }
            return config;
        }

        public string GetBackColorHtml()
        {
            return GetColorHtml(BackColor);
        }

        public string GetBorderColorHtml()
        {
            return GetBorderColorHtml(GetBackColorHtml());
        }

        /// <summary>
        /// Each RGB channel is lowered by 25 and clamped at 0; for example (60, 140, 10) becomes
        /// (35, 115, 0). The three-argument FromArgb makes the result fully opaque. When the parsed
        /// back color is empty, the result is an empty string.
        /// </summary>
        internal string GetBorderColorHtml(string backColorHtml)
        {
            string str = "";
            Color color = ColorUtility.FromHtml(backColorHtml);
            if (!color.IsEmpty)
            {
                Color newColor = Color.FromArgb(
                    Math.Max(color.R - 25, 0),
                    Math.Max(color.G - 25, 0),
                    Math.Max(color.B - 25, 0));
                str = ColorUtility.ConvertColorToHtml(newColor);
            }
            return str;
        }


        public string GetTextColorHtml()
        {
            return GetColorHtml(TextColor);
        }

        public virtual CalendarTooltipMode GetTooltipMode()
        {
            return CalendarTooltipMode.None;
        }


        /// <summary>
        /// Stored colors carry no "#"; for example "FF8800" becomes "#FF8800". Null or empty input
        /// gives an empty string, which callers use to mean no color.
        /// </summary>
        private string GetColorHtml(string color)
        {
            string str = "";
            if (!string.IsNullOrEmpty(color))
            {
                str = "#" + color;
            }
            return str;
        }


    }
}
