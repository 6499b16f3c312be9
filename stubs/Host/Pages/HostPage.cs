// Stand-in for SharePoint's own page bases and master page: the context web, permission checks
// (403 for users without the permissions), and the master page's top bar (the site, the signed-in
// user with the sign-in page, site settings and Central Administration for those who may use them).
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

namespace CysaRix.Host.Pages
{
    public abstract class HostPage : Page
    {
        protected SPWeb Web { get { return SPContext.Current.Web; } }

        /// <summary>A URL under the context web, e.g. WebUrl("_layouts/settings.aspx").</summary>
        protected string WebUrl(string relative)
        {
            return SPUrlUtility.CombineUrl(Web.ServerRelativeUrl, relative);
        }

        protected void Require(SPBasePermissions permissions)
        {
            if (!Web.DoesUserHavePermissions(permissions))
            {
                AccessDenied("Access denied: " + permissions + " is needed for this page.");
            }
        }

        /// <summary>Ends the request with 403 and the reason.</summary>
        internal static void AccessDenied(string reason)
        {
            HttpResponse response = HttpContext.Current.Response;
            response.Clear();
            response.StatusCode = 403;
            response.ContentType = "text/plain";
            response.Write(reason);
            response.End();
        }

        /// <summary>Central Administration's pages are for its site's administrators (the farm's administrators).</summary>
        protected void RequireFarmAdministrator()
        {
            SPUser user = Web.CurrentUser;
            if (!Web.Site.WebApplication.IsAdministrationWebApplication || user == null || !user.IsSiteAdmin)
            {
                AccessDenied("Access denied: this page is for the farm's administrators.");
            }
        }

        /// <summary>Reloads the page with a GET after a change was posted.</summary>
        protected void Reload()
        {
            Response.Redirect(Request.RawUrl, false);
            Context.ApplicationInstance.CompleteRequest();
        }

        /// <summary>False, with SharePoint's message for a required field, when the box is empty.</summary>
        protected static bool Required(TextBox box, Label message)
        {
            if (box.Text.Trim().Length > 0)
            {
                return true;
            }
            message.Text = "You must specify a value for this required field.";
            return false;
        }

        internal static string Encode(string text)
        {
            return HttpUtility.HtmlEncode(text ?? string.Empty);
        }

        internal static string Link(string url, string text)
        {
            return "<a href=\"" + HttpUtility.HtmlAttributeEncode(url) + "\">" + Encode(text) + "</a>";
        }

        /// <summary>The Central Administration web application's address.</summary>
        internal static string CentralAdministrationUrl
        {
            get
            {
                foreach (SPWebApplication app in SPWebService.AdministrationService.WebApplications)
                {
                    return app.Url.ToString();
                }
                return null;
            }
        }
    }

    public class SiteMaster : MasterPage
    {
        protected HyperLink SiteTitle;
        protected Label UserName;
        protected HyperLink SignIn;
        protected HyperLink SiteSettings;
        protected HyperLink CentralAdmin;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            SPWeb web = SPContext.Current.Web;
            SPUser user = web.CurrentUser;
            SiteTitle.Text = web.Title;
            SiteTitle.NavigateUrl = web.ServerRelativeUrl;
            UserName.Text = user == null ? "Not signed in" : user.Name;
            SignIn.NavigateUrl = Runtime.RequestModule.SignInPage + "?Source=" + HttpUtility.UrlEncode(Request.RawUrl);
            SiteSettings.Visible = web.DoesUserHavePermissions(SPBasePermissions.ManageWeb) && !web.Site.WebApplication.IsAdministrationWebApplication;
            SiteSettings.NavigateUrl = SPUrlUtility.CombineUrl(web.ServerRelativeUrl, "_layouts/settings.aspx");
            CentralAdmin.Visible = user != null && IsFarmAdministrator(user.LoginName);
            CentralAdmin.NavigateUrl = HostPage.CentralAdministrationUrl;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // SharePoint's pages always have __doPostBack: controls write links that call it.
            Page.ClientScript.GetPostBackEventReference(this, string.Empty);
        }

        private static bool IsFarmAdministrator(string login)
        {
            foreach (SPWebApplication app in SPWebService.AdministrationService.WebApplications)
            {
                foreach (SPUser user in app.Sites[0].RootWeb.SiteUsers)
                {
                    if (user.IsSiteAdmin && string.Equals(user.LoginName, login, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
