/*
 * Builds an HTML table with one row per serialized link in a LinkToObjectCollection. ToHtmlString
 * deserializes each string against the collection's site id to get a url, icon and title. When
 * access is denied or the file is missing, it takes those values from the previously saved HTML
 * and records an error message; on any other exception it drops the link. One of two row renderers
 * produces each row's markup: one sends the click through a handler page under the current site,
 * and the other keeps the direct url and appends an error icon cell.
 */
using System;
using System.Text;
using System.Linq;
using System.Text;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

using CysaRix.SharePoint.Common;

namespace CysaRix.SiteColumns
{
    public class LinkToDocumentRender
    {
        #region Constatns
        /// <summary>
        /// Placeholders: {0} is the encoded href, {1} the icon markup or empty, {2} the encoded
        /// title, and {3} the serialized link encoded for a script string inside a single-quoted
        /// attribute; the tooltip element id is a fixed literal here.
        /// </summary>
        private const string ITEM_HTML = @"
<td>
    <a href=""{0}"" 
        style=""white-space:nowrap"" 
        onmouseover=' window.ABLinkToDocument_TooltipManager.Show(event, this,""{3}"",""LinkToDocument_ToolTip"")' 
        onmouseout=' window.ABLinkToDocument_TooltipManager.Hide( event, this,""LinkToDocument_ToolTip"")' 
        onmousemove=' window.ABLinkToDocument_TooltipManager.MouseMove(event,""LinkToDocument_ToolTip"")' 
        target=""_blank"" >{1}{2}</a>
</td>";

        /// <summary>
        /// {0} is the HTML-encoded error message, shown as the image title.
        /// </summary>
        private const string ERROR_ICON_HTML = 
            @"<td><img align=""absMiddle"" src=""/_layouts/images/CysaRix.SiteColumns/LinkToDocument/error.png"" title=""{0}""></td>";

        /// <summary>
        /// {0} is the encoded icon url; the trailing non-breaking space separates the icon from the
        /// title text.
        /// </summary>
        private const string ICON_HTML =
            @"<img align=""absMiddle"" style=""border-width:0px"" src=""{0}"" />&#160;";

        private const string TABLE_BIGIN_TAG = @"<table class=""ms-vb"" cellSpacing=""0"" cellPadding=""1"">";

        /// <summary>
        /// Relative path; FlexibleLinkHandlerUrl prefixes it with the site's server-relative url.
        /// </summary>
        private const string FLEXIBLE_LINK_HANDLER_URL = "_layouts/CysaRix.SiteColumns/LinkToDocument/FlexibleLinkHandler.ashx";
        #endregion

        private LinkToObjectCollection _links;
        /// <summary>
        /// Cached handler url; empty means it has not been computed yet.
        /// </summary>
        private string _flexibleLinkHandler = string.Empty;

        /// <summary>
        /// ctr
        /// </summary>
        /// <param name="links"></param>
        public LinkToDocumentRender(LinkToObjectCollection links)
        {
            // A null collection is accepted; ToHtmlString then returns an empty string instead of
            // a table.
            _links = links;
        }

        /// <summary>
        /// return links as Html, 
        /// </summary>
        /// <param name="displayIcon"></param>
        /// <returns></returns>
        public string ToHtmlStringWithFlexibleUrls(bool displayIcon, string initHtml)
        {
            return ToHtmlString(displayIcon, initHtml, new RenderItemDelegate(RenderItemWithFlexibleUrls)); 
        }

        public string ToHtmlWithErrorIcon(bool displayIco, string initHtml)
        {
            return ToHtmlString(displayIco, initHtml, new RenderItemDelegate(RenderItemWithErrorIcon));
        }

        #region Helpers

        /// <summary>
        /// The table tags wrap all rows, so a non-null but empty collection still produces an empty
        /// table.
        /// </summary>
        private string ToHtmlString(bool displayIcon, string initHtml, RenderItemDelegate rederItem)
        {
            string html = string.Empty;
 
            if (_links != null)
            {
                StringBuilder sbr = new StringBuilder();
                sbr.Append(TABLE_BIGIN_TAG);

                foreach (string serializedString in _links)
                {
                    string url = string.Empty;
                    string iconUrl = string.Empty;
                    string title = string.Empty;

                    bool getInfoFromHtmlValue = false;
                    string errorMessage = string.Empty;

                    try
                    {
                        // The SPObject is disposed after each link. If IsValide is false, url,
                        // icon and title stay empty, but the row is still rendered.
                        using (SPObject spObj = LinkToObject.Deserialize(serializedString, _links.SiteID))
                        {
                            if (spObj.IsValide)
                            {
                                url = spObj.Url;
                                iconUrl = spObj.IconUrl;
                                title = spObj.Title;
                            }
                        }
                    }
                    catch (System.UnauthorizedAccessException)
                    {
                        // The link is still shown, but its details must come from the saved HTML
                        // and it carries an error message.
                        getInfoFromHtmlValue = true;
                        errorMessage = Resources.RunTime.CysaRix_LinkToDocument.UnauthorizedAccess_ErrorMessage;

                    }
                    catch (System.IO.FileNotFoundException)
                    {
                        getInfoFromHtmlValue = true;
                        errorMessage = Resources.RunTime.CysaRix_LinkToDocument.FileNotFound_ErrorMessage;
                    }
                    catch (Exception)
                    {
                        // Any other failure skips the row completely.
                        continue; // ignore exception, don't show link
                    }

                    if (getInfoFromHtmlValue)
                    {
                        // A parser is built for each failing link. If GetInfo returns null, the
                        // values stay empty and the row is rendered with only the error.
                        LinkToDocumentHtmlValueParser parser = new LinkToDocumentHtmlValueParser(initHtml);
                        LinkInfo info = parser.GetInfo(serializedString);

                        if (info != null)
                        {
                            url = info.Url;
                            iconUrl = info.IconUrl;
                            title = info.Title;
                        }
                    }
                                       
                    // Every row gets errorMessage, but only the error-icon renderer uses it.
                    sbr.Append("<tr>")
                        .Append(
                                        rederItem(url, iconUrl, title, serializedString, displayIcon, errorMessage)
                                    )
                        .Append("</tr>");                  
                    
                }

                sbr.Append(@"</table>");

                html = sbr.ToString();
            }

            return html;
 
        }

        private string RenderItemWithFlexibleUrls(string url, string iconUrl, string title, string serializedObject, bool displayIcon, string errorMessage)
        {
            // For example, with the site at /sites/a the href becomes
            // /sites/a/_layouts/CysaRix.SiteColumns/LinkToDocument/FlexibleLinkHandler.ashx?id=…&originalUrl=…,
            // with both values encoded as query values.
            url = string.Format( "{0}?id={1}&originalUrl={2}"
                                , FlexibleLinkHandlerUrl
                                , SPHttpUtility.UrlKeyValueEncode(serializedObject)
                                , SPHttpUtility.UrlKeyValueEncode(url));

            // A title parsed from the serialized string takes priority, and the resolved title is
            // used only when that parse gives null or empty.
            string titleFromSerializedObject = CysaRix.SiteColumns.LinkToObject.TryParseTitle(serializedObject);
            string icon = displayIcon ? string.Format(ICON_HTML, SPHttpUtility.HtmlEncode(iconUrl)) : string.Empty;

            return string.Format(ITEM_HTML, 
                                    SPHttpUtility.HtmlEncode(url), 
                                    icon, 
                                    SPHttpUtility.HtmlEncode(string.IsNullOrEmpty(titleFromSerializedObject) 
                                                                ? title 
                                                                : titleFromSerializedObject),
                                    EncodeScriptArgument(serializedObject));
        }

        private static string EncodeScriptArgument(string value)
        {
            // First the value is escaped for a JavaScript string literal, and then HTML-encoded,
            // because the browser HTML-decodes the attribute before running the script; the order
            // of the two encodings matters.
            return SPHttpUtility.HtmlEncode(SPHttpUtility.EcmaScriptStringLiteralEncode(value));
        }

        private string RenderItemWithErrorIcon(string url, string iconUrl, 
            string title, string serializedObject, bool displayIcon, string errorMessage)
        {
            string icon = displayIcon ? string.Format(ICON_HTML, SPHttpUtility.HtmlEncode(iconUrl)) : string.Empty;

            string err = string.Empty;
            // The error cell is appended after the link cell in the same row, and only when there
            // is a message.
            if(!string.IsNullOrEmpty(errorMessage))
            {
                 err =   string.Format(ERROR_ICON_HTML, SPHttpUtility.HtmlEncode(errorMessage));
            }

            return string.Format(ITEM_HTML, SPHttpUtility.HtmlEncode(url), icon, SPHttpUtility.HtmlEncode(title), EncodeScriptArgument(serializedObject))
                    + err;
        }

        private string FlexibleLinkHandlerUrl
        {
            get
            {
                // This is computed once per render instance, and it needs a current SharePoint
                // request context for SPContext.Current.Site.
                if (string.IsNullOrEmpty(_flexibleLinkHandler))
                {
                    _flexibleLinkHandler = SPUrlUtility.CombineUrl(SPContext.Current.Site.ServerRelativeUrl,
                        FLEXIBLE_LINK_HANDLER_URL);
                }

                return _flexibleLinkHandler;
            }
        }

        /// <summary>
        /// Both row renderers share this signature, and ToHtmlString takes one of them as its row
        /// builder.
        /// </summary>
        private delegate string RenderItemDelegate(string url, string iconUrl, string title, string serializedObject, bool displayIcon, string errorMessage);

        #endregion

    }
}
