// Stand-in for a web application's site collections.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.SharePoint.Administration
{
    public sealed class SPSiteCollection : IEnumerable<SPSite>
    {
        private readonly SPWebApplication _app;
        internal readonly List<SPSite.State> States = new List<SPSite.State>();

        internal SPSiteCollection(SPWebApplication app)
        {
            _app = app;
        }

        public int Count { get { return States.Count; } }

        public SPSite this[int index] { get { return new SPSite(States[index], null); } }

        public SPSite this[string strSiteName]
        {
            get
            {
                SPSite.State state = FindState(strSiteName);
                return state == null ? null : new SPSite(state, null);
            }
        }

        /// <summary>Creates a site collection with a root web at this server-relative URL.</summary>
        public SPSite Add(string siteUrl, string ownerLogin, string ownerEmail)
        {
            return Add(siteUrl, null, null, 1033, null, ownerLogin, null, ownerEmail);
        }

        /// <summary>
        /// This stub ignores the locale, template and owner arguments and applies no template.
        /// SharePoint makes the given login the site collection's owner and applies the template
        /// when one is named.
        /// </summary>
        public SPSite Add(string siteUrl, string title, string description, uint nLCID, string webTemplate, string ownerLogin, string ownerName, string ownerEmail)
        {
            // The stub does not check whether a site collection already has this URL, so a
            // duplicate is simply added. SharePoint throws in that case.
            SPSite.State state = Create(Guid.NewGuid(), new Uri(_app.Url, siteUrl).AbsolutePath);
            SPWeb root = new SPWeb(state, null, Guid.NewGuid(), state.ServerRelativeUrl);
            root.Title = title ?? string.Empty;
            root.Description = description ?? string.Empty;
            state.Webs.Add(root);
            SPFarm.Local.Save();
            return state.Handle;
        }

        internal SPSite.State Create(Guid id, string serverRelativeUrl)
        {
            SPSite.State state = new SPSite.State
            {
                Id = id,
                ServerRelativeUrl = SPUtility.TrimEndSlash(serverRelativeUrl),
                WebApplication = _app
            };
            if (state.ServerRelativeUrl.Length == 0)
            {
                state.ServerRelativeUrl = "/";
            }
            state.Handle = new SPSite(state, null);
            States.Add(state);
            return state;
        }

        /// <summary>The site collection whose URL is the longest prefix of this path.</summary>
        internal SPSite.State FindState(string path)
        {
            SPSite.State best = null;
            foreach (SPSite.State state in States)
            {
                if (SPUtility.IsUrlPrefix(state.ServerRelativeUrl, path)
                    && (best == null || state.ServerRelativeUrl.Length > best.ServerRelativeUrl.Length))
                {
                    best = state;
                }
            }
            return best;
        }

        public IEnumerator<SPSite> GetEnumerator()
        {
            foreach (SPSite.State state in States)
            {
                yield return new SPSite(state, null);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
