// Stand-in for SharePoint's new view page (ViewNew.aspx?List=, "Create view" on the list settings: a
// name and a filter on a column's value, kept as the view's query) and a library's new folder page
// (NewFolder.aspx?List=&RootFolder=, "New Folder" on the library's view).
using System;
using System.Collections.Specialized;
using System.Security;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;

namespace CysaRix.Host.Pages
{
    public class NewViewPage : ListPage
    {
        protected TextBox ViewName;
        protected DropDownList FilterField;
        protected TextBox FilterValue;
        protected Label Message;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Require(SPBasePermissions.ManageLists);
            if (!IsPostBack)
            {
                FilterField.Items.Add(new ListItem("(None)", string.Empty));
                foreach (SPField field in List.Fields)
                {
                    if (!field.Hidden)
                    {
                        FilterField.Items.Add(new ListItem(field.Title, field.InternalName));
                    }
                }
            }
        }

        protected void Ok_Click(object sender, EventArgs e)
        {
            if (!Required(ViewName, Message))
            {
                return;
            }
            SPList list = List;
            SPField field = FilterField.SelectedValue.Length == 0 ? null : list.Fields.GetField(FilterField.SelectedValue);
            // SharePoint's Create View page lets the user choose columns, sorting and several
            // filter conditions. This stub offers one equality filter and copies the default
            // view's columns, with 30 items per page, paged, and the new view is not made the
            // default.
            string query = field == null ? string.Empty : "<Where><Eq><FieldRef Name=\"" + field.InternalName + "\"/><Value Type=\"" + field.TypeAsString + "\">"
                + SecurityElement.Escape(FilterValue.Text) + "</Value></Eq></Where>";
            StringCollection fields = new StringCollection();
            foreach (string name in list.DefaultView.ViewFields)
            {
                fields.Add(name);
            }
            Go(list.Views.Add(ViewName.Text.Trim(), fields, query, 30, true, false).ServerRelativeUrl);
        }
    }

    public class NewFolderPage : ListPage
    {
        protected TextBox FolderName;
        protected Label Message;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Require(SPBasePermissions.AddListItems);
        }

        protected void Ok_Click(object sender, EventArgs e)
        {
            if (!Required(FolderName, Message))
            {
                return;
            }
            string root = Request.QueryString["RootFolder"];
            try
            {
                (string.IsNullOrEmpty(root) ? List.RootFolder : Web.GetFolder(root)).SubFolders.Add(FolderName.Text.Trim());
            }
            catch (SPException error)
            {
                Message.Text = Encode(error.Message);
                return;
            }
            Go(Done);
        }
    }
}
