// Stand-in for the sign-in of SharePoint's users (Windows sign-in in SharePoint): lists the users
// file's users; the one chosen is kept in a cookie (on both web applications' ports) and the
// browser goes back to the page it came from.
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using CysaRix.Host.Runtime;

namespace CysaRix.Host.Pages
{
    public class SignInPage : Page
    {
        protected Label Current;
        protected RadioButtonList Users;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Current.Text = User.Identity.IsAuthenticated ? "Signed in as " + User.Identity.Name + "." : "Not signed in.";
            if (!IsPostBack)
            {
                foreach (SPDirectoryEntry entry in SPDirectory.Entries)
                {
                    Users.Items.Add(new ListItem(entry.DisplayName + " (" + entry.Account + ")", entry.Account));
                }
                if (Users.Items.Count > 0)
                {
                    Users.SelectedIndex = 0;
                }
            }
        }

        protected void SignIn(object sender, EventArgs e)
        {
            Response.Cookies.Add(new HttpCookie(RequestModule.UserCookie, HttpUtility.UrlEncode(Users.SelectedValue)) { Path = "/", HttpOnly = true });
            Back();
        }

        protected void SignOut(object sender, EventArgs e)
        {
            Response.Cookies.Add(new HttpCookie(RequestModule.UserCookie, string.Empty) { Path = "/", Expires = DateTime.Now.AddDays(-1) });
            Back();
        }

        /// <summary>Back to the page the user came from (a path on this server only), else the site's home.</summary>
        private void Back()
        {
            string source = Request.QueryString["Source"];
            Response.Redirect(string.IsNullOrEmpty(source) || !source.StartsWith("/", StringComparison.Ordinal) || source.StartsWith("//", StringComparison.Ordinal) ? "/" : source, false);
            Context.ApplicationInstance.CompleteRequest();
        }
    }
}
