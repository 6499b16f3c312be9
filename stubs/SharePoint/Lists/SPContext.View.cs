// Stand-in for SharePoint's request context of a list view: a context for a view of a list of a web,
// as a view's toolbar renders in (SPContext.GetContext with view and list ids).
using System;
using System.Web;

namespace Microsoft.SharePoint
{
    public sealed partial class SPContext
    {
        private SPView _contextView;

        public static SPContext GetContext(HttpContext context, Guid viewId, Guid listId, SPWeb web)
        {
            SPContext viewContext = new SPContext(web.Site, web);
            viewContext._list = web.Lists[listId];
            viewContext._listResolved = true;
            viewContext._contextView = viewContext._list.Views[viewId];
            return viewContext;
        }
    }
}
