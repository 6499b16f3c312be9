/*
 * Drives the settings form for a lookup column whose target list is the column's own list: either
 * its parent list or, when there is none, the value "Self". It derives from
 * CommonLookupFieldEditor and hands its markup controls to the base editor through the overriding
 * ...Control properties at the end of the class, so the base class runs the shared lookup UI. On
 * top of that it adds a hierarchical-integrity option, sub-folder filtering and a
 * compatibility-mode section. InitializeWithField fills the controls and enables or disables the
 * view and picker options depending on whether a list is available. OnSaveChange runs after the
 * base save and writes back the list reference and the integrity flag, while Render is routed
 * through LicenseUtility.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using CysaRix.License;
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using RunTime = CysaRix.SiteColumns.Resources.RunTime;

namespace CysaRix.SiteColumns
{
	/// <summary>
	/// Every protected control field below reaches the base editor only through its matching
	/// ...Control property, so renaming a field means updating that property too.
	/// </summary>
	[System.CLSCompliant(false)]
	public class ParentSelectorFieldEditor : CommonLookupFieldEditor
	{
        #region lookup field settings controls

        /// <summary>
        /// Title and description are assigned in CreateChildControls, and only on the first
        /// request.
        /// </summary>
        protected InputFormSection ifsLookupColumnSettings;

        protected InputFormControl ifcDisplayColumn;

        protected System.Web.UI.WebControls.Label lbAvailableListColumns;

        protected System.Web.UI.WebControls.Label lbShowInPickerDialog;

        /// <summary>
        /// SetTargetColumn hides this drop-down and shows LabelField instead when neither a list
        /// nor a content type is available.
        /// </summary>
        protected System.Web.UI.WebControls.DropDownList DropDownField;

        protected System.Web.UI.WebControls.Label LabelField;

        protected System.Web.UI.WebControls.DropDownList DropDownView;

        /// <summary>
        /// When checked, OnSaveChange stores false for ValidateHierarchicalIntegrity whatever
        /// CheckHierarchicalIntegrity says.
        /// </summary>
        protected System.Web.UI.WebControls.CheckBox CheckAllowMultiValue;

        protected System.Web.UI.WebControls.CheckBox cbxUnlimitedLengthInDocLib;

        protected System.Web.UI.HtmlControls.HtmlGenericControl SpanDocLibWarning;

        protected System.Web.UI.HtmlControls.HtmlGenericControl SpanLengthWarning;

        protected System.Web.UI.HtmlControls.HtmlControl CellListViewFilter;

        protected System.Web.UI.WebControls.CheckBox CheckUseFilterByView;

        protected System.Web.UI.WebControls.CheckBox CheckUsePickerDialog;

        protected GroupedItemPicker PickerShowFieldsPicker;

        protected System.Web.UI.HtmlControls.HtmlControl PickerDialogArea;

        protected System.Web.UI.HtmlControls.HtmlButton ButtonUp;

        protected System.Web.UI.HtmlControls.HtmlButton ButtonDown;

        protected System.Web.UI.HtmlControls.HtmlButton AddButton;

        protected System.Web.UI.HtmlControls.HtmlButton RemoveButton;

        protected SPHtmlSelect SelectResult;

        protected SPHtmlSelect SelectCandidate;

        #endregion lookup field settings controls

        #region ParentSelectorFeldEditor settings controls

        /// <summary>
        /// Starts checked for a new field, or copies the saved ValidateHierarchicalIntegrity of an
        /// existing one.
        /// </summary>
        protected CheckBox CheckHierarchicalIntegrity;

        protected InputFormControl ifcLabelDependentLookupFields;

        protected System.Web.UI.WebControls.CheckBoxList CbxlDependentLookupFields;

        protected InputFormControl FormFilterBySubFolder;
        protected System.Web.UI.WebControls.CheckBox CheckUseFilterByFolders;
        protected System.Web.UI.WebControls.DropDownList DropDownFolders;

        protected InputFormControl FormDocumentItemTypes;
        protected System.Web.UI.WebControls.Literal LiteralItemsType;
        protected System.Web.UI.WebControls.RadioButtonList DocumentRadioItemTypes;

        protected System.Web.UI.HtmlControls.HtmlControl CellSubFoldersFilter;

        protected InputFormSection ifsCompatibilityMode;
        protected InputFormControl FormDatabaseMode;
        protected System.Web.UI.WebControls.RadioButtonList listDatabaseMode;
        protected System.Web.UI.WebControls.Literal LiteralCompatibilityModeDescription;

        protected InputFormControl ifcDefaultValue;
        protected System.Web.UI.WebControls.TextBox TextDefaultValue;

        #endregion ParentSelectorFeldEditor settings controls

        protected override bool DisplayAsNewSection
		{
			get { return true; }
		}

        #region Overrides

        /// <summary>
        /// The six labels are read from the resource class once per editor instance and reach the
        /// base editor through STRINGS_DocumentViewModes, so the base editor sees them in this
        /// exact order.
        /// </summary>
        private string[] strings_DocumentViewModes = new[] {
            RunTime.CysaRix_ParentSelector.txt_ViewScope_ItemsAndFolders,
            RunTime.CysaRix_ParentSelector.txt_ViewScope_ItemsAndFoldersRecursive,
            RunTime.CysaRix_ParentSelector.txt_ViewScope_ItemsOnly,
            RunTime.CysaRix_ParentSelector.txt_ViewScope_ItemsOnlyRecursive,
            RunTime.CysaRix_ParentSelector.txt_ViewScope_FoldersOnly,
            RunTime.CysaRix_ParentSelector.txt_ViewScope_FoldersOnlyRecursive
        };

        /// <summary>
        /// Read-only comes first and edit second, and the pair is exposed through
        /// STRINGS_DatabaseModes for the radio list returned by DatabaseModeControl.
        /// </summary>
        private string[] strings_DatabaseModes = new[] {
            RunTime.CysaRix_ParentSelector.txt_DatabaseViewMode_ReadOnly,
            RunTime.CysaRix_ParentSelector.txt_DatabaseViewMode_Edit
        };

        /// <summary>
        /// A null fieldLookup means a new column is being created, and each branch below falls back
        /// to defaults in that case.
        /// </summary>
        protected override void InitializeWithField(CommonLookupField fieldLookup)
        {
            base.InitializeWithField(fieldLookup);

            TryCatch.Run(delegate
            {
                // Seeding runs only on the first request, so values the user changed and posted
                // back are not overwritten.
                if (!IsPostBack)
                {
                    // The cast assumes an existing field is a ParentSelectorField.
                    CheckHierarchicalIntegrity.Checked = fieldLookup == null ? true : ((ParentSelectorField)fieldLookup).ValidateHierarchicalIntegrity;

                    SetTargetColumn(fieldLookup);

                    SetTargetListView(fieldLookup);
                }

                // Unlike the seeding above, this runs on every request: with no list to filter or
                // pick from, both options are unchecked and locked.
                if (GetList(fieldLookup) == null)
                {
                    CheckUseFilterByView.Checked = false;
                    CheckUseFilterByView.Enabled = false;
                    CheckUsePickerDialog.Checked = false;
                    CheckUsePickerDialog.Enabled = false;
                }
                else
                {
                    CheckUseFilterByView.Enabled = true;
                    CheckUsePickerDialog.Enabled = true;
                }

                // Reads the base LookupField property, not the fieldLookup parameter, and uses 0
                // when it is null.
                int currentSubFolderFilter = LookupField == null ? 0 : LookupField.SubFolderFilter;

                // Passes the list from the current context, which can differ from the list GetList
                // returns for an existing field.
                base.InitializeDocumentFilteringSection(SPContext.Current.List, currentSubFolderFilter);
            });
        }

        /// <summary>
        /// The base save runs first, and the list reference and integrity flag are then written on
        /// top of it.
        /// </summary>
        protected override void OnSaveChange(CommonLookupField fieldLookup, bool isNewField)
        {
            base.OnSaveChange(fieldLookup, isNewField);

            TryCatch.Run(delegate
            {
                if (fieldLookup != null)
                {
                    // The "B" format gives the braced GUID form, such as
                    // {0f8fad5b-d9cb-469f-a165-70867728950e}; the literal "Self" is used when
                    // there is no parent list.
                    String strListId = fieldLookup.ParentList == null ? "Self" : fieldLookup.ParentList.ID.ToString("B");
                    // A new field takes the value through LookupList, while an existing field has
                    // the "List" schema attribute written through Helper instead.
                    if (isNewField)
                    {
                        ((SPFieldLookup)fieldLookup).LookupList = strListId;
                    }
                    else
                    {
                        fieldLookup.Helper.SetFieldAttributeValue("List", strListId);
                    }

                    // Example: integrity checked and multi-value checked gives false, and
                    // integrity checked with multi-value unchecked gives true; the result is boxed
                    // to match SetPropertyValue.
                    object hierarchicalIntegruty = CheckHierarchicalIntegrity.Checked && !CheckAllowMultiValue.Checked;
                    fieldLookup.Helper.SetPropertyValue("ValidateHierarchicalIntegrity", hierarchicalIntegruty, isNewField);
                }
            });
        }

        /// <summary>
        /// Only captions and tooltips are set here; loading values is left to InitializeWithField.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            TryCatch.Run(delegate
            {
                // Captions are assigned only when the page is not a postback.
                if (!IsPostBack)
                {
                    ifsLookupColumnSettings.Title = RunTime.CysaRix_ParentSelector.txt_LookupColumnSettings;
                    ifcDisplayColumn.LabelText = RunTime.CysaRix_ParentSelector.txt_DisplayColumn;
                    ifsLookupColumnSettings.Description = RunTime.CysaRix_ParentSelector.txt_PropertiesGroupDescription;
                    CheckUsePickerDialog.Text = RunTime.CysaRix_ParentSelector.txt_UsePickerDialog;
                    CheckUsePickerDialog.ToolTip = RunTime.CysaRix_ParentSelector.txt_UsePickerDialog;

                    lbAvailableListColumns.Text = RunTime.CysaRix_ParentSelector.txt_AvailableListColumns;
                    lbShowInPickerDialog.Text = RunTime.CysaRix_ParentSelector.txt_ShowInPickerDialog;

                    CheckUseFilterByView.Text = RunTime.CysaRix_ParentSelector.txt_UseFilterByListView;
                    CheckUseFilterByView.ToolTip = RunTime.CysaRix_ParentSelector.txt_UseFilterByListView;

                    ButtonUp.InnerText = RunTime.CysaRix_ParentSelector.txt_Up;
                    ButtonDown.InnerText = RunTime.CysaRix_ParentSelector.txt_Down;

                    CheckHierarchicalIntegrity.Text = RunTime.CysaRix_ParentSelector.txt_ValidateHierarchicalIntegrity;

                    CheckUseFilterByFolders.Text = RunTime.CysaRix_ParentSelector.txt_FilterBySubFolder;
                    LiteralItemsType.Text = RunTime.CysaRix_ParentSelector.txt_ViewScope;

                    ifsCompatibilityMode.Title = RunTime.CysaRix_ParentSelector.txt_CompatibilityMode;
                    LiteralCompatibilityModeDescription.Text = RunTime.CysaRix_ParentSelector.txt_CompatibilityMode_desc;
                    FormDatabaseMode.LabelText = RunTime.CysaRix_ParentSelector.txt_DatabaseViewMode;
                    ifcDefaultValue.LabelText = RunTime.CysaRix_ParentSelector.txt_DefaultValue;
                }
            });
        }

        /// <summary>
        /// Passes the current web and list IDs as strings, and does nothing when there is no
        /// context or web.
        /// </summary>
        protected override void FillFieldsPicker()
        {
            TryCatch.Run(delegate
            {
                if (SPContext.Current != null && SPContext.Current.Web != null)
                {
                    // The IDs come from the current context, not from the field being edited.
                    base.FillFieldsPicker(SPContext.Current.Web.ID.ToString(), SPContext.Current.ListId.ToString());
                }
            });
        }

        /// <summary>
        /// Loaded by relative file name, so the .ascx must be reachable from this control's
        /// location.
        /// </summary>
        protected override CommonLookupRelationshipsEditor LoadLookupRelationshipsEditor()
        {
            return (CommonLookupRelationshipsEditor)this.LoadControl("ParentSelectorRelationshipsEditor.ascx");
        }

        /// <summary>
        /// base.Render is passed as a callback, so whether the base markup is written is decided by
        /// LicenseUtility with this product's info.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            LicenseUtility.Render(ParentSelectorField.GetProductInfo(), base.Render, writer, this);
        }

        /// <summary>
        /// Supplies the nested helper so conversion checks use this column type's rules and
        /// resource strings.
        /// </summary>
        protected override CommonLookupFieldEditor.CommonLookupConvertFieldHelper CreateLookupConverterFieldHelper(CommonLookupField field, SPList list)
        {
            return new ParentSelectorConvertFieldHelper(field, list);
        }

        /// <summary>
        /// Decides which existing lookup columns may be converted to or from this column type and
        /// provides the texts for the conversion UI.
        /// </summary>
        private class ParentSelectorConvertFieldHelper : CommonLookupFieldEditor.CommonLookupConvertFieldHelper
        {
            public ParentSelectorConvertFieldHelper(CommonLookupField field, SPList list) : base(field, list) { }

            /// <summary>
            /// Example: a lookup in the same web whose LookupList is "Self" or equals List's braced
            /// ID passes; the same lookup pointing at another list, another web or a non-lookup
            /// field returns false.
            /// </summary>
            protected override bool CanFieldBeConvertedToCysaRixColumn(SPField field)
            {
                bool result = false;
                // The base rules must pass first, and each later check only narrows the result
                // further.
                if (base.CanFieldBeConvertedToCysaRixColumn(field))
                {
                    if (List != null)
                    {
                        SPFieldLookup fieldLookup = field as SPFieldLookup;
                        if (fieldLookup != null)
                        {
                            // The lookup's web must be the same web that holds List.
                            if (List.ParentWeb.ID.Equals(fieldLookup.LookupWebId))
                            {
                                var lookupList = fieldLookup.LookupList;
                                if (!string.IsNullOrEmpty(lookupList))
                                {
                                    // Compared ignoring case, so a braced GUID in upper-case hex
                                    // still matches List.ID.ToString("B").
                                    if (lookupList.Equals("Self", StringComparison.InvariantCultureIgnoreCase) || lookupList.Equals(List.ID.ToString("B"), StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        result = true;
                                    }
                                }
                            }
                        }
                    }
                }

                return result;
            }

            /// <summary>
            /// These type names are what the base helper gets for the single-value and multi-value
            /// variants.
            /// </summary>
            protected override string LookupFieldTypeName { get { return "CysaRix.ParentSelector"; } }
            protected override string LookupMultiFieldTypeName { get { return "CysaRix.ParentSelectorMulti"; } }

            /// <summary>
            /// Texts for converting to this column type.
            /// </summary>
            protected override string ConvertTo_FormSectionTitle { get { return RunTime.CysaRix_ParentSelector.ConvertTo_FormSectionTitle; } }
            protected override string ConvertTo_FormSectionDescription { get { return RunTime.CysaRix_ParentSelector.ConvertTo_FormSectionDescription; } }
            protected override string ConvertTo_FormControlTitle { get { return RunTime.CysaRix_ParentSelector.ConvertTo_FormControlTitle; } }
            protected override string ConvertTo_ButtonText { get { return RunTime.CysaRix_ParentSelector.ConvertTo_ButtonText; } }
            protected override string ConvertTo_ConfirmMessage { get { return RunTime.CysaRix_ParentSelector.ConvertTo_ConfirmMessage; } }

            /// <summary>
            /// Texts for converting from this column type.
            /// </summary>
            protected override string ConvertFrom_FormSectionTitle { get { return RunTime.CysaRix_ParentSelector.ConvertFrom_FormSectionTitle; } }
            protected override string ConvertFrom_FormSectionDescription { get { return RunTime.CysaRix_ParentSelector.ConvertFrom_FormSectionDescription; } }
            protected override string ConvertFrom_FormControlTitle { get { return RunTime.CysaRix_ParentSelector.ConvertFrom_FormControlTitle; } }
            protected override string ConvertFrom_ButtonText { get { return RunTime.CysaRix_ParentSelector.ConvertFrom_ButtonText; } }
            protected override string ConvertFrom_ConfirmMessage { get { return RunTime.CysaRix_ParentSelector.ConvertFrom_ConfirmMessage; } }

            protected override string Convert_ListColumns_SelectColumn { get { return RunTime.CysaRix_ParentSelector.Convert_ListColumns_SelectColumn; } }
        }

        #endregion Overrides

        #region IAspFieldEditorControlImplementation Members

        /// <summary>
        /// For a null field (a new column) this returns the context list, or null outside a
        /// context; otherwise it returns the field's own ParentList, which can also be null.
        /// </summary>
        private SPList GetList(SPField field)
        {
            SPList list = null;

            if (field == null)
            {
                if (SPContext.Current != null)
                {
                    list = SPContext.Current.List;
                }
            }
            else
            {
                list = field.ParentList;
            }

            return list;
        }

        /// <summary>
        /// A new field gets an empty view filter; the base overload does the actual view setup.
        /// </summary>
        private void SetTargetListView(CommonLookupField fieldLookup)
        {
            SPList lookupList = GetList(fieldLookup);

            // Pass the field's saved ListViewFilter, or an empty string for a new field.
            SetTargetListView(lookupList, fieldLookup == null ? "" : fieldLookup.ListViewFilter);
        }

        /// <summary>
        /// Picks the field collection to offer: the list's fields, else the current content type's
        /// fields, else none, in which case the saved column name is shown read-only.
        /// </summary>
        private void SetTargetColumn(CommonLookupField fieldLookup)
        {
            SPList lookupList = GetList(fieldLookup);

            SPFieldCollection lookupListFields = null;
            bool aspContentField = false;

            if (lookupList == null)
            {
                //if the list isn't set then check for a content type
                if (CurrentContentType != null)
                {
                    //this shows there is a content type set so the field
                    //we need to access is going to be 
                    //content type field
                    lookupListFields = CurrentContentType.Fields;
                    // Tells the base overload that these fields come from a content type, not from
                    // a list.
                    aspContentField = true;
                }
                else
                {
                    //there is no current content type or list
                    //therefore they must already be set for
                    //this column so hide the drop down to change it
                    //and display the static label in its place
                    DropDownField.Visible = false;
                    // For a new field with no list or content type, the label shows an empty
                    // string.
                    LabelField.Visible = true;
                    LabelField.Text = fieldLookup == null ? "" : fieldLookup.LookupField;
                }
            }
            else
            {
                lookupListFields = lookupList.Fields;
            }

            // lookupListFields is still null in the label-only case, and it is passed to the base
            // overload as null.
            SetTargetColumn(lookupListFields, fieldLookup == null ? "" : fieldLookup.LookupField, aspContentField);
        }

        #endregion IAspFieldEditorControlImplementation Members

        /// <summary>
        /// These overrides only return the markup controls declared above, so the base editor can
        /// work on them without knowing their names.
        /// </summary>
        protected override CheckBox CheckUseFilterByViewControl
        {
            get { return CheckUseFilterByView; }
        }

        protected override DropDownList DropDownViewControl
        {
            get { return DropDownView; }
        }

        protected override CheckBox CheckUsePickerDialogControl
        {
            get { return CheckUsePickerDialog; }
        }

        protected override GroupedItemPicker PickerShowFieldsPickerControl
        {
            get { return PickerShowFieldsPicker; }
        }

        protected override CheckBox CheckAllowMultiValueControl
        {
            get { return CheckAllowMultiValue; }
        }

        protected override DropDownList DropDownFieldControl
        {
            get { return DropDownField; }
        }

        protected override CheckBox UnlimitedLengthInDocLibControl
        {
            get { return cbxUnlimitedLengthInDocLib; }
        }

        protected override HtmlGenericControl SpanDocLibWarningControl
        {
            get { return SpanDocLibWarning; }
        }

        protected override HtmlGenericControl SpanLengthWarningControl
        {
            get { return SpanLengthWarning; }
        }

        protected override HtmlControl CellListViewFilterControl
        {
            get { return CellListViewFilter; }
        }

        protected override HtmlControl PickerDialogAreaControl
        {
            get { return PickerDialogArea; }
        }

        protected override Label AvailableListColumnsControl
        {
            get { return lbAvailableListColumns; }
        }

        protected override Label ShowInPickerDialogControl
        {
            get { return lbShowInPickerDialog; }
        }

        protected override HtmlButton ButtonUpControl
        {
            get { return ButtonUp; }

        }

        protected override HtmlButton ButtonDownControl
        {
            get { return ButtonDown; }
        }

        protected override HtmlButton AddButtonControl
        {
            get { return AddButton; }
        }

        protected override HtmlButton RemoveButtonControl
        {
            get { return RemoveButton; }
        }

        protected override SPHtmlSelect SelectResultControl
        {
            get { return SelectResult; }
        }

        protected override SPHtmlSelect SelectCandidateControl
        {
            get { return SelectCandidate; }
        }

        protected override System.Web.UI.WebControls.CheckBoxList CheckListDependentLookupFieldsControl
        {
            get { return CbxlDependentLookupFields; }
        }

        protected override InputFormControl FormLabelDependentLookupFieldsControl
        {
            get { return ifcLabelDependentLookupFields; }
        }

        protected override InputFormControl FormFilterBySubFolderControl
        {
            get { return FormFilterBySubFolder; }
        }

        protected override CheckBox CheckUseFilterByFoldersControl
        {
            get { return CheckUseFilterByFolders; }
        }

        protected override DropDownList DropDownFoldersControl
        {
            get { return DropDownFolders; }
        }

        protected override InputFormControl FormDocumentItemTypesControl
        {
            get { return FormDocumentItemTypes; }
        }

        protected override System.Web.UI.WebControls.Literal LiteralItemsTypeControl
        {
            get { return LiteralItemsType; }
        }

        protected override System.Web.UI.WebControls.RadioButtonList DocumentRadioItemTypesControl
        {
            get { return DocumentRadioItemTypes; }
        }

        protected override System.Web.UI.HtmlControls.HtmlControl CellSubFoldersFilterControl
        {
            get { return CellSubFoldersFilter; }
        }

        /// <summary>
        /// Returns the instance array rather than a copy, so the base editor works on the same six
        /// entries.
        /// </summary>
        protected override string[] STRINGS_DocumentViewModes
        {
            get { return strings_DocumentViewModes; }
        }

        protected override System.Web.UI.WebControls.RadioButtonList DatabaseModeControl
        {
            get { return listDatabaseMode; }
        }

        /// <summary>
        /// Same pattern as STRINGS_DocumentViewModes, with the two database mode labels.
        /// </summary>
        protected override string[] STRINGS_DatabaseModes
        {
            get { return strings_DatabaseModes; }
        }

        /// <summary>
        /// Default value box used by the base editor, labelled in CreateChildControls through
        /// ifcDefaultValue.
        /// </summary>
        protected override System.Web.UI.WebControls.TextBox TextDefaultValueControl
        {
            get { return TextDefaultValue; }
        }
    }
}
