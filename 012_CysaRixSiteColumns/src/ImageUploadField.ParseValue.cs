/*
 * Turns the field's stored multi-column text into an ImageUrlValue, in the column order Url,
 * Description, InternalData, Icon. In template mode a URL under the current web's server-relative
 * path is rewritten to start with a token. In normal mode a URL that starts with the token is
 * resolved against the parent list's web, so a saved template can move between webs.
 */
using System;
using Microsoft.SharePoint;
using System.Web;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Security;
using System.Security.Permissions;
using Microsoft.SharePoint.Administration;
using CysaRix.License;
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint.WebControls;
using System.Web.UI;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using CysaRix.SiteColumns.Resources.RunTime;

namespace CysaRix.SiteColumns
{
    sealed public partial class ImageUploadField
    {

        #region Constants
        /// <summary>
        /// Prefix that stands in for the web's server-relative URL in values written for templates.
        /// </summary>
        internal const string CURRENT_WEB_TOKEN = "[curent_web]";
        
        /// <summary>
        /// Icon path shown instead of a TIFF image when the browser check says TIFF cannot be
        /// displayed.
        /// </summary>
        internal const string ICONS_TiffImage = "/_layouts/images/lg_ictif.gif";                
        #endregion  

        #region private methods
        /// <summary>
        /// Parses a multi-column field value into an image url value
        /// </summary>
        /// <param name="value">Value to parse</param>
        /// <param name="template">Whether the url of the current web is to be replaced by the [curent_web] token</param>
        /// <returns></returns>
        private ImageUrlValue ParseValue(string value, bool template)
        {
            // Stays null when value is null or empty.
            ImageUrlValue urlValue = null;

            TryCatch.Run(
                delegate()
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        SPFieldMultiColumnValue multiColumn = new SPFieldMultiColumnValue(value);

                        urlValue = new ImageUrlValue();

                        urlValue.Url = multiColumn[0];

                        // Example: the current web is "/sites/a" and the value is
                        // "/sites/a/Lists/p.png". The result is "[curent_web]/Lists/p.png". The
                        // match ignores case, and a URL outside the web is left as it is.
                        if (template)
                        {
                            // Convert to token.
                            string webUrl = SPContext.Current.Web.ServerRelativeUrl;
                            if (multiColumn[0].StartsWith(webUrl, StringComparison.OrdinalIgnoreCase))
                            {
                                urlValue.Url = CURRENT_WEB_TOKEN + urlValue.Url.Substring(webUrl.Length);
                            }
                        }
                        else if (urlValue.Url.StartsWith(CURRENT_WEB_TOKEN))
                        {
                            string relativeUrl = urlValue.Url.Substring(CURRENT_WEB_TOKEN.Length);
                            urlValue.Url = SPUrlUtility.CombineUrl(ParentList.ParentWeb.ServerRelativeUrl, relativeUrl);
                        }
                        // Missing trailing columns become empty strings, so a value with only a
                        // URL column still parses.
                        urlValue.Description = (multiColumn.Count >= 2) ? multiColumn[1] : "";
                        urlValue.InternalData = (multiColumn.Count >= 3) ? multiColumn[2] : "";
                        urlValue.Icon = (multiColumn.Count >= 4) ? multiColumn[3] : "";
                    }
                });

            return urlValue;
        }
        #endregion
    }
}
