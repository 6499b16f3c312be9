// Stand-in for the web part pages of a web (in SharePoint, files of its Site Pages library with
// their web parts): each page's web parts, their zones and their personalized property values.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint.WebPartPages
{
    internal sealed class SPWebPartPageData
    {
        /// <summary>The page's URL relative to its web, e.g. "SitePages/Home.aspx".</summary>
        internal string Url;
        internal string Title;
        internal readonly List<SPWebPartData> Parts = new List<SPWebPartData>();
    }

    internal sealed class SPWebPartData
    {
        internal string Id;
        internal string TypeName;
        internal string ZoneId;
        internal int ZoneIndex;

        /// <summary>Property values as invariant strings (their type's TypeConverter reads them back).</summary>
        internal readonly Dictionary<string, string> Properties = new Dictionary<string, string>(StringComparer.Ordinal);
    }
}

namespace Microsoft.SharePoint
{
    using Microsoft.SharePoint.WebPartPages;

    public partial class SPWeb
    {
        internal readonly List<SPWebPartPageData> _webPartPages = new List<SPWebPartPageData>();

        /// <summary>Stand-in only: the web part page at this web-relative URL, or null.</summary>
        internal SPWebPartPageData GetWebPartPage(string url)
        {
            return _webPartPages.Find(p => string.Equals(p.Url, url.TrimStart('/'), StringComparison.OrdinalIgnoreCase));
        }
    }
}
