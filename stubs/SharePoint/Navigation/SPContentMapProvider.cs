// Stand-in for SharePoint's content site map provider (SPContentMapProvider, the breadcrumb of
// application pages): the request's web, then its list (the context's list, as on a list's settings
// pages), then the page itself (its title, else its file name).
using System;
using System.IO;
using System.Web;
using System.Web.UI;

namespace Microsoft.SharePoint.Navigation
{
    public class SPContentMapProvider : SiteMapProvider
    {
        private const string ItemsKey = "Microsoft.SharePoint.Navigation.SPContentMapProvider";

        private sealed class Chain
        {
            internal SiteMapNode Web;
            internal SiteMapNode List;
            internal SiteMapNode Page;
        }

        private Chain Current
        {
            get
            {
                HttpContext context = HttpContext.Current;
                Chain chain = context.Items[ItemsKey] as Chain;
                if (chain == null)
                {
                    chain = new Chain();
                    SPContext sp = SPContext.Current;
                    SPWeb web = sp.Web;
                    chain.Web = new SiteMapNode(this, "web", web.ServerRelativeUrl, web.Title);
                    SPList list = sp.List;
                    if (list != null)
                    {
                        chain.List = new SiteMapNode(this, "list", list.DefaultViewUrl, list.Title);
                    }
                    Page page = context.Handler as Page;
                    string title = page != null && !string.IsNullOrEmpty(page.Title) ? page.Title : Path.GetFileNameWithoutExtension(context.Request.Path);
                    chain.Page = new SiteMapNode(this, "page", context.Request.RawUrl, title);
                    context.Items[ItemsKey] = chain;
                }
                return chain;
            }
        }

        /// <summary>
        /// The URL is ignored: the current request's page node comes back for any URL, unlike
        /// SharePoint, which looks that URL up.
        /// </summary>
        public override SiteMapNode FindSiteMapNode(string rawUrl)
        {
            return Current.Page;
        }

        public override SiteMapNodeCollection GetChildNodes(SiteMapNode node)
        {
            // Always empty in this stub, unlike SharePoint's provider, which lists a node's
            // children.
            return new SiteMapNodeCollection();
        }

        public override SiteMapNode GetParentNode(SiteMapNode node)
        {
            Chain chain = Current;
            if (node.Key == "page")
            {
                return chain.List ?? chain.Web;
            }
            return node.Key == "list" ? chain.Web : null;
        }

        protected override SiteMapNode GetRootNodeCore()
        {
            return Current.Web;
        }
    }
}
