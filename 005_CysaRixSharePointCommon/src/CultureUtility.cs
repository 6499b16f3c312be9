using System;
using System.Globalization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;


namespace CysaRix.SharePoint.Common
{
    /// <summary>
    /// Utility methods for localized date related procedures.
    /// </summary>
    public static class CultureUtility
    {
        /// <summary>
        /// Gets the current number format info.
        /// </summary>
        /// <returns>A NumberFormatInfo from current culture information.</returns>
        public static NumberFormatInfo GetCurrentNumberFormatInfo()
        {
            return GetCurrentNumberFormatInfo(null);   
        }


        /// <summary>
        /// Gets the current number format info.
        /// </summary>
        /// <param name="web">SPWeb to use to capture culture information, if null use SPContext.web</param>
        /// <returns>A NumberFormatInfo from culture capured from a web or context.</returns>
        public static NumberFormatInfo GetCurrentNumberFormatInfo(SPWeb web)
        {
            SPRegionalSettings regionalSettings = GetCurrentRegionalSettings(web);
            // Returns null when no regional settings are available. LocaleId is used as the
            // culture LCID.
            return regionalSettings == null ? null : CultureInfo.GetCultureInfo( (int)regionalSettings.LocaleId ).NumberFormat;
        }
        /// <summary>
        /// Gets the current SPRegionalSettings.
        /// </summary>
        /// <param name="web">SPWeb to use to capture culture information, if null use SPContext.web</param>
        /// <returns>A SPRegionalSettings from culture capured from a web or context.</returns>
        public static SPRegionalSettings GetCurrentRegionalSettings(SPWeb web)
        {
            if (web != null)
            {
                return web.RegionalSettings;
            }
            else
            {
                return CultureUtility.GetCurrentRegionalSettings();
            }
        }

        /// <summary>
        /// Gets the current SPRegionalSettings.
        /// </summary>
        /// <returns>A SPRegionalSettings from culture capured from the context.</returns>
        public static SPRegionalSettings GetCurrentRegionalSettings()
        {
            SPContext spContext = SPContext.Current;
            if (spContext != null)
            {
                return spContext.RegionalSettings;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the date options from regional settings.
        /// </summary>
        /// <param name="regionalSettings">The regional settings.</param>
        /// <returns></returns>
        public static DateOptions GetDateOptionsFromRegionalSettings(SPRegionalSettings regionalSettings)
        {
            return GetDateOptionsFromRegionalSettings(regionalSettings, (string)null );
        }
        /// <summary>
        /// Gets the date options from regional settings.
        /// </summary>
        /// <param name="regionalSettings">The regional settings.</param>
        /// <param name="selectedDate">The selected date.</param>
        /// <returns></returns>
        public static DateOptions GetDateOptionsFromRegionalSettings(SPRegionalSettings regionalSettings, string selectedDate)
        {
            // WorkDays is written in base 2. Example: 62 gives "111110". A null regionalSettings
            // throws here.
            return GetDateOptionsFromRegionalSettings(regionalSettings, selectedDate, Convert.ToString(regionalSettings.WorkDays, 2), (SPCalendarType)regionalSettings.CalendarType);
        }
        /// <summary>
        /// Gets the date options from regional settings.
        /// </summary>
        /// <param name="regionalSettings">The regional settings.</param>
        /// <param name="calendarType">Type of the calendar.</param>
        /// <returns></returns>
        public static DateOptions GetDateOptionsFromRegionalSettings(SPRegionalSettings regionalSettings, SPCalendarType calendarType)
        {
            return GetDateOptionsFromRegionalSettings(regionalSettings, null, Convert.ToString(regionalSettings.WorkDays, 2), calendarType);
        }
        /// <summary>
        /// Gets the date options from regional settings.
        /// </summary>
        /// <param name="regionalSettings">The regional settings.</param>
        /// <param name="selectedDate">The selected date.</param>
        /// <param name="workDays">The work days.</param>
        /// <param name="calendarType">Type of the calendar.</param>
        /// <returns></returns>
        public static DateOptions GetDateOptionsFromRegionalSettings(SPRegionalSettings regionalSettings, string selectedDate, string workDays, SPCalendarType calendarType)
        {
            Microsoft.SharePoint.Utilities.DateOptions options;
            // A negative FirstDayOfWeek or time zone ID passes null for that option. All numbers
            // are formatted with the invariant culture.
            options = new Microsoft.SharePoint.Utilities.DateOptions(
                regionalSettings.LocaleId.ToString("d", CultureInfo.InvariantCulture),
                calendarType,
                workDays,
                regionalSettings.FirstDayOfWeek >= 0 ? regionalSettings.FirstDayOfWeek.ToString(CultureInfo.InvariantCulture) : null,
                regionalSettings.AdjustHijriDays.ToString(CultureInfo.InvariantCulture),
                regionalSettings.TimeZone.ID >= 0 ? GetTimeSpanFromTimeZone(regionalSettings.TimeZone).ToString() : null,
                selectedDate);
            return options;
        }

        /// <summary>
        /// Gets the time span from time zone.
        /// </summary>
        /// <param name="timeZone">The time zone.</param>
        /// <returns></returns>
        private static TimeSpan GetTimeSpanFromTimeZone(SPTimeZone timeZone)
        {
            DateTime currentDateTime = DateTime.UtcNow;
            // The offset is taken at the current instant, so it reflects daylight saving now
            // rather than at selectedDate. Example: a zone at UTC+1 gives "01:00:00".
            return timeZone.UTCToLocalTime(currentDateTime).Subtract(currentDateTime);
        }
    }
}
