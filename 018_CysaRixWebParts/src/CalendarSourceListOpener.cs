using System;
using System.Security.Permissions;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using CysaRix.SharePoint.Common;
using System.Security.Authentication;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Administration;

namespace CysaRix.WebParts
{
    /// <summary>
    /// Opens the web that a list-based calendar source points at, either a web of the current site
    /// collection by ID or a web reached by URL.
    /// </summary>
    internal class CalendarSourceListOpener : CalendarSourceOpenerBase
    {
        /// <summary>
        /// Callback that receives the opened web.
        /// </summary>
        public delegate void OpenWebHandler(SPWeb web);

        /// <summary>
        /// Callback that receives the opened list.
        /// </summary>
        public delegate void OpenListHandler(SPList list);

        private SPSite _site = null;

        private SPWeb _web = null;

        
        /// <summary>
        /// Initializes a new instance of the <see cref="CalendarSourceListOpener"/> class.
        /// </summary>
        public CalendarSourceListOpener()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalendarSourceListOpener"/> class.
        /// </summary>
        /// <param name="configList">The config list.</param>
        public CalendarSourceListOpener(AggregationConfigList configList)
        {
            // The web ID is used only for the current site and the URL only for an external site,
            // so both are copied and SiteType chooses between them.
            WebId = configList.WebId;
            WebUrl = configList.WebURL;

            // An empty URL means the source lives in the current site collection.
            SiteType = string.IsNullOrEmpty(configList.WebURL) ? ECalendarSite.CurrentSite : ECalendarSite.ExternalSite;
        }

        /// <summary>
        /// Gets or sets the web id.
        /// </summary>
        /// <value>The web id.</value>
        public string WebId { get; set; }

        /// <summary>
        /// Gets or sets the web url.
        /// </summary>
        /// <value>The web url.</value>
        public string WebUrl { get; set; }

        /// <summary>
        /// Gets or sets the type of the site.
        /// </summary>
        /// <value>The type of the site.</value>
        public ECalendarSite SiteType { get; set; }
   
        /// <summary>
        /// Opens the web.
        /// </summary>
        /// <param name="handler">The handler.</param>
        public void OpenWeb(OpenWebHandler handler)
        {
            // The web is closed after the handler returns, so the handler must not keep the SPWeb
            // it receives.
            OpenWeb();
            handler(_web);
            CloseWeb();
        }

        /// <summary>
        /// Opens the web.
        /// </summary>
        public SPWeb OpenWeb()
        {
            if (SiteType == ECalendarSite.CurrentSite)
            {
                // An empty WebId becomes Guid.Empty, which OpenWeb(Guid) skips, so the result can
                // be null.
                Guid webId = string.IsNullOrEmpty(WebId) ? Guid.Empty : new Guid(WebId);

                OpenWeb(webId);
            }
            else if (SiteType == ECalendarSite.ExternalSite)
            {
                OpenWeb(WebUrl);
            }
            // Returns null when no web was opened, for example with an empty WebId or a SiteType
            // outside the two handled values.
            return _web;
        }

        /// <summary>
        /// Closes the web.
        /// </summary>
        public void CloseWeb()
        {
            // The web is closed before the site that owns it when the web came from an external
            // URL.
            if (_web != null)
            {
                _web.Close();
                _web = null;
            }

            if(_site != null)
            {
                // _site is set only by the URL overload; for the current site it stays null and
                // the context site is left open.
                _site.Close();
                _site = null;
            }
        }
        
        /// <summary>
        /// Opens the list.
        /// </summary>
        /// <param name="listId">The list id.</param>
        /// <param name="handler">The handler.</param>
        public void OpenList(string listId, OpenListHandler handler)
        {
            // Nothing runs unless Validate has already set IsValid and a list ID is given.
            if (IsValid && !string.IsNullOrEmpty(listId))
            {
                OpenWeb(
                    web =>
                    {
                        if (web != null && !string.IsNullOrEmpty(listId))
                        {
                            // The list ID must parse as a Guid, otherwise the Guid constructor
                            // throws.
                            SPList list = web.Lists[new Guid(listId)];
                            handler(list);
                        }
                    });
            }
        }

        /// <summary>
        /// validate web site
        /// </summary>
        /// <returns></returns>
        public bool GetIsWebValid()
        {
            bool valid = false;

            // Validate runs first so that an empty ID or URL fails without trying to open
            // anything.
            this.Validate();

            if (IsValid)
            {
                // The web is opened with elevated rights and exceptions are swallowed, so valid
                // stays true only if the handler was actually reached.
                SPSecurity.CodeToRunElevated ctr = delegate()
                {
                    TryCatch.RunWithoutException(
                    delegate()
                    {
                        OpenWeb(delegate(SPWeb web)
                        {
                            valid = true;
                        });

                    });
                };

                SecurityUtility.RunWithoutAccessDenied(ctr);

                if (!valid)
                {
                    // Only set on failure; the message depends on which kind of site was
                    // configured.
                    ErrorMesssage = SiteType == ECalendarSite.CurrentSite
                        ? Resources.RunTime.CysaRix_ProfessionalCalendar.Error_SiteMustBeSpecified
                                : string.Format(Resources.RunTime.CysaRix_ProfessionalCalendar.Error_UnableToFindWebByUrl, WebUrl);
                }
            }
            return valid;
        }

        #region CalendarSourceOpenerBase Members

        /// <summary>
        /// Validates this instance.
        /// </summary>
        public override void Validate()
        {
            bool valid = false;

            if (SiteType == ECalendarSite.CurrentSite)
            {
                if (string.IsNullOrEmpty(WebId))
                {
                    ErrorMesssage = Resources.RunTime.CysaRix_ProfessionalCalendar.Error_SiteMustBeSpecified;
                }
                else
                {
                    valid = true;
                }
            }
            else if (SiteType == ECalendarSite.ExternalSite)
            {
                if (string.IsNullOrEmpty(WebUrl))
                {
                    ErrorMesssage = Resources.RunTime.CysaRix_ProfessionalCalendar.Error_EmptyWebURL;
                }
                else
                {
                    valid = true;
                }
            }

            IsValid = valid;
        }

        #endregion

        /// <summary>
        /// Opens the web.
        /// </summary>
        /// <param name="webId">The web id.</param>
        /// <returns></returns>
        private SPWeb OpenWeb(Guid webId)
        {
            if (webId != Guid.Empty)
            {
                // Opens a web by ID inside the site collection of the current request, so it needs
                // SPContext.Current.
                _web = SPContext.Current.Site.OpenWeb(webId);
            }
            return _web;
        }

        /// <summary>
        /// Opens the web.
        /// </summary>
        /// <param name="webUrl">The web URL.</param>
        /// <returns></returns>
        private SPWeb OpenWeb(string webUrl)
        {
            // The new SPSite is kept in _site so that CloseWeb can close it.
            _site = new SPSite(webUrl);
            _web = _site.OpenWeb();

            return _web;
        }
    }
}
