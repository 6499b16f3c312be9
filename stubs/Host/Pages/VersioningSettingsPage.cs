// Stand-in for SharePoint's versioning settings page of a list (LstSetng.aspx, "Versioning settings"
// on the list settings page): whether the list keeps a version of an item each time it is edited.
using System;
using System.Web;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;

namespace CysaRix.Host.Pages
{
    public class VersioningSettingsPage : HostPage
    {
        protected Literal ListName;
        protected CheckBox EnableVersioning;

        private SPList List
        {
            get
            {
                Guid listId;
                if (!Guid.TryParse(Request.QueryString["List"], out listId))
                {
                    throw new HttpException(400, "The versioning settings page needs the list's id (List=...).");
                }
                return Web.Lists[listId];
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Require(SPBasePermissions.ManageLists);
            SPList list = List;
            ListName.Text = Link(list.DefaultViewUrl, list.Title);
            if (!IsPostBack)
            {
                EnableVersioning.Checked = list.EnableVersioning;
            }
        }

        protected void Ok_Click(object sender, EventArgs e)
        {
            SPList list = List;
            list.EnableVersioning = EnableVersioning.Checked;
            list.Update();
            Response.Redirect(WebUrl("_layouts/listedit.aspx?List=" + HttpUtility.UrlEncode(list.ID.ToString("B"))), false);
            Context.ApplicationInstance.CompleteRequest();
        }
    }
}
