// Stand-in for SharePoint's request context: the site collection and web are found from the
// request's URL, as SharePoint does; the host may put a ready context into HttpContext.Items.
using System;
using System.Web;

namespace Microsoft.SharePoint
{
    public sealed partial class SPContext
    {
        internal const string ItemsKey = "Microsoft.SharePoint.SPContext";

        private SPContext(SPSite site, SPWeb web)
        {
            Site = site;
            Web = web;
        }

        public static SPContext Current
        {
            get
            {
                HttpContext context = HttpContext.Current;
                return context == null ? null : GetContext(context);
            }
        }

        public static SPContext GetContext(HttpContext context)
        {
            SPContext current = context.Items[ItemsKey] as SPContext;
            if (current == null)
            {
                SPSite site = SPSite.TryOpen(context.Request.Url.AbsoluteUri);
                if (site == null)
                {
                    return null;
                }
                current = new SPContext(site, site.OpenWeb());
                context.Items[ItemsKey] = current;
            }
            return current;
        }

        public static SPContext GetContext(SPWeb web)
        {
            return new SPContext(web.Site, web);
        }

        public SPSite Site { get; private set; }

        public SPWeb Web { get; private set; }
    }
}
