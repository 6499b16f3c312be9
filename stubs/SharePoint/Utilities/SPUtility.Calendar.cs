// Stand-in for SharePoint's SPUtility, the members its calendar views call: the date a calendar
// page shows (its "CalendarDate" parameter) and a time zone's offset (ISO 8601 dates: SPUtility.Iso8601.cs).
using System;
using System.Globalization;
using System.Web;

namespace Microsoft.SharePoint.Utilities
{
    public static partial class SPUtility
    {
        /// <summary>
        /// The date the request asks a calendar to show ("CalendarDate", a short date of the web's
        /// locale), written again as such a date; with none, today (when defaultToToday) or null.
        /// </summary>
        public static string GetSelectedDateFromSource(HttpRequest request, SPWeb web, bool defaultToToday)
        {
            SPWeb current = web ?? (SPContext.Current == null ? null : SPContext.Current.Web);
            CultureInfo culture = CultureInfo.GetCultureInfo(current == null ? 1033 : (int)current.RegionalSettings.LocaleId);
            DateTime date;
            string text = request == null ? null : request.QueryString["CalendarDate"];
            if (!string.IsNullOrEmpty(text) && DateTime.TryParse(text, culture, DateTimeStyles.AllowWhiteSpaces, out date))
            {
                return date.ToString("d", culture);
            }
            return defaultToToday ? DateTime.Today.ToString("d", culture) : null;
        }

        /// <summary>The time zone's offset from UTC now.</summary>
        public static TimeSpan GetTimeSpanFromTimeZone(SPTimeZone timeZone)
        {
            DateTime now = DateTime.UtcNow;
            return timeZone.UTCToLocalTime(now) - now;
        }
    }
}
