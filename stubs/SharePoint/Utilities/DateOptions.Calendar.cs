// Stand-in for SharePoint's DateOptions, the members its calendar views call: work days and the
// time of day as a calendar writes it.
using System;
using System.Globalization;

namespace Microsoft.SharePoint.Utilities
{
    public partial class DateOptions
    {
        /// <summary>
        /// Whether the week day of this day number is a work day of the work week (one digit per day,
        /// Sunday first, as the web's WorkDays bits are written). The week day is the number modulo
        /// 7, Sunday being 0: a Julian day number plus one, as the calendar views pass it.
        /// </summary>
        public bool IsWorkDay(int day)
        {
            string week = (WorkWeek ?? "0111110").PadLeft(7, '0');
            int weekDay = ((day % 7) + 7) % 7;
            return week[week.Length - 7 + weekDay] == '1';
        }

        /// <summary>The time of day of the date, as "9:30 AM" (the locale's short time) or "09:30" (24 hours).</summary>
        public string GetTimeStringFromPattern(DateTime date, bool time24)
        {
            return time24 ? date.ToString("HH:mm", CultureInfo.InvariantCulture) : date.ToString("t", _culture);
        }
    }
}
