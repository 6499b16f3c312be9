// Stand-in for a SharePoint web's home page: its lists, its web part pages and its subwebs.
using System;
using System.Text;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;

namespace CysaRix.Host.Pages
{
    public class HomePage : HostPage
    {
        protected Literal WebTitle;
        protected Literal WebDescription;
        protected Literal Lists;
        protected Literal Pages;
        protected Literal Subwebs;
        protected HyperLink NewPage;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Require(SPBasePermissions.ViewPages);
            SPWeb web = Web;
            Title = web.Title;
            WebTitle.Text = Encode(web.Title);
            WebDescription.Text = Encode(web.Description);
            StringBuilder lists = new StringBuilder("<ul>");
            // Every list that is not hidden is linked here. SharePoint's home page is a web part
            // page and shows on its Quick Launch only the lists set to appear there.
            foreach (SPList list in web.Lists)
            {
                if (!list.Hidden)
                {
                    lists.Append("<li>").Append(Link(list.DefaultViewUrl, list.Title)).Append("</li>");
                }
            }
            if (web.DoesUserHavePermissions(SPBasePermissions.ManageLists))
            {
                lists.Append("<li>").Append(Link(WebUrl("_layouts/create.aspx"), "Create a list")).Append("</li>");
            }
            Lists.Text = lists.Append("</ul>").ToString();
            StringBuilder pages = new StringBuilder("<ul>");
            foreach (Microsoft.SharePoint.WebPartPages.SPWebPartPageData page in web._webPartPages)
            {
                pages.Append("<li>").Append(Link(WebUrl(page.Url), page.Title)).Append("</li>");
            }
            Pages.Text = pages.Append("</ul>").ToString();
            NewPage.Visible = web.DoesUserHavePermissions(SPBasePermissions.AddAndCustomizePages);
            NewPage.NavigateUrl = WebUrl("_layouts/spcf.aspx");
            StringBuilder subwebs = new StringBuilder("<ul>");
            foreach (SPWeb subweb in web.GetSubwebsForCurrentUser())
            {
                subwebs.Append("<li>").Append(Link(subweb.ServerRelativeUrl, subweb.Title)).Append("</li>");
            }
            Subwebs.Text = subwebs.Append("</ul>").ToString();
        }
    }
}
