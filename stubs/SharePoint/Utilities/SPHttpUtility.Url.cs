// Stand-in for SharePoint's URL helpers: the encoding of a URL written in an HTML attribute, and
// whether a URL is relative.
using System.Text.RegularExpressions;
using System.Web;

namespace Microsoft.SharePoint.Utilities
{
    public static partial class SPHttpUtility
    {
        /// <summary>The URL with its unsafe characters escaped (spaces, non-ASCII), HTML-encoded for an attribute.</summary>
        public static string HtmlUrlAttributeEncode(string url)
        {
            return url == null ? null : HttpUtility.HtmlAttributeEncode(HttpUtility.UrlPathEncode(url));
        }
    }

    public static partial class SPUrlUtility
    {
        /// <summary>True for a URL with no scheme (server- or web-relative).</summary>
        public static bool IsUrlRelative(string url)
        {
            return url != null && !Regex.IsMatch(url, "^[A-Za-z][A-Za-z0-9+.-]*:");
        }
    }
}
