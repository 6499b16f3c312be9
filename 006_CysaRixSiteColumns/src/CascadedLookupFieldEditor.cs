/*
 * Provides the settings editor for a cascaded lookup column. On first load it reads the edited
 * field's stored web, list, display column and view into ViewState-backed target ids and checks
 * each against the site. It then fills the web, list, column and view dropdowns as a chain, where
 * each choice repopulates the controls below it. The selection-change handlers redo that chain
 * when the user picks another web or list. OnSaveChange writes the chosen source, the add-item
 * mode and the parent/filter column pair back to the field, and the property overrides hand the
 * base editor its controls, returning null for features this editor lacks.
 */
namespace CysaRix.SiteColumns
{
	using System;
	using System.Web;
	using System.Web.Configuration;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;
	using System.Web.Security;
	using System.Collections.Generic;
	using System.Data;
	using System.Runtime.InteropServices;

	using Microsoft.SharePoint;
	using Microsoft.SharePoint.Administration;
	using Microsoft.SharePoint.WebControls;
	using Microsoft.SharePoint.WebPartPages;
	using Microsoft.SharePoint.Utilities;

	using CysaRix.SharePoint.Common;
	using CysaRix.License;

	using RunTimeResources = CysaRix.SiteColumns.Resources.RunTime.CysaRix_CascadedLookup;

	/// <summary>
	/// Editor control for the cascaded lookup field; most of its logic lives in
	/// CommonLookupFieldEditor, and this class supplies controls, resource texts and the cascading
	/// parent/filter column choice.
	/// </summary>
	[CLSCompliant(false)]
	public class CascadedLookupFieldEditor : CommonLookupFieldEditor
	{
		protected InputFormSection ifsLookupColumnSettings;
		protected InputFormControl ifcGetInformationInThisSite, ifcGetInformationInThisList;
		protected InputFormControl ifcDispayColumn, ifcParentColumn, ifcFilterColumn;

        /// <summary>
        /// Source selection chain: the web choice fills the list dropdown, and the list choice
        /// fills the display column, view, parent and filter dropdowns.
        /// </summary>
        protected DropDownList DropDownWeb;
        protected DropDownList DropDownList;
		protected DropDownList DropDownField;
        protected DropDownList DropDownView;

        /// <summary>
        /// Shown instead of the matching dropdown when the field already has a stored web or list,
        /// so that source is displayed read-only.
        /// </summary>
        protected Label LabelWeb;
        protected Label LabelList;
		/// <summary>
		/// Made visible only when there is no list or content type to offer parent columns, but the
		/// field already names a parent column; OnSaveChange and OnPreRender branch on this
		/// visibility.
		/// </summary>
		protected Label LabelParentColumn;
        protected CheckBox CheckAllowMultiValue;
		protected CheckBox cbxUnlimitedLengthInDocLib;
		protected HtmlGenericControl SpanDocLibWarning, SpanLengthWarning;

		protected HtmlControl CellListViewFilter;
        protected CheckBox CheckUseFilterByView;

		// Add new item
		protected HtmlTable TableAddNewLink;
		protected Literal LiteralAddNewLinkText;
		protected TextBox TextAddNewLinkText;

		protected Literal LiteralItemAdding;
		protected RadioButton RadioNoAdding;
		protected RadioButton RadioCustomAdding;

		protected InputFormControl ifcLabelDependentLookupFields;
		// end

		protected CheckBoxList CbxlDependentLookupFields;

		// document filtering section
		protected InputFormControl FormFilterBySubFolder;
		protected CheckBox CheckUseFilterByFolders;
		protected DropDownList DropDownFolders;

		protected InputFormControl FormDocumentItemTypes;
		protected Literal LiteralItemsType;
		protected RadioButtonList DocumentRadioItemTypes;
		protected HtmlControl CellSubFoldersFilter;
		// end

		protected DropDownList DropDownParentLookupColumn;
		/// <summary>
		/// Column of the target list that is matched against the parent column's value; it holds a
		/// blank first entry that means no cascading filter.
		/// </summary>
		protected DropDownList DropDownCascadedFilterColumn;

		protected InputFormSection ifsCompatibilityMode;

		protected InputFormControl FormDatabaseMode;
		protected RadioButtonList listDatabaseMode;
		protected Literal LiteralCompatibilityModeDescription;

		protected Literal LiteralItemEditing;
		protected RadioButtonList listItemsEditing;

		// Using default value picker
		protected InputFormControl ifcDefaultValue;
		protected TextBox TextDefaultValue;
		// using default value picker - end

		// DocumentViewModes
		private string[] strings_DocumentViewModes = {
														RunTimeResources.txt_ViewScope_ItemsAndFolders,
														RunTimeResources.txt_ViewScope_ItemsAndFoldersRecursive,
														RunTimeResources.txt_ViewScope_ItemsOnly,
														RunTimeResources.txt_ViewScope_ItemsOnlyRecursive,
														RunTimeResources.txt_ViewScope_FoldersOnly,
														RunTimeResources.txt_ViewScope_FoldersOnlyRecursive
														};

		/// <summary>
		/// The base editor receives these mode captions in this order, read-only first and then
		/// edit.
		/// </summary>
		private string[] strings_DatabaseModes = { 
													RunTimeResources.txt_DatabaseViewMode_ReadOnly, 
													RunTimeResources.txt_DatabaseViewMode_Edit};
		// end

		protected override bool DisplayAsNewSection
		{
			get
			{ 
				return true;
			}
		}

		/// <summary>
		/// On the first request this runs in three phases: it copies the field's stored ids into
		/// ViewState after checking them, builds the dropdown chain from them, and sets up the
		/// add-item and document filtering sections.
		/// </summary>
		protected override void InitializeWithField(CommonLookupField fieldLookup)
		{
			base.InitializeWithField(fieldLookup);

			TryCatch.Run(
				delegate
				{
					if (fieldLookup != null)
					{
						if (!IsPostBack)
						{
							TryCatch.RunWithoutException(delegate
							{
								SPSite curSite = (SPContext.Current.Site);
								using (SPWeb web = curSite.OpenWeb(fieldLookup.LookupWebId))
								{
									// The web id is kept even if the list check below fails, so
									// SetTargetWeb can still preselect that web.
									TargetWebId = fieldLookup.LookupWebId.ToString();

									if (!string.IsNullOrEmpty(fieldLookup.LookupList))
									{
										Guid idList = new Guid(fieldLookup.LookupList);
										SPList targetList = Utility.GetListById(web.Lists, idList);

										if (targetList == null)
										{
											// Throwing here skips the TargetListId assignment and
											// both nested blocks, so a missing list leaves
											// TargetListId empty and the list dropdown editable.
											throw new SPException(string.Format("Lookup List is not founded. ListId: {0}", idList));
										}

										TargetListId = fieldLookup.LookupList;

										TryCatch.RunWithoutException(delegate
										{
											if (!string.IsNullOrEmpty(fieldLookup.LookupField))
											{
												// The display column counts only if it exists in the
												// target list; otherwise TargetColumnId keeps its
												// "Title" default.
												SPField f = Utility.GetFieldByInternalName(targetList.Fields, fieldLookup.LookupField);
												if (f == null)
												{
													throw new SPException(string.Format("Lookup Field is not founded. Field: {0}", fieldLookup.LookupField));
												}
												TargetColumnId = fieldLookup.LookupField;
											}
										});

										TryCatch.RunWithoutException(delegate
										{
											string targetListViewId = fieldLookup.ListViewFilter;

											if (!string.IsNullOrEmpty(targetListViewId))
											{
												// A stored view id that does not match any view of
												// the target list is not copied, so the view
												// dropdown falls back to its default selection.
												SPView view = Utility.GetViewById(targetList.Views, new Guid(targetListViewId));
												if (view == null)
												{
													throw new SPException(string.Format("Filter View is not founded. ViewId: {0}", targetListViewId));
												}

												TargetListViewId = fieldLookup.ListViewFilter;
											}
										});
									}
								}
							});
						}
					}

					if (!IsPostBack)
					{
						// Must run after the ViewState ids are set, because SetTargetWeb and the
						// methods it calls read them to choose each selection.
						SetTargetWeb();

						if (DropDownWeb.SelectedItem != null)
							LabelWeb.Text = DropDownWeb.SelectedItem.Text;
						if (DropDownList.SelectedItem != null)
							LabelList.Text = DropDownList.SelectedItem.Text;

						string currentUrl = this.Request.Url.AbsoluteUri;
						if (!string.IsNullOrEmpty(currentUrl))
						{
							// A stored list or web locks that choice: the label shows the selected
							// text and the dropdown is hidden. OnSaveChange relies on the
							// dropdown's visibility to decide whether to write the value.
							LabelList.Visible = !String.IsNullOrEmpty(TargetListId);
							LabelWeb.Visible = !String.IsNullOrEmpty(TargetWebId);
							DropDownList.Visible = String.IsNullOrEmpty(TargetListId);
							DropDownWeb.Visible = String.IsNullOrEmpty(TargetWebId);
						}

						#region Item Adding

						CascadedLookupField lookupField = fieldLookup as CascadedLookupField;

						// A field that is not a CascadedLookupField, or a new field, gets None, so
						// only the "no adding" radio starts checked.
						CascadedLookupAddNewItemType itemAddingType = (lookupField == null) ? CascadedLookupAddNewItemType.None : lookupField.LookupAddItemType;

						RadioNoAdding.Checked = (itemAddingType == CascadedLookupAddNewItemType.None);
						RadioCustomAdding.Checked = (itemAddingType == CascadedLookupAddNewItemType.UsingNewItemForm);

						// For example, clicking the custom radio calls UpdateButtonTextEnabling
						// with the table's client id and 1, and the "no adding" radio passes 0, so
						// the link-text table can be toggled on the client without a postback.
						string onClcickFunctionTemplate = "UpdateButtonTextEnabling('" + this.TableAddNewLink.ClientID + "', {0} );";
						RadioNoAdding.Attributes["onclick"] = String.Format(onClcickFunctionTemplate, 0);
						RadioCustomAdding.Attributes["onclick"] = String.Format(onClcickFunctionTemplate, 1);

						LiteralItemAdding.Text = RunTimeResources.txt_AddNewItemCaption;

						RadioNoAdding.Text = RunTimeResources.txt_AllowAddNewItem_None;
						RadioCustomAdding.Text = RunTimeResources.txt_AllowAddNewItem_Custom;
						TextAddNewLinkText.Text = (lookupField == null) ? CascadedLookupField.PROPERTY_AddNewLinkText_DEFAULT : lookupField.AddNewLinkText;

						#endregion

						#region Initializing Document filtering section

						// Uses the base LookupField rather than the parameter; with no field,
						// folder id 0 is passed.
						int filterFolderID = (LookupField == null) ? 0 : LookupField.SubFolderFilter;
						InitializeDocumentFilteringSection(filterFolderID);

						#endregion                       
					}
				});
		}

		/// <summary>
		/// Writes the editor's choices into the field. isNewField selects whether values go through
		/// properties or through the helper's attribute and property writers.
		/// </summary>
		protected override void OnSaveChange(CommonLookupField fieldLookup, bool isNewField)
		{
			base.OnSaveChange(fieldLookup, isNewField);

			TryCatch.Run(
				delegate
				{
					if (fieldLookup != null)
					{
						// The web is written only when its dropdown is visible, that is, when no
						// web was stored; on SharePoint 2010 it goes through LookupWebId,
						// otherwise the raw "WebId" attribute is set.
						if (DropDownWeb.Visible)
						{
							if (Utility.IsSharePoint2010)
							{
								fieldLookup.LookupWebId = new Guid(DropDownWeb.SelectedValue);
							}
							else
							{
								fieldLookup.Helper.SetFieldAttributeValue("WebId", DropDownWeb.SelectedValue);
							}	
						}

						if (DropDownList.Visible)
						{
							// A new field takes the list through the LookupList property; an
							// existing field has its "List" attribute rewritten through the
							// helper.
							if (isNewField)
							{
								fieldLookup.LookupList = DropDownList.SelectedValue;
							}
							else
							{
								fieldLookup.Helper.SetFieldAttributeValue("List", DropDownList.SelectedValue);
							}
						}

						// "Allow add new item" section
						CascadedLookupAddNewItemType addingType = CascadedLookupAddNewItemType.None;
						if (RadioNoAdding.Checked)
						{
							addingType = CascadedLookupAddNewItemType.None;
						}
						else if (RadioCustomAdding.Checked)
						{
							addingType = CascadedLookupAddNewItemType.UsingNewItemForm;
						}
						fieldLookup.Helper.SetPropertyValue("ItemsAddingType", (int) addingType, isNewField);

						// The link text is written only in custom adding mode.
						if (addingType == CascadedLookupAddNewItemType.UsingNewItemForm)
						{
							fieldLookup.Helper.SetPropertyValue("AddNewLinkText", TextAddNewLinkText.Text, isNewField);
						}

						// parent column.
						string parentColumn = String.Empty;
						// In dropdown mode the chosen parent column is saved, and the filter
						// column is kept only if a parent was chosen. For example, with the parent
						// set to blank, FilteredLookupColumn is saved as "" whatever the filter
						// dropdown shows.
						if (!this.LabelParentColumn.Visible)
						{
							string parentLookupColumn = this.DropDownParentLookupColumn.SelectedValue;
							fieldLookup.Helper.SetPropertyValue("ParentLookupColumn", parentLookupColumn, isNewField);
							parentColumn = String.IsNullOrEmpty(parentLookupColumn) ? ("") : this.DropDownCascadedFilterColumn.SelectedValue;

						}
						else
						{
							// In label mode the parent column comes from the field and is not
							// rewritten; only the filter column is taken from the dropdown.
							parentColumn = this.DropDownCascadedFilterColumn.SelectedValue;
						}
						fieldLookup.Helper.SetPropertyValue("FilteredLookupColumn", parentColumn, isNewField);

					}
				});
		} 

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			TryCatch.Run(
				delegate
				{
					// Section titles and captions are set only on the first request.
					if (!IsPostBack)
					{
						ifsLookupColumnSettings.Title = RunTimeResources.txt_LookupColumnSettings;
						ifsLookupColumnSettings.Description = RunTimeResources.txt_PropertiesGroupDescription;

						ifcGetInformationInThisSite.LabelText = RunTimeResources.txt_GetInformationInThisSite;
						ifcGetInformationInThisList.LabelText = RunTimeResources.txt_GetInformationInThisList;

						ifcDispayColumn.LabelText = RunTimeResources.txt_DisplayColumn;
						ifcParentColumn.LabelText = RunTimeResources.txt_ParentColumn;

						ifcFilterColumn.LabelText = RunTimeResources.txt_FilterColumn;

						CheckUseFilterByView.Text = RunTimeResources.txt_UseFilterByListView;
						CheckUseFilterByView.ToolTip = RunTimeResources.txt_UseFilterByListView;

						LiteralAddNewLinkText.Text = RunTimeResources.txt_AddNewLinkTextCaption;
						TextAddNewLinkText.Text = RunTimeResources.txt_AddNewLinkText;

						CheckUseFilterByFolders.Text = RunTimeResources.txt_FilterBySubFolder;
						LiteralItemsType.Text = RunTimeResources.txt_ViewScope;

						ifsCompatibilityMode.Title = RunTimeResources.txt_CompatibilityMode;
						LiteralCompatibilityModeDescription.Text = RunTimeResources.txt_CompatibilityMode_desc;
						FormDatabaseMode.LabelText = RunTimeResources.txt_DatabaseViewMode;

						LiteralItemEditing.Text = RunTimeResources.txt_AllowEditItemCaption;

						ifcDefaultValue.LabelText = RunTimeResources.txt_DefaultValue;
					}
				});
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			TryCatch.Run(delegate
			{
                bool usingAdding = true;
                if (!usingAdding && RadioCustomAdding.Checked)
                {
                    RadioNoAdding.Checked = true;
                }
                RadioCustomAdding.Visible = usingAdding;
                // The link-text table is hidden server-side unless custom adding is checked, which
                // matches the state the client onclick script toggles.
                TableAddNewLink.Style[HtmlTextWriterStyle.Display] = (RadioCustomAdding.Checked) ? "" : "none";

				// for cascade filter label
				if (String.IsNullOrEmpty(this.DropDownParentLookupColumn.SelectedValue) && !this.LabelParentColumn.Visible)
				{
					this.DropDownCascadedFilterColumn.Enabled = false;
					this.DropDownCascadedFilterColumn.SelectedIndex = 0;

				}
				else
				{
					this.DropDownCascadedFilterColumn.Enabled = true;
				}
			});
		}

		/// <summary>
		/// Left empty because this editor has no fields picker; the picker-related control
		/// properties below return null.
		/// </summary>
		protected override void FillFieldsPicker()
		{
			
		}

		/// <summary>
		/// Resolves the web and list from the current dropdown selections and passes the list to
		/// the base overload. It does nothing when either selection is empty, for example before
		/// any lists exist.
		/// </summary>
		protected void InitializeDocumentFilteringSection(int folderId)
		{
			string selectedWebId = this.DropDownWeb.SelectedValue;
			string selectedList = this.DropDownList.SelectedValue;
			if (!String.IsNullOrEmpty(selectedWebId) && !String.IsNullOrEmpty(selectedList))
			{
				SPSite curSite = (SPContext.Current.Site);
				using (SPWeb web = curSite.OpenWeb(new Guid(selectedWebId)))
				{
					SPList list = web.Lists[new Guid(selectedList)];
					InitializeDocumentFilteringSection(list,folderId);
				}
			}
		}

		protected override CommonLookupRelationshipsEditor LoadLookupRelationshipsEditor()
		{
			// The relationships editor is loaded as a user control by file name and cast to the
			// base editor type.
			return (CommonLookupRelationshipsEditor) LoadControl("CascadedLookupRelationshipsEditor.ascx");
		}

		protected override string GetCurrentLookupWebID()
		{
			// Returns "" when the web dropdown is hidden, which happens when the field already has
			// a stored web.
			return DropDownWeb.Visible ? DropDownWeb.SelectedValue : "";
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// Rendering is passed to LicenseUtility along with the product info and base.Render as
			// the callback that produces the normal output.
			LicenseUtility.Render(CascadedLookupField.GetProductInfo(), base.Render, writer, this);
		}

        protected override CommonLookupConvertFieldHelper CreateLookupConverterFieldHelper(CommonLookupField field, SPList list)
        {
            return new CascadedLookupConvertFieldHelper(field, list);
        }
	    
		#region Compability Mode

		protected override bool SupporPickerDialog
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Postback handler for a new web: it refills the lists, which in turn refill the columns
		/// and views, then reinitialises the relationships editor and moves focus to the list
		/// dropdown.
		/// </summary>
		protected void SelectedTargetWebChanged(object sender, EventArgs args)
		{
			TryCatch.Run(
				delegate
				{
					if (this.DropDownWeb.SelectedIndex > -1)
					{
						SetTargetList(this.DropDownWeb.SelectedValue, true);
						InitializeRelationshipsEditorWithField(true, true);
						Page.SetFocus(this.DropDownList);
					}
				});
		}

		protected void SelectedTargetListChanged(object sender, EventArgs args)
		{
			TryCatch.Run(
				delegate
				{
					if (this.DropDownList.SelectedIndex > -1)
					{
						// When the web dropdown has no items, the web id stored in ViewState is
						// used instead.
						var webId = this.DropDownWeb.Items.Count > 0 ? DropDownWeb.SelectedValue : TargetWebId;
						SetTargetColumn(webId, this.DropDownList.SelectedValue);
						SetTargetListView(webId, this.DropDownList.SelectedValue);
						InitializeRelationshipsEditorWithField(true, false);
						// Folder id 0 resets the folder filter, because folders of the previous
						// list do not apply to the new one.
						InitializeDocumentFilteringSection(0);
						Page.SetFocus(this.DropDownField);
					}
				});
		}

		/// <summary>
		/// ViewState-backed so the choice survives postbacks; it reads as "" when never set.
		/// </summary>
		private string TargetWebId
		{
			get
			{
				object val = ViewState["TargetWebId"];
				return (val == null) ? "" : (string)val;
			}

			set
			{
				ViewState["TargetWebId"] = value;
			}
		}

		private string TargetListId
		{
			get
			{
				object val = ViewState["TargetListId"];
				return (val == null) ? "" : (string)val;
			}

			// Empty input is ignored and the previous value kept. Any other value is parsed and
			// stored in braced "B" form, the same format the list dropdown values use, so
			// AddItemToDropDown can match the selection. For example, an id given in upper case
			// without braces is stored braced and in lower case.
			set
			{
				if (!String.IsNullOrEmpty(value)) 
				{
					Guid idList = new Guid(value.ToLower());
					ViewState["TargetListId"] = idList.ToString("B");
				}
			}
		}

		private string TargetListViewId
		{
			get
			{
				object val = ViewState["TargetListViewId"];
				return (val == null) ? "" : (string)val;
			}

			set
			{
				ViewState["TargetListViewId"] = value;
			}
		}

		private string TargetColumnId
		{
			get
			{
				object val = ViewState["TargetColumnId"];
				// Defaults to the "Title" column when no display column was stored or validated.
				return (val == null) ? "Title" : (string)val;
			}

			set
			{
				ViewState["TargetColumnId"] = value;
			}
		}        

		/// <summary>
		/// Lists every web of the current site collection, using each web's id as the value and its
		/// title as the text.
		/// </summary>
		private void SetTargetWeb()
		{
			this.DropDownWeb.Items.Clear();
			
			var ddlItems = new List<ListItem>();

			var webs = Utility.GetCurrentSiteAllWebs();
			foreach (var web in webs)
			{
				ddlItems.Add(new ListItem(web.Value, web.Key.ToString()));
			}


			SPWeb currentWeb = SPContext.Current.Web;
			{
				// Preselects the stored web, or the current web for a new field. Both use
				// Guid.ToString() in the default format, so the ids compare equal to the item
				// values.
				string selId = 
					String.IsNullOrEmpty(TargetWebId) ? currentWeb.ID.ToString() : TargetWebId;

				AddItemToDropDown(DropDownWeb, ddlItems, selId);
				if (ddlItems.Count > 0)
				{
					// Continues the chain from the web that actually ended up selected.
					SetTargetList(DropDownWeb.SelectedValue, true);
				}

			}
		}

		/// <summary>
		/// Fills the list dropdown with the web's non-hidden lists and preselects TargetListId.
		/// setTargetColumn lets the caller skip refilling the column dropdowns; the view dropdown
		/// is refilled whenever there is a list.
		/// </summary>
		private void SetTargetList(string selectedWebId, bool setTargetColumn)
		{
			this.DropDownList.Items.Clear();
			if (!String.IsNullOrEmpty(selectedWebId))
			{
				SPSite curSite = (SPContext.Current.Site);
				using (SPWeb web = curSite.OpenWeb(new Guid(selectedWebId)))
				{
					var ddlItems = new List<ListItem>();

					SPListCollection sPListCollection = web.Lists;
					foreach (SPList list in sPListCollection)
					{
						if (!list.Hidden)
						{
							ddlItems.Add(new ListItem(list.Title, list.ID.ToString("B")));
						}
					}

					AddItemToDropDown(DropDownList, ddlItems, TargetListId);
					if (ddlItems.Count > 0)
					{
						if (setTargetColumn)
						{
							SetTargetColumn(selectedWebId, DropDownList.SelectedValue);							
						}
						SetTargetListView(selectedWebId, DropDownList.SelectedValue);
					}
				}
			}
		}

		private void SetTargetListView(string webId, string selectedListId)
		{
			// Cleared first so that an empty web or list id leaves no stale views behind.
			this.DropDownView.Items.Clear();
			if (!String.IsNullOrEmpty(webId) && !String.IsNullOrEmpty(selectedListId))
			{
				SPSite curSite = (SPContext.Current.Site);
				using (SPWeb web = curSite.OpenWeb(new Guid(webId)))
				{
					SPList list = web.Lists[new Guid(selectedListId)];
					// Delegates to the base overload, which preselects the stored view id.
					SetTargetListView(list, TargetListViewId);
				}
			}
		}

		#region TargetColumn

		/// <summary>
		/// Fills three dropdowns from one open web: the display column from the target list, the
		/// parent column from the list or content type being edited, and the cascaded filter column
		/// from the target list.
		/// </summary>
		private void SetTargetColumn(string webId, string selectedListId)
		{
			this.DropDownField.Items.Clear();

			if (!String.IsNullOrEmpty(webId) && !String.IsNullOrEmpty(selectedListId))
			{
				SPSite curSite = (SPContext.Current.Site);
				using (SPWeb web = curSite.OpenWeb(new Guid(webId)))
				{
					SPList list = web.Lists[new Guid(selectedListId)];
					SetTargetColumn(list, TargetColumnId);
					CascadedLookupField fieldLookup = LookupField as CascadedLookupField;

					SetParentLookupColumn(fieldLookup);
					// The filter column candidates come from the target list's fields, preselected
					// by the field's stored filter column name and led by a blank entry.
					SetTargetColumn(DropDownCascadedFilterColumn,
						list.Fields, (fieldLookup == null) ? "" : fieldLookup.CascadedLookupFilterColumnName, true,
						CanBeFilteredColumn);
					
					// The parent dropdown's client onchange receives the filter dropdown's client
					// id so the script can act on it without a postback.
					DropDownParentLookupColumn.Attributes["onchange"] = String.Format("CascadedLookup_OnChangeParent( this,'{0}')", DropDownCascadedFilterColumn.ClientID);

				}
			}
		}


		// sets target columns: ctrlList is column selector. 
		private void SetTargetColumn(DropDownList ctrlList, SPFieldCollection fields,
			string selColumnID, bool addBlank, CheckColumnHadler handler)
		{
			// Generic filler for a column dropdown: the handler decides which fields qualify, and
			// each item's value is the field's internal name.
			ctrlList.Items.Clear();
			List<ListItem> ddlItems = new List<ListItem>();

			if (fields != null)
			{
				Utility.GoToAllFields(fields, delegate(SPField field)
				{
					if (handler(field))
					{
						ListItem info = new ListItem();
						// The text joins the title and the authoring info with spaces, which helps
						// tell apart columns with the same title.
						info.Text = field.Title + " " + field.AuthoringInfo + " ";
						info.Value = field.InternalName;
						ddlItems.Add(info);
					}
				});

				if (0 < ddlItems.Count)
				{
					// Sorted by display text with the culture-aware string comparison.
					ddlItems.Sort((item1, item2) =>
					{
                        return item1.Text.CompareTo(item2.Text);
					});
				}
			}

			// add blank option
			if (addBlank)
			{
				// The blank option is inserted after sorting, so it is always index 0 with value
				// "". OnPreRender depends on this when it resets to index 0.
				ListItem emptyItem = new ListItem(SPResource.GetString("LookupFieldNoneOption", new object[0]), "");
				ddlItems.Insert(0, emptyItem);
			}

			ControlUtility.AddItemToDropDown(ctrlList, ddlItems, selColumnID, false);
		}

		/// <summary>
		/// Parent candidates come from the list or content type whose column is being edited.
		/// </summary>
		private void SetParentLookupColumn(CascadedLookupField fieldCascadedLookup)
		{
			SPList curList = SPContext.Current.List;
			SPFieldCollection fields = null;
			if (curList != null)
			{
				fields = curList.Fields;
			}
			else if (CurrentContentType != null)
			{
				fields = CurrentContentType.Fields;
			}
			else if (fieldCascadedLookup != null && !string.IsNullOrEmpty(fieldCascadedLookup.CascadedLookupParentColumnName))
			{
				LabelParentColumn.Text = fieldCascadedLookup.CascadedLookupParentColumnName;

				LabelParentColumn.Visible = true;
				DropDownParentLookupColumn.Visible = false;
			}

			SetTargetColumn(DropDownParentLookupColumn, fields,
				(fieldCascadedLookup == null) ? "" : fieldCascadedLookup.CascadedLookupParentColumnName, true,
				delegate(SPField field)
				{
					// must skip itself filtered control because of referential cross cyclic
					bool canBeFilter = CanBeParentLookupColumn(field) && (fieldCascadedLookup == null || !field.Id.Equals(fieldCascadedLookup.Id));
					return canBeFilter;
				});
		}


		/// <summary>
		/// A parent must be visible, writable, and one of the choice, lookup, boolean or text field
		/// types.
		/// </summary>
		private bool CanBeParentLookupColumn(SPField field)
		{
			bool result = false;
			if (!field.Hidden && !field.ReadOnlyField)
			{
				result = (field is SPFieldChoice || field is SPFieldMultiChoice || field is SPFieldLookup
								|| field is SPFieldBoolean || field is SPFieldText);
			}
			return result;
		}

		/// <summary>
		/// Same type rule as for parents, except that the ContentType column qualifies only when
		/// its list allows content types.
		/// </summary>
		private bool CanBeFilteredColumn(SPField field)
		{
			bool result = false;
			if (field.Hidden || field.ReadOnlyField)
			{
				return result;
			}

			if (String.Equals(field.InternalName, "ContentType"))
			{
				SPList list = field.ParentList;
				
				result = (list.AllowContentTypes);
			}
			else
			{
				result = (field is SPFieldChoice || field is SPFieldMultiChoice || field is SPFieldLookup
										|| field is SPFieldBoolean || field is SPFieldText);
			}

			return result;
		}
		#endregion

		#endregion

		delegate bool CheckColumnHadler(SPField field);

		/// <summary>
		/// The properties below give the base editor the controls it works with. A null return
		/// tells it that the feature has no control in this editor.
		/// </summary>
		protected override CheckBox CheckUseFilterByViewControl
		{
			get
			{
				return this.CheckUseFilterByView;
			}
		}

		protected override DropDownList DropDownViewControl
		{
			get { return this.DropDownView; }
		}

		/// <summary>
		/// No picker dialog here, matching SupporPickerDialog returning false.
		/// </summary>
		protected override CheckBox CheckUsePickerDialogControl
		{
			get { return null; }
		}

		protected override GroupedItemPicker PickerShowFieldsPickerControl
		{
			get { return null; }
		}

		protected override CheckBox CheckAllowMultiValueControl
		{
			get { return this.CheckAllowMultiValue; }
		}

		protected override DropDownList DropDownFieldControl
		{
			get { return this.DropDownField; }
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
			get { return this.CellListViewFilter; }
		}

		protected override HtmlControl PickerDialogAreaControl
		{
			get { return null; }
		}

		protected override Label AvailableListColumnsControl
		{
			get { return null; }
		}

		protected override Label ShowInPickerDialogControl
		{
			get { return null; }
		}

		protected override HtmlButton ButtonUpControl
		{
			get { return null; }
		}

		protected override HtmlButton ButtonDownControl
		{
			get { return null; }
		}

		protected override HtmlButton AddButtonControl
		{
			get { return null; }
		}

		protected override HtmlButton RemoveButtonControl
		{
			get { return null; }
		}

		protected override SPHtmlSelect SelectResultControl
		{
			get { return null; }
		}

		protected override SPHtmlSelect SelectCandidateControl
		{
			get { return null; }
		}

		/// <summary>
		/// Checkbox list the base editor uses for choosing dependent lookup fields.
		/// </summary>
		protected override CheckBoxList CheckListDependentLookupFieldsControl
		{
			get { return this.CbxlDependentLookupFields; }
		}

		protected override InputFormControl FormLabelDependentLookupFieldsControl
		{
			get { return this.ifcLabelDependentLookupFields; }
		}

		#region DocumentFiltering Section

		protected override InputFormControl FormFilterBySubFolderControl
		{
			get { return this.FormFilterBySubFolder; }
		}

		protected override CheckBox CheckUseFilterByFoldersControl
		{
			get { return this.CheckUseFilterByFolders; }
		}

		protected override DropDownList DropDownFoldersControl
		{
			get { return this.DropDownFolders; }
		}

		protected override InputFormControl FormDocumentItemTypesControl
		{
			get { return this.FormDocumentItemTypes; }
		}

		protected override Literal LiteralItemsTypeControl
		{
			get { return this.LiteralItemsType; }
		}

		protected override RadioButtonList DocumentRadioItemTypesControl
		{
			get { return this.DocumentRadioItemTypes;}
		}

		protected override HtmlControl CellSubFoldersFilterControl
		{
			get { return this.CellSubFoldersFilter;}
		}

		/// <summary>
		/// The six view-scope captions, given to the base editor in the order listed.
		/// </summary>
		protected override string[] STRINGS_DocumentViewModes
		{
			get { return strings_DocumentViewModes; }
		}
		#endregion

		#region Compatibility mode
		protected override RadioButtonList DatabaseModeControl
		{
			get { return this.listDatabaseMode; }
		}

		protected override string[] STRINGS_DatabaseModes
		{
			get { return strings_DatabaseModes; }
		}

		protected override RadioButtonList ItemsEditingControl
		{
			get { return this.listItemsEditing; }
		}
		
		/// <summary>
		/// Captions for the item editing choices, taken from this field's runtime resources.
		/// </summary>
		protected override string STRING_AllowItemEditing_None
		{
			get { return RunTimeResources.txt_AllowEditItem_None; }
		}

		protected override string STRING_AllowItemEditing_Custom
		{
			get { return RunTimeResources.txt_AllowEditItem_Custom; }
		}

		protected override TextBox TextDefaultValueControl
		{
            get { return this.TextDefaultValue; }
		}

		/// <summary>
		/// This editor has no row limit setting.
		/// </summary>
		protected override Label LabelRowLimitControl
		{
			get { return null; }
		}

		protected override TextBox TextRowLimitControl
		{
			get { return null; }
		}
		#endregion

		/// <summary>
		/// Conversion helper for switching a column to or from this field type. It supplies the
		/// single- and multi-value type names and the captions for the conversion form.
		/// </summary>
		private class CascadedLookupConvertFieldHelper : CommonLookupConvertFieldHelper
		{
			public CascadedLookupConvertFieldHelper(CommonLookupField field, SPList list)
				: base(field, list)
			{
			}

			protected override string LookupFieldTypeName
			{
				// Type name of the single-value cascaded lookup field, used for conversion.
				get { return "CysaRix.CascadedLookup"; }
			}

			protected override string LookupMultiFieldTypeName
			{
				// Type name of the multi-value variant.
				get { return "CysaRix.CascadedLookupMulti"; }
			}

			protected override string ConvertTo_FormSectionTitle
			{
				get { return RunTimeResources.ConvertTo_FormSectionTitle; }
			}

			protected override string ConvertTo_FormSectionDescription
			{
				get { return RunTimeResources.ConvertTo_FormSectionDescription; }
			}

			protected override string ConvertTo_FormControlTitle
			{
				get { return RunTimeResources.ConvertTo_FormControlTitle; }
			}

			protected override string ConvertTo_ButtonText
			{
				get { return RunTimeResources.ConvertTo_ButtonText; }
			}

			protected override string ConvertTo_ConfirmMessage
			{
				get { return RunTimeResources.ConvertTo_ConfirmMessage; }
			}

			protected override string ConvertFrom_FormSectionTitle
			{
				get { return RunTimeResources.ConvertFrom_FormSectionTitle; }
			}

			protected override string ConvertFrom_FormSectionDescription
			{
				get { return RunTimeResources.ConvertFrom_FormSectionDescription; }
			}

			protected override string ConvertFrom_FormControlTitle
			{
				get { return RunTimeResources.ConvertFrom_FormControlTitle; }
			}

			protected override string ConvertFrom_ButtonText
			{
				get { return RunTimeResources.ConvertFrom_ButtonText; }
			}

			protected override string ConvertFrom_ConfirmMessage
			{
				get { return RunTimeResources.ConvertFrom_ConfirmMessage; }
			}

			/// <summary>
			/// Caption for choosing which column to convert.
			/// </summary>
			protected override string Convert_ListColumns_SelectColumn
			{
				get { return RunTimeResources.Convert_ListColumns_SelectColumn; }
			}
		}
	}
}
