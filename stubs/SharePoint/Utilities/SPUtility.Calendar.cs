// Stand-in for SharePoint's SPUtility, the members its calendar views call: the date a calendar
// page shows (its "CalendarDate" parameter), ISO 8601 dates, and a time zone's offset.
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

        /// <summary>Reads an ISO 8601 date ("yyyy-MM-ddTHH:mm:ssZ", the time and the Z optional) as it is written.</summary>
        public static DateTime CreateDateTimeFromISO8601DateTimeString(string strDateTime)
        {
            return DateTime.ParseExact(strDateTime.TrimEnd('Z'), new[] { "yyyy-MM-dd'T'HH:mm:ss", "yyyy-MM-dd'T'HH:mm", "yyyy-MM-dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        /// <summary>The time zone's offset from UTC now.</summary>
        public static TimeSpan GetTimeSpanFromTimeZone(SPTimeZone timeZone)
        {
            DateTime now = DateTime.UtcNow;
            return timeZone.UTCToLocalTime(now) - now;
        }
    }
}
