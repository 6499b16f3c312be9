/*
 * Answers questions about the requesting browser and client platform for one HttpRequest. The
 * browser checks search the raw UserAgent string for fixed substrings, and they return false when
 * that string is null. The platform checks read the framework's HttpBrowserCapabilities instead.
 * The version checks build on the family checks, so IsBrowserIE7 and IsBrowserIE8 also carry the
 * Opera exclusion of IsBrowserIE.
 */
using System;
using System.Web;

namespace CysaRix.SharePoint.Common
{
    /// <summary>
    /// Check browser and platform the browser is running on
    /// </summary>
    public class BrowserCapabilities
    {
        /// <summary>
        /// The request passed to the constructor. Every property reads it again on each call, and
        /// nothing is cached.
        /// </summary>
        private HttpRequest m_hrRequest;

        public BrowserCapabilities(HttpRequest request)
        {
            m_hrRequest = request;
        }

        public bool IsBrowserIE
        {
            get
            {
                // An agent string that contains MSIE counts as IE only if it does not also contain
                // Opera.
                return (m_hrRequest.UserAgent != null &&
                    (IsBrowserOpera == false) &&
                    (m_hrRequest.UserAgent.IndexOf("MSIE") >= 0));
            }
        }

        public bool IsBrowserIE7
        {
            get
            {
                // Matches the exact substring MSIE 7.0, as IsBrowserIE8 matches MSIE 8.0. Any
                // other version text gives false even when IsBrowserIE is true.
                return (m_hrRequest.UserAgent != null &&
                    (IsBrowserIE == true) &&
                    (m_hrRequest.UserAgent.IndexOf("MSIE 7.0") >= 0));
            }
        }

        public bool IsBrowserIE8
        {
            get
            {
                return (m_hrRequest.UserAgent != null &&
                    (IsBrowserIE == true) &&
                    (m_hrRequest.UserAgent.IndexOf("MSIE 8.0") >= 0));
            }
        }

        public bool IsBrowserWinIE
        {
            get { return (IsPlatfromWin && IsBrowserIE); }
        }

        /// <summary>
        /// True if browser is Mozilla based browser (e.g. Firefox)
        /// </summary>
        public bool IsBrowserMozilla
        {
            get
            {
                // True for any agent string that contains Gecko, including one that mentions it in
                // a phrase such as like Gecko.
                return (m_hrRequest.UserAgent != null &&
                    m_hrRequest.UserAgent.IndexOf("Gecko") >= 0);
            }
        }

        public bool IsBrowserMozilla3
        {
            get
            {
                return (IsBrowserMozilla &&
                    m_hrRequest.UserAgent != null &&
                    m_hrRequest.UserAgent.IndexOf("Firefox/3") >= 0);
            }
        }

        public bool IsBrowserOpera
        {
            get
            {
                return (m_hrRequest.UserAgent != null &&
                    (m_hrRequest.UserAgent.IndexOf("Opera") >= 0));
            }
        }

        public bool IsBrowserSafari
        {
            get
            {
                return (m_hrRequest.UserAgent != null &&
                    (m_hrRequest.UserAgent.IndexOf("Safari") >= 0));
            }
        }

        /// <summary>
        /// True if client platform is Win
        /// </summary>
        public bool IsPlatfromWin
        {
            // Uses the framework's Win32 flag rather than the agent string.
            get { return m_hrRequest.Browser.Win32; }
        }

        /// <summary>
        /// True if client platform is Win2000
        /// </summary>
        public bool IsPlatformWin2000
        {
            // Platform must start with Win2000, and the match is case-sensitive. IsPlatformMac
            // upper-cases first, so mac or Mac at the start also match.
            get { return (m_hrRequest.Browser.Platform.IndexOf("Win2000") == 0); }
        }

        /// <summary>
        /// True if client platform is Mac
        /// </summary>
        public bool IsPlatformMac
        {
            get { return (m_hrRequest.Browser.Platform.ToUpper().IndexOf("MAC") == 0); }
        }
    }
}
