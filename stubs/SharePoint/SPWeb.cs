// Stand-in for SharePoint's web (site): one object per web, kept by its site collection.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.SharePoint
{
    public partial class SPWeb : IDisposable
    {
        internal readonly SPSite.State _site;
        private readonly Hashtable _allProperties = new Hashtable();

        internal SPWeb(SPSite.State site, SPWeb parent, Guid id, string serverRelativeUrl)
        {
            _site = site;
            ParentWeb = parent;
            ID = id;
            ServerRelativeUrl = serverRelativeUrl;
        }

        public Guid ID { get; private set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string Name
        {
            get
            {
                string url = ServerRelativeUrl.TrimEnd('/');
                return url.Substring(url.LastIndexOf('/') + 1);
            }
        }

        public string ServerRelativeUrl { get; private set; }

        public string Url
        {
            get { return SPUtility.TrimEndSlash(_site.WebApplication.Url.GetLeftPart(UriPartial.Authority) + ServerRelativeUrl); }
        }

        public SPSite Site { get { return _site.Handle; } }

        public SPWeb ParentWeb { get; private set; }

        public bool IsRootWeb { get { return ParentWeb == null; } }

        public bool AllowUnsafeUpdates { get; set; }

        public Hashtable AllProperties { get { return _allProperties; } }

        public void Update()
        {
            DemandUpdate(SPBasePermissions.ManageWeb);
            Administration.SPFarm.Local.Save();
        }

        /// <summary>
        /// Does nothing in this stub, whereas SharePoint's Dispose releases the web's unmanaged
        /// resources.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
