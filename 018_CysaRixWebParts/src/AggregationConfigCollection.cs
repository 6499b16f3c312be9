/*
 * Keeps the web part's calendar configurations in step with its CalendarsString property. The
 * constructor decodes that string, where each entry is itself a serialized type/data pair from
 * AggregationConfigBase.Serialize. Add, Insert, Remove and RemoveAt change the inner list and then
 * call UpdateHost. UpdateHost re-serializes the whole collection and writes it back to the host,
 * so the host string always mirrors the current list.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Web;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using System.Xml.Serialization;
using CysaRix.SharePoint.Common;
using CysaRix.SharePoint.Common.Common;
using CysaRix.WebParts.Common;

namespace CysaRix.WebParts
{
    [System.CLSCompliant(false)]
    public class AggregationConfigCollection : CollectionBase
    {
        CalendarWebPart _host;

        public AggregationConfigCollection(CalendarWebPart calendar)
        {
            this._host = calendar;

            if (!string.IsNullOrEmpty(calendar.CalendarsString))
            {
                List<string> list = StringSerializer.Deserialize(calendar.CalendarsString);
                for (int i = 0; i < list.Count; i++)
                {
                    string data = list[i];
                    // An entry that does not decode to a type/data pair comes back as null and is
                    // still stored at its position.
                    AggregationConfigBase config = AggregationConfigBase.Deserialize(data);
                    InnerList.Add(config);
                }
            }
        }

        public AggregationConfigBase this[int idx]
        {
            get
            {
                return (AggregationConfigBase)InnerList[idx];
            }
        }

        public void Add(AggregationConfigBase config)
        {
            InnerList.Add(config);
            UpdateHost();
        }
        public void Insert(int index, AggregationConfigBase config)
        {
            InnerList.Insert(index, config);
            UpdateHost();
        }

        public void Remove(AggregationConfigBase config)
        {
            InnerList.Remove(config);
            UpdateHost();
        }

        /// <summary>
        /// The element is removed by position only.
        /// </summary>
        public void RemoveAt(AggregationConfigBase config, int idx)
        {
            InnerList.RemoveAt(idx);
            UpdateHost();
        }

        /// <summary>
        /// The whole list is rewritten on every change; there is no incremental update.
        /// </summary>
        internal void UpdateHost()
        {
            _host.CalendarsString = this.Serialize();
        }

        internal string Serialize()
        {
            string str = "";
            // An empty collection serializes to an empty string, which the constructor's
            // IsNullOrEmpty check reads back as no configs.
            if (0 < this.Count)
            {
                string[] items = new string[this.Count];
                for (int i = 0; i < this.Count; i++)
                {
                    AggregationConfigBase config = this[i];
                    string configStr = config.Serialize();
                    items[i] = configStr;
                }

                str = StringSerializer.Serialize(items);
            }
            return str;
        }

    }
}
