/*
 * Turns a serialized SharePoint object reference from the "id" query parameter into a redirect to
 * that object's URL. If the reference cannot be resolved, the "originalUrl" parameter is used
 * instead, but only when IsLocalUrl accepts it; if neither gives a URL, the response is 404. When
 * "id" is missing or empty, the method returns without setting a status or redirecting.
 */
using System;
using System.Web;
using Microsoft.SharePoint;
using CysaRix.SharePoint.Common;

namespace CysaRix.SiteColumns
{
    public class FlexibleLinkHandler : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            var id = context.Request.QueryString["id"];
            if (!string.IsNullOrEmpty(id))
            {
                var site = Microsoft.SharePoint.SPContext.Current.Site;
                var siteID = site.ID;
                
                var url = string.Empty;
                try
                {
                    // Any exception while deserializing or reading the URL leaves url empty, so
                    // control falls through to the originalUrl fallback instead of failing the
                    // request.
                    using (var item = SPObject.Deserialize(id, siteID))
                    {
                        if (item.IsValide)
                            url = item.Url;
                    }
                }
                catch
                {
                }
                if (string.IsNullOrEmpty(url))
                {
                    var reserveUrl = context.Request.QueryString["originalUrl"];
                    if (!string.IsNullOrEmpty(reserveUrl) && IsLocalUrl(reserveUrl, site, context.Request))
                        url = reserveUrl;
                }

                if (string.IsNullOrEmpty(url))
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                context.Response.Redirect(url);
            }
        }

        private static bool IsLocalUrl(string url, SPSite site, HttpRequest request)
        {
            var siteUri = new Uri(site.Url);
            Uri target;
            if (!Uri.TryCreate(siteUri, url, out target))
                return false;

            if (target.Scheme != Uri.UriSchemeHttp && target.Scheme != Uri.UriSchemeHttps)
                return false;

            // The target host may match either the site URL's host or the host the request arrived
            // on, compared without regard to case.
            return string.Equals(target.Host, siteUri.Host, StringComparison.OrdinalIgnoreCase)
                || string.Equals(target.Host, request.Url.Host, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
