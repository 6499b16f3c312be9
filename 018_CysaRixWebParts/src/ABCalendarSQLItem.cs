using System;

using System.Web.UI;
using System.Data;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint.Administration;

namespace CysaRix.WebParts
{
    /// <summary>
    /// Calendar entry backed by a row read from a SQL table.
    /// </summary>
    [CLSCompliant(false)]
    public class ABCalendarSQLItem : ABCalendarItemBase
    {
        private DataRow _row = null;


        /// <summary>
        /// Initializes a new instance of the <see cref="ABCalendarSQLItem"/> class.
        /// </summary>
        /// <param name="aggregation">The aggregation.</param>
        /// <param name="row">The row.</param>
        public ABCalendarSQLItem(AggregationBase aggregation, DataRow row)
            : base(aggregation)
        {
            _row = row;
        }

        /// <summary>
        /// determines if two ABCalendarSQLItems are the same
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public override bool DataSourceEquals(ABCalendarItemBase item)
        {
            bool isEqual = false;

            if (base.DataSourceEquals(item))
            {
                if (item is ABCalendarSQLItem)
                {
                    // ItemID is the row index, so items are the same only within the same SQL
                    // source.
                    isEqual = Aggregation.ID.Equals(item.Aggregation.ID);
                }
            }
            return isEqual;
        }

        /// <summary>
        /// Gets the row.
        /// </summary>
        public DataRow Row
        {
            get { return _row; }
        }
    }
}
