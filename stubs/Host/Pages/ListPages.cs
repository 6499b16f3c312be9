// Stand-in for SharePoint's list pages: create a list (create.aspx), the list view (each list's
// view pages, an XSLT list view web part showing the view's items), the item forms (NewForm,
// EditForm, DispForm and a library's Upload: each field's rendering control in the form's mode,
// Save through UpdateFieldValueInItem and item.Update, attachments), and the column pages
// (FldNew.aspx, FldEdit.aspx: standard settings, or the field type's editor control).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;

namespace CysaRix.Host.Pages
{
    /// <summary>A page of one list: the list of the request's context.</summary>
    public abstract class ListPage : HostPage
    {
        protected SPList List
        {
            get
            {
                SPList list = SPContext.Current.List;
                if (list == null)
                {
                    throw new HttpException(404, "There is no list at " + Request.Path + ".");
                }
                return list;
            }
        }

        /// <summary>Where the page goes when it is done: the Source parameter (a URL of this site, server-relative or absolute), else the list's view.</summary>
        protected string Done
        {
            get
            {
                string source = Request.QueryString["Source"];
                Uri url;
                return !string.IsNullOrEmpty(source) && Uri.TryCreate(Request.Url, source, out url) && url.Authority == Request.Url.Authority ? source : List.DefaultViewUrl;
            }
        }

        protected void Go(string url)
        {
            Response.Redirect(url, false);
            Context.ApplicationInstance.CompleteRequest();
        }
    }

    public class CreateListPage : HostPage
    {
        protected TextBox ListTitle;
        protected TextBox ListDescription;
        protected RadioButtonList Template;
        protected Label Message;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Require(SPBasePermissions.ManageLists);
        }

        protected void Create_Click(object sender, EventArgs e)
        {
            if (!Required(ListTitle, Message))
            {
                return;
            }
            try
            {
                SPListTemplateType template = (SPListTemplateType)Enum.Parse(typeof(SPListTemplateType), Template.SelectedValue);
                Guid id = Web.Lists.Add(ListTitle.Text.Trim(), ListDescription.Text, template);
                Response.Redirect(Web.Lists[id].DefaultViewUrl, false);
                Context.ApplicationInstance.CompleteRequest();
            }
            catch (SPException error)
            {
                Message.Text = Encode(error.Message);
            }
        }
    }

    /// <summary>A list view page: the toolbar and the view's items (an XSLT list view web part).</summary>
    public class ListViewPage : ListPage
    {
        protected Literal Toolbar;
        protected PlaceHolder View;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            SPList list = List;
            SPView view = CurrentView(list);
            XsltListViewWebPart part = new XsltListViewWebPart
            {
                ID = "ListView",
                ListId = list.ID,
                WebId = list.ParentWeb.ID,
                ViewGuid = view.ID.ToString("B").ToUpperInvariant(),
                Title = list.Title
            };
            View.Controls.Add(part);
        }

        private SPView CurrentView(SPList list)
        {
            string file = Path.GetFileName(Request.Path);
            foreach (SPView view in list.Views)
            {
                if (string.Equals(Path.GetFileName(view.ServerRelativeUrl), file, StringComparison.OrdinalIgnoreCase))
                {
                    return view;
                }
            }
            return list.DefaultView;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Require(SPBasePermissions.ViewListItems);
            SPList list = List;
            Title = list.Title;
            StringBuilder html = new StringBuilder("<div class=\"ms-toolbar\">");
            if (list.DoesUserHavePermissions(SPBasePermissions.AddListItems))
            {
                string folder = Request.QueryString["RootFolder"];
                string source = "?Source=" + HttpUtility.UrlEncode(Request.RawUrl) + (string.IsNullOrEmpty(folder) ? string.Empty : "&RootFolder=" + HttpUtility.UrlEncode(folder));
                html.Append(Link(list.DefaultNewFormUrl + source, list.BaseType == SPBaseType.DocumentLibrary ? "Upload Document" : "New Item")).Append(' ');
                if (list.BaseType == SPBaseType.DocumentLibrary)
                {
                    html.Append(Link(WebUrl("_layouts/NewFolder.aspx" + source + "&List=" + HttpUtility.UrlEncode(list.ID.ToString("B"))), "New Folder")).Append(' ');
                }
            }
            if (list.DoesUserHavePermissions(SPBasePermissions.ManageLists))
            {
                html.Append(Link(WebUrl("_layouts/listedit.aspx?List=" + HttpUtility.UrlEncode(list.ID.ToString("B"))), "List Settings"));
            }
            foreach (SPView view in list.Views)
            {
                if (!view.Hidden)
                {
                    html.Append(" | ").Append(Link(view.ServerRelativeUrl, view.Title));
                }
            }
            Toolbar.Text = html.Append("</div>").ToString();
        }
    }

    /// <summary>The item forms: each field of the item's content type through its rendering control.</summary>
    public class ListFormPage : ListPage
    {
        protected PlaceHolder Fields;
        protected Literal Message;
        protected HtmlInputFile Attachment;
        protected Literal Attachments;
        protected HtmlInputFile Document;
        protected Button SaveButton;
        protected Button DeleteButton;
        protected HyperLink EditLink;

        private readonly List<BaseFieldControl> _controls = new List<BaseFieldControl>();

        protected SPControlMode Mode { get { return SPContext.Current.FormContext.FormMode; } }

        protected override void OnPreInit(EventArgs e)
        {
            base.OnPreInit(e);
            if (Request.QueryString["IsDlg"] == "1")
            {
                MasterPageFile = "~/_layouts/dialog.master";
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            SPList list = List;
            SPListItem item = SPContext.Current.ListItem;
            if (item == null)
            {
                throw new HttpException(404, "The item does not exist. It may have been deleted by another user.");
            }
            bool library = list.BaseType == SPBaseType.DocumentLibrary;
            Form.Enctype = "multipart/form-data";
            Document.Visible = library && Mode == SPControlMode.New;
            Attachment.Visible = list.EnableAttachments && Mode != SPControlMode.Display;
            SaveButton.Visible = Mode != SPControlMode.Display;
            DeleteButton.Visible = Mode == SPControlMode.Edit;
            EditLink.Visible = Mode == SPControlMode.Display;
            EditLink.NavigateUrl = list.DefaultEditFormUrl + "?ID=" + item.ID + "&Source=" + HttpUtility.UrlEncode(Done);
            Fields.Controls.Add(new LiteralControl("<table class=\"ms-formtable\">"));
            foreach (SPField field in FormFields(item))
            {
                BaseFieldControl control = field.FieldRenderingControl;
                if (control == null)
                {
                    continue;
                }
                control.ID = "ff_" + field.InternalName;
                control.FieldName = field.InternalName;
                control.ControlMode = Mode;
                _controls.Add(control);
                Fields.Controls.Add(new LiteralControl("<tr><td class=\"ms-formlabel\"><h3 class=\"ms-standardheader\">" + Encode(field.Title)
                    + (field.Required && Mode != SPControlMode.Display ? "<span class=\"ms-formvalidation\"> *</span>" : string.Empty)
                    + "</h3></td><td class=\"ms-formbody\">"));
                Fields.Controls.Add(control);
                Fields.Controls.Add(new LiteralControl((Mode == SPControlMode.Display || string.IsNullOrEmpty(field.Description) ? string.Empty
                    : "<br/><span class=\"ms-formdescription\">" + Encode(field.Description) + "</span>") + "</td></tr>"));
            }
            Fields.Controls.Add(new LiteralControl("</table>"));
        }

        /// <summary>The fields a form shows: its content type's, those the mode shows, and not read-only in a form that edits.</summary>
        private IEnumerable<SPField> FormFields(SPListItem item)
        {
            foreach (SPField field in item.ContentType.Fields)
            {
                if (field.Hidden || field.InternalName == "ContentType" || field.Type == SPFieldType.Attachments)
                {
                    continue;
                }
                bool? shown = Mode == SPControlMode.New ? field.ShowInNewForm : Mode == SPControlMode.Edit ? field.ShowInEditForm : field.ShowInDisplayForm;
                if (shown == false)
                {
                    continue;
                }
                if (Mode != SPControlMode.Display && (field.ReadOnlyField || field.Type == SPFieldType.Computed || field.Type == SPFieldType.Calculated))
                {
                    continue;
                }
                if (Mode == SPControlMode.New && field.Type == SPFieldType.File)
                {
                    continue;
                }
                yield return field;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Require(Mode == SPControlMode.New ? SPBasePermissions.AddListItems : Mode == SPControlMode.Edit ? SPBasePermissions.EditListItems : SPBasePermissions.ViewListItems);
            SPListItem item = SPContext.Current.ListItem;
            Title = List.Title + (item.ID > 0 ? " - " + item.DisplayName : string.Empty);
            StringBuilder attachments = new StringBuilder();
            if (item.ID > 0 && List.EnableAttachments && item.Attachments.Count > 0)
            {
                attachments.Append("<h3>Attachments</h3><ul>");
                foreach (string name in item.Attachments)
                {
                    attachments.Append("<li>").Append(Link(item.Attachments.UrlPrefix + name, name)).Append("</li>");
                }
                attachments.Append("</ul>");
            }
            Attachments.Text = attachments.ToString();
        }

        protected void Save_Click(object sender, EventArgs e)
        {
            SPList list = List;
            SPListItem item = SPContext.Current.ListItem;
            // The page's validators: each field control, and the controls inside them (pickers resolve their entries).
            Page.Validate();
            bool valid = Page.IsValid;
            if (Document.Visible && (Document.PostedFile == null || Document.PostedFile.ContentLength == 0))
            {
                Message.Text = "<span class=\"ms-formvalidation\">Choose a document to upload.</span>";
                return;
            }
            if (!valid)
            {
                return;
            }
            try
            {
                if (Document.Visible)
                {
                    HttpPostedFile posted = Document.PostedFile;
                    byte[] content = new byte[posted.ContentLength];
                    posted.InputStream.Read(content, 0, content.Length);
                    string folder = Request.QueryString["RootFolder"];
                    SPFolder target = string.IsNullOrEmpty(folder) ? list.RootFolder : Web.GetFolder(folder);
                    // A library's new form here takes the document and its field values in one
                    // post. SharePoint's upload page takes only the file and then opens the edit
                    // form for the document's properties.
                    item = target.Files.Add(Path.GetFileName(posted.FileName), content).Item;
                    foreach (BaseFieldControl control in _controls)
                    {
                        item[control.FieldName] = control.Value;
                    }
                }
                else
                {
                    foreach (BaseFieldControl control in _controls)
                    {
                        control.UpdateFieldValueInItem();
                    }
                    if (!_controls.TrueForAll(control => control.IsValid))
                    {
                        return;
                    }
                }
                if (Attachment.Visible && Attachment.PostedFile != null && Attachment.PostedFile.ContentLength > 0)
                {
                    HttpPostedFile posted = Attachment.PostedFile;
                    byte[] content = new byte[posted.ContentLength];
                    posted.InputStream.Read(content, 0, content.Length);
                    item.Attachments.Add(Path.GetFileName(posted.FileName), content);
                }
                item.Update();
            }
            catch (SPException error)
            {
                Message.Text = "<span class=\"ms-formvalidation\">" + Encode(error.Message) + "</span>";
                return;
            }
            Close();
        }

        protected void Delete_Click(object sender, EventArgs e)
        {
            SPContext.Current.ListItem.Delete();
            Close();
        }

        protected void Cancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>Back to where the form came from; a dialog closes itself instead.</summary>
        private void Close()
        {
            if (Request.QueryString["IsDlg"] == "1")
            {
                Response.Clear();
                Response.Write("<script type=\"text/javascript\">window.frameElement && window.frameElement.commonModalDialogClose ? window.frameElement.commonModalDialogClose(1, null) : window.close();</script>");
                Context.ApplicationInstance.CompleteRequest();
                return;
            }
            Go(Done);
        }
    }

    /// <summary>The column pages: a new column (FldNew.aspx) or one to edit (FldEdit.aspx, ?Field=).</summary>
    public class FieldEditPage : ListPage
    {
        protected TextBox FieldTitle;
        protected TextBox FieldDescription;
        protected CheckBox FieldRequired;
        protected RadioButtonList FieldType;
        protected PlaceHolder StandardSettings;
        protected TextBox Choices;
        protected DropDownList LookupList;
        protected TextBox LookupField;
        protected CheckBox AppendOnly;
        protected PlaceHolder Editor;
        protected Label Message;
        protected InputFormSection OptionalSettings;
        protected CheckBox onetidIOAddToDefView;
        // SharePoint's name: a field editor tells the column's deletion by it (the postback's __EVENTTARGET).
        protected Button onetidDeleteItem;

        private IFieldEditor _editor;

        private SPField Field
        {
            get
            {
                string name = Request.QueryString["Field"];
                return string.IsNullOrEmpty(name) ? null : List.Fields.GetField(name);
            }
        }

        private string TypeName
        {
            get { return Field != null ? Field.TypeAsString : (FieldType.SelectedValue.Length == 0 ? "Text" : FieldType.SelectedValue); }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (Field == null)
            {
                // These labels are the raw type names, and the list leaves out Calculated.
                // SharePoint's column page shows display names such as "Single line of text" and
                // offers a Calculated column among its standard types.
                foreach (string standard in new[] { "Text", "Note", "Choice", "MultiChoice", "Number", "Currency", "DateTime", "Lookup", "Boolean", "User", "URL" })
                {
                    FieldType.Items.Add(new ListItem(standard, standard));
                }
                foreach (SPFieldTypeDefinition definition in SPFieldTypeDefinitionCollection.Instance)
                {
                    if (definition.UserCreatable)
                    {
                        FieldType.Items.Add(new ListItem(definition.TypeDisplayName, definition.TypeName));
                    }
                }
                // A type is chosen by loading the page for it (?FieldType=, what was set so far kept in the query), so that its editor starts on a first request;
                // a post back loads the editor of the type the page was made for, whose view state it carries.
                string chosen = Request.QueryString["FieldType"];
                FieldType.SelectedValue = FieldType.Items.FindByValue(chosen ?? string.Empty) != null ? chosen : "Text";
                FieldType.SelectedIndexChanged += delegate
                {
                    // The page goes to the chosen type's page: the old type's editor renders nothing.
                    Editor.Visible = false;
                    Go(WebUrl("_layouts/FldNew.aspx?List=" + HttpUtility.UrlEncode(List.ID.ToString("B")) + "&FieldType=" + HttpUtility.UrlEncode(FieldType.SelectedValue)
                        + "&FieldTitle=" + HttpUtility.UrlEncode(FieldTitle.Text) + "&FieldDescription=" + HttpUtility.UrlEncode(FieldDescription.Text)
                        + "&FieldRequired=" + FieldRequired.Checked + "&AddToDefView=" + onetidIOAddToDefView.Checked));
                };
            }
            FieldType.Visible = OptionalSettings.Visible = Field == null;
            onetidDeleteItem.Visible = Field != null && Field.CanBeDeleted;
            foreach (SPList list in Web.Lists)
            {
                if (!list.Hidden)
                {
                    LookupList.Items.Add(new ListItem(list.Title, list.ID.ToString("B")));
                }
            }
            SPFieldTypeDefinition custom = SPFieldTypeDefinitionCollection.Instance[TypeName];
            if (custom != null && !string.IsNullOrEmpty(custom.FieldEditorUserControl))
            {
                Control editor = LoadControl(custom.FieldEditorUserControl);
                editor.ID = "FieldEditor";
                _editor = editor as IFieldEditor;
                Editor.Controls.Add(editor);
            }
            StandardSettings.Visible = _editor == null;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Require(SPBasePermissions.ManageLists);
            SPField field = Field;
            if (!IsPostBack && field == null)
            {
                FieldTitle.Text = Request.QueryString["FieldTitle"];
                FieldDescription.Text = Request.QueryString["FieldDescription"];
                FieldRequired.Checked = Request.QueryString["FieldRequired"] == "True";
                onetidIOAddToDefView.Checked = Request.QueryString["AddToDefView"] != "False";
            }
            if (!IsPostBack && field != null)
            {
                FieldTitle.Text = field.Title;
                FieldDescription.Text = field.Description;
                FieldRequired.Checked = field.Required;
                SPFieldMultiChoice choice = field as SPFieldMultiChoice;
                if (choice != null)
                {
                    string[] values = new string[choice.Choices.Count];
                    choice.Choices.CopyTo(values, 0);
                    Choices.Text = string.Join("\n", values);
                }
                AppendOnly.Checked = field is SPFieldMultiLineText && ((SPFieldMultiLineText)field).AppendOnly;
            }
            if (_editor != null)
            {
                // As SharePoint's column pages do, on every request (the editor adds its own controls then).
                _editor.InitializeWithField(field);
            }
        }

        protected void Ok_Click(object sender, EventArgs e)
        {
            Page.Validate();
            if (!Page.IsValid)
            {
                return;
            }
            if (!Required(FieldTitle, Message))
            {
                return;
            }
            SPList list = List;
            bool isNew = Field == null;
            Guid own = isNew ? Guid.Empty : Field.Id;
            if (list.Fields.Any(f => f.Id != own && string.Equals(f.Title, FieldTitle.Text.Trim(), StringComparison.OrdinalIgnoreCase)))
            {
                Message.Text = "The column name that you entered is already in use or reserved. Choose another name.";
                return;
            }
            try
            {
                SPField field = isNew ? list.Fields.CreateNewField(TypeName, FieldTitle.Text.Trim()) : Field;
                field.Title = FieldTitle.Text.Trim();
                field.Description = FieldDescription.Text;
                field.Required = FieldRequired.Checked;
                if (_editor != null)
                {
                    _editor.OnSaveChange(field, isNew);
                }
                else
                {
                    ApplyStandardSettings(field);
                }
                if (isNew)
                {
                    string name = list.Fields.Add(field);
                    if (onetidIOAddToDefView.Checked)
                    {
                        SPView view = list.DefaultView;
                        view.ViewFields.Add(name);
                        view.Update();
                    }
                }
                else
                {
                    field.Update();
                }
            }
            catch (Exception error)
            {
                // SharePoint shows the message of whatever the field or its editor refused the save with.
                Message.Text = Encode(error.Message);
                return;
            }
            Go(WebUrl("_layouts/listedit.aspx?List=" + HttpUtility.UrlEncode(list.ID.ToString("B"))));
        }

        private void ApplyStandardSettings(SPField field)
        {
            SPFieldMultiChoice choice = field as SPFieldMultiChoice;
            if (choice != null)
            {
                choice.Choices.Clear();
                foreach (string value in Choices.Text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (value.Trim().Length > 0)
                    {
                        choice.Choices.Add(value.Trim());
                    }
                }
            }
            SPFieldMultiLineText note = field as SPFieldMultiLineText;
            if (note != null)
            {
                note.AppendOnly = AppendOnly.Checked;
            }
            SPFieldLookup lookup = field as SPFieldLookup;
            if (lookup != null && !(lookup is SPFieldUser) && string.IsNullOrEmpty(lookup.LookupList))
            {
                lookup.LookupList = LookupList.SelectedValue;
                lookup.LookupWebId = Web.ID;
                lookup.LookupField = LookupField.Text.Trim().Length == 0 ? "Title" : LookupField.Text.Trim();
            }
        }

        protected void Delete_Click(object sender, EventArgs e)
        {
            List.Fields.Delete(Field.InternalName);
            Go(WebUrl("_layouts/listedit.aspx?List=" + HttpUtility.UrlEncode(List.ID.ToString("B"))));
        }
    }
}

namespace CysaRix.Host.Pages
{
    /// <summary>SharePoint's generic list form address (listform.aspx?PageType=&amp;ListId=&amp;ID=): goes to the list's form.</summary>
    public class ListFormRedirectPage : HostPage
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            SPList list = Web.Lists[new Guid(Request.QueryString["ListId"])];
            PAGETYPE type = (PAGETYPE)int.Parse(Request.QueryString["PageType"] ?? "4", System.Globalization.CultureInfo.InvariantCulture);
            string id = Request.QueryString["ID"];
            Response.Redirect(list.Forms[type].ServerRelativeUrl + (string.IsNullOrEmpty(id) ? string.Empty : "?ID=" + HttpUtility.UrlEncode(id)), false);
            Context.ApplicationInstance.CompleteRequest();
        }
    }
}

namespace CysaRix.Host.Pages
{
    /// <summary>
    /// SharePoint's picker dialog page (Picker.aspx): hosts the dialog of the type the opening
    /// entity editor names, with its CustomProperty; a click on a row found gives its key and text back to
    /// the editor that opened the page.
    /// </summary>
    public class PickerPage : HostPage
    {
        protected PlaceHolder Dialog;

        private PickerDialog _dialog;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Type type = Type.GetType(Request.QueryString["PickerDialogType"], true);
            _dialog = (PickerDialog)Activator.CreateInstance(type);
            _dialog.ID = "PickerDialog";
            _dialog.CustomProperty = Request.QueryString["CustomProperty"];
            _dialog.EditorControl.MultiSelect = Request.QueryString["MultiSelect"] == "true";
            Dialog.Controls.Add(_dialog);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            string editor = Request.QueryString["EntityEditor"] ?? string.Empty;
            // A single click on any element inside a row that carries data-key picks that row and
            // closes the window, even when MultiSelect is set. SharePoint's picker instead
            // collects the chosen rows and returns them when OK is pressed.
            ClientScript.RegisterStartupScript(typeof(PickerPage), "pick",
                "document.onclick = function (e) { var row = (e.target || e.srcElement); while (row && !row.getAttribute('data-key')) { row = row.parentNode; if (row === document) { return; } }"
                + " if (row && window.opener) { window.opener.EntityEditorPick('" + HttpUtility.JavaScriptStringEncode(editor) + "', row.getAttribute('data-key'), row.getAttribute('data-text'), "
                + (_dialog.EditorControl.MultiSelect ? "true" : "false") + "); window.close(); } };", true);
        }
    }
}
