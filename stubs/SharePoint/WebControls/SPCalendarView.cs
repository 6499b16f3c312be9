// Stand-in for SharePoint's calendar view controls: the calendar items a view is bound to
// (SPCalendarItem, SPCalendarItemCollection), the calendar view (SPCalendarView), which in the 2010
// interface draws through its AjaxCalendarView child, and the date and month pickers whose markup
// the calendar's navigation shows.
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Web;
using System.Web.UI;
using Microsoft.SharePoint.ApplicationPages.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    public enum SPCalendarViewType { None = 0, Day = 1, Week = 2, Month = 3 }

    /// <summary>One event shown by a calendar view.</summary>
    public class SPCalendarItem
    {
        public SPCalendarItem()
        {
            Title = string.Empty;
            ItemID = string.Empty;
        }

        public string Title { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public string ItemID { get; set; }

        public bool IsAllDayEvent { get; set; }

        public bool IsRecurrence { get; set; }

        public bool IsRecurrenceException { get; set; }

        public string Location { get; set; }

        public string Description { get; set; }

        public string DisplayFormUrl { get; set; }

        public string BackgroundColorClassName { get; set; }
    }

    public class SPCalendarItemCollection : CollectionBase
    {
        public SPCalendarItem this[int index]
        {
            get { return (SPCalendarItem)InnerList[index]; }
        }

        public int Add(SPCalendarItem item)
        {
            return InnerList.Add(item);
        }

        public void Sort(IComparer comparer)
        {
            InnerList.Sort(comparer);
        }
    }

    /// <summary>
    /// A calendar view of the items it is bound to, in its view type ("day", "week" or "month") around
    /// its selected date (a short date of the web's locale; none: today). Binding gives it its
    /// AjaxCalendarView, which draws the view in the browser.
    /// </summary>
    public class SPCalendarView : Control, INamingContainer
    {
        private AjaxCalendarView _ajaxView;

        public string ViewType { get; set; }

        public string SelectedDate { get; set; }

        public object DataSource { get; set; }

        public override void DataBind()
        {
            OnDataBinding(EventArgs.Empty);
            if (_ajaxView == null)
            {
                _ajaxView = new AjaxCalendarView { ID = "AjaxCalendar" };
                Controls.Add(_ajaxView);
            }
            _ajaxView.ViewType = string.IsNullOrEmpty(ViewType) ? "month" : ViewType.ToLowerInvariant();
            _ajaxView.SelectedDate = SelectedDate;
            _ajaxView.Items = DataSource as SPCalendarItemCollection ?? new SPCalendarItemCollection();
        }
    }

    /// <summary>SharePoint's date picker (a month of days to choose from), as HTML.</summary>
    public class SPDatePickerControl : Control
    {
        public int FirstDayOfWeek { get; set; }

        public int LocaleId { get; set; }

        public SPCalendarType Calendar { get; set; }

        public int HijriAdjustment { get; set; }

        public int FirstWeekOfYear { get; set; }

        public string WorkWeek { get; set; }

        public bool ShowWeekNumber { get; set; }

        public TimeSpan TimeZone { get; set; }

        public int StartOffset { get; set; }

        public int EndOffset { get; set; }

        public string SelectedDate { get; set; }

        protected CultureInfo Culture
        {
            get { return CultureInfo.GetCultureInfo(LocaleId == 0 ? 1033 : LocaleId); }
        }

        internal DateTime Selected
        {
            get
            {
                DateTime date;
                return DateTime.TryParse(SelectedDate, Culture, DateTimeStyles.AllowWhiteSpaces, out date) ? date.Date : DateTime.Today;
            }
        }

        /// <summary>A table of the month of the selected date, each day a link choosing it (Calendar_OnDateSelect).</summary>
        public virtual string GetControlHTML()
        {
            DateTime selected = Selected;
            DateTime first = new DateTime(selected.Year, selected.Month, 1);
            DateTime day = first;
            while ((int)day.DayOfWeek != FirstDayOfWeek)
            {
                day = day.AddDays(-1);
            }
            StringBuilder html = new StringBuilder("<table class=\"ms-picker-table\"><tr><th colspan=\"7\">");
            html.Append(HttpUtility.HtmlEncode(first.ToString("MMMM yyyy", Culture))).Append("</th></tr><tr>");
            for (int i = 0; i < 7; i++)
            {
                html.Append("<th>").Append(HttpUtility.HtmlEncode(Culture.DateTimeFormat.GetShortestDayName((DayOfWeek)((FirstDayOfWeek + i) % 7)))).Append("</th>");
            }
            html.Append("</tr>");
            for (int week = 0; week < 6; week++)
            {
                html.Append("<tr>");
                for (int i = 0; i < 7; i++, day = day.AddDays(1))
                {
                    string text = day.ToString("d", Culture);
                    html.Append("<td class=\"").Append(day == selected ? "ms-picker-dayselected" : day.Month == first.Month ? "ms-picker-daycenter" : "ms-picker-dayother")
                        .Append("\"><a href=\"javascript:void(0)\" onclick=\"Calendar_OnDateSelect('").Append(HttpUtility.HtmlAttributeEncode(text)).Append("'); return false;\">")
                        .Append(day.Day.ToString(CultureInfo.InvariantCulture)).Append("</a></td>");
                }
                html.Append("</tr>");
            }
            return html.Append("</table>").ToString();
        }
    }

    /// <summary>SharePoint's month picker (the months of the selected date's year), as HTML.</summary>
    public class SPMonthPickerControl : SPDatePickerControl
    {
        public override string GetControlHTML()
        {
            DateTime selected = Selected;
            StringBuilder html = new StringBuilder("<table class=\"ms-picker-table\"><tr><th colspan=\"3\">");
            html.Append(selected.Year.ToString(CultureInfo.InvariantCulture)).Append("</th></tr>");
            for (int month = 1; month <= 12; month++)
            {
                DateTime first = new DateTime(selected.Year, month, 1);
                html.Append(month % 3 == 1 ? "<tr>" : string.Empty)
                    .Append("<td class=\"").Append(month == selected.Month ? "ms-picker-dayselected" : "ms-picker-daycenter")
                    .Append("\"><a href=\"javascript:void(0)\" onclick=\"Calendar_OnDateSelect('").Append(HttpUtility.HtmlAttributeEncode(first.ToString("d", Culture))).Append("'); return false;\">")
                    .Append(HttpUtility.HtmlEncode(Culture.DateTimeFormat.GetAbbreviatedMonthName(month))).Append("</a></td>")
                    .Append(month % 3 == 0 ? "</tr>" : string.Empty);
            }
            return html.Append("</table>").ToString();
        }
    }
}
