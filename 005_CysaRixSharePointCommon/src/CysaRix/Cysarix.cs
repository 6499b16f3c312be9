using System;
using System.Collections.Generic;
using System.Web;
using Microsoft.SharePoint;
using System.Web.Script.Serialization;

namespace Cysarix
{
    /// <summary>
    /// Keeps SharePoint object information and provides an access to live objects.
    /// </summary>
    public sealed class SPOpenerData
    {
        bool _enumerateWebs = false;
        bool _useWebUrl = false;
        String _webUrl = null;
        Guid _webId = Guid.Empty;
        Guid _listId = Guid.Empty;
        Guid _viewId = Guid.Empty;
        bool? _useCurrrentSite;

        /// <summary>
        /// Gets a site object.
        /// </summary>
        public SPSite Site { get; set; }

        /// <summary>
        /// Gets a web object.
        /// </summary>
        public SPWeb Web { get; set; }

        /// <summary>
        /// Gets web list.
        /// </summary>
        public List<SPWeb> Webs
        {
            get; set;
        }

        /// <summary>
        /// Gets a list object.
        /// </summary>
        public SPList List { get; set; }

        /// <summary>
        /// Gets a view object.
        /// </summary>
        public SPView View { get; set; }

        /// <summary>
        /// Checks for if all objects are properly initialized.
        /// </summary>
        public bool IsValid
        {
            // Site is not required for validity, only View, List and Web.
            get{ return View != null && List != null && Web != null;}
        }

        /// <summary>
        /// Checks for if web object is in the current site collection.
        /// </summary>
        public bool UseCurrentSite
        {
            get
            {
                // Computed once and cached; Init and Dispose reset the cache.
                if (null == _useCurrrentSite)
                {
                    _useCurrrentSite = GetIsUseCurrentSite(Web);
                }
                return _useCurrrentSite.Value;
            }
        }
        /// <summary>
        /// Default constructor.
        /// </summary>
        public SPOpenerData()
        {
        }

        /// <summary>
        /// An initializing constructor.
        /// </summary>
        /// <param name="webUrl">Web URL.</param>
        /// <param name="useWebUrl">If <em>true</em>, use <em>webUrl</em> to reference the target web.</param>
        /// <param name="webId">Web id.</param>
        /// <param name="listId">List id.</param>
        /// <param name="viewId">View id.</param>
        public SPOpenerData(String webUrl, bool useWebUrl, Guid webId, Guid listId, Guid viewId)
        {
            Init(webUrl, useWebUrl, webId, listId, viewId);
        }

        /// <summary>
        /// An initializing constructor.
        /// </summary>
        /// <param name="webUrl">Web URL.</param>
        /// <param name="useWebUrl">If <em>true</em>, use <em>webUrl</em> to reference the target web.</param>
        /// <param name="webId">Web id.</param>
        /// <param name="listId">List id.</param>
        /// <param name="viewId">View id.</param>
        /// <param name="enumerateWebs">If <em>true</em>, enumerates all current user's sub-webs and stores result in <see cref="Webs"/></param>
        public SPOpenerData(String webUrl, bool useWebUrl, Guid webId, Guid listId, Guid viewId, bool enumerateWebs)
        {
            Init(webUrl, useWebUrl, webId, listId, viewId);
            // Opening happens immediately, so opened objects are held until Dispose.
            OpenWebListView(enumerateWebs);
        }


        /// <summary>
        /// Initializes an object.
        /// </summary>
        /// <param name="webUrl">Web URL.</param>
        /// <param name="useWebUrl">If <em>true</em>, use <em>webUrl</em> to reference the target web.</param>
        /// <param name="webId">Web id.</param>
        /// <param name="listId">List id.</param>
        /// <param name="viewId">View id.</param>
        public void Init(String webUrl, bool useWebUrl, Guid webId, Guid listId, Guid viewId)
        {
            _webUrl   = webUrl;
            _useWebUrl = useWebUrl;
            _webId   = webId;
            _listId  = listId;
            _viewId  = viewId;
        }


        /// <summary>
        /// An initializing constructor.
        /// </summary>
        /// <param name="webUrl">Web URL.</param>
        /// <param name="useWebUrl">If <em>true</em>, use <em>webUrl</em> to reference the target web.</param>
        /// <param name="webId">Web id.</param>
        /// <param name="listId">List id.</param>
        /// <param name="viewId">View id.</param>
        /// <param name="enumerateWebs">If <em>true</em>, enumerates all current user's sub-webs and stores result in <see cref="Webs"/></param>
        public void Init(String webUrl, bool useWebUrl, Guid webId, Guid listId, Guid viewId, bool enumerateWebs)
        {
            Init(webUrl, useWebUrl, webId, listId, viewId);
            OpenWebListView(enumerateWebs);
        }

        /// <summary>
        /// Initializes an object with a web.
        /// </summary>
        /// <param name="web">Web.</param>
        public void Init(SPWeb web)
        {
            Init();
            Web = web;
        }

        private void Init()
        {
            Site = null;
            Web = null;
            List = null;
            View = null;
            _useCurrrentSite = null;
        }

        private void Init(String webUrl, bool useWebUrl, String webId, String listId, String viewId)
        {
            _webUrl   = webUrl;
            _useWebUrl = useWebUrl;
            // Non-empty ids that are not valid GUID strings throw from the Guid constructor.
            _webId   = String.IsNullOrEmpty(webId) ? Guid.Empty : new Guid(webId);
            _listId  = String.IsNullOrEmpty(listId) ? Guid.Empty : new Guid(listId);
            _viewId  = String.IsNullOrEmpty(viewId) ? Guid.Empty : new Guid(viewId);
        }

        /// <summary>
        /// Resolves object data from web, list and view identifiers and web URL
        /// and sets properties accordingly.
        /// </summary>
        public void OpenWebListView()
        {
            OpenWebListView(false);
        }

        /// <summary>
        /// Resolves object data from web, list and view identifiers and web URL
        /// and sets properties accordingly.
        /// </summary>
        /// <param name="enumerateWebs">If <em>true</em>, enumerates all current user's sub-webs.</param>
        public void OpenWebListView(bool enumerateWebs)
        {
            _enumerateWebs = enumerateWebs;
            // Access-denied errors and any other exceptions are suppressed, so failures just leave
            // properties null.
            CysaRix.SharePoint.Common.SecurityUtility.RunWithoutAccessDenied(delegate()
            {
                CysaRix.SharePoint.Common.TryCatch.RunWithoutException(delegate()
                {
                    EnsureView();
                });
            });
        }

        /// <summary>
        /// Closes open web and site objects.
        /// </summary>
        public void Dispose()
        {
            // Only webs and sites this object opened are closed; the context web is never cached
            // here, so it is never closed.
            foreach (SPWeb web in _webs.Values)
            {
                if (web != null)
                {
                    web.Close();
                }
            }
            foreach (SPSite site in _sites.Values)
            {
                if (site != null)
                {
                    site.Close();
                }
            }

            CloseEnumeratedWebs();
            _sites.Clear();
            _webs.Clear();
            _lists.Clear();

            Init();
        }

        void EnsureWeb()
        {
            // The web is reopened on each call, going through the caches below.
            Web = null;
            Site = null;
            if (_useWebUrl)
            {
                OpenWeb(_webUrl);
            }
            else
            {
                OpenWeb(_webId);
            }
        }

        void EnsureList()
        {
            EnsureWeb();
            if(Web == null)
            {
                List = null;
                return;
            }

            if( List != null)
            {
                // A cached list is dropped when the list id has changed since it was loaded.
                if( !List.ID.Equals(_listId))
                {
                    List = null;
                }
            }

            if( List == null &&
                !Guid.Empty.Equals(_listId))
            {
                String hash = _listId.ToString();

                // Lists are cached by id string, including a null result for a missing list.
                if (_lists.ContainsKey(hash))
                {
                    List = (SPList)_lists[hash];
                    return;
                }

                List = CysaRix.SharePoint.Common.Utility.GetListById(Web.Lists, _listId);
                _lists[hash] = List;
            }
        }

        /// <summary>
        /// Caches keyed by URL or id string; the objects in them belong to this instance and are
        /// released by Dispose.
        /// </summary>
        Dictionary<String, SPSite> _sites = new Dictionary<String, SPSite>();
        Dictionary<String, SPWeb> _webs = new Dictionary<String, SPWeb>();
        Dictionary<String, SPList> _lists = new Dictionary<String, SPList>();

        void EnsureView()
        {
            EnsureList();
            if (List == null)
            {
                View = null;
                return;
            }

            if( View != null)
            {
                if( !View.ID.Equals(_viewId))
                {
                    View = null;
                }
            }

            if( View == null &&
                !Guid.Empty.Equals(_viewId))
            {
                View = CysaRix.SharePoint.Common.Utility.GetViewById(List.Views, _viewId);
            }
        }


        void OpenWeb(Guid webId)
        {
            Guid cid = Guid.Empty;
            try
            {
                // Outside a web request the context may be absent; cid then stays empty.
                cid = SPContext.Current.Web.ID;
            }catch{ }
            Site = SPContext.Current.Site;
            // The context web is reused rather than opened, so it is not owned here.
            if ( cid != webId)
            {
                string hash = webId.ToString();
                if (_webs.ContainsKey(hash))
                {
                    Web = (SPWeb)_webs[hash];
                }
                else
                {
                    // Only webs in the current context's site collection can be opened by id.
                    Web = Site.OpenWeb(webId);
                    _webs[hash] = Web;
                }
            }
            else
            {
                Web = SPContext.Current.Web;
            }
            EnumerateWebs();
        }

        void OpenWeb(String webUrl)
        {
            // Sites opened by URL are cached by that exact string; differently spelled URLs open
            // separate sites.
            if (_sites.ContainsKey(webUrl))
            {
                Site = (SPSite)_sites[webUrl];
            }
            else
            {
                Site = new SPSite(webUrl);
                _sites[webUrl] = Site;
            }
            if (_webs.ContainsKey(webUrl))
            {
                Web = (SPWeb)_webs[webUrl];
            }
            else
            {
                Web = Site.OpenWeb();
                _webs[webUrl] = Web;
            }

            EnumerateWebs();
        }

        void EnumerateWebs()
        {
            if (_enumerateWebs)
            {
                CloseEnumeratedWebs();
                Webs = new List<SPWeb>();
                // This root web and the subwebs are not added to the caches; they are closed when
                // webs are enumerated again or by Dispose.
                var rootWeb = Site.OpenWeb();
                Webs.Add(rootWeb);
                var subWebs = rootWeb.GetSubwebsForCurrentUser();
                foreach (SPWeb sb in subWebs)
                {
                    Webs.Add(sb);
                }
            }
        }

        void CloseEnumeratedWebs()
        {
            if (Webs != null)
            {
                foreach (SPWeb web in Webs)
                {
                    if (web != null)
                    {
                        web.Close();
                    }
                }
                Webs = null;
            }
        }

        bool GetIsUseCurrentSite(SPWeb web)
        {
            bool result = true;
            if (!String.IsNullOrEmpty(_webUrl) &&
                web != null &&
                web.Site != null)
            {
                // Compares the opened web's site collection with the request's; this applies only
                // when a URL was given.
                result = SPContext.Current.Site.ID.Equals(web.Site.ID);
            }

            return result;
        }
    }

    public static class Extentions
    {
        public static bool IsValidListItemId(this int itemId)
        {
            // List item ids start at 1; zero and negatives are rejected without a lookup.
            return itemId > 0;
        }

        public static SPListItem TryGetItemById(this SPList list, int itemId)
        {
            if (!itemId.IsValidListItemId())
            {
                return null;
            }

            try
            {
                // A missing item throws; the exception is turned into null.
                return list.GetItemById(itemId);
            }
            catch
            {
                return null;
            }
        }

        public static string SerializeJS<T>(this T obj)
        {
            var serializer = new JavaScriptSerializer();
            return serializer.Serialize(obj);
        }

        public static string Stringify(this Exception ex, bool includeStack = false)
        {
            // Only one level of inner exception is included.
            return ex.Message + (ex.InnerException == null || string.IsNullOrEmpty(ex.InnerException.Message) ? "" : "; " + ex.InnerException.Message) + (includeStack ? "; " + ex.StackTrace : "");
        }
    }
}
