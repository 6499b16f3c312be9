using System;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;

namespace CysaRix.SharePoint.Common.Pages
{
    /// <summary>
    /// This class provides basic toos for setting up a layouts page for a SharePoint
    /// list, based on the list instance GUID being passed in "List" query string.
    /// </summary>
    public class ListPageBase : LayoutsPageBase
    {
        private SPList m_List;
    
        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.Load"/> event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.EventArgs"/> object that contains the event data.</param>
        /// <exception cref="SPException">The list query string is invalid</exception>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // This check must run before the List getter, which indexes the first "List" value and
            // would otherwise throw an index or null error.
            ThrowIfNoListQueryString();
            base.PageTarget = List;
        }

        public static void ThrowIfNoListQueryString()
        {
            string[] l = HttpContext.Current.Request.QueryString.GetValues("List");
            if (l == null || l.Length == 0)
            {
                throw new SPException(SPResource.GetString("InvalidQueryString", new object[] { "List" }));
            }
        }

        /// <summary>
        /// Gets the list instance for this list.
        /// </summary>
        /// <value>The list instance for this list.</value>
        protected SPList List
        {
            get
            {
                if (m_List == null)
                { 
                    // A value that is not a valid GUID makes the Guid constructor throw. The
                    // second argument asks GetList to throw for a missing list instead of
                    // returning null.
                    m_List = Web.Lists.GetList(new Guid(Request.QueryString.GetValues("List")[0]), true); 
                }
                return m_List;
            }
        }

        /// <summary>
        /// Gets the layouts-relative URL of the list settings page for this list.
        /// </summary>
        /// <value>The layouts-relative URL of the list settings page for this list.</value>
        protected string ListEditPageLayoutsRelativeUrl
        {
            get
            {
                // The list GUID is key-value encoded for use as a query string value.
                return "listedit.aspx?List=" + SPHttpUtility.UrlKeyValueEncode( List.ID );
            }
        }
    }
}
