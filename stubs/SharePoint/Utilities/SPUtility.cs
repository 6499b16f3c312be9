// Stand-in for SharePoint's SPUtility: the members the suite calls.
using System;
using System.Globalization;
using System.Web;

namespace Microsoft.SharePoint.Utilities
{
    public enum SPDateFormat
    {
        DateOnly = 0,
        DateTime = 1,
        TimeOnly = 2,
        ISO8601 = 3
    }

    public static partial class SPUtility
    {
        /// <summary>Formats a date in the web's regional settings (the stand-in's webs use en-US).</summary>
        public static string FormatDate(SPWeb web, DateTime date, SPDateFormat format)
        {
            CultureInfo culture = CultureInfo.GetCultureInfo("en-US");
            switch (format)
            {
                case SPDateFormat.DateOnly:
                    return date.ToString("d", culture);
                case SPDateFormat.TimeOnly:
                    return date.ToString("t", culture);
                case SPDateFormat.ISO8601:
                    return date.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
                default:
                    return date.ToString("g", culture);
            }
        }

        internal static string TrimEndSlash(string url)
        {
            return url.Length > 1 && url.EndsWith("/", StringComparison.Ordinal) ? url.TrimEnd('/') : url;
        }

        /// <summary>True when the server-relative URL prefix is the path itself or one of its parent folders.</summary>
        internal static bool IsUrlPrefix(string prefix, string path)
        {
            prefix = TrimEndSlash(prefix);
            if (prefix == "/")
            {
                return path.StartsWith("/", StringComparison.Ordinal);
            }
            return string.Equals(TrimEndSlash(path), prefix, StringComparison.OrdinalIgnoreCase)
                || path.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase);
        }
    }

    public static class SPHttpUtility
    {
        /// <summary>Encodes a value for a query string: everything but letters and digits as %XX of its UTF-8 bytes.</summary>
        public static string UrlKeyValueEncode(string keyOrValueToEncode)
        {
            if (keyOrValueToEncode == null)
            {
                return null;
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(keyOrValueToEncode))
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9'))
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append('%').Append(b.ToString("X2"));
                }
            }
            return sb.ToString();
        }

        public static string UrlKeyValueDecode(string keyOrValueToDecode)
        {
            return keyOrValueToDecode == null ? null : HttpUtility.UrlDecode(keyOrValueToDecode);
        }

        /// <summary>Encodes a text for the inside of a script string literal.</summary>
        public static string EcmaScriptStringLiteralEncode(string scriptLiteralToEncode)
        {
            if (scriptLiteralToEncode == null)
            {
                return null;
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (char c in scriptLiteralToEncode)
            {
                if (char.IsLetterOrDigit(c) || c == ' ' || c == '.' || c == ',' || c == '-' || c == '_' || c == ':' || c == '(' || c == ')')
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append("\\u").Append(((int)c).ToString("X4"));
                }
            }
            return sb.ToString();
        }

        public static string HtmlEncode(string htmlToEncode)
        {
            return HttpUtility.HtmlEncode(htmlToEncode);
        }

        public static string UrlPathEncode(string urlToEncode, bool allowHashParameter)
        {
            return HttpUtility.UrlPathEncode(urlToEncode);
        }
    }

    public static class SPUrlUtility
    {
        public static string CombineUrl(string baseUrlPath, string additionalNodes)
        {
            if (string.IsNullOrEmpty(baseUrlPath))
            {
                return additionalNodes;
            }
            if (string.IsNullOrEmpty(additionalNodes))
            {
                return baseUrlPath;
            }
            return baseUrlPath.TrimEnd('/') + "/" + additionalNodes.TrimStart('/');
        }
    }
}
