// Stand-in for SharePoint's regional date helpers (DateOptions, SimpleDate, SPIntlCal), over the
// .NET calendars and cultures: month and day names, short date patterns, parsing, Julian days.
using System;
using System.Globalization;

namespace Microsoft.SharePoint.Utilities
{
    public struct SimpleDate
    {
        public SimpleDate(int year, int month, int day) : this()
        {
            Year = year;
            Month = month;
            Day = day;
        }

        public int Year { get; set; }

        public int Month { get; set; }

        public int Day { get; set; }

        public int Era { get; set; }
    }

    public static class SPIntlCal
    {
        internal static Calendar CalendarOf(SPCalendarType type)
        {
            switch (type)
            {
                case SPCalendarType.Hijri: return new HijriCalendar();
                case SPCalendarType.Hebrew: return new HebrewCalendar();
                case SPCalendarType.Japan: return new JapaneseCalendar();
                case SPCalendarType.Taiwan: return new TaiwanCalendar();
                case SPCalendarType.Korea: return new KoreanCalendar();
                case SPCalendarType.Thai: return new ThaiBuddhistCalendar();
                case SPCalendarType.UmAlQura: return new UmAlQuraCalendar();
                default: return new GregorianCalendar();
            }
        }

        private static readonly DateTime JulianEpoch = new DateTime(1, 1, 1);
        private const int JulianDayOfEpoch = 1721426;

        public static int LocalToJulianDay(SPCalendarType calType, ref SimpleDate di)
        {
            return LocalToJulianDay(calType, ref di, 0);
        }

        public static int LocalToJulianDay(SPCalendarType calType, ref SimpleDate di, int adjustHijriDays)
        {
            DateTime date = CalendarOf(calType).ToDateTime(di.Year, di.Month, di.Day, 0, 0, 0, 0);
            if (calType == SPCalendarType.Hijri)
            {
                date = date.AddDays(-adjustHijriDays);
            }
            return (int)(date - JulianEpoch).TotalDays + JulianDayOfEpoch;
        }

        public static void JulianDayToLocal(SPCalendarType calType, int jdn, ref SimpleDate di)
        {
            JulianDayToLocal(calType, jdn, ref di, 0);
        }

        public static void JulianDayToLocal(SPCalendarType calType, int jdn, ref SimpleDate di, int adjustHijriDays)
        {
            DateTime date = JulianEpoch.AddDays(jdn - JulianDayOfEpoch);
            if (calType == SPCalendarType.Hijri)
            {
                date = date.AddDays(adjustHijriDays);
            }
            Calendar calendar = CalendarOf(calType);
            di = new SimpleDate(calendar.GetYear(date), calendar.GetMonth(date), calendar.GetDayOfMonth(date));
        }

        public static bool IsLocalDateValid(SPCalendarType calType, ref SimpleDate di, int adjustHijriDays)
        {
            try
            {
                // This stub ignores adjustHijriDays and checks a Hijri date as given, while
                // SharePoint first shifts it by the adjustment, as LocalToJulianDay does here.
                CalendarOf(calType).ToDateTime(di.Year, di.Month, di.Day, 0, 0, 0, 0);
                return true;
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }
        }
    }

    public partial class DateOptions
    {
        private readonly CultureInfo _culture;
        private readonly TimeSpan? _offset;

        public DateOptions(string lcid, SPCalendarType calendarType, string workWeek, string firstDayOfWeek, string hijriAdjustment, string timeSpan, string selectedDate)
        {
            int localeId;
            _culture = int.TryParse(lcid, NumberStyles.Integer, CultureInfo.InvariantCulture, out localeId) ? CultureInfo.GetCultureInfo(localeId) : CultureInfo.CurrentCulture;
            CalendarType = calendarType == SPCalendarType.None ? SPCalendarType.Gregorian : calendarType;
            WorkWeek = workWeek;
            int first;
            FirstDayOfWeek = int.TryParse(firstDayOfWeek, out first) ? first : (int)_culture.DateTimeFormat.FirstDayOfWeek;
            int hijri;
            HijriAdjustment = int.TryParse(hijriAdjustment, out hijri) ? hijri : 0;
            TimeSpan offset;
            _offset = TimeSpan.TryParse(timeSpan ?? string.Empty, CultureInfo.InvariantCulture, out offset) ? offset : (TimeSpan?)null;
            SimpleDate selected;
            SelectedDate = selectedDate != null && ParseShortDate(selectedDate, out selected) ? selected : Today;
        }

        public SPCalendarType CalendarType { get; private set; }

        public string WorkWeek { get; private set; }

        public int FirstDayOfWeek { get; private set; }

        public int HijriAdjustment { get; private set; }

        public SimpleDate SelectedDate { get; set; }

        private DateTimeFormatInfo Format
        {
            get
            {
                DateTimeFormatInfo format = (DateTimeFormatInfo)_culture.DateTimeFormat.Clone();
                try
                {
                    format.Calendar = SPIntlCal.CalendarOf(CalendarType);
                }
                catch (ArgumentOutOfRangeException)
                {
                }
                return format;
            }
        }

        public string ShortDatePattern { get { return Format.ShortDatePattern; } }

        public string[] DayNames { get { return Format.DayNames; } }

        public SimpleDate Today
        {
            get
            {
                DateTime now = _offset.HasValue ? DateTime.UtcNow + _offset.Value : DateTime.Now;
                Calendar calendar = SPIntlCal.CalendarOf(CalendarType);
                return new SimpleDate(calendar.GetYear(now), calendar.GetMonth(now), calendar.GetDayOfMonth(now));
            }
        }

        public string[] GetMonthNames(SimpleDate date)
        {
            string[] names = Format.MonthNames;
            return names.Length == 13 && names[12].Length == 0 ? TrimLast(names) : names;
        }

        public string[] GetMonthNamesAbbreviation()
        {
            string[] names = Format.AbbreviatedMonthNames;
            return names.Length == 13 && names[12].Length == 0 ? TrimLast(names) : names;
        }

        private static string[] TrimLast(string[] names)
        {
            string[] trimmed = new string[names.Length - 1];
            Array.Copy(names, trimmed, trimmed.Length);
            return trimmed;
        }

        public string[] GetDaysAbbreviation()
        {
            return Format.AbbreviatedDayNames;
        }

        public string[] GetDaysSuperShortAbbreviation()
        {
            return Format.ShortestDayNames;
        }

        private DateTime ToDateTime(SimpleDate date)
        {
            return SPIntlCal.CalendarOf(CalendarType).ToDateTime(date.Year, date.Month, date.Day, 0, 0, 0, 0);
        }

        public string GetShortDateString(SimpleDate date)
        {
            return ToDateTime(date).ToString("d", Format);
        }

        public string GetDowLongDateString(SimpleDate date)
        {
            return ToDateTime(date).ToString("D", Format);
        }

        public bool ParseShortDate(string date, out SimpleDate result)
        {
            DateTime parsed;
            result = new SimpleDate();
            if (!DateTime.TryParseExact(date, ShortDatePattern, Format, DateTimeStyles.AllowWhiteSpaces, out parsed)
                && !DateTime.TryParse(date, Format, DateTimeStyles.AllowWhiteSpaces, out parsed))
            {
                return false;
            }
            Calendar calendar = SPIntlCal.CalendarOf(CalendarType);
            result = new SimpleDate(calendar.GetYear(parsed), calendar.GetMonth(parsed), calendar.GetDayOfMonth(parsed));
            return true;
        }

        /// <summary>The 24 hours of a day as shown in a time picker (12-hour "1 AM" or 24-hour "13:").</summary>
        public string[] GetHoursString(bool time24, bool addColon)
        {
            string[] hours = new string[24];
            for (int hour = 0; hour < 24; hour++)
            {
                hours[hour] = time24
                    ? hour.ToString("00", CultureInfo.InvariantCulture) + (addColon ? ":" : string.Empty)
                    : new DateTime(2000, 1, 1, hour, 0, 0).ToString("h tt", _culture);
            }
            return hours;
        }
    }
}
