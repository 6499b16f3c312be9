// Stand-in for SharePoint's settings pages: site settings (settings.aspx) and list settings
// (listedit.aspx) with the links that features add as custom actions (locations
// Microsoft.SharePoint.SiteSettings and Microsoft.SharePoint.ListEdit), and the feature pages
// (ManageFeatures.aspx) that activate and deactivate features per scope: web and site collection
// on a site, farm and web application in Central Administration.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace CysaRix.Host.Pages
{
    public class SiteSettingsPage : HostPage
    {
        protected Literal Links;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Require(SPBasePermissions.ManageWeb);
            StringBuilder html = new StringBuilder();
            // The real site settings page also lists built-in sections such as users and
            // permissions and look and feel; this stub shows only the features link, the site
            // collection features link for site collection administrators, and the links that
            // features add as custom actions.
            html.Append("<h3>Site Actions</h3><ul><li>").Append(Link(WebUrl("_layouts/ManageFeatures.aspx"), "Manage site features")).Append("</li></ul>");
            SPUser user = Web.CurrentUser;
            if (user != null && user.IsSiteAdmin)
            {
                html.Append("<h3>Site Collection Administration</h3><ul><li>")
                    .Append(Link(WebUrl("_layouts/ManageFeatures.aspx?Scope=Site"), "Site collection features")).Append("</li></ul>");
            }
            html.Append(CustomActionLinks(Web, "Microsoft.SharePoint.SiteSettings", Guid.Empty));
            Links.Text = html.ToString();
        }

        /// <summary>The custom actions at a location, grouped by their GroupId (shown as words: SiteAdministration, Site Administration).</summary>
        internal static string CustomActionLinks(SPWeb web, string location, Guid listId)
        {
            StringBuilder html = new StringBuilder();
            string group = null;
            foreach (SPCustomActionInfo action in SPCustomActions.Find(web, location, listId))
            {
                if (action.GroupId != group)
                {
                    // SharePoint titles a custom action group from its group definition, but this
                    // stub makes the heading from the GroupId itself, so SiteAdministration
                    // becomes Site Administration. A group whose actions are not next to each
                    // other in Find's order gets a second heading.
                    html.Append(group == null ? string.Empty : "</ul>").Append("<h3>").Append(Encode(Regex.Replace(action.GroupId, "(?<=[a-z])(?=[A-Z])", " "))).Append("</h3><ul>");
                    group = action.GroupId;
                }
                html.Append("<li>").Append(action.Url == null ? Encode(action.Title) : Link(action.Url, action.Title));
                if (action.Description.Length > 0)
                {
                    html.Append(" <span class=\"ms-descriptiontext\">").Append(Encode(action.Description)).Append("</span>");
                }
                html.Append("</li>");
            }
            return html.Append(group == null ? string.Empty : "</ul>").ToString();
        }
    }

    /// <summary>A list's settings: its columns (links to edit them, to create one), its views (to create one), the links features add, delete.</summary>
    public class ListSettingsPage : HostPage
    {
        protected Literal ListName;
        protected Literal Columns;
        protected Literal Links;

        private SPList List
        {
            get
            {
                Guid listId;
                if (!Guid.TryParse(Request.QueryString["List"], out listId))
                {
                    throw new HttpException(400, "The list settings page needs the list's id (List=...).");
                }
                return Web.Lists[listId];
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Require(SPBasePermissions.ManageLists);
            SPList list = List;
            string listParam = HttpUtility.UrlEncode(list.ID.ToString("B"));
            ListName.Text = Link(list.DefaultViewUrl, list.Title);
            StringBuilder columns = new StringBuilder("<table class=\"ms-settingsframe\"><tr><th>Column</th><th>Type</th><th>Required</th></tr>");
            foreach (SPField field in list.Fields)
            {
                if (field.Hidden || field.FromBaseType && field.InternalName != "Title")
                {
                    continue;
                }
                columns.Append("<tr><td>").Append(Link(WebUrl("_layouts/FldEdit.aspx?List=" + listParam + "&Field=" + HttpUtility.UrlEncode(field.InternalName)), field.Title))
                    .Append("</td><td>").Append(Encode(field.TypeDisplayName)).Append("</td><td>").Append(field.Required ? "Yes" : string.Empty).Append("</td></tr>");
            }
            columns.Append("</table><p>").Append(Link(WebUrl("_layouts/FldNew.aspx?List=" + listParam), "Create column")).Append("</p>");
            columns.Append("<p>").Append(Link(WebUrl("_layouts/LstSetng.aspx?List=" + listParam), "Versioning settings")).Append("</p><h3>Views</h3><ul>");
            foreach (SPView view in list.Views)
            {
                columns.Append(view.Hidden ? string.Empty : "<li>" + Link(view.ServerRelativeUrl, view.Title) + (view.DefaultView ? " (default)" : string.Empty) + "</li>");
            }
            columns.Append("</ul><p>").Append(Link(WebUrl("_layouts/ViewNew.aspx?List=" + listParam), "Create view")).Append("</p>");
            Columns.Text = columns.ToString();
            Links.Text = SiteSettingsPage.CustomActionLinks(Web, "Microsoft.SharePoint.ListEdit", list.ID);
        }

        protected void Delete_Click(object sender, EventArgs e)
        {
            List.Delete();
            Response.Redirect(Web.ServerRelativeUrl, false);
            Context.ApplicationInstance.CompleteRequest();
        }
    }

    public class ManageFeaturesPage : HostPage
    {
        protected Literal Heading;
        protected Label Message;
        protected PlaceHolder Features;

        private SPFeatureScope _scope;
        private SPFeatureCollection _active;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            bool admin = Web.Site.WebApplication.IsAdministrationWebApplication;
            string scope = Request.QueryString["Scope"];
            _scope = (SPFeatureScope)Enum.Parse(typeof(SPFeatureScope), string.IsNullOrEmpty(scope) ? (admin ? "Farm" : "Web") : scope, true);
            if (admin != (_scope == SPFeatureScope.Farm || _scope == SPFeatureScope.WebApplication))
            {
                throw new HttpException(404, "Features of scope " + _scope + " are managed " + (admin ? "on their sites." : "in Central Administration."));
            }
            switch (_scope)
            {
                case SPFeatureScope.Farm:
                    RequireFarmAdministrator();
                    _active = SPFarm.Local.FarmFeatures;
                    Heading.Text = "Farm features";
                    break;
                case SPFeatureScope.WebApplication:
                    RequireFarmAdministrator();
                    SPWebApplication app = ContentApplication(Request.QueryString["WebApplicationId"]);
                    _active = app.Features;
                    Heading.Text = "Web application features: " + Encode(app.Name);
                    break;
                case SPFeatureScope.Site:
                    SPUser user = Web.CurrentUser;
                    if (user == null || !user.IsSiteAdmin)
                    {
                        AccessDenied("Access denied: site collection features are managed by its administrators.");
                    }
                    _active = Web.Site.Features;
                    Heading.Text = "Site collection features";
                    break;
                default:
                    Require(SPBasePermissions.ManageWeb);
                    _active = Web.Features;
                    Heading.Text = "Site features";
                    break;
            }
            StringBuilder rows = new StringBuilder();
            Features.Controls.Add(new LiteralControl("<table class=\"ms-settingsframe\"><tr><th>Feature</th><th>Description</th><th>Status</th><th></th></tr>"));
            foreach (SPFeatureDefinition definition in SPFarm.Local.FeatureDefinitions)
            {
                if (definition.Scope != _scope || definition.Hidden)
                {
                    continue;
                }
                bool active = _active[definition.Id] != null;
                Features.Controls.Add(new LiteralControl("<tr><td>" + Encode(definition.GetTitle(CultureInfo.CurrentUICulture)) + "</td><td>"
                    + Encode(definition.GetDescription(CultureInfo.CurrentUICulture)) + "</td><td>" + (active ? "Active" : string.Empty) + "</td><td>"));
                Button button = new Button { ID = "F" + definition.Id.ToString("N"), Text = active ? "Deactivate" : "Activate", CommandArgument = definition.Id.ToString() };
                button.Click += Toggle;
                Features.Controls.Add(button);
                Features.Controls.Add(new LiteralControl("</td></tr>"));
            }
            Features.Controls.Add(new LiteralControl("</table>"));
        }

        /// <summary>The content web application of this id, or the first one.</summary>
        internal static SPWebApplication ContentApplication(string id)
        {
            foreach (SPWebApplication app in SPWebService.ContentService.WebApplications)
            {
                if (string.IsNullOrEmpty(id) || app.Id == new Guid(id))
                {
                    return app;
                }
            }
            throw new HttpException(404, "There is no such web application.");
        }

        private void Toggle(object sender, EventArgs e)
        {
            // SharePoint's ManageFeatures.aspx shows a warning page to confirm before it
            // deactivates a feature, but this button deactivates at once. An exception from Add or
            // Remove is shown in Message and the page is not reloaded.
            Guid id = new Guid(((Button)sender).CommandArgument);
            try
            {
                if (_active[id] == null)
                {
                    _active.Add(id);
                }
                else
                {
                    _active.Remove(id);
                }
                Reload();
            }
            catch (Exception ex)
            {
                Message.Text = Encode(ex.Message);
            }
        }
    }
}
