using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace CysaRix.SharePoint.Common
{
    /// <summary>
    /// A static utility class.
    /// </summary>
    public static class ConvertUtility
    {
        /// <overloads>
        /// Converts DateTime client format string.
        /// </overloads>
        /// <summary>
        /// Converts a client-side formatted string to the corresponding double value.
        /// </summary>
        /// <param name="text">Client-side localized string.</param>
        /// <returns><em>Double</em> value.</returns>
		public static double ConvertClientTextToDouble(string text)
		{
            return ConvertClientTextToDouble(null, text);
		}

        /// <summary>
        /// Converts a client-side formatted string to the corresponding double value.
        /// </summary>
        /// <param name="web">Owner <see cref="SPWeb"/></param>
        /// <param name="text">Client-side localized string.</param>
        /// <returns><em>Double</em> value.</returns>
        public static double ConvertClientTextToDouble(SPWeb web, string text)
        {
            // The percentage flag is inferred from a trailing "%", so "50%" parses as 0.5 and "50"
            // as 50.
            var val = ConvertClientTextToDouble(web, text, IsInPercentageFormat(text));
            return val;
        }

        /// <summary>
        /// Indicates whether a client-side formatted string is in percentage format.
        /// </summary>
        /// <param name="text">Client-side localized string.</param>
        /// <returns><em>true</em> value if the parameter is in percentage format;<br/>
        /// otherwise, <em>false</em>.</returns>
        public static bool IsInPercentageFormat(string text)
        {
            // Only the last character counts; "%50" or "50 %" with a trailing space is not treated
            // as a percentage.
            return !string.IsNullOrEmpty(text) && text.EndsWith("%", StringComparison.Ordinal);
        }

        /// <summary>
        /// Converts a string to its double-precision floating-point number equivalent.
        /// The method returns a Boolean value that indicates whether the conversion succeeded or failed.
        /// </summary>
        /// <param name="text">A string containing a number to convert.</param>
        /// <param name="val">When this method returns, contains the double-precision floating-point number
        ///                   equivalent of the string contained in <em>text</em>, if the conversion succeeded,
        ///                   or <em>NaN</em> if conversion failed.
        ///                   The conversion fails if <em>text</em> is a <em>null</em> reference or is not
        ///                   in a valid format.
        ///                   This parameter is passed uninitialized.</param>
        /// <returns><em>true</em> if <em>text</em> was converted successfully; otherwise, <em>false</em>.</returns>
        public static bool TryConvertClientTextToDouble(string text, out double val)
        {
            return TryConvertClientTextToDouble(null, text, out val);
        }

        /// <summary>
        /// Converts a string to its double-precision floating-point number equivalent.
        /// The method returns a Boolean value that indicates whether the conversion succeeded or failed.
        /// </summary>
        /// <param name="web">Owner <see cref="SPWeb"/></param>
        /// <param name="text">A string containing a number to convert.</param>
        /// <param name="val">When this method returns, contains the double-precision floating-point number
        ///                   equivalent of the string contained in <em>text</em>, if the conversion succeeded,
        ///                   or <em>NaN</em> if conversion failed.
        ///                   The conversion fails if <em>text</em> is a <em>null</em> reference or is not
        ///                   in a valid format.
        ///                   This parameter is passed uninitialized.</param>
        /// <returns><em>true</em> if <em>text</em> was converted successfully; otherwise, <em>false</em>.</returns>
        public static bool TryConvertClientTextToDouble(SPWeb web, string text, out double val)
        {
            // NaN doubles as the failure marker, so a text that parses to NaN itself also reports
            // false.
            val = double.NaN;
            try
            {
                // Any parse exception, including null or badly formatted text, is swallowed here
                // and leaves val as NaN.
                val = ConvertClientTextToDouble(web, text);
            }
            catch
            {}

            return !double.IsNaN(val);
        }

        /// <summary>
        /// Converts a client-side formatted string to the corresponding double value.
        /// </summary>
        /// <param name="text">Client-side localized string.</param>
        /// <param name="percentage">If <em>true</em>, the numeric string is expected to be
        ///                          in percentile (5% is the same as 0.05)</param>
        /// <returns><em>Double</em> value.</returns>
		public static double ConvertClientTextToDouble(string text, bool percentage)
		{
            return ConvertClientTextToDouble(null, text, percentage);
		}

        /// <summary>
        /// Converts a client-side formatted string to the corresponding double value.
        /// </summary>
        /// <param name="web">Owner <see cref="SPWeb"/></param>
        /// <param name="text">Client-side localized string.</param>
        /// <param name="percentage">If <em>true</em>, the numeric string is expected to be
        ///                          in percentile (5% is the same as 0.05)</param>
        /// <returns><em>Double</em> value.</returns>
        public static double ConvertClientTextToDouble(SPWeb web, string text, bool percentage)
        {
            // The sign is stripped only when percentage is true; with percentage false, "5%"
            // reaches double.Parse unchanged.
            if (percentage &&
                !string.IsNullOrEmpty(text) &&
                text.EndsWith("%", StringComparison.Ordinal) )
            {
                text = text.Substring(0, text.Length - 1);
            }
            
            // Parsing uses the web's number format, so "0,50" is one half under a comma-decimal
            // culture. Null text throws here.
            var val = double.Parse(text, CultureUtility.GetCurrentNumberFormatInfo(web));

            if(percentage)
            {
                // Applied even when the text had no "%" sign, so "20" with percentage true gives
                // 0.2.
                val /= (double)100;
            }
            return val;
        }

        /// <summary>
        /// Converts a <em>double</em> type value to the string value
        /// formattted according to the current client culture.
        /// </summary>
        /// <param name="value">Source value.</param>
        /// <returns>Converted string value.</returns>
		public static string ConvertDoubleToClientText(double value)
		{
            return ConvertDoubleToClientText(null, value);
		}

        /// <summary>
        /// Converts a <em>double</em> type value to the string value
        /// formattted according to the current client culture.
        /// </summary>
        /// <param name="web">Owner <see cref="SPWeb"/></param>
        /// <param name="value">Source value.</param>
        /// <returns>Converted string value.</returns>
        public static string ConvertDoubleToClientText(SPWeb web, double value)
        {
            // Without a format string the default general format is used, in the web's culture.
            var text = value.ToString(CultureUtility.GetCurrentNumberFormatInfo(web));
            return text;
        }

        /// <summary>
        /// Converts a <em>double</em> type value to the string value
        /// formattted using custom format and according to the current client culture.
        /// </summary>
        /// <param name="value">Source value.</param>
        /// <param name="format">Specific format settings.</param>
        /// <returns>Converted string value.</returns>
        public static string ConvertDoubleToClientText(double value, string format)
        {
            return ConvertDoubleToClientText(null, value, format);
        }

        /// <summary>
        /// Converts a <em>double</em> type value to the string value
        /// formattted using custom format and according to the current client culture.
        /// </summary>
        /// <param name="web">Owner <see cref="SPWeb"/></param>
        /// <param name="value">Source value.</param>
        /// <param name="format">Specific format settings.</param>
        /// <returns>Converted string value.</returns>
        public static string ConvertDoubleToClientText(SPWeb web, double value, string format)
        {
            var numInfo = CultureUtility.GetCurrentNumberFormatInfo(web);
            // An empty or null format falls back to the default format rather than throwing.
            var text = string.IsNullOrEmpty(format) ?
                value.ToString(numInfo) :
                value.ToString(format, numInfo);

            return text;
        }

        /// <summary>
        /// Converts the string value with the percentage sign
        /// (in the form of ndd,ddd%, where the percentage sign should be the last
        /// character) to double value.
        /// E.G.:<br/>0.5% -> ConvertPercentToDouble("0,50%");<br/>20% -> ConvertPercentToDouble("20%");
        /// </summary>
        /// <param name="percentText">Text that represents the percentage value.</param>
        /// <returns>Double representation.</returns>
        public static double ConvertPercentToDouble(string percentText)
        {
            return ConvertPercentToDouble(null, percentText);
        }

        /// <summary>
        /// Converts the string value with the percentage sign
        /// (in the form of ndd,ddd%, where the percentage sign should be the last
        /// character) to double value.
        /// E.G.:<br/>0.5% -> ConvertPercentToDouble("0,50%");<br/>20% -> ConvertPercentToDouble("20%");
        /// </summary>
        /// <param name="web">Owner <see cref="SPWeb"/></param>
        /// <param name="percentText">Text that represents the percentage value.</param>
        /// <returns>Double representation.</returns>
        public static double ConvertPercentToDouble(SPWeb web, string percentText)
        {
            // Example: "20%" gives 0.2, and "0,50%" gives 0.005 under a comma-decimal culture.
            var val = ConvertClientTextToDouble(web, percentText, true);
            return val;
        }

        /// <summary>
        /// Converts the double value to the client-side string representation
        /// of the value multiplied by 100.
        /// </summary>
        /// <param name="value">Platform independent double value.</param>
        /// <returns>Platform specific (client side) string representation of
        /// percentage value</returns>
        public static string ConvertPercentToClientText(double value)
        {
            return ConvertPercentToClientText(null, value);
        }

        /// <summary>
        /// Converts the double value to the client-side string representation
        /// of the value multiplied by 100.
        /// </summary>
        /// <param name="web">Owner <see cref="SPWeb"/></param>
        /// <param name="value">Platform independent double value.</param>
        /// <returns>Platform specific (client side) string representation of
        /// percentage value</returns>
        public static string ConvertPercentToClientText(SPWeb web, double value)
        {
            // Example: 0.05 becomes "5". No "%" sign is appended.
            return ConvertDoubleToClientText(web, value*100);
        }

        /// <summary>
        /// Converts the string representation of an integer
        /// to the corresponding integer value.
        /// </summary>
        /// <param name="value">Numeric string representation.</param>
        /// <param name="defValue">Default value if <em>value</em> could not
        /// be converted.</param>
        /// <returns>Integer value</returns>
        public static int ConvertStringToInteger(string value, int defValue)
        {
            var result = defValue;
            int intValue;
            // Invariant culture with NumberStyles.Number accepts "1,234" as 1234 and surrounding
            // whitespace, but a fractional value such as "1.5" fails and returns defValue.
            if( !string.IsNullOrEmpty(value) &&
                int.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out intValue))
            {
                result = intValue;
            }
            return result;
        }

        /// <summary>
        /// Converts the integer value to its string representation.
        /// </summary>
        /// <param name="value">Integer value</param>
        /// <returns>Numeric string representation.</returns>
        public static string ConvertIntegerToString(int value)
        {
            // Invariant culture keeps the text round-trippable through ConvertStringToInteger.
            var result = value.ToString(CultureInfo.InvariantCulture);
            return result;
        }

        /// <summary>
        /// Tries to parses a Sharepoint column value to date time.
        /// </summary>
        /// <param name="datetime">The object value to parse.</param>
        /// <param name="value">A parsed <em>DateTime</em> value.</param>
        /// <returns>Returns true if successfull; otherwise false.</returns>
        public static bool TryDateTimeParse(object datetime, out DateTime value)
        {
            var success = false;
            // On failure value stays DateTime.MinValue.
            value = DateTime.MinValue;

            if (datetime != null)
            {
                // A boxed nullable DateTime is boxed as a plain DateTime or as null, so this
                // branch normally catches both.
                if (datetime is DateTime)
                {
                    value = (DateTime) datetime;
                    success = true;
                }
                else if (datetime is DateTime?)
                {
                    var dateTime = (DateTime?)datetime;
                    if (dateTime.HasValue)
                    {
                        value = dateTime.Value;
                        success = true;
                    }
                }
                else
                {
                    // Column values can carry a "datetime;#" type prefix, which is removed before
                    // parsing.
                    var prefix = "datetime;#";
                    var parse = datetime.ToString();
                    if (!string.IsNullOrEmpty(parse) && (parse.IndexOf(prefix) == 0))
                    {
                        parse = parse.Substring(prefix.Length);
                    }

                    try
                    {
                        // The XML data date-time format is tried first; DateTime.TryParse with the
                        // current culture is the fallback.
                        value = SPUtility.CreateSystemDateTimeFromXmlDataDateTimeFormat(parse);
                        success = true;
                    }
                    catch
                    {
                    }

                    if (!success)
                    {
                        if (DateTime.TryParse(parse, out value))
                        {
                            success = true;
                        }
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Converts a Sharepoint column values to date time.
        /// </summary>
        /// <param name="datetime">The object value to parse.</param>
        /// <param name="defValue">A default <em>DateTime</em> value that is used to return when parsing fails.</param>
        /// <returns>A parsed <em>DateTime</em> object.</returns>
        public static DateTime ConvertToDateTime(object datetime, DateTime defValue)
        {
            DateTime value;
            // Returns defValue for null, unparsable or unsupported input.
            if (!TryDateTimeParse(datetime, out value))
            {
                value = defValue;
            }
            return value;
        }

        /// <summary>
        /// GUID format regular expression corresponding well with SP MSNFT.
        /// <remarks>Content from a SP MSNFT file Microsoft.SharePoint\WSRefreshHandler.cs:
        /// <code>
        /// private string EncodeMSNFTListId(string strListId)
        /// {
        ///    return Regex.Replace(strListId, "(?<g>[A-Fa-f\\d-[8]]{8})(?<h>[A-Fa-f\\d-[4]]{4})(?<i>[A-Fa-f\\d-[4]]{4})(?<j>[A-Fa-f\\d-[4]]{4})(?<k>[A-Fa-f\\d-[12]]{12})(_X(?<t>[A-Fa-f\\d]{8})(_X(?<c>[A-Fa-f\\d]{8}))?)?", new MatchEvaluator(this.EncodeMSNFTListIdGUID));
        /// }
        /// </code>
        /// </remarks>
        /// </summary>
        public static bool IsGuid(string strId)
        {
            if (string.IsNullOrEmpty(strId))
            {
                return false ;
            }

            // Whitespace is trimmed before the length check, so 32 is the shortest accepted form:
            // bare hex digits.
            strId = strId.Trim();
            if (strId.Length < 32)
            {
                return false;
            }
            
            // Any "x" switches to the hex-struct form; spaces are removed there so spaced-out
            // literals still match.
            bool isHexGuid = strId.Contains("x") || strId.Contains("X");
            if (isHexGuid)
            {
                // Handles HEX format: {0xCB64B0C6,0x1EE8,0x4E0A,{0xAE,0x6D,0x34,0x49,0xEA,0x66,0x76,0xC2}}
                strId = strId.Replace(" ", "");
                return Regex.IsMatch(strId,
                    @"^\{0[x|X][a-fA-F\d]{8},(0[x|X][a-fA-F\d]{4},){2}\{(0[x|X][a-fA-F\d]{2},){7}0[x|X][a-fA-F\d]{2}\}\}$", RegexOptions.Compiled);
            
            }
            // Accepts plain dashed, parenthesized, braced, or 32 undashed hex digits.
            return Regex.IsMatch(strId,
                @"^([a-fA-F\d]{8}-([a-fA-F\d]{4}-){3}[a-fA-F\d]{12}|\([a-fA-F\d]{8}-([a-fA-F\d]{4}-){3}[a-fA-F\d]{12}\)|\{[a-fA-F\d]{8}-([a-fA-F\d]{4}-){3}[a-fA-F\d]{12}\}|[a-fA-F\d]{32})$",
                RegexOptions.Compiled);
        }
    }
}
