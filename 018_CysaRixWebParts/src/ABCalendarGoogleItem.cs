using System;

using System.Web.UI;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using CysaRix.SharePoint.Common;

namespace CysaRix.WebParts
{
    /// <summary>
    /// Calendar entry whose data comes from a GoogleCalendarItemData object and not from
    /// SharePoint.
    /// </summary>
    public class ABCalendarGoogleItem : ABCalendarItemBase
    {
        #region Data classes

        /// <summary>
        /// Plain data holder for one event; it has no behavior and only carries values for
        /// ABCalendarGoogleItem.
        /// </summary>
        public class GoogleCalendarItemData
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="GoogleCalendarItemData"/> class.
            /// </summary>
            public GoogleCalendarItemData()
            {
            }

            /// <summary>
            /// Gets or sets the ID.
            /// </summary>
            /// <value>The ID.</value>
            public string ID
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the parent ID.
            /// </summary>
            /// <value>The parent ID.</value>
            public string ParentID
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the title.
            /// </summary>
            /// <value>The title.</value>
            public string Title
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the location.
            /// </summary>
            /// <value>The location.</value>
            public string Location
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the description.
            /// </summary>
            /// <value>The description.</value>
            public string Description
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the start date.
            /// </summary>
            /// <value>The start date.</value>
            public DateTime StartDate
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the end date.
            /// </summary>
            /// <value>The end date.</value>
            public DateTime EndDate
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets a value indicating whether this instance is all day event.
            /// </summary>
            /// <value>
            /// 	<c>true</c> if this instance is all day event; otherwise, <c>false</c>.
            /// </value>
            public bool IsAllDayEvent
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets a value indicating whether this instance is recurrence.
            /// </summary>
            /// <value>
            /// 	<c>true</c> if this instance is recurrence; otherwise, <c>false</c>.
            /// </value>
            public bool IsRecurrence
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets a value indicating whether this instance is recurrence exception.
            /// </summary>
            /// <value>
            /// 	<c>true</c> if this instance is recurrence exception; otherwise, <c>false</c>.
            /// </value>
            public bool IsRecurrenceException
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the start date of the parent.
            /// </summary>
            /// <value>The start date of the parent.</value>
            public DateTime? ParentStartDate
            {
                // Nullable, so that an event without a parent start date can be told apart from
                // one that has a value.
                get;
                set;
            }
            
            /// <summary>
            /// Gets or sets a value indicating whether this item is visible.
            /// </summary>
            public bool Visible
            {
                get;
                set;
            }

        }

        #endregion

        #region Fields (1)

        /// <summary>
        /// Kept as given; the item does not copy the data.
        /// </summary>
        private GoogleCalendarItemData _data = null;

        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the <see cref="ABCalendarGoogleItem"/> class.
        /// </summary>
        /// <param name="aggregation">The aggregation.</param>
        /// <param name="itemData">The item data.</param>
        public ABCalendarGoogleItem(AggregationBase aggregation, GoogleCalendarItemData itemData)
            : base(aggregation)
        {
            _data = itemData;
        }

        #endregion Constructors


        /// <summary>
        /// determines if two ABCalendarGoogleItems are the same
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public override bool DataSourceEquals(ABCalendarItemBase item)
        {
            bool isEqual = false;

            if (base.DataSourceEquals(item))
            {
                if (item is ABCalendarGoogleItem)
                {
                    // Both items must come from the same aggregation, since ItemID alone is not
                    // compared across sources.
                    isEqual = Aggregation.ID.Equals(item.Aggregation.ID);
                }
            }
            return isEqual;
        }

        #region Properties (1)


        /// <summary>
        /// Gets the item data.
        /// </summary>
        /// <value>The item data.</value>
        public GoogleCalendarItemData ItemData
        {
            get { return _data; }
        }


        #endregion Properties
    }
}
