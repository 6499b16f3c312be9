// Stand-in for SharePoint's site collection. Each "new SPSite(...)" is a handle onto the one site
// collection kept by its web application; the webs it opens are the farm's own objects.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.SharePoint
{
    public partial class SPSite : IDisposable
    {
        internal sealed class State
        {
            internal Guid Id;
            internal string ServerRelativeUrl;
            internal SPWebApplication WebApplication;
            internal readonly List<SPWeb> Webs = new List<SPWeb>();
            internal SPSite Handle;
        }

        internal readonly State _state;
        private readonly string _requestUrl;

        internal SPSite(State state, string requestUrl)
        {
            _state = state;
            _requestUrl = requestUrl;
        }

        public SPSite(string requestUrl) : this(Find(requestUrl), requestUrl)
        {
        }

        public SPSite(Guid id) : this(Find(id), null)
        {
        }

        /// <summary>
        /// The user token is ignored here, so the site opens with no change of user, unlike
        /// SharePoint, which opens it as that token's user.
        /// </summary>
        public SPSite(Guid id, SPUserToken userToken) : this(id)
        {
        }

        /// <summary>
        /// The token is ignored here too.
        /// </summary>
        public SPSite(string requestUrl, SPUserToken userToken) : this(requestUrl)
        {
        }

        internal static SPSite TryOpen(string requestUrl)
        {
            State state = TryFind(requestUrl);
            return state == null ? null : new SPSite(state, requestUrl);
        }

        private static State TryFind(string requestUrl)
        {
            Uri uri;
            if (!Uri.TryCreate(requestUrl, UriKind.Absolute, out uri))
            {
                return null;
            }
            SPWebApplication app = SPWebApplication.Lookup(uri);
            if (app == null)
            {
                return null;
            }
            return app.Sites.FindState(uri.AbsolutePath);
        }

        private static State Find(string requestUrl)
        {
            State state = TryFind(requestUrl);
            if (state == null)
            {
                throw new System.IO.FileNotFoundException("The site " + requestUrl + " could not be found in the Web application.");
            }
            return state;
        }

        private static State Find(Guid id)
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
                    foreach (State state in app.Sites.States)
                    {
                        if (state.Id == id)
                        {
                            return state;
                        }
                    }
                }
            }
            throw new System.IO.FileNotFoundException("The site with the id " + id + " could not be found.");
        }

        public Guid ID { get { return _state.Id; } }

        public string ServerRelativeUrl { get { return _state.ServerRelativeUrl; } }

        public string Url
        {
            get { return SPUtility.TrimEndSlash(WebApplication.Url.GetLeftPart(UriPartial.Authority) + ServerRelativeUrl); }
        }

        public SPWebApplication WebApplication { get { return _state.WebApplication; } }

        public SPWeb RootWeb { get { return _state.Webs[0]; } }

        public SPWebCollection AllWebs { get { return new SPWebCollection(_state.Webs); } }

        /// <summary>Opens the web the site was opened with (the deepest web of the request URL).</summary>
        public SPWeb OpenWeb()
        {
            if (_requestUrl == null)
            {
                return RootWeb;
            }
            return FindWeb(Uri.UnescapeDataString(new Uri(_requestUrl).AbsolutePath)) ?? RootWeb;
        }

        public SPWeb OpenWeb(string strUrl)
        {
            string path = strUrl.StartsWith("/", StringComparison.Ordinal)
                ? strUrl
                : SPUrlUtility.CombineUrl(ServerRelativeUrl, strUrl);
            SPWeb web = _state.Webs.Find(w => string.Equals(w.ServerRelativeUrl, SPUtility.TrimEndSlash(path), StringComparison.OrdinalIgnoreCase)
                || (path.Trim('/').Length == 0 && w.ServerRelativeUrl == "/"));
            if (web == null)
            {
                throw new System.IO.FileNotFoundException("There is no web named \"" + strUrl + "\".");
            }
            return web;
        }

        public SPWeb OpenWeb(Guid gWebId)
        {
            SPWeb web = _state.Webs.Find(w => w.ID == gWebId);
            if (web == null)
            {
                throw new System.IO.FileNotFoundException("There is no web with the id " + gWebId + ".");
            }
            return web;
        }

        /// <summary>The deepest web whose URL is a prefix of this server-relative path.</summary>
        internal SPWeb FindWeb(string path)
        {
            SPWeb best = null;
            foreach (SPWeb web in _state.Webs)
            {
                if (SPUtility.IsUrlPrefix(web.ServerRelativeUrl, path)
                    && (best == null || web.ServerRelativeUrl.Length > best.ServerRelativeUrl.Length))
                {
                    best = web;
                }
            }
            return best;
        }

        public string MakeFullUrl(string strUrl)
        {
            if (strUrl.StartsWith("http:", StringComparison.OrdinalIgnoreCase) || strUrl.StartsWith("https:", StringComparison.OrdinalIgnoreCase))
            {
                return strUrl;
            }
            return WebApplication.Url.GetLeftPart(UriPartial.Authority) + strUrl;
        }

        /// <summary>
        /// Releases nothing in this stub, unlike SharePoint, where Dispose frees the site's
        /// resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public sealed partial class SPWebCollection : IEnumerable<SPWeb>
    {
        private readonly List<SPWeb> _items;
        private readonly SPWeb _parent;

        internal SPWebCollection(List<SPWeb> items)
        {
            _items = items;
            _parent = items.Count > 0 ? items[0].ParentWeb : null;
        }

        internal SPWebCollection(SPWeb parent, List<SPWeb> items)
        {
            _items = items;
            _parent = parent;
        }

        public int Count { get { return _items.Count; } }

        public SPWeb this[int index] { get { return _items[index]; } }

        public SPWeb this[Guid id] { get { return _items.Find(w => w.ID == id); } }

        public IEnumerator<SPWeb> GetEnumerator() { return _items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public sealed class SPUserToken
    {
    }
}
