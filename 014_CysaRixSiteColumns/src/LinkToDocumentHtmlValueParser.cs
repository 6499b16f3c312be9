/*
 * Recovers a link's URL, icon and title from previously rendered field HTML when the live document
 * cannot be read. It finds the first occurrence of the link's key-value-encoded ID. From there it
 * scans forward for the `originalUrl=` value, an optional `<img>` src inside the same anchor, and
 * the anchor text, with each search starting where the previous value ended.
 */
using System;
using System.Web;
using Microsoft.SharePoint.Utilities;
using CysaRix.SharePoint.Common;

namespace CysaRix.SiteColumns
{
    /// <summary>
    /// Immutable result of `GetInfo`. A field is empty when its part was not found.
    /// </summary>
    public class LinkInfo
    {
        public readonly string Url;
        public readonly string IconUrl;
        public readonly string Title;

        public LinkInfo(string url, string iconUrl, string title)
        {
            Url = url;
            IconUrl = iconUrl;
            Title = title;
        }
    }

    public class LinkToDocumentHtmlValueParser
    {
        private string _html = string.Empty;

        public LinkToDocumentHtmlValueParser(string html)
        {
            _html = html;
        }

        public LinkInfo GetInfo(string serializedObject)
        {
            LinkInfo retVal = null;
            // The serialized object arrives key-value encoded, so it is decoded before
            // deserializing.
            LinkToObject lnk = (LinkToObject)LinkToObject.Deserialize(SPHttpUtility.UrlKeyValueDecode(serializedObject));
            // The stored href carries the id key-value encoded.
            string uniqID = SPHttpUtility.UrlKeyValueEncode(lnk.ID.ToString());
            // Returns null when the ID does not occur in the HTML.
            int ind = _html.IndexOf(uniqID);
            if (ind > -1)
            {
                string url = null, iconUrl = null, title = null;
                //retrieve url
                ind = Parse(ind, "originalUrl=", "\"", out url);
                //retrieve icon url (of this link only)
                int imageStartIndex = _html.IndexOf("<img", ind);
                // The `<img>` is accepted only if it comes before this anchor's closing `</a>`, so
                // an icon belonging to a later link is not picked up.
                if (imageStartIndex > -1 && imageStartIndex < _html.IndexOf("</a>", ind))
                {
                    ind = imageStartIndex;
                    ind = Parse(ind, "src=\"", "\"", out iconUrl);
                }
                //retrieve title
                ind = Parse(ind, ">", "</a>", out title);
                // The values are stored HTML-encoded (the URL also key-value encoded, the title after
                // the icon's non-breaking space).
                retVal = new LinkInfo(SPHttpUtility.UrlKeyValueDecode(SPHttpUtility.HtmlDecode(url)), SPHttpUtility.HtmlDecode(iconUrl),
                    SPHttpUtility.HtmlDecode(title).Trim('\u00a0', ' '));
            }
            return retVal;
        }

        /// <summary>
        /// Copies the trimmed text between the first `preVal` at or after `index` and the following
        /// `postVal`. It returns `postVal`'s position, or 0 with an empty value when either marker
        /// is missing, so a later search starts again from the start of the HTML.
        /// </summary>
        private int Parse(int index, string preVal, string postVal, out string value)
        {
            int end = 0;
            value = string.Empty;
            index = _html.IndexOf(preVal, index);
            if (index > -1)
            {
                index += preVal.Length;
                end = _html.IndexOf(postVal, index);
                if (end > -1)
                {
                    int length = (end - index);
                    value = _html.Substring(index, length).Trim();
                    
                }
            }
            return end;
        }
    }
}
