// Stand-in for SharePoint's regional settings of a web and its time zone: the stand-in's webs use
// the machine's time zone and en-US (LCID 1033) with the Gregorian calendar.
using System;

namespace Microsoft.SharePoint
{
    public class SPRegionalSettings
    {
        internal SPRegionalSettings()
        {
            LocaleId = 1033;
            CalendarType = (short)SPCalendarType.Gregorian;
            WorkDays = 62;
            WorkDayStartHour = 480;
            WorkDayEndHour = 1020;
            TimeZone = new SPTimeZone();
        }

        public uint LocaleId { get; set; }

        public short CalendarType { get; set; }

        public short AlternateCalendarType { get; set; }

        public short AdjustHijriDays { get; set; }

        public uint FirstDayOfWeek { get; set; }

        public short FirstWeekOfYear { get; set; }

        public bool IsRightToLeft { get; set; }

        public bool ShowWeeks { get; set; }

        public bool Time24 { get; set; }

        public short WorkDays { get; set; }

        public short WorkDayStartHour { get; set; }

        public short WorkDayEndHour { get; set; }

        public SPTimeZone TimeZone { get; private set; }

        public uint Collation { get; set; }
    }

    public class SPTimeZone
    {
        /// <summary>
        /// Every instance gives the same fixed ID, while Description and the conversions follow the
        /// machine's time zone; in SharePoint the ID is that of the web's own time zone.
        /// </summary>
        public int ID { get { return 13; } }

        public string Description { get { return TimeZoneInfo.Local.DisplayName; } }

        public DateTime UTCToLocalTime(DateTime date)
        {
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(date, DateTimeKind.Utc), TimeZoneInfo.Local);
        }

        public DateTime LocalTimeToUTC(DateTime date)
        {
            return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(date, DateTimeKind.Unspecified), TimeZoneInfo.Local);
        }
    }

    public partial class SPWeb
    {
        private SPRegionalSettings _regionalSettings;

        public SPRegionalSettings RegionalSettings { get { return _regionalSettings ?? (_regionalSettings = new SPRegionalSettings()); } }

        public uint Language { get { return RegionalSettings.LocaleId; } }

        public System.Globalization.CultureInfo Locale { get { return System.Globalization.CultureInfo.GetCultureInfo((int)RegionalSettings.LocaleId); } }
    }

    public sealed partial class SPContext
    {
        public SPRegionalSettings RegionalSettings { get { return Web.RegionalSettings; } }
    }
}
