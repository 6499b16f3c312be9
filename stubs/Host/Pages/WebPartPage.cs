// Stand-in for SharePoint's web part pages (SitePages/<name>.aspx of a web): the page with its
// zones, its edit mode (add a web part from the gallery, edit or delete a part, the tool pane),
// and the page that creates a new, empty web part page (spcf.aspx).
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;

namespace CysaRix.Host.Pages
{
    public class WebPartPage : HostPage
    {
        protected SPWebPartManager WebPartManager;
        protected Literal PageTitle;
        protected HyperLink EditPage;
        protected Panel DesignBar;
        protected DropDownList Gallery;
        protected DropDownList Zone;
        protected HyperLink StopEditing;

        private SPWebPartPageData PageData
        {
            get { return Web.GetWebPartPage(SPWebPartManager.PageUrl(Context, Web)); }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Require(SPBasePermissions.ViewPages);
            SPWebPartPageData page = PageData;
            Title = page.Title;
            PageTitle.Text = Encode(page.Title);
            bool design = WebPartManager.DisplayMode.AllowPageDesign;
            EditPage.Visible = !design && Web.DoesUserHavePermissions(SPBasePermissions.AddAndCustomizePages);
            EditPage.NavigateUrl = Request.Path + "?DisplayMode=Design";
            DesignBar.Visible = design;
            StopEditing.NavigateUrl = Request.Path;
            if (design && !IsPostBack)
            {
                foreach (SPWebPartGalleryItem item in SPWebPartGallery.Items(Web))
                {
                    Gallery.Items.Add(new ListItem(item.Title, item.FileName));
                }
            }
        }

        protected void AddWebPart(object sender, EventArgs e)
        {
            if (!WebPartManager.DisplayMode.AllowPageDesign)
            {
                AccessDenied("Access denied: the page is not being edited.");
            }
            SPWebPartGalleryItem item = SPWebPartGallery.Items(Web).Find(i => i.FileName == Gallery.SelectedValue);
            if (item != null)
            {
                SPWebPartGallery.AddToPage(PageData, item, Zone.SelectedValue);
            }
            Response.Redirect(Request.Path + "?DisplayMode=Design", false);
            Context.ApplicationInstance.CompleteRequest();
        }
    }

    public class NewWebPartPage : HostPage
    {
        protected TextBox PageName;
        protected Label Message;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Require(SPBasePermissions.AddAndCustomizePages);
        }

        protected void Create(object sender, EventArgs e)
        {
            try
            {
                // SharePoint's New Web Part Page form also asks for a layout template and a
                // library to save into. This stub takes only a name and opens the new page in
                // design mode.
                SPWebPartPageData page = SPWebPartGallery.AddPage(Web, PageName.Text.Trim());
                Response.Redirect(WebUrl(page.Url) + "?DisplayMode=Design", false);
                Context.ApplicationInstance.CompleteRequest();
            }
            catch (SPException ex)
            {
                Message.Text = Encode(ex.Message);
            }
        }
    }
}
