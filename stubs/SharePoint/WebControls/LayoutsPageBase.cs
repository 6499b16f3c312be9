// Stand-in for the base classes of SharePoint's application pages (_layouts): the page's web and
// site from the request context, with the rights a page requires checked on load; and the dialog
// master page with its OK button.
using System;
using System.Collections;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    public partial class UnsecuredLayoutsPageBase : Page
    {
        public SPWeb Web { get { SPContext context = SPContext.Current; return context == null ? null : context.Web; } }

        public SPSite Site { get { SPContext context = SPContext.Current; return context == null ? null : context.Site; } }

        protected virtual bool AllowAnonymousAccess { get { return false; } }

        protected virtual bool AllowNullWeb { get { return false; } }

        /// <summary>The fields in display name order, in the culture given.</summary>
        public static ArrayList SortFields(SPFieldCollection fields, CultureInfo culture)
        {
            ArrayList sorted = new ArrayList();
            foreach (SPField field in fields)
            {
                sorted.Add(field);
            }
            sorted.Sort(new FieldTitleComparer(culture));
            return sorted;
        }

        private sealed class FieldTitleComparer : IComparer
        {
            private readonly CultureInfo _culture;

            internal FieldTitleComparer(CultureInfo culture)
            {
                _culture = culture ?? CultureInfo.CurrentCulture;
            }

            public int Compare(object x, object y)
            {
                return string.Compare(((SPField)x).Title, ((SPField)y).Title, true, _culture);
            }
        }
    }

    public class LayoutsPageBase : UnsecuredLayoutsPageBase
    {
        public enum RightsCheckModes { OnPreInit = 0, OnPreLoad = 1 }

        /// <summary>The object the page acts on (the web, or a list), whose rights the page requires.</summary>
        public object PageTarget { get; set; }

        protected virtual SPBasePermissions RightsRequired { get { return SPBasePermissions.EmptyMask; } }

        protected virtual bool RequireSiteAdministrator { get { return false; } }

        protected virtual bool RequireDefaultLayoutsRights { get { return true; } }

        protected virtual RightsCheckModes RightsCheckMode { get { return RightsCheckModes.OnPreInit; } }

        protected virtual string PageToRedirectOnCancel { get { return null; } }

        protected override void OnPreInit(EventArgs e)
        {
            base.OnPreInit(e);
            if (RightsCheckMode == RightsCheckModes.OnPreInit)
            {
                CheckRights();
            }
        }

        protected override void OnPreLoad(EventArgs e)
        {
            base.OnPreLoad(e);
            if (RightsCheckMode == RightsCheckModes.OnPreLoad)
            {
                CheckRights();
            }
        }

        /// <summary>Refuses the page (403) to a user without the rights it requires (by default, to see the web's forms).</summary>
        protected virtual void CheckRights()
        {
            SPWeb web = Web;
            if (web == null)
            {
                return;
            }
            SPUser user = web.CurrentUser;
            SPList list = PageTarget as SPList;
            bool allowed = (!RequireSiteAdministrator || (user != null && user.IsSiteAdmin))
                && (!RequireDefaultLayoutsRights || web.DoesUserHavePermissions(SPBasePermissions.ViewFormPages))
                && (RightsRequired == SPBasePermissions.EmptyMask
                    || (list == null ? web.DoesUserHavePermissions(RightsRequired) : list.DoesUserHavePermissions(RightsRequired)));
            if (!allowed)
            {
                Response.Clear();
                Response.StatusCode = 403;
                Response.ContentType = "text/plain";
                Response.Write("Access denied.");
                Response.End();
            }
        }
    }

    /// <summary>The master page of dialogs: its OK and Cancel buttons.</summary>
    public class DialogMaster : MasterPage
    {
        public Button OkButton { get { return FindControl("OkButton") as Button ?? FindInTree<Button>(this, "OkButton"); } }

        public Button CancelButton { get { return FindInTree<Button>(this, "CancelButton"); } }

        private static T FindInTree<T>(Control root, string id) where T : Control
        {
            foreach (Control child in root.Controls)
            {
                if (child.ID == id && child is T)
                {
                    return (T)child;
                }
                T found = FindInTree<T>(child, id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
