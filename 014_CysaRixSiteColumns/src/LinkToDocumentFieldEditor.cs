/*
 * Settings editor for the link-to-document column, shown when the column is created or changed. On
 * the first request it fills the labels and configures the root-document picker when the license
 * allows. `InitializeWithField` loads the field's current settings into the checkboxes and radio
 * buttons. `OnSaveChange` maps them back to `ESPObjectType` flags and stores each one through the
 * field's `Helper`. Unknown field types get fixed defaults.
 */
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Web.UI;
using System.Web.UI.WebControls;
using CysaRix.SharePoint.Common;
using CysaRix.License;
using CysaRix.SiteColumns.Resources.RunTime;

namespace CysaRix.SiteColumns
{
    public class LinkToDocumentFieldEditor : UserControl, IFieldEditor
    {
        protected Label LiteralAllowSelect;
        protected Label LiteralChooseRootDoc;
        protected CheckBox CheckAllowMultiValues;
        protected CheckBox CheckDisplayIcon;
        protected CheckBox CheckAllowEditTitle;
        protected RadioButton RadioFoldersOnly;
        protected RadioButton RadioFoldersAndFiles;
        protected RadioButton RadioFilesOnly;
        protected UrlPicker UrlPickerRootDoc;

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            // Labels are set only on the first request. Postbacks restore them from ViewState.
            if (!this.IsPostBack)
            {
                if (LicenseProvider.AllowProductRendering(LinkToDocumentField.LinkToDocumentGuid))
                {
                    CheckAllowMultiValues.Text = CysaRix_LinkToDocument.Field_Editor_CheckAllowMultiValues_Text;
                    LiteralAllowSelect.Text = CysaRix_LinkToDocument.FieldEditor_LiteralAllowSelect_Text;
                    LiteralChooseRootDoc.Text = CysaRix_LinkToDocument.FieldEditor_LiteralChooseRootDoc_Text;
                    CheckDisplayIcon.Text = CysaRix_LinkToDocument.FieldEditor_CheckDisplayIcon_Text;
                    CheckAllowEditTitle.Text = CysaRix_LinkToDocument.FieldEditor_CheckAllowEditTitle_Text;
                    RadioFoldersOnly.Text = CysaRix_LinkToDocument.FieldEditor_RadioFoldersOnly_Text;
                    RadioFoldersAndFiles.Text = CysaRix_LinkToDocument.FieldEditor_RadioFoldersAndFiles_Text;
                    RadioFilesOnly.Text = CysaRix_LinkToDocument.FieldEditor_RadioFilesOnly_Text;

                    // The root document can be a web, list or folder, never a single file.
                    UrlPickerRootDoc.Filter = ESPObjectType.Web | ESPObjectType.List | ESPObjectType.Folder;
                    UrlPickerRootDoc.AllowChoose = ESPObjectType.Web | ESPObjectType.List | ESPObjectType.Folder;
                    UrlPickerRootDoc.DialogUrl = Microsoft.SharePoint.Utilities.SPUrlUtility.CombineUrl(SPContext.Current.Site.ServerRelativeUrl, "_layouts/CysaRix.SiteColumns/LinkToDocument/LinkEditor.aspx");
                    UrlPickerRootDoc.ButtonToolTip = CysaRix_LinkToDocument.FieldEditor_UrlPickerRootDoc_BattonToolTip;
                }
                else
                {
                    // Without a license, only the root-document picker is hidden; the other
                    // controls stay.
                    this.UrlPickerRootDoc.Visible = false;
                }
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            LicenseUtility.Render(LinkToDocumentField.GetProductInfo(), base.Render, writer, this);
        }

        #region IFieldEditor Members

        bool IFieldEditor.DisplayAsNewSection
        {
            get { return false; }
        }

        void IFieldEditor.InitializeWithField(SPField field)
        {
            if (!this.IsPostBack)
            {
                LinkToDocumentField linkField = field as LinkToDocumentField;
                // Ensures the declared controls exist, and their labels are set, before values are
                // assigned to them.
                this.EnsureChildControls();

                if (linkField != null)
                {
                    CheckAllowMultiValues.Checked = linkField.AllowMultiValues;
                    CheckDisplayIcon.Checked = linkField.DisplayIcon;
                    CheckAllowEditTitle.Checked = linkField.AllowEditTitle;
                    // Both Folder and File set means "folders and files". Exactly File means
                    // "files only". Anything else, for example List|Folder, falls through to
                    // "folders only".
                    ESPObjectType choose = ESPObjectType.Folder | ESPObjectType.File;
                    if ((linkField.AllowChoose & choose) == choose)
                    {
                        RadioFoldersAndFiles.Checked = true;
                    }
                    else if (linkField.AllowChoose == ESPObjectType.File)
                    {
                        RadioFilesOnly.Checked = true;
                    }
                    else
                    {
                        RadioFoldersOnly.Checked = true;
                    }
                    // The serialized root document is handed to the picker unchanged.
                    UrlPickerRootDoc.SerializedValue = linkField.RootDocument;
                }
                else
                {
                    // Defaults when the field is not a link-to-document field. These match the
                    // `DocumentPicker` property defaults.
                    CheckAllowMultiValues.Checked = false;
                    CheckDisplayIcon.Checked = true;
                    CheckAllowEditTitle.Checked = true;
                    RadioFoldersAndFiles.Checked = true;
                }
            }
        }

        void IFieldEditor.OnSaveChange(SPField field, bool isNewField)
        {
            LinkToDocumentField linkField = field as LinkToDocumentField;
            if (linkField != null)
            {
                linkField.Helper.SetPropertyValue("AllowMultiValues", CheckAllowMultiValues.Checked, isNewField);
                linkField.Helper.SetPropertyValue("DisplayIcon", CheckDisplayIcon.Checked, isNewField);
                linkField.Helper.SetPropertyValue("AllowEditTitle", CheckAllowEditTitle.Checked, isNewField);
                ESPObjectType choose;

                if (RadioFoldersAndFiles.Checked)
                {
                    // Both folder options also include List. So "folders only" saves List|Folder,
                    // which on reload matches neither earlier test and selects "folders only"
                    // again.
                    choose = ESPObjectType.List | ESPObjectType.Folder | ESPObjectType.File;
                }
                else if (RadioFoldersOnly.Checked)
                {
                    choose = ESPObjectType.List | ESPObjectType.Folder;
                }
                else
                {
                    choose = ESPObjectType.File;
                }

                // The chosen flags are stored as their integer value.
                linkField.Helper.SetPropertyValue("AllowCheck", (int)choose, isNewField);
                linkField.Helper.SetPropertyValue("RootDocument", this.UrlPickerRootDoc.SerializedValue, isNewField);
                // Every save writes the same fixed tooltip ID.
                linkField.Helper.SetPropertyValue("ToolTipId", "LinkToDocument_ToolTip", isNewField);
            }
        }

        #endregion
    }
}
