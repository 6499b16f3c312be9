/*
 * Adds tooltip settings to a config: a single tooltip column, or a list of columns packed into one
 * StringSerializer string. GetTooltipMode derives the calendar tooltip mode from which of the two
 * is filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.WebControls;
using CysaRix.SharePoint.Common;

namespace CysaRix.WebParts
{
    [System.CLSCompliant(false)]
    public abstract class AggregationConfigWithTooltip: AggregationConfigBase
    {

        string _tooltipFieldName = "";
        string _tooltipsFieldNames = "";

    
        public AggregationConfigWithTooltip()
        {
        }


        /// <summary>
        /// Single column name
        /// </summary>
        public virtual string TooltipFieldName
        {
            get { return _tooltipFieldName; }
            set { _tooltipFieldName = value; }
        }

        /// <summary>
        /// StringSerializer'ed list of columns names
        /// </summary>
        public virtual string TooltipsFieldNames
        {
            get { return _tooltipsFieldNames; }
            set { _tooltipsFieldNames = value; }
        }



        /// <summary>
        /// A single field takes precedence: if TooltipFieldName is set, the mode is Simple even
        /// when the list is also filled. Extended applies only when the single field is empty and
        /// the list has at least one name; otherwise the mode is None.
        /// </summary>
        public override CalendarTooltipMode GetTooltipMode()
        {
            CalendarTooltipMode mode = CalendarTooltipMode.None;

            if (!string.IsNullOrEmpty(this.TooltipFieldName))
            {
                mode = CalendarTooltipMode.Simple;
            }
            else
            {
                List<string> tooltipsList = this.GetTooltipsFieldNames();
                if (0 < tooltipsList.Count)
                {
                    mode = CalendarTooltipMode.Extended;
                }
            }

            return mode;
        }

        public List<string> GetTooltipsFieldNames()
        {
            List<string> list = StringSerializer.Deserialize(this.TooltipsFieldNames);
            return list;
        }

        public void SetTooltipsFieldNames(List<string> fieldNames)
        {
            // A null list is stored as the serialization of an empty array.
            string[] arr = fieldNames == null ? new string[0] : fieldNames.ToArray();
            this.TooltipsFieldNames = StringSerializer.Serialize(arr);
        }

    }
}
