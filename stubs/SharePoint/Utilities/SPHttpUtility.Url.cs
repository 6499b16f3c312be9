// Stand-in for SharePoint's encoding of a URL written in an HTML attribute.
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
}
