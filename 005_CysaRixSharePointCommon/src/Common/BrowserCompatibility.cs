using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace CysaRix.SharePoint.Common.Common
{
    /// <summary>
    /// Responds for certain browser requirements and their compatibility.
    /// </summary>
    public class BrowserCompatibility
    {
        /// <summary>
        /// Checks whether the browser is IE5.5+ on Windows platform.
        /// </summary>
        /// <param name="context">The current context.</param>
        /// <returns>Whether browser is IE5.5+</returns>
        public static bool IsIE55Plus(HttpContext context)
        {
            if (context != null)
            {
                // A missing request or browser object counts as capable.
                if (context.Request == null)
                    return true;
                HttpBrowserCapabilities browser = context.Request.Browser;
                if (browser == null)
                    return true;
                if (browser.Type.IndexOf("IE") >= 0 && browser.Win32)
                {
                    // This allows 5.5 and above. For example, MajorVersion 5 with MinorVersion 0.5
                    // passes, and 5.0 does not.
                    if (browser.MajorVersion >= 6 || (browser.MajorVersion >= 5 && browser.MinorVersion >= 0.5))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checsk whether the browser is IE6.0 on Windows platform.
        /// </summary>
        /// <param name="context">The current context.</param>
        /// <returns>Whether browser is IE6.0</returns>
        public static bool IsIE6(HttpContext context)
        {
            bool ie6 = false;
            if (context != null && context.Request != null && context.Request.Browser != null)
            {
                HttpBrowserCapabilities browser = context.Request.Browser;
                ie6 = browser.Type.IndexOf("IE") >= 0 && browser.Win32 && browser.MajorVersion == 6;
            }
            return ie6;
        }

        /// <summary>
        /// Checsk whether the browser is Windows or not.
        /// </summary>
        /// <param name="context">The current context.</param>
        /// <returns>Whether browser is Windows</returns>
        public static bool IsWindows(HttpContext context)
        {
            // This has no null checks, unlike the two methods above.
            bool win = context.Request.Browser.Win32;
            return win;
        }
    }
}
