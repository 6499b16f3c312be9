// Stand-in for SharePoint's reading of ISO 8601 dates (SPUtility.CreateDateTimeFromISO8601DateTimeString),
// the counterpart of CreateISO8601DateTimeFromSystemDateTime: the date and time as written, with no
// time zone conversion.
using System;
using System.Globalization;

namespace Microsoft.SharePoint.Utilities
{
    public static partial class SPUtility
    {
        public static DateTime CreateDateTimeFromISO8601DateTimeString(string strDateTime)
        {
            return DateTime.ParseExact(strDateTime.Trim().TrimEnd('Z'),
                new[] { "yyyy-MM-dd'T'HH:mm:ss", "yyyy-MM-dd'T'HH:mm:ss.FFFFFFF", "yyyy-MM-dd'T'HH:mm", "yyyy-MM-dd" },
                CultureInfo.InvariantCulture, DateTimeStyles.None);
        }
    }
}
