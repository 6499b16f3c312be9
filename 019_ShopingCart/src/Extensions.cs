using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.Script.Serialization;
using System.Web.UI.WebControls;
using CysaRix.SharePoint.Common;

namespace ShopingCart
{
    /// <summary>
    /// Conversions the shop's helpers and controls call on strings, dates, exceptions, results and
    /// list controls.
    /// </summary>
    public static class Extensions
    {
        /// <summary>The number in the text, or 0 when there is none.</summary>
        public static int ParseAsInt(this string value)
        {
            int result;
            return int.TryParse((value ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        /// <summary>The number in the text (a dot or the current culture's separator), or 0 when there is none.</summary>
        public static double ParseAsDouble(this string value)
        {
            double result;
            value = (value ?? "").Trim();
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result)
                || double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out result))
            {
                return result;
            }
            return 0;
        }

        /// <summary>The exception's type, message and stack, with its inner exceptions.</summary>
        public static string ToDetailedString(this Exception ex)
        {
            return ex.ToString();
        }

        public static string Serialize(this object value)
        {
            return new JavaScriptSerializer().Serialize(value);
        }

        /// <summary>The object the JSON text holds; the default for an empty text.</summary>
        public static T Deserialize<T>(this string json)
        {
            return string.IsNullOrEmpty(json) ? default(T) : new JavaScriptSerializer().Deserialize<T>(json);
        }

        /// <summary>Writes the message (and the stack, when given) to SharePoint's trace log as an error.</summary>
        public static void LogSPError(this string message, string stack = null)
        {
            LoggingService.LogError(stack == null ? message : message + Environment.NewLine + stack);
        }

        /// <summary>The enum member of this name, or the enum's default when there is none.</summary>
        public static T ToEnum<T>(this string name) where T : struct
        {
            T result;
            return Enum.TryParse(name, true, out result) && Enum.IsDefined(typeof(T), result) ? result : default(T);
        }

        /// <summary>Date and time, as an order list shows them.</summary>
        public static string ToDateTimeStr(this DateTime date)
        {
            return date.ToString("g", CultureInfo.CurrentCulture);
        }

        /// <summary>The date of an order or bidding.</summary>
        public static string ToOrderDate(this DateTime date)
        {
            return date.ToString("d", CultureInfo.CurrentCulture);
        }

        public static DateTime ToDateTime(this DateTime? date)
        {
            return date ?? DateTime.MinValue;
        }

        /// <summary>
        /// Selects the item with this value; when there is none, the first item if asked to, else none.
        /// </summary>
        public static bool SelectValueSafe(this ListControl list, string value, bool selectFirst)
        {
            ListItem item = value == null ? null : list.Items.FindByValue(value);
            list.ClearSelection();
            if (item != null)
            {
                item.Selected = true;
                return true;
            }
            if (selectFirst && list.Items.Count > 0)
            {
                list.Items[0].Selected = true;
            }
            return false;
        }
    }

    public static class EnumUtils
    {
        public static IEnumerable<T> GetValues<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>();
        }
    }
}
