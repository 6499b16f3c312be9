/*
 * Turns .NET values into JavaScript source text. JavaScriptString.QuoteString escapes a string for
 * use inside a JavaScript string literal. Serialize maps null, bool, lists, int, uint and DateTime
 * to literals and every other value to a single-quoted string escaped by QuoteString. Serialize
 * recurses into list items, so nested lists become nested arrays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace CysaRix.SharePoint.Common.Common
{
    public class JavaScriptSerializer
    {
        public static class JavaScriptString
        {
            #region QuoteString
            /// <summary>
            /// Copies runs of ordinary characters in bulk: iStart and iCount mark the pending run.
            /// A StringBuilder is created only at the first character that needs escaping, so input
            /// without any such character is returned as the same string. Null or empty input
            /// returns an empty string.
            /// </summary>
            public static string QuoteString(string value)
            {
                StringBuilder b = null;
                if (string.IsNullOrEmpty(value))
                {
                    return string.Empty;
                }
                int iStart = 0;
                int iCount = 0;
                for (int i = 0; i < value.Length; i++)
                {
                    char c = value[i];
                    // Every character handled by the switch or by the control-character branch
                    // passes this test first, so b is never null there. The pending run is flushed
                    // before the escape is written.
                    if ((((((c == '\r') || (c == '\t')) ||
                        ((c == '"') || (c == '\''))) ||
                        (((c == '<') || (c == '>')) || (c == '\\'))) || (((c == '\n') || (c == '\b')) || (c == '\f'))) || (c < ' '))
                    {
                        if (b == null)
                        {
                            b = new StringBuilder(value.Length + 5);
                        }
                        if (iCount > 0)
                        {
                            b.Append(value, iStart, iCount);
                        }
                        iStart = i + 1;
                        iCount = 0;
                    }
                    switch (c)
                    {
                        case '\b':
                            {
                                b.Append(@"\b");
                                continue;
                            }
                        case '\t':
                            {
                                b.Append(@"\t");
                                continue;
                            }
                        case '\n':
                            {
                                b.Append(@"\n");
                                continue;
                            }
                        case '\f':
                            {
                                b.Append(@"\f");
                                continue;
                            }
                        case '\r':
                            {
                                b.Append(@"\r");
                                continue;
                            }
                        case '"':
                            {
                                b.Append("\\\"");
                                continue;
                            }
                        case '\\':
                            {
                                b.Append(@"\\");
                                continue;
                            }
                        case '\'':
                        case '<':
                        case '>':
                            {
                                AppendCharAsUnicode(b, c);
                                continue;
                            }
                    }
                    if (c < ' ')
                    {
                        AppendCharAsUnicode(b, c);
                    }
                    else
                    {
                        iCount++;
                    }
                }
                // Trace for the input a"b: a is flushed when the quote is met, \" is appended, and
                // b stays pending until the final flush, giving a\"b.
                if (b == null)
                {
                    return value;
                }
                if (iCount > 0)
                {
                    b.Append(value, iStart, iCount);
                }
                return b.ToString();
            }
            public static string QuoteString(string value, bool addQuotes)
            {
                string text = QuoteString(value);
                if (addQuotes)
                {
                    text = "\"" + text + "\"";
                }
                return text;
            }
            public static void AppendCharAsUnicode(StringBuilder builder, char c)
            {
                builder.Append(@"\u");
                builder.AppendFormat(CultureInfo.InvariantCulture, "{0:x4}", new object[] { (int)c });
            }

            #endregion
        }

        #region Serialize
        /// <summary>
        /// Supports null, bool, IList (both List&lt;&gt; and Array), int, uint and DateTime;
        /// any other value is serialized as a quoted string.
        /// </summary>
        /// <param name="value">Value to serialize</param>
        /// <returns></returns>
        public static string Serialize(object value)
        {
            string result = "";
            if (value == null)
            {
                result = "null";
                return result;
            }

            if (value is bool)
            {
                result = (bool)value ? "true" : "false";
                return result;
            }

            // Any IList, including arrays and List<T>, becomes a bracketed, comma-separated array
            // with each item serialized recursively. An empty list gives [].
            if (value is IList)
            {
                result += "[";
                IList list = (IList)value;
                for (int ii = 0; ii < list.Count; ii++)
                {
                    object item = list[ii];
                    if (ii != 0)
                    {
                        result += ",";
                    }
                    result += Serialize(item);
                }
                result += "]";
                return result;
            }

            // Only int and uint print as bare numbers. Long, double and other numeric types fall
            // through to the quoted-string branch.
            if (value is int || value is uint)
            {
                result = value.ToString();
                return result;
            }

            if (value is DateTime)
            {
                DateTime dt = (DateTime)value;
                // JavaScript Date months count from zero, hence Month - 1, so a March value
                // becomes month 2. Seconds and milliseconds are not written.
                result = String.Format("new Date({0},{1},{2},{3},{4})", dt.Year, dt.Month - 1, dt.Day, dt.Hour, dt.Minute);
                return result;
            }

            if (value != null)
            {
                string strValue = JavaScriptSerializer.JavaScriptString.QuoteString(value.ToString());
                result = String.Format("'{0}'", strValue);
                return result;
            }

            return result;
        }
        #endregion
    }
}
