using System;

using System.Web.UI;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint.WebPartPages;

namespace CysaRix.WebParts
{
    /// <summary>
    /// Base for one calendar entry from any source; colors and permissions are delegated to the
    /// aggregation that created it.
    /// </summary>
    [CLSCompliant(false)]
    public class ABCalendarItemBase : SPCalendarItem
    {
        private AggregationBase _aggregation = null;

        /// <summary>
        /// Keeps the title as it came from the source, so a displayed title changed with
        /// SetTitle(title, false) can still be compared with it.
        /// </summary>
        private string _originalTitle = "";

        /// <summary>
        /// Initializes a new instance of the <see cref="ABCalendarItemBase"/> class.
        /// </summary>
        /// <param name="aggregation">The aggregation.</param>
        public ABCalendarItemBase(AggregationBase aggregation)
        {
            _aggregation = aggregation;
        }

        /// <summary>
        /// Sets the title.
        /// </summary>
        /// <param name="title">The title.</param>
        public void SetTitle(string title)
        {
            // The public overload always updates OriginalTitle as well.
            SetTitle(title, true);
        }

        /// <summary>
        /// Sets the title.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="updateOriginalTitle">if set to <c>true</c> [update original title].</param>
        internal void SetTitle(string title, bool updateOriginalTitle)
        {
            this.Title = title;
            if (updateOriginalTitle)
            {
                OriginalTitle = title;
            }
        }

        /// <summary>
        /// Gets the event date time string.
        /// </summary>
        /// <param name="timeFormat">The time format.</param>
        /// <param name="dateOptions">The date options.</param>
        /// <param name="time24">if set to <c>true</c> [time24].</param>
        /// <returns></returns>
        internal string GetEventDateTimeString(CalendarTimeFormat timeFormat, DateOptions dateOptions, bool time24)
        {
            string resultText = "";

            // A time format other than the three handled yields an empty string.
            switch (timeFormat)
            {
                case CalendarTimeFormat.None:
                    resultText = "";
                    break;

                case CalendarTimeFormat.StartTime:
                    resultText = dateOptions.GetTimeStringFromPattern(StartDate, time24);
                    break;

                case CalendarTimeFormat.StartAndEndTime:
                    string startTime = dateOptions.GetTimeStringFromPattern(StartDate, time24);
                    string endTime = dateOptions.GetTimeStringFromPattern(EndDate, time24);
                    // Start and end are joined by a hyphen, for example "9:00-10:30".
                    resultText = string.Format("{0}-{1}", startTime, endTime);
                    break;
            }
               
            // Done.
            return resultText;
        }

        /// <summary>
        /// determines if two ABCalendarItems are the same
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public virtual bool DataSourceEquals(ABCalendarItemBase item)
        {
            // Items match only when their ItemID and exact runtime type both match; subclasses add
            // a check of the source.
            bool isEqual = ItemID == item.ItemID && GetType().Equals(item.GetType());

            return isEqual;
        }

        /// <summary>
        /// Gets the aggregation.
        /// </summary>
        /// <value>The aggregation.</value>
        public AggregationBase Aggregation
        {
            get { return _aggregation; }
        }

        /// <summary>
        /// Gets the color of the text.
        /// </summary>
        public string TextColor
        {
            get
            {
                string color = "";

                // Returns an empty string when the aggregation gives no text color, so the caller
                // keeps its default.
                if (!UseDefaultTextColor)
                {
                    color = _aggregation.GetTextColorHtml(this);
                }
                return color;
            }
        }

        internal string OriginalTitle
        {
            get { return _originalTitle; }
            set { _originalTitle = value; }
        }

        /// <summary>
        /// Gets a value indicating whether [use default text color].
        /// </summary>
        /// <value><c>true</c> if [use default text color]; otherwise, <c>false</c>.</value>
        internal bool UseDefaultTextColor
        {
            get
            {
                return _aggregation.UseDefaultTextColor(this);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [use default back color].
        /// </summary>
        /// <value><c>true</c> if [use default back color]; otherwise, <c>false</c>.</value>
        internal bool UseDefaultBackColor
        {
            get
            {
                return _aggregation.UseDefaultBackColor(this);
            }
        }

        /// <summary>
        /// Gets the color CSS class.
        /// </summary>
        /// <param name="allDay">if set to <c>true</c> [all day].</param>
        /// <param name="forTextColor">if set to <c>true</c> [for text color].</param>
        /// <returns></returns>
        internal string GetColorCSSClass(bool allDay, bool forTextColor)
        {
            // Builds a CSS class name from a color value, for example "#FF0000" with forTextColor
            // becomes "abitem_textFF0000".
            string cssClass = "";

            string cssStyle = "";

            if (forTextColor)
            {
                if (!UseDefaultTextColor)
                {
                    cssStyle = _aggregation.GetTextColorHtml(this);
                }
            }
            else
            {
                if (!UseDefaultBackColor)
                {
                    cssStyle = _aggregation.GetBackColorHtml(this);
                }
            }

            if (!string.IsNullOrEmpty(cssStyle))
            {
                // Leading and trailing punctuation and quotes are trimmed and the rest is URL
                // encoded, so the value can be used inside a class name.
                string subClass = SPHttpUtility.UrlKeyValueEncode( cssStyle.Trim(new char[] { ',', ' ', '.', '#', '"', '\'' }));

                // A color made only of trimmed characters gives no class at all.
                if (!string.IsNullOrEmpty(subClass))
                {
                    string classFormat = forTextColor ? "abitem_text{0}" : "abitem_color{0}";
                        
                    cssClass = string.Format(classFormat, subClass);
                }
            }
            return cssClass;
        }
    }
}
