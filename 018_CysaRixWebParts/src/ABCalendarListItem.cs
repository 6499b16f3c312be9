using System;

using System.Web.UI;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using CysaRix.SharePoint.Common;

namespace CysaRix.WebParts
{
    /// <summary>
    /// Calendar entry backed by a SharePoint list item.
    /// </summary>
    [CLSCompliant(false)]
    public class ABCalendarListItem : ABCalendarItemBase
    {
        private SPListItem _item = null;



        /// <summary>
        /// Initializes a new instance of the <see cref="ABCalendarListItem"/> class.
        /// </summary>
        /// <param name="aggregation">The aggregation.</param>
        /// <param name="item">The item.</param>
        public ABCalendarListItem(AggregationBase aggregation, SPListItem item) : base(aggregation)
        {
            _item = item;
        }

        /// <summary>
        /// determines if two ABCalendarListItems are the same
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public override bool DataSourceEquals(ABCalendarItemBase item)
        {
            bool isEqual = false;

            // ItemID alone is not unique across lists, so the parent list IDs must also match.
            if (base.DataSourceEquals(item))
            {
                if (item is ABCalendarListItem)
                {
                    SPList sourceList = ((ABCalendarListItem)item).ListItem.ParentList;
                    SPList list = ListItem.ParentList;

                    // Missing parent lists make the items count as different.
                    if (sourceList != null && list != null)
                    {
                        isEqual = sourceList.ID.Equals(list.ID);
                    }
                }
            }
            return isEqual;
        }

        /// <summary>
        /// Gets the list item.
        /// </summary>
        public SPListItem ListItem
        {
            get { return _item; }
        }
    }
}
