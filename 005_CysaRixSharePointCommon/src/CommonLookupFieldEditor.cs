/*
 * Backs a lookup column's settings page in SharePoint: derived editors supply the concrete
 * controls, texts and picker filling through abstract members, and this class moves values between
 * those controls and the field. On first load it copies the field's saved settings into the
 * controls and wires client script for the picker dialog, and on save it writes control values
 * back through field properties. It also maintains dependent lookup columns, which are extra
 * read-only lookups tied to the primary field by PrimaryFieldId: deselected ones are deleted, kept
 * ones are updated and new ones are created. For a brand-new field the selection is serialized
 * into a property so that CreateDependentLookupsOnFieldAdded can build the columns later. The page
 * lifecycle sets the order: OnInit loads the relationships editor, InitializeWithField fills the
 * controls, OnPreRender sets visibility and Render prefixes script handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;

namespace CysaRix.SharePoint.Common
{
    public abstract class CommonLookupFieldEditor : UserControl, IFieldEditor
    {
        /// <summary>
        /// Guards CurrentContentType so that Utility.GetCurrentContentType runs at most once per
        /// control instance, even when it returns null.
        /// </summary>
        private bool _contentTypeFetched;
        /// <summary>
        /// Cached result of the content type lookup; null is a valid cached value.
        /// </summary>
        private SPContentType _contentType;
        /// <summary>
        /// Set only by ClearPickerSelectedItems; when true, FillFieldsPicker registers a startup
        /// script that empties the picker's client-side value.
        /// </summary>
        private bool _clearPickerSelectedItems;
        /// <summary>
        /// Starts true, and being private it is never set false anywhere, so FillFieldsPicker
        /// re-adds the selection held in ViewState each time it runs with a web and a list.
        /// </summary>
        private bool _setInitialPickerSelectedItems = true;

        /// <summary>
        /// Converts an existing SharePoint lookup column into this library's lookup type; derived
        /// editors supply the single- and multi-value type names, and the choice between them
        /// follows the source field's AllowMultipleValues.
        /// </summary>
        public abstract class CommonLookupConvertFieldHelper : ConvertFieldHelper
        {
            protected abstract string LookupFieldTypeName
            {
                get;
            }

            protected abstract string LookupMultiFieldTypeName
            {
                get;
            }

            public CommonLookupConvertFieldHelper(CommonLookupField field, SPList list)
                : base(field, list)
            {
            }

            /// <summary>
            /// Multi-value lookups map to LookupMultiFieldTypeName and single-value ones to
            /// LookupFieldTypeName; a field that is not an SPFieldLookup gets an empty string.
            /// </summary>
            protected override string GetNewFieldCysaRixType(Microsoft.SharePoint.SPField field)
            {
                string type = "";

                SPFieldLookup fieldLookup = field as SPFieldLookup;
                if (null != fieldLookup)
                {
                    type = (fieldLookup.AllowMultipleValues) ? LookupMultiFieldTypeName : LookupFieldTypeName;
                }
                return type;
            }

            /// <summary>
            /// Same choice as above but yields the built-in names "LookupMulti" or "Lookup"; any
            /// non-lookup field gets an empty string.
            /// </summary>
            protected override string GetNewFieldCustomType(Microsoft.SharePoint.SPField field)
            {
                string type = "";

                SPFieldLookup fieldLookup = field as SPFieldLookup;
                if (null != fieldLookup)
                {
                    type = (fieldLookup.AllowMultipleValues) ? "LookupMulti" : "Lookup";
                }
                return type;
            }

            internal protected override bool CanFieldBeConvertedToCysaRixColumn(Microsoft.SharePoint.SPField field)
            {
                // SPFieldUser derives from SPFieldLookup, so person columns pass the lookup test
                // and must be excluded explicitly; the base class check must also pass.
                bool retVal = base.CanFieldBeConvertedToCysaRixColumn(field) && ((field is SPFieldLookup) && !(field is SPFieldUser));
                return retVal;
            }
        }

        /// <summary>
        /// Created in OnInit by LoadLookupRelationshipsEditor and added to Controls in
        /// InitializeWithField; initialization and saving both call into it.
        /// </summary>
        protected CommonLookupRelationshipsEditor LookupRelationshipsEditor;
        /// <summary>
        /// The column being edited; it stays null while a new column is being created, which the
        /// load code treats as the new-field case.
        /// </summary>
        protected CommonLookupField LookupField;

        #region Styles for editor

        /// <summary>
        /// These accessors let each derived editor's markup supply the concrete controls; most are
        /// dereferenced here without a null check, while the virtual ones further down may return
        /// null and are checked before use.
        /// </summary>
        protected abstract CheckBox CheckUseFilterByViewControl
        {
            get;
        }
        protected abstract DropDownList DropDownViewControl
        {
            get;
        }
        protected abstract CheckBox CheckUsePickerDialogControl
        {
            get;
        }
        protected abstract GroupedItemPicker PickerShowFieldsPickerControl
        {
            get;
        }
        protected abstract CheckBox CheckAllowMultiValueControl
        {
            get;
        }
        protected abstract DropDownList DropDownFieldControl
        {
            get;
        }
        protected abstract CheckBox UnlimitedLengthInDocLibControl
        {
            get;
        }
        protected abstract HtmlGenericControl SpanDocLibWarningControl
        {
            get;
        }
        protected abstract HtmlGenericControl SpanLengthWarningControl
        {
            get;
        }
        protected abstract HtmlControl CellListViewFilterControl
        {
            get;
        }
        protected abstract HtmlControl PickerDialogAreaControl
        {
            get;
        }
        protected abstract Label AvailableListColumnsControl
        {
            get;
        }
        protected abstract Label ShowInPickerDialogControl
        {
            get;
        }
        protected abstract HtmlButton ButtonUpControl
        {
            get;
        }
        protected abstract HtmlButton ButtonDownControl
        {
            get;
        }
        protected abstract HtmlButton AddButtonControl
        {
            get;
        }
        protected abstract HtmlButton RemoveButtonControl
        {
            get;
        }
        protected abstract SPHtmlSelect SelectResultControl
        {
            get;
        }
        protected abstract SPHtmlSelect SelectCandidateControl
        {
            get;
        }

        /// <summary>
        /// Supplies the helper that InitializeWithField wraps in a ConvertFieldFormSection on every
        /// request.
        /// </summary>
        protected abstract CommonLookupConvertFieldHelper CreateLookupConverterFieldHelper(CommonLookupField field, SPList list);

        // dependent columns
        protected abstract CheckBoxList CheckListDependentLookupFieldsControl
        {
            get;
        }

        /// <summary>
        /// Its visibility and label text are set in IFieldEditor.InitializeWithField.
        /// </summary>
        protected abstract InputFormControl FormLabelDependentLookupFieldsControl
        {
            get;
        }

        // subfolder filters
        protected abstract InputFormControl FormFilterBySubFolderControl
        {
            get;
        }

        protected abstract CheckBox CheckUseFilterByFoldersControl
        {
            get;
        }

        protected abstract DropDownList DropDownFoldersControl
        {
            get;
        }

        protected abstract InputFormControl FormDocumentItemTypesControl
        {
            get;
        }

        protected abstract Literal LiteralItemsTypeControl
        {
            get;
        }

        protected abstract RadioButtonList DocumentRadioItemTypesControl
        {
            get;
        }

        protected abstract HtmlControl CellSubFoldersFilterControl
        {
            get;
        }

        #endregion

        #region STRING_xx

        /// <summary>
        /// Each text's array index becomes its item value, and that index must equal the
        /// LookupDocumentViewMode value: the saved mode is cast to int to preselect and the
        /// selected value is parsed back on save, so selecting the third text saves
        /// (LookupDocumentViewMode)2.
        /// </summary>
        protected abstract string[] STRINGS_DocumentViewModes
        {
            get;
        }

        /// <summary>
        /// Same index-equals-enum-value rule as above, here for DatabaseMode.
        /// </summary>
        protected abstract string[] STRINGS_DatabaseModes
        {
            get;
        }

        // database TAB
        protected abstract RadioButtonList DatabaseModeControl
        {
            get;
        }

        protected abstract TextBox TextDefaultValueControl
        {
            get;
        }

        /// <summary>
        /// The row-limit label and text box are optional; when null the picker row limit is neither
        /// loaded, shown nor saved.
        /// </summary>
        protected virtual Label LabelRowLimitControl
        {
            get { return null; }
        }

        protected virtual TextBox TextRowLimitControl
        {
            get { return null; }
        }

        #endregion

        /// <summary>
        /// Called from OnPreRender only while the picker dialog is supported and its checkbox is
        /// checked.
        /// </summary>
        protected abstract void FillFieldsPicker();

        /// <summary>
        /// Called once from OnInit; the result is kept in LookupRelationshipsEditor.
        /// </summary>
        protected abstract CommonLookupRelationshipsEditor LoadLookupRelationshipsEditor();

        /// <summary>
        /// Optional; when null the item-editing choice is neither offered on load nor saved.
        /// </summary>
        protected virtual RadioButtonList ItemsEditingControl
        {
            get { return null; }
        }

        /// <summary>
        /// Text of the item with value "0" in ItemsEditingControl.
        /// </summary>
        protected virtual string STRING_AllowItemEditing_None
        {
            get { return ""; }
        }

        /// <summary>
        /// Text of the item with value "1" in ItemsEditingControl.
        /// </summary>
        protected virtual string STRING_AllowItemEditing_Custom
        {
            get { return ""; }
        }

        /// <summary>
        /// When false, the picker checkbox, the picker controls, their visibility handling and all
        /// the picker client script are skipped on load, save, pre-render and render.
        /// </summary>
        protected virtual bool SupporPickerDialog
        {
            get { return true; }
        }

        /// <summary>
        /// Exposed to SharePoint through the explicit IFieldEditor.DisplayAsNewSection.
        /// </summary>
        protected virtual bool DisplayAsNewSection
        {
            get { return false; }
        }

        #region Lookup specific functions

        /// <summary>
        /// The web-change flag is the only trigger for recomputing IsHidden: the editor is hidden
        /// when a lookup web ID is given and differs from the current web, and a non-empty value
        /// that is not a GUID makes new Guid throw. The list-change flag is passed on, together
        /// with the multi-value checkbox's client ID.
        /// </summary>
        protected virtual void InitializeRelationshipsEditorWithField(bool bTargetListChanged, bool bTargetWebChanged)
        {
            TryCatch.Run(delegate
            {
                if (bTargetWebChanged)
                {
                    String lookupWebID = GetCurrentLookupWebID();

                    SPWeb current = SPContext.Current.Web;
                    LookupRelationshipsEditor.IsHidden = !String.IsNullOrEmpty(lookupWebID) && !current.ID.Equals(new Guid(lookupWebID));
                }

                LookupRelationshipsEditor.InitializeWithField(
                    LookupField, CheckAllowMultiValueControl.ClientID, bTargetListChanged);
            });
        }

        /// <summary>
        /// Runs on every request, not just the first: the relationships editor and the conversion
        /// section are added to Controls each time so they exist on postbacks too. Only on first
        /// load are the field's saved settings copied into the controls, with defaults used for a
        /// new column.
        /// </summary>
        protected virtual void InitializeWithField(CommonLookupField fieldLookup)
        {
            TryCatch.Run(delegate
            {
                LookupField = fieldLookup;

                // Builds the declared child controls before the dynamic ones are appended after
                // them.
                EnsureChildControls();
                Controls.Add(LookupRelationshipsEditor);

                SPList currentList = SPContext.Current.List;

                ConvertFieldHelper convertHelper
                    = CreateLookupConverterFieldHelper(fieldLookup, currentList);
                ConvertFieldFormSection convert
                    = new ConvertFieldFormSection(convertHelper);
                Controls.Add(convert);
            
                if (!IsPostBack)
                {
                    // The caller casts with as, so any field that is not a CommonLookupField also
                    // takes the new-column path.
                    bool bNewField = (null == fieldLookup);

                    if (!bNewField)
                    {
                        // Kept in ViewState so FillFieldsPicker can preselect these fields on
                        // later requests.
                        ShowFieldsInPicker = fieldLookup.PickerShowFields;

                        CheckAllowMultiValueControl.Checked = fieldLookup.AllowMultipleValues;

                        CheckUseFilterByViewControl.Checked = fieldLookup.UseFilterByListView;

                        // document picker mode
                        if (SupporPickerDialog)
                        {
                            CheckUsePickerDialogControl.Checked = fieldLookup.UsePickerDialog;
                        }

                        if (TextRowLimitControl != null)
                        {
                            TextRowLimitControl.Text = fieldLookup.PickerRowLimit;
                        }
                    }

                    // AllowMultipleValues click event
                    {
                        // The warnings and the unlimited-length checkbox apply to the list hosting
                        // the column, not the target list; they are shown only when that list is a
                        // document library and hidden when there is no context or list.
                        bool inDocumentLibrary = (SPContext.Current != null && SPContext.Current.List != null && SPContext.Current.List.BaseType == SPBaseType.DocumentLibrary);

                        SpanDocLibWarningControl.Visible = inDocumentLibrary;
                        SpanLengthWarningControl.Visible = inDocumentLibrary;
                        UnlimitedLengthInDocLibControl.Visible = inDocumentLibrary;
                    }

                    // Document Picker Dialog - controls
                    if (SupporPickerDialog)
                    {
                        // Produces an inline handler such as
                        // CrossSiteLookup_Up('sel','up','down',pick_m);return false; where the
                        // last argument is the picker's client ID plus "_m" used as a bare script
                        // name; returning false stops the button from posting back. The function
                        // itself comes from the lookupeditor.js resource registered in
                        // OnPreRender.
                        ButtonUpControl.Attributes["onclick"] =
                            String.Format("{0}('{1}','{2}','{3}',{4}_m);return false;",
                                "CrossSiteLookup_Up", SelectResultControl.ClientID, ButtonUpControl.ClientID, ButtonDownControl.ClientID,
                                PickerShowFieldsPickerControl.ClientID);

                        // Same handler shape as the Up button, calling CrossSiteLookup_Down.
                        ButtonDownControl.Attributes["onclick"] =
                            String.Format("{0}('{1}','{2}','{3}',{4}_m);return false;",
                                "CrossSiteLookup_Down", SelectResultControl.ClientID, ButtonUpControl.ClientID, ButtonDownControl.ClientID,
                                PickerShowFieldsPickerControl.ClientID);
                    }

                    // A new column starts with subfolder filtering unchecked.
                    CheckUseFilterByFoldersControl.Checked = (!bNewField) && fieldLookup.UseFilterBySubFolder;

                    // A new column starts from CommonLookupField.DEFAULT_DOCUMENTVIEWMODE and
                    // DatabaseMode.ReadOnly.
                    LookupDocumentViewMode value = bNewField ? CommonLookupField.DEFAULT_DOCUMENTVIEWMODE : fieldLookup.DocumentViewMode;
                    DatabaseMode dbModeValue = bNewField ? DatabaseMode.ReadOnly : fieldLookup.DatabaseMode;

                    List<ListItem> typeItems = new List<ListItem>();
                    for (int i = 0; i < STRINGS_DocumentViewModes.Length; i++)
                    {
                        ListItem liAll = new ListItem();
                        liAll.Text = STRINGS_DocumentViewModes[i];
                        liAll.Value = i.ToString();
                        typeItems.Add(liAll);
                    }
                    // Unsorted so the items keep their index order; the item whose value equals
                    // the mode's integer is selected, or the first item if none matches.
                    AddItemToDropDown(DocumentRadioItemTypesControl, typeItems, ((int)value).ToString(), false);

                    List<ListItem> typeItemsDB = new List<ListItem>();
                    for (int i = 0; i < STRINGS_DatabaseModes.Length; i++)
                    {
                        ListItem liAll = new ListItem();
                        liAll.Text = STRINGS_DatabaseModes[i];
                        liAll.Value = i.ToString();
                        typeItemsDB.Add(liAll);
                    }
                    AddItemToDropDown(DatabaseModeControl, typeItemsDB, ((int)dbModeValue).ToString(), false);

                    // A new column starts with item editing off, which selects the "0" item.
                    bool editValue = !bNewField && fieldLookup.LookupEditItem;

                    if (null != ItemsEditingControl)
                    {
                        List<ListItem> typeItemsItemsEditing = new List<ListItem>();
                        typeItemsItemsEditing.Add(new ListItem(STRING_AllowItemEditing_None, "0"));
                        typeItemsItemsEditing.Add(new ListItem(STRING_AllowItemEditing_Custom, "1"));
                        AddItemToDropDown(ItemsEditingControl, typeItemsItemsEditing, editValue ? "1" : "0", false);
                    }

                    // LookupField was just set to fieldLookup, so this only skips the new-column
                    // case.
                    if (null != LookupField)
                    {
                        TextDefaultValueControl.Text = LookupField.DefaultValue;
                    }
                }

                // Runs on postbacks too, with both change flags false, so the editor's hidden
                // state is left as it is.
                InitializeRelationshipsEditorWithField(false, false);
            });
        }

        /// <summary>
        /// Values stored in the field's property bag go through Helper.SetPropertyValue with
        /// isNewField, while lookup column, multi-value, length, count and default value are set
        /// directly on the field. Dependent lookups are updated here only for existing columns; for
        /// new ones IFieldEditor.OnSaveChange stores the selection instead.
        /// </summary>
        protected virtual void OnSaveChange(CommonLookupField fieldLookup, bool isNewField)
        {
            TryCatch.Run(delegate
            {
                // view
                {
                    // The view ID is stored only when filtering is checked and a view is selected,
                    // otherwise an empty string; the on/off flag is saved separately as the raw
                    // checkbox state.
                    String filterViewID = (CheckUseFilterByViewControl.Checked && (null != DropDownViewControl.SelectedItem)) ? DropDownViewControl.SelectedValue : "";
                    fieldLookup.Helper.SetPropertyValue(
                        CommonLookupField.PROPERTY_FILTER_LISTVIEW, filterViewID, isNewField);

                    fieldLookup.Helper.SetPropertyValue(
                        CommonLookupField.PROPERTY_FILTER_USEBYLISTVIEW, CheckUseFilterByViewControl.Checked, isNewField);
                }

                // picker mode
                if (SupporPickerDialog)
                {
                    fieldLookup.Helper.SetPropertyValue(
                        CommonLookupField.PROPERTY_PICKER_USEPICKERDIALOG, CheckUsePickerDialogControl.Checked, isNewField);

                    // Field names are serialized only when the dialog is used; if SelectedIds is
                    // not a List<String>, the as cast passes null on.
                    String sF = (CheckUsePickerDialogControl.Checked) ? CommonLookupField.SerializeFieldNames(PickerShowFieldsPickerControl.SelectedIds as List<String>) : "";
                    fieldLookup.Helper.SetPropertyValue(CommonLookupField.PROPERTY_PICKER_SHOWFIELDS, sF, isNewField);
                }

                // displaying
                fieldLookup.LookupField = DropDownFieldControl.SelectedValue;

                // Reads the CountRelated value the field holds before the next lines overwrite it,
                // so a field that was count-related is saved as single-valued whatever the
                // checkbox says.
                bool bAllowMultipleValues = !fieldLookup.CountRelated && CheckAllowMultiValueControl.Checked;
                bool unlimitedLengthInDocumentLibrary = UnlimitedLengthInDocLibControl.Checked;

                fieldLookup.UnlimitedLengthInDocumentLibrary = unlimitedLengthInDocumentLibrary;
                // IsCountRelated returns false for every input, so this always stores false.
                fieldLookup.CountRelated = IsCountRelated(fieldLookup.LookupField, fieldLookup.LookupList);
                fieldLookup.AllowMultipleValues = bAllowMultipleValues;

                // The default value is saved trimmed; an all-space entry becomes empty.
                fieldLookup.DefaultValue = TextDefaultValueControl.Text.Trim();

                // The relationships editor saves its own settings after the display settings above
                // are in place.
                LookupRelationshipsEditor.OnSaveChange(fieldLookup);

                // Now save Depdendent Lookup Columns - Update exisiting or create new.
                if (!isNewField)
                    UpdateDependentLookups(fieldLookup, bAllowMultipleValues, unlimitedLengthInDocumentLibrary);

                // subfolder filtering
                {
                    bool filterBySubFolder = false;
                    int subFolderValue = 0;
                    // The subfolder filter counts only when its section is visible, which
                    // InitializeDocumentFilteringSection allows only for document-library targets,
                    // and a folder is chosen; otherwise 0 and false are saved. Values are folder
                    // item IDs, so "12" is stored as 12.
                    if (FormFilterBySubFolderControl.Visible && CheckUseFilterByFoldersControl.Checked)
                    {
                        String folderValue = DropDownFoldersControl.SelectedValue;
                        if (!String.IsNullOrEmpty(folderValue))
                        {
                            filterBySubFolder = true;
                            subFolderValue = Int32.Parse(folderValue);
                        }
                    }

                    fieldLookup.Helper.SetPropertyValue(
                        CommonLookupField.PROPERTY_FILTER_SUBFOLDER, subFolderValue, isNewField);
                    fieldLookup.Helper.SetPropertyValue(
                        CommonLookupField.PROPERTY_FILTER_USEBYSUBFOLDER, filterBySubFolder, isNewField);
                }

                // document item type
                if (FormDocumentItemTypesControl.Visible)
                {
                    // Saved only when the section is visible; AddItemToDropDown selects the first
                    // item whenever items exist, so a value is present to parse unless
                    // STRINGS_DocumentViewModes is empty.
                    LookupDocumentViewMode value = (LookupDocumentViewMode)Int32.Parse(DocumentRadioItemTypesControl.SelectedValue);
                    fieldLookup.Helper.SetPropertyValue(
                        CommonLookupField.PROPERTY_DOCUMENTVIEWMODE, (int)value, isNewField);
                }

                // design mode
                DatabaseMode dbValue = (DatabaseMode)Int32.Parse(DatabaseModeControl.SelectedValue);
                // The database mode is saved on every save, parsed from the selected index value.
                fieldLookup.Helper.SetPropertyValue(
                    CommonLookupField.PROPERTY_DATABASEMODE, (int)dbValue, isNewField);

                // edit item mode
                if (null != ItemsEditingControl)
                {
                    // 0 - disabled, 1 - enabled
                    bool editValue = ("1" == ItemsEditingControl.SelectedValue);

                    // Item editing is forced off when multiple values or the picker dialog are
                    // chosen, whatever the radio selection.
                    if (CheckAllowMultiValueControl.Checked || (CheckUsePickerDialogControl != null && CheckUsePickerDialogControl.Checked))
                    {
                        editValue = false;
                    }

                    fieldLookup.Helper.SetPropertyValue(
                        "LookupEditItem", editValue, isNewField);
                }

                if (TextRowLimitControl != null)
                {
                    // The row limit is stored as the typed text, without parsing.
                    fieldLookup.Helper.SetPropertyValue(
                        "PickerRowLimit", (String)TextRowLimitControl.Text, isNewField);
                }
            });
        }

        /// <summary>
        /// Depth-first walk over the folder tree: each folder that has a list item adds an entry
        /// whose text is its path from the root joined by " &gt; " and whose value is the folder
        /// item's ID; folders without an item are skipped together with their subfolders. For root
        /// &gt; A &gt; B the entries are "A" and "A &gt; B".
        /// </summary>
        private void ProcessFolders(SPFolder folder, List<ListItem> listFolders, String parentFolderPath)
        {
            SPFolderCollection folders = folder.SubFolders;
            for (int i = 0; i < folders.Count; i++)
            {
                TryCatch.RunWithoutException(delegate
                {
                    SPFolder subFolder = folders[i];
                    SPListItem folderItem = subFolder.Item;
                    if (null != folderItem)
                    {
                        String display = subFolder.Name;
                        String fullDisplay = String.IsNullOrEmpty(parentFolderPath) ? display : String.Format("{0} > {1}", parentFolderPath, display);

                        ListItem li = new ListItem();
                        li.Text = fullDisplay;
                        li.Value = folderItem.ID.ToString();

                        listFolders.Add(li);

                        ProcessFolders(subFolder, listFolders, fullDisplay);
                    }
                });
            }
        }

        /// <summary>
        /// Only non-dependent lookups delete their dependent columns; if some could not be deleted,
        /// an SPException lists their titles one per line. The null check is on the parameter but
        /// the work uses the LookupField member, and OnLoad passes that same member. A null result
        /// from DeleteDependentLookups counts as nothing to report.
        /// </summary>
        protected virtual void OnDelete(CommonLookupField fieldLookup)
        {
            if ((null != fieldLookup) && !LookupField.IsDependentLookup)
            {
                String strError
                    = DeleteDependentLookups(LookupField);

                if (!String.IsNullOrEmpty(strError))
                {
                    throw new SPException(
                        SPResource.GetString("DependentLookupsNotDeleted") + "\n" + strError);
                }
            }
        }

        /// <summary>
        /// The default empty string leaves the relationships editor visible in
        /// InitializeRelationshipsEditorWithField; overrides are expected to return a GUID string.
        /// </summary>
        protected virtual String GetCurrentLookupWebID()
        {
            return "";
        }

        /// <summary>
        /// Convenience overload that sorts the items by text before adding them.
        /// </summary>
        protected void AddItemToDropDown(ListControl ddlList, List<ListItem> str, String value)
        {
            AddItemToDropDown(ddlList, str, value, true);
        }

        /// <summary>
        /// Appends items without clearing existing ones, optionally sorted by Text with
        /// string.CompareTo, then selects the item with the given value or index 0 if none is
        /// found. CheckBoxList is skipped because setting SelectedIndex there would clear other
        /// checks. With no new items the control is left untouched. Example: items B, A with value
        /// "B" and sort become A, B and SelectedIndex is 1.
        /// </summary>
        protected void AddItemToDropDown(ListControl ddlList, List<ListItem> str, String value, bool sort)
        {
            if (str.Count > 0)
            {
                if (sort) str.Sort(delegate(ListItem item1, ListItem item2) { return item1.Text.CompareTo(item2.Text); });

                ddlList.Items.AddRange(str.ToArray());
                ListItem liSelected = null;

                if (!String.IsNullOrEmpty(value))
                    liSelected = ddlList.Items.FindByValue(value);

                if (!(ddlList is CheckBoxList))
                    ddlList.SelectedIndex = (null != liSelected) ? ddlList.Items.IndexOf(liSelected) : 0;
            }
        }

        /// <summary>
        /// A null list passes a null field collection on, and fields in the "_Hidden" group are
        /// excluded.
        /// </summary>
        protected virtual void SetTargetColumn(SPList list, String targetColumnID)
        {
            SetTargetColumn(((null != list) ? list.Fields : null), targetColumnID, false);
        }

        /// <summary>
        /// Rebuilds the target column dropdown and the dependent-column checkbox list from the same
        /// filter. If no field qualifies, the dropdown gets a single "ID" item while the checkbox
        /// list stays empty. Both lists are sorted by text; the dropdown preselects targetColumnID
        /// or its first item, while the checkbox list gets no selection.
        /// </summary>
        protected virtual void SetTargetColumn(SPFieldCollection fields, String targetColumnID, bool includeHiddenGroup)
        {
            DropDownFieldControl.Items.Clear();

            // Dependent column editor section        
            {
                CheckListDependentLookupFieldsControl.Items.Clear();
            }
            
            List<ListItem> str = new List<ListItem>();
            List<ListItem> strDependents = new List<ListItem>();
            Utility.GoToAllFields(fields, delegate(SPField field)
            {
                if (CanFieldBeLookupTarget(field, includeHiddenGroup))
                {
                    ListItem li = new ListItem();
                
                    // The text is title, space, AuthoringInfo and a trailing space; the
                    // dependent-column text is later used as the display name when naming a new
                    // dependent column.
                    li.Text = field.Title + " " + field.AuthoringInfo + " ";
                    li.Value = field.InternalName;

                    str.Add(li);

                    // Dependent column editor section
                    {
                        ListItem liPrimary = new ListItem();
                        liPrimary.Text = field.Title + " " + field.AuthoringInfo + " ";
                        liPrimary.Value = field.InternalName;

                        strDependents.Add(liPrimary);
                    }                    
                }
            });

            // Fallback so the dropdown always offers at least the "ID" column.
            if (str.Count == 0)
            {
                ListItem li = new ListItem("ID", "ID");
                str.Add(li);
            }

            AddItemToDropDown(DropDownFieldControl, str, targetColumnID);

            // Dependent column editor section
            {
                AddItemToDropDown(CheckListDependentLookupFieldsControl, strDependents, "");
            }
        }
               
        /// <summary>
        /// Only views that are neither hidden nor personal are listed, sorted by title, with
        /// targetListViewId or the first view selected; a null list leaves the dropdown empty.
        /// </summary>
        protected virtual void SetTargetListView(SPList list, String targetListViewId)
        {
            DropDownViewControl.Items.Clear();

            if (null != list)
            {
                SPViewCollection views = list.Views;
                List<ListItem> itemList = new List<ListItem>();
                foreach (SPView view in views)
                {
                    if (view.Hidden==true || view.PersonalView==true)
                        continue;

                    itemList.Add(new ListItem(view.Title, view.ID.ToString()));
                }

                AddItemToDropDown(DropDownViewControl, itemList, targetListViewId);
            }
        }
        #endregion

        /// <summary>
        /// Shows the item-type and subfolder sections only for a document-library target and
        /// refills the folder dropdown from its folder tree. A folderId of 0 or less preselects
        /// nothing, so the first folder ends up selected; a library without folders leaves the
        /// dropdown empty.
        /// </summary>
        protected void InitializeDocumentFilteringSection(SPList targetList, int folderId)
        {
            bool isDocLibrary = (null != targetList) && (targetList.BaseType == SPBaseType.DocumentLibrary);

            FormDocumentItemTypesControl.Visible = isDocLibrary;
            FormFilterBySubFolderControl.Visible = isDocLibrary;

            DropDownFoldersControl.Items.Clear();

            if (isDocLibrary)
            {
                List<ListItem> listFolders = new List<ListItem>();
                ProcessFolders(targetList.RootFolder, listFolders, "");

                String value = (0 < folderId) ? folderId.ToString() : "";
                AddItemToDropDown(DropDownFoldersControl, listFolders, value);
            }
        }

        #region System Events

        /// <summary>
        /// The relationships editor must exist before InitializeWithField adds it to Controls and
        /// initializes it; keeping the scroll position helps because toggling options causes
        /// postbacks.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            TryCatch.Run(delegate
            {
                Page.MaintainScrollPositionOnPostBack = true;
                LookupRelationshipsEditor = LoadLookupRelationshipsEditor();
            });
        }

        /// <summary>
        /// Visibility is recalculated from the checkbox states on every request, so a toggled
        /// checkbox takes effect after its postback. The embedded lookupeditor.js holds the
        /// CrossSiteLookup functions the inline handlers call.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            TryCatch.Run(delegate
            {                
                Page.ClientScript.RegisterClientScriptResource(typeof(CommonLookupFieldControl), "CysaRix.SharePoint.Common.Resources.lookupeditor.js");
                
                CellListViewFilterControl.Visible = CheckUseFilterByViewControl.Checked;
                CellSubFoldersFilterControl.Visible = CheckUseFilterByFoldersControl.Checked;

                if (SupporPickerDialog)
                {
                    // Document Picker Dialog - block visible state
                    PickerShowFieldsPickerControl.Visible = CheckUsePickerDialogControl.Checked;
                    PickerDialogAreaControl.Visible = CheckUsePickerDialogControl.Checked;
                    if (TextRowLimitControl != null) TextRowLimitControl.Visible = CheckUsePickerDialogControl.Checked;
                    if (LabelRowLimitControl != null) LabelRowLimitControl.Visible = CheckUsePickerDialogControl.Checked;

                    if (CheckUsePickerDialogControl.Checked)
                    {
                        FillFieldsPicker();
                    }
                }
            });
        }

        /// <summary>
        /// Runs at render time, after all other handler setup, so
        /// CrossSiteLookup_BeforeSelectionChanged is placed ahead of whatever handler text each
        /// control already has and runs first.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            TryCatch.Run(delegate
            {
                if (SupporPickerDialog)
                {
                    String strAction = String.Format("CrossSiteLookup_BeforeSelectionChanged( '{0}', '{1}', '{2}' );",
                        SelectResultControl.ClientID, ButtonUpControl.ClientID, ButtonDownControl.ClientID);
                    SelectResultControl.Attributes["onchange"] = strAction + SelectResultControl.Attributes["onchange"];
                    SelectResultControl.Attributes["ondblclick"] = strAction + SelectResultControl.Attributes["ondblclick"];
                    SelectCandidateControl.Attributes["ondblclick"] = strAction + SelectCandidateControl.Attributes["ondblclick"];
                    AddButtonControl.Attributes["onclick"] = strAction + AddButtonControl.Attributes["onclick"];
                    RemoveButtonControl.Attributes["onclick"] = strAction + RemoveButtonControl.Attributes["onclick"];
                }
            });

            base.Render(writer);
        }

        /// <summary>
        /// On a postback raised by a Button with ID "onetidDeleteItem", and only if the form digest
        /// validates, dependent lookups are deleted through OnDelete with the current field.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            TryCatch.Run(delegate
            {
                if (Page.IsPostBack)
                {
                    String postbackControlName = Page.Request.Form["__EVENTTARGET"];
                    Button btnControl = Page.FindControl(postbackControlName) as Button;
                    if ((null != btnControl) && ("onetidDeleteItem" == btnControl.ID) && SPUtility.ValidateFormDigest())
                    {
                        OnDelete(LookupField);
                    }
                }
            });
        }

        #endregion

        #region Implementation of Microsoft.SharePoint.WebControls.IFieldEditor

        /// <summary>
        /// The explicit IFieldEditor members forward to protected virtual members, so derived
        /// editors customize behaviour by overriding those.
        /// </summary>
        bool IFieldEditor.DisplayAsNewSection
        {
            get
            {
                return DisplayAsNewSection;
            }
        }

        /// <summary>
        /// After the shared initialization, first load of an existing column with a current list
        /// checks the dependent-column boxes already tied to this field; only items already present
        /// in the checkbox list can be checked. GetDependentLookupShowFields throws when the field
        /// is itself a dependent lookup. The dependent section is shown only when the page has a
        /// current list.
        /// </summary>
        void IFieldEditor.InitializeWithField(SPField field)
        {
            TryCatch.Run(delegate
            {
                CommonLookupField fieldLookup = field as CommonLookupField;

                InitializeWithField(fieldLookup);

                SPList currentList = SPContext.Current.List;
                if (!IsPostBack && (null != currentList) && (null != fieldLookup))
                {
                    List<String> dependentLookupsInternalNames = GetDependentLookupShowFields(fieldLookup, currentList);

                    SetSelectedDependentLookups(dependentLookupsInternalNames);
                }

                FormLabelDependentLookupFieldsControl.Visible = (null != currentList);
                FormLabelDependentLookupFieldsControl.LabelText = ResourceUtility.GetResourceString(
                    "fldedit_dependentcolumns");

            });
        }

        /// <summary>
        /// After the normal save, a new column's selected dependent columns and the state of the
        /// page's add-to-default-view checkbox are serialized into the AddDependentColumnsData
        /// property; CreateDependentLookupsOnFieldAdded later reads it back and creates the
        /// columns.
        /// </summary>
        void IFieldEditor.OnSaveChange(SPField field, bool isNewField)
        {
            TryCatch.Run(delegate
            {
                CommonLookupField fieldLookup = field as CommonLookupField;

                OnSaveChange(fieldLookup, isNewField);

                // create dependent lookups when field is first created
                if (isNewField)
                {
                    NameValueCollection htRetVal = GetSelectedDependentLookupNames();
                    if (htRetVal.Count > 0)
                    {
                        DependentLokupFieldData depLookupData = new DependentLokupFieldData();

                        // The checkbox is looked up in the parent by its ID under the
                        // OptionalSettings naming container; if it is absent, AddToDefaultView
                        // stays false.
                        String defaultView = String.Format("OptionalSettings{0}onetidIOAddToDefView", IdSeparator);
                        CheckBox cbDefaultView = this.Parent.FindControl(defaultView) as CheckBox;
                        depLookupData.AddToDefaultView = cbDefaultView != null && cbDefaultView.Checked;
                        depLookupData.Columns = htRetVal;

                        String strDepLookupData = XMLSerializer.Serialize(depLookupData, typeof(DependentLokupFieldData));

                        fieldLookup.Helper.SetPropertyValue(
                            "AddDependentColumnsData", strDepLookupData, isNewField);
                    }
                }
            });
        }

        #endregion

        #region Document picker dialog

        /// <summary>
        /// Fetched on first access and cached, including a null result.
        /// </summary>
        protected SPContentType CurrentContentType
        {
            get
            {
                if (!_contentTypeFetched)
                {
                    _contentTypeFetched = true;
                    _contentType = Utility.GetCurrentContentType(Request);
                }

                return _contentType;
            }
        }

        /// <summary>
        /// Takes effect only if called before FillFieldsPicker runs in the same request.
        /// </summary>
        protected void ClearPickerSelectedItems()
        {
            _clearPickerSelectedItems = true;
        }

        /// <summary>
        /// Clears the picker and, when both IDs are given, opens the related web (disposed by the
        /// using block) and lists that list's displayable fields. It then re-adds the ViewState
        /// selection, skipping names no longer found in the list. An empty ID leaves the picker
        /// empty, and a non-GUID ID makes new Guid throw.
        /// </summary>
        protected void FillFieldsPicker(string webId, string selectedListId)
        {
            if (SupporPickerDialog)
            {
                // Document Picker Dialog
                PickerShowFieldsPickerControl.Clear();

                if (_clearPickerSelectedItems)
                {
                    // The picker's client ID is the script key, so at most one such script is
                    // registered per picker per page.
                    Page.ClientScript.RegisterStartupScript(
                        typeof(CommonLookupEntityEditor),
                        PickerShowFieldsPickerControl.ClientID,
                        String.Format("document.getElementById('{0}').value='';", PickerShowFieldsPickerControl.ClientID),
                        true);
                }

                if (!String.IsNullOrEmpty(webId) &&
                    !String.IsNullOrEmpty(selectedListId))
                {
                    SPSite site = SPContext.Current.Site;
                    using (SPWeb relatedWeb = site.OpenWeb(new Guid(webId)))
                    {
                        SPList relatedList = relatedWeb.Lists[new Guid(selectedListId)];
                        SPFieldCollection fields = relatedList.Fields;

                        Utility.GoToAllFields(fields, delegate(SPField field)
                        {
                            if (CanBeDisplayedInPickerDialog(field))
                            {
                                PickerShowFieldsPickerControl.AddItem(
                                    field.InternalName,
                                    field.Title + " " + field.AuthoringInfo, "", "");
                            }
                        });

                        // after postback, we lose this info, so let's set it in the beginning of subsequent round trips.
                        // Also we don't want to overwrite our existing settings if page is post back
                        if (_setInitialPickerSelectedItems)
                        {
                            List<String> showFields = ShowFieldsInPicker;
                            if (null != showFields && 0 < showFields.Count)
                            {
                                for (int i = 0; i < showFields.Count; i++)
                                {
                                    String showFieldName = showFields[i];
                                    SPField fld = Utility.GetFieldByInternalName(fields, showFieldName);
                                    if (null != fld)
                                    {
                                        PickerShowFieldsPickerControl.AddSelectedItem(showFieldName, fld.Title + " " + fld.AuthoringInfo);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Accepts any visible field outside the "_Hidden" group except Attachments, with
        /// calculated fields only when their output is text and computed fields only when
        /// EnableLookup is set. This is broader than CanFieldBeLookupTarget: File and other types
        /// are allowed here.
        /// </summary>
        private bool CanBeDisplayedInPickerDialog(SPField field)
        {
            // we can't look up results based on hidden fields
            bool retVal = false;

            if (null != field && !field.Hidden && !"_Hidden".Equals(field.Group))
            {
                switch (field.Type)
                {
                    case SPFieldType.Calculated:
                        SPFieldCalculated fieldCalculated = field as SPFieldCalculated;
                        retVal = (SPFieldType.Text == fieldCalculated.OutputType);
                        break;
                    case SPFieldType.Computed:
                        SPFieldComputed fieldComputed = field as SPFieldComputed;
                        retVal = fieldComputed.EnableLookup;
                        break;
                    case SPFieldType.File:
                        retVal = true;
                        break;
                    case SPFieldType.Attachments:
                        retVal = false;
                        break;
                    default:
                        retVal = true;
                        break;
                }
            }

            return retVal;
        }
        #endregion

        protected bool CanFieldBeLookupTarget(SPField field)
        {
            return CanFieldBeLookupTarget(field, false);
        }

        /// <summary>
        /// Accepts Text, DateTime, Counter and Number fields, text-output calculated fields and
        /// computed fields with EnableLookup; every other type is rejected. Hidden fields are
        /// always rejected, and "_Hidden"-group fields only pass when includeHiddenGroup is true; a
        /// Choice field gives false, a Counter field true.
        /// </summary>
        protected bool CanFieldBeLookupTarget(SPField field, bool includeHiddenGroup)
        {
            // we can't look up results based on hidden fields
            bool retVal = false;

            if (null != field && !field.Hidden && (!"_Hidden".Equals(field.Group) || includeHiddenGroup))
            {
                switch (field.Type)
                {                    
                    case SPFieldType.Calculated:
                        SPFieldCalculated fieldCalculated = field as SPFieldCalculated;
                        retVal = (SPFieldType.Text == fieldCalculated.OutputType);
                        break;
                    case SPFieldType.Text:
                    case SPFieldType.DateTime:
                    case SPFieldType.Counter:
                    case SPFieldType.Number:
                        retVal = true;
                        break;
                    case SPFieldType.Computed:
                        SPFieldComputed fieldComputed = field as SPFieldComputed;
                        retVal = fieldComputed.EnableLookup;
                        break;
                    default:
                        retVal = false;
                        break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns false whatever the arguments.
        /// </summary>
        bool IsCountRelated(string lookupColumnId, string lookupListId)
        {

            return false;
        }

        #region Document Picker

        /// <summary>
        /// Backed by ViewState so the chosen picker fields survive postbacks; null until
        /// InitializeWithField sets it for an existing column.
        /// </summary>
        private List<String> ShowFieldsInPicker
        {
            get
            {
                return ViewState["ShowFieldsInPicker"] as List<String>;
            }
            set
            {
                ViewState["ShowFieldsInPicker"] = value;
            }
        }
        #endregion

        #region Dependent Lookups Editor

        /// <summary>
        /// Returns, for every dependent lookup in the list whose PrimaryFieldId is a GUID equal to
        /// this field's Id, the internal name of the target-list column it shows. IsGuid is checked
        /// first so new Guid never sees a malformed ID. ArgumentNullException is thrown both for a
        /// null field and for a field that is itself a dependent lookup.
        /// </summary>
        internal static List<String> GetDependentLookupShowFields(SPFieldLookup fieldLookup, SPList list)
        {
            if (null == fieldLookup || fieldLookup.IsDependentLookup)
            {
                throw new ArgumentNullException();
            }

            List<String> lstInternalNames = new List<String>();

            foreach (SPField field in list.Fields)
            {
                SPFieldLookup lookupField = field as SPFieldLookup;

                if ((null != lookupField) &&
                    (lookupField.IsDependentLookup) &&
                    (ConvertUtility.IsGuid(lookupField.PrimaryFieldId)) &&
                    (new Guid(lookupField.PrimaryFieldId) == fieldLookup.Id))
                {
                    lstInternalNames.Add(lookupField.LookupField);
                }
            }

            return lstInternalNames;
        }

        /// <summary>
        /// Checks items whose value is in the list and unchecks all others; a null or empty list
        /// unchecks everything.
        /// </summary>
        private void SetSelectedDependentLookups(List<string> showFieldNames)
        {
            foreach (ListItem li in CheckListDependentLookupFieldsControl.Items)
            {
                li.Selected = ((null != showFieldNames) && (0 != showFieldNames.Count) && (showFieldNames.Contains(li.Value)));
            }
        }

        /// <summary>
        /// Maps each checked item's internal name to its text; the text includes AuthoringInfo and
        /// a trailing space, and CreateDependentLookups builds the new column's name from it.
        /// </summary>
        internal NameValueCollection GetSelectedDependentLookupNames()
        {
            NameValueCollection htRetVal = new NameValueCollection();

            foreach (ListItem li in CheckListDependentLookupFieldsControl.Items)
            {
                if (li.Selected)
                {
                    htRetVal.Add(li.Value, li.Text);
                }
            }

            return htRetVal;
        }

        /// <summary>
        /// Reconciles the existing dependent columns with the checked ones. A dependent whose
        /// target column is no longer checked is deleted; others are synchronized and removed from
        /// the pending set. Whatever stays pending is new and gets created, added to the default
        /// view only when the primary column is in that view.
        /// </summary>
        private void UpdateDependentLookups(CommonLookupField field, bool allowMultipleValues, bool unlimitedLengthInDocumentLibrary)
        {
            SPContext context = SPContext.Current;
            SPList currentList = context.List;
            SPWeb currentWeb = context.Web;


            String[] allLookups = field.GetDependentLookupInternalNames().ToArray();
            NameValueCollection htSelectedFields = GetSelectedDependentLookupNames();
            for (int i = 0; i < allLookups.Length; i++)
            {
                String internalName = allLookups[i];
                // The direct cast throws InvalidCastException if a field with that name is not a
                // lookup; a missing field gives null and is skipped.
                SPFieldLookup lookupField = (SPFieldLookup)Utility.GetFieldByInternalName(currentList.Fields, internalName);

                if ((null != lookupField) && (lookupField.IsDependentLookup))
                {
                    // Get returns null when the target column is absent from the checked set.
                    if (null == htSelectedFields.Get(lookupField.LookupField))
                    {
                        // dependent lookup was deselected - let's remove it
                        currentList.Fields.Delete(internalName);                        
                        continue;
                    }

                    // non sealed fields can be updated
                    if (!lookupField.Sealed)
                    {
                        lookupField.Group = field.Group;

                        if (currentWeb.RegionalSettings.IsRightToLeft)
                        {
                            lookupField.Direction = field.Direction;
                        }

                        lookupField.AllowMultipleValues = allowMultipleValues;
                        lookupField.UnlimitedLengthInDocumentLibrary = unlimitedLengthInDocumentLibrary;
                    }

                    // Update runs even for sealed fields, whose properties were left unchanged.
                    lookupField.Update();

                    // When content types are allowed but not enabled, the Required flag is copied
                    // onto the first content type's field link; the FieldLinks indexer throws
                    // ArgumentException when the link is missing, which is caught and leaves
                    // fldLink null.
                    if ((null != currentList) && (currentList.AllowContentTypes && !currentList.ContentTypesEnabled))
                    {
                        SPContentType defaultContentType = currentList.ContentTypes[0];
                        SPFieldLink fldLink = null;
                        try
                        {
                            fldLink = defaultContentType.FieldLinks[lookupField.InternalName];
                        }
                        catch (ArgumentException)
                        {
                            // field link doesn't exist
                        }

                        if (null != fldLink)
                        {
                            fldLink.Required = lookupField.Required;
                            defaultContentType.Update();
                        }
                    }

                    // Removing the key marks this column as handled, so only genuinely new
                    // selections reach the creation step below.
                    htSelectedFields.Remove(lookupField.LookupField);

                    continue;
                }
            }

            // check if we still have selected fields that we haven't processed
            // if we do, they are new and we need to create them
            if (0 != htSelectedFields.Count)
            {
                bool bAddToDefaultView = false;
                SPList parentList = field.ParentList;
                if (parentList != null)
                {
                    SPView view = parentList.DefaultView;
                    if (view != null)
                    {
                        SPViewFieldCollection viewFields = view.ViewFields;
                        if (viewFields != null)
                        {
                            // New dependents follow the primary column: they go into the default
                            // view only if the primary column is already there.
                            if (viewFields.Exists(field.InternalName))
                            {
                                bAddToDefaultView = true;
                            }
                        }
                    }
                }

                CreateDependentLookups(field, htSelectedFields, bAddToDefaultView);
            }
        }

        /// <summary>
        /// Creates one read-only lookup per entry, pointing at the primary's list and web and
        /// showing the entry's key column, linked through PrimaryFieldId and copying the
        /// multi-value and unlimited-length settings. Its name is primary title, resource prefix
        /// and HTML-decoded display name. Null arguments throw ArgumentNullException and a
        /// dependent primary throws SPException.
        /// </summary>
        internal static void CreateDependentLookups(SPFieldLookup spPrimaryField, NameValueCollection htSelectedItems, bool bAddToDefaultView)
        {
            if (null == spPrimaryField || null == htSelectedItems)
            {
                throw new ArgumentNullException();
            }

            if (spPrimaryField.IsDependentLookup)
            {
                throw new SPException(
                    SPResource.GetString("InvalidPrimaryLookup"));
            }

            SPContext context = SPContext.Current;
            SPList currentList = context.List;
            SPWeb currentWeb = context.Web;

            int maxDepLookupNameLen = 255;
            SPAddFieldOptions addFieldOptions = SPAddFieldOptions.Default;

            if (null != currentList)
            {
                // The flag is false only for survey lists, which add new fields to no content
                // type; other lists use the default content type when content types are not
                // enabled, and no content type when they are.
                bool bIsSurveyOrDiscussionList = (currentList.BaseTemplate == SPListTemplateType.Survey) ? false : true;

                if (!bIsSurveyOrDiscussionList)
                {
                    addFieldOptions = SPAddFieldOptions.AddToNoContentType;
                }
                else if (!currentList.ContentTypesEnabled)
                {
                    addFieldOptions = SPAddFieldOptions.AddToDefaultContentType;
                }
                else
                {
                    addFieldOptions = SPAddFieldOptions.AddToNoContentType;
                }
            }

            foreach (String strName in htSelectedItems.AllKeys)
            {
                String strDisplayName = htSelectedItems.Get(strName);
                if (!String.IsNullOrEmpty(strDisplayName))
                {
                    strDisplayName = SPHttpUtility.HtmlDecode(strDisplayName, true);
                }

                String fullNewDepLookupName
                    = spPrimaryField.Title + ResourceUtility.GetResourceString("fldedit_dependentcolumns_nameprefix") + strDisplayName;

                // A name of, for example, 300 characters is cut to its first 255.
                if (fullNewDepLookupName.Length > maxDepLookupNameLen)
                {
                    fullNewDepLookupName
                        = fullNewDepLookupName.Substring(0, maxDepLookupNameLen);
                }

                SPFieldLookup fieldLookup
                = (SPFieldLookup)currentList.Fields.CreateNewField("Lookup", fullNewDepLookupName);

                if (null == fieldLookup)
                {
                    throw new SPException(
                        SPResource.GetString("CannotCreateFieldOfGivenType", new Object[] { "Lookup" }));
                }

                fieldLookup.LookupList = spPrimaryField.LookupList;
                fieldLookup.LookupWebId = spPrimaryField.LookupWebId;
                fieldLookup.LookupField = strName;
                fieldLookup.PrimaryFieldId = spPrimaryField.Id.ToString();
                // Read-only because the values come from the primary lookup's selection.
                fieldLookup.ReadOnlyField = true;
                fieldLookup.AllowMultipleValues = spPrimaryField.AllowMultipleValues;
                fieldLookup.UnlimitedLengthInDocumentLibrary = spPrimaryField.UnlimitedLengthInDocumentLibrary;

                if (currentWeb.RegionalSettings.IsRightToLeft)
                {
                    fieldLookup.Direction = spPrimaryField.Direction;
                }

                // The new field object serves only as a template: its SchemaXml is what gets
                // added, with the view and content-type options chosen above.
                if (null != currentList)
                    currentList.Fields.AddFieldAsXml(fieldLookup.SchemaXml, bAddToDefaultView, addFieldOptions);
            }
        }

        /// <summary>
        /// Tries to delete every dependent column and returns the titles of those still present
        /// after a failed delete, one per line; an empty string means all were deleted. Null is
        /// returned, not an empty string, for a null field, a dependent lookup or a field without a
        /// parent list. The names are copied to an array before any deletion starts.
        /// </summary>
        internal static String DeleteDependentLookups(SPFieldLookup spField)
        {
            StringBuilder sbRetVal = new StringBuilder();
            bool bFirstEntry = true;

            if ((null == spField) || spField.IsDependentLookup || (null == spField.ParentList))
                return null;

            foreach (String internalName in spField.GetDependentLookupInternalNames().ToArray())
            {
                try
                {
                    spField.ParentList.Fields.Delete(internalName);
                }
                catch (Exception)
                {
                    SPField depField = Utility.GetFieldByInternalName(spField.ParentList.Fields, internalName);
                    if (null != depField)
                    {
                        if (bFirstEntry)
                        {
                            bFirstEntry = false;
                            sbRetVal.Append(depField.Title);
                        }
                        else
                        {
                            sbRetVal.Append("\n" + depField.Title);
                        }
                    }
                }
            }

            return sbRetVal.ToString();
        }

        /// <summary>
        /// Runs the deferred creation stored by IFieldEditor.OnSaveChange: a non-empty string
        /// property is deserialized and its columns and default-view flag drive
        /// CreateDependentLookups. A missing, non-string or empty value does nothing.
        /// </summary>
        internal static void CreateDependentLookupsOnFieldAdded(CommonLookupField lookupField)
        {
            Object depLookupData = lookupField.Helper.GetPropertyValue("AddDependentColumnsData");
            if (depLookupData is String)
            {
                String strDepLookupData = depLookupData as String;
                if (!String.IsNullOrEmpty(strDepLookupData))
                {
                    DependentLokupFieldData depLookup
                        = XMLSerializer.Deserialize(strDepLookupData, typeof(DependentLokupFieldData)) as DependentLokupFieldData;

                    if (null != depLookup)
                    {
                        NameValueCollection htSelNames = depLookup.Columns;
                        CreateDependentLookups(lookupField, htSelNames, depLookup.AddToDefaultView);
                    }
                }
            }
        }


        /// <summary>
        /// Serializable carrier for the dependent-column selection: the two public lists hold the
        /// pairs in parallel, index i of each belonging together, and Columns converts to and from
        /// a NameValueCollection.
        /// </summary>
        public class DependentLokupFieldData
        {
            private List<String> _internalNames;
            private List<String> _displayNames;
            
            public bool AddToDefaultView { get; set; }

            internal NameValueCollection Columns
            {
                get 
                {
                    NameValueCollection retVal = new NameValueCollection();
                    // Pairs are rebuilt by index, so DisplayNames must be at least as long as
                    // InternalNames or the indexer throws; extra display names are ignored.
                    for (int i = 0; i < InternalNames.Count; i++)
                    {
                        retVal.Add(InternalNames[i], DisplayNames[i]);
                    }

                    return retVal; 
                }
                set 
                {
                    // Nulling resets both lists; the lazy getters then create empty ones, so the
                    // Add calls below work on fresh lists, and a null value leaves both empty.
                    InternalNames = null;
                    DisplayNames = null;

                    if (value != null)
                    {
                        foreach (String key in value.AllKeys)
                        {
                            InternalNames.Add(key);
                            // For a key added more than once, Get returns its values joined by
                            // commas.
                            DisplayNames.Add(value.Get(key));
                        }
                    }
                }
            }

            public List<String> InternalNames 
            {
                get
                {
                    // Created on demand, so the getter never returns null, even after null was
                    // assigned.
                    if (null == _internalNames)
                        _internalNames = new List<String>();
                    return _internalNames;
                }
                set
                {
                    _internalNames = value;
                } 
            }

            public List<String> DisplayNames
            {
                get
                {
                    // Same on-demand creation as InternalNames, keeping the two lists usable in
                    // step.
                    if (null == _displayNames)
                        _displayNames = new List<String>();
                    return _displayNames;
                }
                set
                {
                    _displayNames = value;
                }
            }
        }

        #endregion
    }
}
