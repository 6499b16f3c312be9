// Stand-in for SharePoint's web applications: one address each (the host serves the content web
// application and Central Administration on two loopback ports), with their site collections.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public enum SPUrlZone
    {
        Default = 0,
        Intranet = 1,
        Internet = 2,
        Custom = 3,
        Extranet = 4
    }

    public partial class SPWebApplication : SPPersistedObject
    {
        private readonly SPWebService _service;
        private readonly SPSiteCollection _sites;

        internal SPWebApplication(SPWebService service, string name, Uri url, Guid id) : base(name, id)
        {
            _service = service;
            Url = url;
            _sites = new SPSiteCollection(this);
        }

        /// <summary>Stand-in only: the address the web application answers on.</summary>
        public Uri Url { get; private set; }

        public SPWebService WebService { get { return _service; } }

        public SPSiteCollection Sites { get { return _sites; } }

        public bool IsAdministrationWebApplication
        {
            get { return _service.Name == SPWebService.AdministrationServiceName; }
        }

        public Uri GetResponseUri(SPUrlZone zone)
        {
            return Url;
        }

        public static SPWebApplication Lookup(Uri requestUri)
        {
            foreach (SPService service in SPFarm.Local.Services)
            {
                SPWebService webService = service as SPWebService;
                if (webService == null)
                {
                    continue;
                }
                foreach (SPWebApplication app in webService.WebApplications)
                {
                    if (Uri.Compare(app.Url, requestUri, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return app;
                    }
                }
            }
            return null;
        }
    }

    public sealed class SPWebApplicationCollection : IEnumerable<SPWebApplication>
    {
        private readonly SPWebService _service;
        private readonly List<SPWebApplication> _items = new List<SPWebApplication>();

        internal SPWebApplicationCollection(SPWebService service)
        {
            _service = service;
        }

        public int Count { get { return _items.Count; } }

        public SPWebApplication this[Guid id] { get { return _items.Find(a => a.Id == id); } }

        /// <summary>Stand-in only: creates a web application answering on this address.</summary>
        public SPWebApplication Add(string name, Uri url)
        {
            return Add(name, url, Guid.NewGuid());
        }

        internal SPWebApplication Add(string name, Uri url, Guid id)
        {
            SPWebApplication app = new SPWebApplication(_service, name, url, id);
            _items.Add(app);
            SPFarm.Local.Save();
            return app;
        }

        public IEnumerator<SPWebApplication> GetEnumerator() { return _items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
