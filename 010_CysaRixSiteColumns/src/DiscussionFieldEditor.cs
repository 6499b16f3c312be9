/*
 * Provides the settings panel for a discussion column on SharePoint's column create and edit
 * pages. CreateChildControls fills the radio lists and the check box list on the first request,
 * with the integer value of an enum member as each item's value. InitializeWithField then selects
 * items from an existing DiscussionField, or from defaults. It shows the import section only when
 * a new column is being added to a list. OnSaveChange reads the controls back, converts the values
 * to enums and writes them through the field's Helper, along with an update flag and the chosen
 * import source. Each of these bodies runs inside TryCatch.Run.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using CysaRix.SharePoint.Common;
using CysaRix.License;
using DiscussionResources = CysaRix.SiteColumns.Resources.RunTime.CysaRix_Discussion;

namespace CysaRix.SiteColumns
{
    [CLSCompliant(false)]
    public class DiscussionFieldEditor : UserControl, IFieldEditor
    {
        protected InputFormSection ifsDiscussionColumnSettings;
        protected CheckBox chkShowUser;
        protected CheckBox chkShowInListView;
        protected Label lbShowDateLike;
        protected RadioButtonList rblDateMode;
        protected Label lblChronologicalOrder;
        protected RadioButtonList RadioChronologicalOrder;
        protected Label lblSignaturePosition;
        protected RadioButtonList RadioSignaturePosition;
        protected InputFormSection ifsDiscussionImportData;
        protected Label LabelImportTitle;
        protected DropDownList DDLImportColumn;
        protected Label lblCommentEditing;
        protected CheckBoxList CheckCommentEditing;

        public bool DisplayAsNewSection
        {
            // Returning true asks SharePoint to show the editor in its own section of the column
            // page.
            get { return true; }
        }

        public void InitializeWithField(SPField field)
        {
            TryCatch.Run(new TryCatch.RunCode(() =>
            {
                // Builds the list items first, so the SetSelectedItem calls below find their
                // values; if the items were missing, FindByValue would return null and nothing
                // would be selected.
                this.EnsureChildControls();
                // On a postback the controls already hold the user's choices, and setting them
                // again here would overwrite those choices.
                if (!IsPostBack)
                {
                    // This is null when a new column is being created, so the defaults below are
                    // kept.
                    DiscussionField discussionField = field as DiscussionField;
                    DateMode dateMode = DateMode.WholeDate;
                    bool showUserLogin = true;
                    bool showInListView = false;
                    DiscussionSignaturePosition signaturePosition = DiscussionField.DEFAULT_SignaturePosition;
                    DiscussionChronologicalOrder chronologicalOrder = DiscussionField.DEFAULT_ChronologicalOrder;
                    // Zero has no permission bit set, so all three comment-editing boxes start
                    // unchecked.
                    DiscussionEditComments editPermissions = (DiscussionEditComments)0;

                    if (discussionField != null)
                    {
                        dateMode = discussionField.DateMode;
                        showUserLogin = discussionField.ShowUserLogin;
                        showInListView = discussionField.ShowInListView;
                        signaturePosition = discussionField.SignaturePosition;
                        chronologicalOrder = discussionField.ChronologicalOrder;
                        editPermissions = discussionField.CommentsEditPermissions;
                    }

                    chkShowUser.Checked = showUserLogin;
                    chkShowInListView.Checked = showInListView;
                    SetSelectedItem(rblDateMode, (int)dateMode);
                    SetSelectedItem(RadioChronologicalOrder, (int)chronologicalOrder);
                    SetSelectedItem(RadioSignaturePosition, (int)signaturePosition);

                    // The indexes match the order of the Add calls in CreateChildControls: 0
                    // SiteAdmin, 1 ListOwner, 2 Users. For example, a mask of 5 (SiteAdmin|Users)
                    // checks items 0 and 2.
                    CheckCommentEditing.Items[0].Selected = (editPermissions & DiscussionEditComments.SiteAdmin) != 0;
                    CheckCommentEditing.Items[1].Selected = (editPermissions & DiscussionEditComments.ListOwner) != 0;
                    CheckCommentEditing.Items[2].Selected = (editPermissions & DiscussionEditComments.Users) != 0;

                    SPList list = SPContext.Current.List;
                    // The import section applies only to a new column in a list; the return skips
                    // the line that hides it.
                    if (list != null && discussionField == null)
                    {
                        ifsDiscussionImportData.Title = DiscussionResources.Import_Caption;
                        ifsDiscussionImportData.Description = DiscussionResources.Import_Description;
                        LabelImportTitle.Text = DiscussionResources.Import_HowToDo;
                        BuildImportDataColumns(list);
                        return;
                    }

                    // Reached for site columns and for existing fields.
                    ifsDiscussionImportData.Visible = false;
                }
            }));
        }

        public void OnSaveChange(SPField field, bool isNew)
        {
            TryCatch.Run(new TryCatch.RunCode(() =>
            {
                // SelectedValue holds the integer string set in CreateChildControls, for example
                // "1" for DateOnly, so the parse and cast give back the enum member.
                DateMode dateMode = (DateMode)int.Parse(rblDateMode.SelectedValue);
                bool showUserLogin = chkShowUser.Checked;
                bool showInListView = chkShowInListView.Checked;
                DiscussionChronologicalOrder chronologicalOrder = (DiscussionChronologicalOrder)int.Parse(RadioChronologicalOrder.SelectedValue);
                DiscussionSignaturePosition signaturePosition = (DiscussionSignaturePosition)int.Parse(RadioSignaturePosition.SelectedValue);
                DiscussionField discussionField = field as DiscussionField;

                // Compares the submitted values with the field's current ones, so it has to run
                // before the SetPropertyValue calls below overwrite them. ShowInListView is not
                // part of the comparison.
                bool displayChanged = !isNew &&
                    (dateMode != discussionField.DateMode ||
                     showUserLogin != discussionField.ShowUserLogin ||
                     signaturePosition != discussionField.SignaturePosition ||
                     chronologicalOrder != discussionField.ChronologicalOrder);

                discussionField.Helper.SetPropertyValue("DateMode", dateMode, isNew);
                discussionField.Helper.SetPropertyValue("ShowUserLogin", showUserLogin, isNew);
                discussionField.Helper.SetPropertyValue("ShowInListView", showInListView, isNew);
                discussionField.Helper.SetIntegerPropertyValue("SignaturePosition", (int)signaturePosition, isNew);
                discussionField.Helper.SetIntegerPropertyValue("ChronologicalOrder", (int)chronologicalOrder, isNew);

                // Builds the bit mask back from the boxes; checking SiteAdmin and ListOwner stores
                // 1|2 = 3.
                DiscussionEditComments editPermissions = (DiscussionEditComments)0;
                if (CheckCommentEditing.Items[0].Selected)
                {
                    editPermissions |= DiscussionEditComments.SiteAdmin;
                }
                if (CheckCommentEditing.Items[1].Selected)
                {
                    editPermissions |= DiscussionEditComments.ListOwner;
                }
                if (CheckCommentEditing.Items[2].Selected)
                {
                    editPermissions |= DiscussionEditComments.Users;
                }
                discussionField.Helper.SetIntegerPropertyValue("CommentsEditPermissions", (int)editPermissions, isNew);

                // ParentList is null for a site column.
                SPList list = field.ParentList;
                if (list != null)
                {
                    // True only for an existing field whose display settings changed, or whose
                    // flag has never been written. For example, an existing field where only
                    // ShowInListView changed gets "FALSE" if the flag was already set, and "TRUE"
                    // if it was absent. A new field always gets "FALSE".
                    bool updateValues = !isNew &&
                        (displayChanged || string.IsNullOrEmpty(discussionField.Helper.GetFieldAttributeValue("UpdateDiscussionValuesV154")));
                    discussionField.Helper.SetFieldAttributeValue("UpdateDiscussionValuesV154", updateValues ? "TRUE" : "FALSE");
                }
                else
                {
                    // Site columns get null for the flag instead of "TRUE" or "FALSE".
                    discussionField.Helper.SetFieldAttributeValue("UpdateDiscussionValuesV154", null);
                }

                // The prompt item has an empty value, so leaving it selected records no import
                // source.
                if (isNew && !string.IsNullOrEmpty(DDLImportColumn.SelectedValue) && list != null)
                {
                    discussionField.Helper.SetPropertyValue("ImportDataFrom", DDLImportColumn.SelectedValue, isNew);
                }
            }));
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Keeps the page at the same scroll position after the postbacks this editor causes.
            this.Page.MaintainScrollPositionOnPostBack = true;
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            TryCatch.Run(new TryCatch.RunCode(() =>
            {
                // List controls restore their items from view state on postback, so adding the
                // items again would duplicate them.
                if (!IsPostBack)
                {
                    rblDateMode.Items.Add(new ListItem(DiscussionResources.txt_WholeDate, ((int)DateMode.WholeDate).ToString()));
                    rblDateMode.Items.Add(new ListItem(DiscussionResources.txt_DateOnly, ((int)DateMode.DateOnly).ToString()));
                    rblDateMode.Items.Add(new ListItem(DiscussionResources.txt_WithoutDate, ((int)DateMode.WithoutDate).ToString()));

                    ifsDiscussionColumnSettings.Title = DiscussionResources.txt_DiscussionColumnSettings;
                    ifsDiscussionColumnSettings.Description = DiscussionResources.txt_PropertiesGroupDescription;
                    chkShowUser.Text = DiscussionResources.txt_ShowUserLogin;
                    lbShowDateLike.Text = DiscussionResources.txt_ShowDateLike;
                    chkShowInListView.Text = DiscussionResources.txt_ShowInListView;

                    lblChronologicalOrder.Text = DiscussionResources.txt_ChronologicalOrder;
                    RadioChronologicalOrder.Items.Add(new ListItem(DiscussionResources.txt_ChronologicalOrder_Standard, ((int)DiscussionChronologicalOrder.Chronological).ToString()));
                    RadioChronologicalOrder.Items.Add(new ListItem(DiscussionResources.txt_ChronologicalOrder_Reverse, ((int)DiscussionChronologicalOrder.ReverseChronological).ToString()));

                    lblSignaturePosition.Text = DiscussionResources.txt_SignaturePosition;
                    RadioSignaturePosition.Items.Add(new ListItem(DiscussionResources.txt_SignaturePosition_Top, ((int)DiscussionSignaturePosition.Top).ToString()));
                    RadioSignaturePosition.Items.Add(new ListItem(DiscussionResources.txt_SignaturePosition_Bottom, ((int)DiscussionSignaturePosition.Bottom).ToString()));

                    CheckCommentEditing.Items.Add(new ListItem(DiscussionResources.txt_CommentsEditing_SiteAdmin, ((int)DiscussionEditComments.SiteAdmin).ToString()));
                    CheckCommentEditing.Items.Add(new ListItem(DiscussionResources.txt_CommentsEditing_ListOwner, ((int)DiscussionEditComments.ListOwner).ToString()));
                    CheckCommentEditing.Items.Add(new ListItem(DiscussionResources.txt_CommentsEditing_Users, ((int)DiscussionEditComments.Users).ToString()));
                    lblCommentEditing.Text = DiscussionResources.txt_CommentsEditing;
                }
            }));
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // The output goes through LicenseUtility.Render, which receives the product info and
            // base.Render as the delegate for the normal markup.
            LicenseUtility.Render(DiscussionField.GetProductInfo(), new LicenseUtility.renderDelegate(base.Render), writer, this);
        }

        private void BuildImportDataColumns(SPList list)
        {
            // The empty value marks "no import"; OnSaveChange tests for it.
            DDLImportColumn.Items.Add(new ListItem(DiscussionResources.Import_SelectColumn, ""));

            List<SPFieldMultiLineText> fields = Utility.GetFiledsByType<SPFieldMultiLineText>(list.Fields);
            foreach (SPFieldMultiLineText textField in fields)
            {
                // Offers only writable, visible multi-line text columns, and leaves out other
                // discussion columns. The stored value is the internal name, not the title.
                if (!textField.ReadOnlyField && !textField.Hidden && !(textField is DiscussionField))
                {
                    DDLImportColumn.Items.Add(new ListItem(textField.Title, textField.InternalName));
                }
            }
        }

        private void SetSelectedItem(RadioButtonList radio, int value)
        {
            // The comparison is on strings, so a value with no matching item leaves the selection
            // unchanged.
            ListItem item = radio.Items.FindByValue(value.ToString());
            if (item != null)
            {
                item.Selected = true;
            }
        }
    }
}
