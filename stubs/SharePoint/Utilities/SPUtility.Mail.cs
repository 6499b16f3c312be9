// Stand-in for SharePoint's SPUtility: whether the farm has an outgoing mail server, and where a
// page redirects to.
using System;
using System.Web;

namespace Microsoft.SharePoint.Utilities
{
    public static partial class SPUtility
    {
        /// <summary>True when the farm's outgoing mail server (Central Administration's setting) is set.</summary>
        public static bool IsEmailServerSet(SPWeb web)
        {
            Administration.SPAdministrationWebApplication admin = Administration.SPAdministrationWebApplication.Local;
            return admin != null && admin.OutboundMailServiceInstance != null && !string.IsNullOrEmpty(admin.OutboundMailServiceInstance.Server.Address);
        }

        /// <summary>
        /// The URL Redirect would go to (the request's Source with UseSource, else urlDefault);
        /// false when there is none.
        /// </summary>
        public static bool DetermineRedirectUrl(string urlDefault, SPRedirectFlags flags, HttpContext context, string queryString, out string redirectUrl)
        {
            redirectUrl = urlDefault;
            string source = context.Request.QueryString["Source"];
            if ((flags & SPRedirectFlags.UseSource) != 0 && !string.IsNullOrEmpty(source) && (source.StartsWith("/", StringComparison.Ordinal) || source.StartsWith("http", StringComparison.OrdinalIgnoreCase)))
            {
                redirectUrl = source;
            }
            if (string.IsNullOrEmpty(redirectUrl))
            {
                return false;
            }
            if (!string.IsNullOrEmpty(queryString))
            {
                redirectUrl += (redirectUrl.Contains("?") ? "&" : "?") + queryString;
            }
            return true;
        }
    }
}
