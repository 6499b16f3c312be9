/*
 * Provides the editor for a cross-site lookup column, where an admin picks a web in the current
 * site collection, a list in it, a display column and an optional filter view. Web, list, view and
 * column choices are kept in ViewState; on the first request they are loaded from the existing
 * field and then drive a cascade that fills the web, list, column and view dropdowns in that
 * order. Postback handlers rerun the lower part of that cascade when the web or list changes.
 * OnSaveChange writes the web and list only while their dropdowns are visible, and it writes the
 * item-adding mode. The control-returning property overrides give the base editor access to the
 * page's controls.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;

using CysaRix.SharePoint.Common;
using CysaRix.License;

namespace CysaRix.SiteColumns
{
	/// <summary>
	/// Editor page control for cross-site lookup fields; the shared lookup-editing logic lives in
	/// CommonLookupFieldEditor, and this class adds web/list targeting across the site collection
	/// and the item-adding options.
	/// </summary>
	[System.CLSCompliant(false)]
	public class CrossSiteLookupFieldEditor :
		CommonLookupFieldEditor
	{
		/// <summary>
		/// Supplies the cross-site field type names and the localized texts that the base convert
		/// helper uses for its convert-to and convert-from UI; CreateLookupConverterFieldHelper
		/// creates it.
		/// </summary>
		private class CrossSiteLookupConvertFieldHelper : CommonLookupFieldEditor.CommonLookupConvertFieldHelper
		{
			public CrossSiteLookupConvertFieldHelper(CommonLookupField @field, SPList list)
				: base(@field, list)
			{
			}

			protected override string LookupFieldTypeName
			{
				get
				{
					// Field type name used for the single-value variant; it must match the
					// registered field type exactly.
					return "CysaRix.CrossSiteLookup";
				}
			}

			protected override string LookupMultiFieldTypeName
			{
				get
				{
					// Field type name used for the multi-value variant.
					return "CysaRix.CrossSiteLookupMulti";
				}
			}

			protected override string ConvertTo_FormSectionTitle
			{
				get
				{
					return CysaRix.SiteColumns.Resources.RunTime.CysaRix_CrossSiteLookup.ConvertTo_FormSectionTitle;
				}
			}

			protected override string ConvertTo_FormSectionDescription
			{
				get
				{
					return CysaRix.SiteColumns.Resources.RunTime.CysaRix_CrossSiteLookup.ConvertTo_FormSectionDescription;
				}
			}

			protected override string ConvertTo_FormControlTitle
			{
				get
				{
					return CysaRix.SiteColumns.Resources.RunTime.CysaRix_CrossSiteLookup.ConvertTo_FormControlTitle;
				}
			}

			protected override string ConvertTo_ButtonText
			{
				get
				{
					return CysaRix.SiteColumns.Resources.RunTime.CysaRix_CrossSiteLookup.ConvertTo_ButtonText;
				}
			}

			protected override string ConvertTo_ConfirmMessage
			{
				get
				{
					return CysaRix.SiteColumns.Resources.RunTime.CysaRix_CrossSiteLookup.ConvertTo_ConfirmMessage;
				}
			}

			protected override string ConvertFrom_FormSectionTitle
			{
				get
				{
					return CysaRix.SiteColumns.Resources.RunTime.CysaRix_CrossSiteLookup.ConvertFrom_FormSectionTitle;
				}
			}

			protected override string ConvertFrom_FormSectionDescription
			{
				get
				{
					return CysaRix.SiteColumns.Resources.RunTime.CysaRix_CrossSiteLookup.ConvertFrom_FormSectionDescription;
				}
			}

			protected override string ConvertFrom_FormControlTitle
			{
				get
				{
					return CysaRix.SiteColumns.Resources.RunTime.CysaRix_CrossSiteLookup.ConvertFrom_FormControlTitle;
				}
			}

			protected override string ConvertFrom_ButtonText
			{
				get
				{
					return CysaRix.SiteColumns.Resources.RunTime.CysaRix_CrossSiteLookup.ConvertFrom_ButtonText;
				}
			}

			protected override string ConvertFrom_ConfirmMessage
			{
				get
				{
					return CysaRix.SiteColumns.Resources.RunTime.CysaRix_CrossSiteLookup.ConvertFrom_ConfirmMessage;
				}
			}

			protected override string Convert_ListColumns_SelectColumn
			{
				get
				{
					return CysaRix.SiteColumns.Resources.RunTime.CysaRix_CrossSiteLookup.Convert_ListColumns_SelectColumn;
				}
			}
		}

		// controls
		protected InputFormSection ifsLookupColumnSettings;
		protected InputFormControl ifcGetInformationInThisSite;
		protected InputFormControl ifcGetInformationInThisList;
		protected InputFormControl ifcDisplayColumn;
		protected Label lbAvailableListColumns;
		protected Label lbShowInPickerDialog;
		/// <summary>
		/// These four dropdowns form a cascade: the selected web decides the list items, and the
		/// selected list decides the column and view items.
		/// </summary>
		protected System.Web.UI.WebControls.DropDownList DropDownWeb;
		protected System.Web.UI.WebControls.DropDownList DropDownList;
		protected System.Web.UI.WebControls.DropDownList DropDownField;
		protected System.Web.UI.WebControls.DropDownList DropDownView;
		/// <summary>
		/// These labels show the web and list name in place of the dropdowns once a target is
		/// stored, so an existing field's web and list are shown read-only.
		/// </summary>
		protected System.Web.UI.WebControls.Label LabelWeb;
		protected System.Web.UI.WebControls.Label LabelList;
		protected System.Web.UI.WebControls.CheckBox CheckAllowMultiValue;
		protected System.Web.UI.WebControls.CheckBox cbxUnlimitedLengthInDocLib;
		protected System.Web.UI.HtmlControls.HtmlGenericControl SpanDocLibWarning;
		protected System.Web.UI.HtmlControls.HtmlGenericControl SpanLengthWarning;
		protected System.Web.UI.HtmlControls.HtmlControl CellListViewFilter;
		protected System.Web.UI.WebControls.CheckBox CheckUseFilterByView;
		protected System.Web.UI.WebControls.CheckBox CheckUsePickerDialog;
		protected Microsoft.SharePoint.WebControls.GroupedItemPicker PickerShowFieldsPicker;
		protected System.Web.UI.HtmlControls.HtmlControl PickerDialogArea;
		protected System.Web.UI.HtmlControls.HtmlButton ButtonUp;
		protected System.Web.UI.HtmlControls.HtmlButton ButtonDown;
		protected System.Web.UI.HtmlControls.HtmlButton AddButton;
		protected System.Web.UI.HtmlControls.HtmlButton RemoveButton;
		protected SPHtmlSelect SelectResult;
		protected SPHtmlSelect SelectCandidate;

		protected System.Web.UI.HtmlControls.HtmlTable TableAddNew;
		protected System.Web.UI.WebControls.Literal LiteralAddNewButtonText;
		protected System.Web.UI.WebControls.TextBox TextAddNewButtonText;
		protected System.Web.UI.HtmlControls.HtmlTable TableAddNewLink;
		protected System.Web.UI.WebControls.Literal LiteralAddNewLinkText;
		protected System.Web.UI.WebControls.TextBox TextAddNewLinkText;

		protected System.Web.UI.WebControls.Literal LiteralItemAdding;
		/// <summary>
		/// These three radios map one-to-one onto LookupAddItemType None, Custom and Online, both
		/// when loading and when saving.
		/// </summary>
		protected System.Web.UI.WebControls.RadioButton RadioNoAdding;
		protected System.Web.UI.WebControls.RadioButton RadioCustomAdding;
		protected System.Web.UI.WebControls.RadioButton RadioOnlineAdding;


		// Dependent Lookup Fields
		protected InputFormControl ifcLabelDependentLookupFields;
		protected System.Web.UI.WebControls.CheckBoxList CbxlDependentLookupFields;

		// Document Library Item Filtering
		protected InputFormControl FormFilterBySubFolder;
		protected System.Web.UI.WebControls.CheckBox CheckUseFilterByFolders;
		protected System.Web.UI.WebControls.DropDownList DropDownFolders;
		protected InputFormControl FormDocumentItemTypes;
		protected Literal LiteralItemsType;
		protected System.Web.UI.WebControls.RadioButtonList DocumentRadioItemTypes;
		protected System.Web.UI.HtmlControls.HtmlControl CellSubFoldersFilter;

		// Compatibility Mode
		protected InputFormSection ifsCompatibilityMode;
		protected InputFormControl FormDatabaseMode;
		/// <summary>
		/// On a new field this list is preselected with the value "1" in InitializeWithField.
		/// </summary>
		protected System.Web.UI.WebControls.RadioButtonList listDatabaseMode;
		protected Literal LiteralCompatibilityModeDescription;
		protected Literal LiteralItemEditing;
		protected System.Web.UI.WebControls.RadioButtonList listItemsEditing;

		// default value
		protected InputFormControl ifcDefaultValue;
		protected TextBox TextDefaultValue;


		#region props
		/// <summary>
		/// Target web GUID string kept in ViewState across postbacks; it is empty until a field's
		/// web is loaded. SetTargetWeb uses it as the preferred selection.
		/// </summary>
		private string TargetWebId
		{
			get
			{
				object value = ViewState["TargetWebId"];
				return (value == null) ? "" : (string)value;
			}
			set
			{
				ViewState["TargetWebId"] = value;
			}
		}

		/// <summary>
		/// Target list ID kept in ViewState in braced GUID form, the same form SetTargetList uses
		/// for list dropdown values, so the stored ID can match a dropdown item.
		/// </summary>
		private string TargetListId
		{
			get
			{
				object value = ViewState["TargetListId"];
				return (value == null) ? "" : (string)value;
			}

			// Null or empty input is ignored and the previous value is kept. Other input is parsed
			// as a GUID, which throws FormatException if it is malformed. For example,
			// "3F2504E0-4F89-11D3-9A0C-0305E82C3301" is stored as
			// "{3f2504e0-4f89-11d3-9a0c-0305e82c3301}".
			set
			{
				if (!String.IsNullOrEmpty(value))
				{
					Guid listId = new Guid(value.ToLower());
					ViewState["TargetListId"] = listId.ToString("B");
				}
			}
		}

		/// <summary>
		/// Preferred filter view ID; SetTargetListView passes it on when it fills the view
		/// dropdown.
		/// </summary>
		private string TargetListViewId
		{
			get
			{
				object value = ViewState["TargetListViewId"];
				return (value == null) ? "" : (string)value;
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
				object value = ViewState["TargetColumnId"];
				// Falls back to "Title" when nothing is stored, so a new field or one whose column
				// lookup failed passes Title as the preferred display column.
				return (value == null) ? "Title" : (string)value;
			}
			set
			{
				ViewState["TargetColumnId"] = value;
			}
		}

		/// <summary>
		/// Tells the base editor to render these settings as a separate form section.
		/// </summary>
		protected override bool DisplayAsNewSection
		{
			get
			{
				return true;
			}
		}

#endregion props

		#region Loading Fields
		/// <summary>
		/// Runs the base initialization first. On the first request it copies the existing field's
		/// web, list, column and view into ViewState, checking that each object still exists. It
		/// then builds the dropdown cascade and the item-adding and folder-filter UI. On postbacks
		/// nothing is reloaded, so the user's selections are kept.
		/// </summary>
		protected override void InitializeWithField(CommonLookupField fieldLookup)
		{
			base.InitializeWithField(fieldLookup);
			TryCatch.Run(
				delegate
				{
					if (fieldLookup != null && !IsPostBack)
					{
						// A missing list throws here, which ends this delegate after TargetWebId
						// is set but before TargetListId is set, so the list dropdown stays
						// selectable.
						TryCatch.RunWithoutException(
							delegate
							{
								SPSite site = SPContext.Current.Site;
								using (SPWeb webLookup = site.OpenWeb(fieldLookup.LookupWebId))
								{
									// Stored before the list check, so the web is kept even when
									// the list lookup fails.
									TargetWebId = fieldLookup.LookupWebId.ToString();

									if (!String.IsNullOrEmpty(fieldLookup.LookupList))
									{
										Guid listId = new Guid(fieldLookup.LookupList);
										SPList list = Utility.GetListById(webLookup.Lists, listId);
										if (list == null)
										{
											throw new SPException(String.Format("Lookup List is not founded. ListId: {0}", listId));
										}
										TargetListId = fieldLookup.LookupList;
										// Column and view checks run in separate delegates. If the
										// column is missing, TargetColumnId keeps its "Title"
										// default. If the view is missing, TargetListViewId stays
										// empty, and neither failure stops the other check.
										TryCatch.RunWithoutException(
											delegate
											{
												if (!String.IsNullOrEmpty(fieldLookup.LookupField))
												{
													SPField targetField = Utility.GetFieldByInternalName(list.Fields, fieldLookup.LookupField);
													if (targetField == null)
													{
														throw new SPException(String.Format("Lookup Field is not founded. Field: {0}", fieldLookup.LookupField));
													}
													TargetColumnId =  fieldLookup.LookupField;
												}
											}
										);
										TryCatch.RunWithoutException(
											delegate
											{
												string listViewId = fieldLookup.ListViewFilter;
												if ( !String.IsNullOrEmpty(listViewId) )
												{
													// A malformed view ID throws from the Guid
													// constructor, which ends this delegate in the same
													// way as a missing view.
													SPView targetView = Utility.GetViewById(list.Views, new Guid(listViewId));
													if ( targetView == null )
													{
														throw new SPException(String.Format("Filter View is not founded. ViewId: {0}", listViewId));
													}
													TargetListViewId = fieldLookup.ListViewFilter;
												}
											}
										);
									}
								}
							}
						);
					}

					if (!IsPostBack)
					{
						// new item form
						if (fieldLookup == null)
						{
							// initialize with default
							ControlUtility.SetDropDownSelectedValue(listDatabaseMode, 1.ToString());
						}

						// SetTargetWeb fills all four dropdowns using the ViewState IDs stored
						// above, and the labels then copy the selected web and list names.
						SetTargetWeb();
						if (DropDownWeb.SelectedItem != null)
						{
							LabelWeb.Text = DropDownWeb.SelectedItem.Text;
						}
						if (DropDownList.SelectedItem != null)
						{
							LabelList.Text = DropDownList.SelectedItem.Text;
						}

						// get URL address
						string url = Request.Url.AbsoluteUri;
						if (!String.IsNullOrEmpty(url))
						{
							// A stored list or web swaps its dropdown for the read-only label.
							// This visibility later decides whether OnSaveChange writes web and
							// list, and what GetCurrentLookupWebID returns.
							LabelList.Visible = !String.IsNullOrEmpty(TargetListId);
							LabelWeb.Visible = !String.IsNullOrEmpty(TargetWebId);
							DropDownList.Visible = String.IsNullOrEmpty(TargetListId);
							DropDownWeb.Visible = String.IsNullOrEmpty(TargetWebId);

						}

						CrossSiteLookupField field = fieldLookup as CrossSiteLookupField;
						// A new field, or any field that is not a CrossSiteLookupField, starts
						// with no item adding.
						LookupAddItemType addType = field == null ? LookupAddItemType.None : field.LookupAddItemType;
						RadioNoAdding.Checked = (addType == LookupAddItemType.None);
						RadioCustomAdding.Checked = (addType == LookupAddItemType.Custom);
						RadioOnlineAdding.Checked = (addType == LookupAddItemType.Online);
						// Each radio calls the client-side UpdateButtonTextEnabling with both
						// table client IDs and its own mode code. For example, RadioCustomAdding
						// gets "UpdateButtonTextEnabling('<link table id>', '<button table id>', 1
						// );".
						string formattedPostClick = "UpdateButtonTextEnabling('" + this.TableAddNewLink.ClientID + "', '" + this.TableAddNew.ClientID + "', {0} );";
						RadioNoAdding.Attributes["onclick"] = String.Format(formattedPostClick, "0");
						RadioCustomAdding.Attributes["onclick"] = String.Format(formattedPostClick, "1");
						RadioOnlineAdding.Attributes["onclick"] = String.Format(formattedPostClick, "2");

						LiteralItemAdding.Text = Resources.RunTime.CysaRix_CrossSiteLookup.txt_AddNewItemCaption;
						RadioNoAdding.Text = Resources.RunTime.CysaRix_CrossSiteLookup.txt_AllowAddNewItem_None;
						RadioCustomAdding.Text = Resources.RunTime.CysaRix_CrossSiteLookup.txt_AllowAddNewItem_Custom;
						RadioOnlineAdding.Text = Resources.RunTime.CysaRix_CrossSiteLookup.txt_AllowAddNewItem_Online;
						// CreateChildControls also assigns these two texts on the first request,
						// so whichever of the two runs later decides the initial value.
						TextAddNewButtonText.Text = (field == null) ? CrossSiteLookupField.PROPERTY_AddNewButtonText_DEFAULT : field.AddNewButtonText;
						TextAddNewLinkText.Text = (field == null) ? CrossSiteLookupField.PROPERTY_AddNewLinkText_DEFAULT : field.AddNewLinkText;

						// Uses the base class's LookupField, not the fieldLookup parameter, and
						// passes folder 0 when there is no field.
						int subfolderFilter = (LookupField == null) ? 0 : LookupField.SubFolderFilter;
						InitializeDocumentFilteringSection(subfolderFilter);
					}
				}
			);
		}
		#endregion Loading Fields

		#region Saving Fields
		/// <summary>
		/// Runs the base save first, then writes the target web and list and the item-adding
		/// settings to the field. Web and list are written only when their dropdowns are visible,
		/// which on a loaded field means no stored ID existed for them. How they are written
		/// depends on the SharePoint version and, for the list, on whether the field is new.
		/// </summary>
		protected override void OnSaveChange(CommonLookupField fieldLookup, bool isNewField)
		{
			base.OnSaveChange(fieldLookup, isNewField);

			TryCatch.Run(
				delegate
				{
					if (fieldLookup != null)
					{
						if (DropDownWeb.Visible)
						{
							if (Utility.IsSharePoint2010)
							{
								// Throws FormatException if no web is selected, because an empty
								// SelectedValue is not a valid GUID.
								fieldLookup.LookupWebId = new Guid(DropDownWeb.SelectedValue);
							}
							else
							{
								// "WebId" = DropDownWeb.SelectedValue
								fieldLookup.Helper.SetFieldAttributeValue("WebId", DropDownWeb.SelectedValue);
							}
						}
						if (DropDownList.Visible)
						{
							// On SharePoint 2010, or for a new field, the list goes through the
							// LookupList property. On other versions an existing field gets the
							// raw "List" attribute.
							if (Utility.IsSharePoint2010)
							{
								fieldLookup.LookupList = DropDownList.SelectedValue;
							}
							else if (isNewField)
							{
								fieldLookup.LookupList = DropDownList.SelectedValue;
							}
							else
							{
								// "List" = DropDownList.SelectedValue
								fieldLookup.Helper.SetFieldAttributeValue("List", DropDownList.SelectedValue);
							}
						}

						// If no radio is checked, the mode stays None.
						LookupAddItemType addType = LookupAddItemType.None;
						if (RadioNoAdding.Checked)
						{
							addType = LookupAddItemType.None;
						}
						else if (RadioCustomAdding.Checked)
						{
							addType = LookupAddItemType.Custom;
						}
						else if (RadioOnlineAdding.Checked)
						{
							addType = LookupAddItemType.Online;
						}
						// Stored as the enum's integer value. Each caption text is saved only for
						// its own mode, so the other mode's text keeps its earlier value.
						fieldLookup.Helper.SetPropertyValue("ItemsAddingType", (int)addType, isNewField);
						if (addType == LookupAddItemType.Online)
						{
							fieldLookup.Helper.SetPropertyValue("AddNewButtonText", TextAddNewButtonText.Text, isNewField);
						}
						if (addType == LookupAddItemType.Custom)
						{
							fieldLookup.Helper.SetPropertyValue("AddNewLinkText", TextAddNewLinkText.Text, isNewField);
						}
					}
				}
			);
		}
		#endregion Saving Fields

		#region UI


		/// <summary>
		/// Sets localized captions for sections, labels, buttons and checkboxes on the first
		/// request only; postbacks skip these assignments.
		/// </summary>
		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			TryCatch.Run(
				delegate
				{
					if (!IsPostBack)
					{
						this.ifsLookupColumnSettings.Title = Resources.RunTime.CysaRix_CrossSiteLookup.txt_LookupColumnSettings;
						this.ifsLookupColumnSettings.Description = Resources.RunTime.CysaRix_CrossSiteLookup.txt_PropertiesGroupDescription;
						this.ifcGetInformationInThisSite.LabelText = Resources.RunTime.CysaRix_CrossSiteLookup.txt_GetInformationInThisSite;
						this.ifcGetInformationInThisList.LabelText = Resources.RunTime.CysaRix_CrossSiteLookup.txt_GetInformationInThisList;
						this.ifcDisplayColumn.LabelText = Resources.RunTime.CysaRix_CrossSiteLookup.txt_DisplayColumn;
						this.CheckUsePickerDialog.Text = Resources.RunTime.CysaRix_CrossSiteLookup.txt_UsePickerDialog;
						this.CheckUsePickerDialog.ToolTip = Resources.RunTime.CysaRix_CrossSiteLookup.txt_UsePickerDialog;
						this.lbAvailableListColumns.Text = Resources.RunTime.CysaRix_CrossSiteLookup.txt_AvailableListColumns;
						this.lbShowInPickerDialog.Text = Resources.RunTime.CysaRix_CrossSiteLookup.txt_ShowInPickerDialog;
						this.CheckUseFilterByView.Text = Resources.RunTime.CysaRix_CrossSiteLookup.txt_UseFilterByListView;
						this.CheckUseFilterByView.ToolTip = Resources.RunTime.CysaRix_CrossSiteLookup.txt_UseFilterByListView;

						ButtonUp.InnerText = Resources.RunTime.CysaRix_CrossSiteLookup.txt_Up;
						ButtonDown.InnerText = Resources.RunTime.CysaRix_CrossSiteLookup.txt_Down;

						LiteralAddNewButtonText.Text = Resources.RunTime.CysaRix_CrossSiteLookup.txt_AddNewButtonTextCaption;
						TextAddNewButtonText.Text = Resources.RunTime.CysaRix_CrossSiteLookup.txt_AddNewButtonText;

						LiteralAddNewLinkText.Text = Resources.RunTime.CysaRix_CrossSiteLookup.txt_AddNewLinkTextCaption;
						TextAddNewLinkText.Text = Resources.RunTime.CysaRix_CrossSiteLookup.txt_AddNewLinkText;

						CheckUseFilterByFolders.Text = Resources.RunTime.CysaRix_CrossSiteLookup.txt_FilterBySubFolder;
						LiteralItemsType.Text = Resources.RunTime.CysaRix_CrossSiteLookup.txt_ViewScope;

						ifsCompatibilityMode.Title = Resources.RunTime.CysaRix_CrossSiteLookup.txt_CompatibilityMode;
						LiteralCompatibilityModeDescription.Text = Resources.RunTime.CysaRix_CrossSiteLookup.txt_CompatibilityMode_desc;
						FormDatabaseMode.LabelText = Resources.RunTime.CysaRix_CrossSiteLookup.txt_DatabaseViewMode;
						LiteralItemEditing.Text = Resources.RunTime.CysaRix_CrossSiteLookup.txt_AllowEditItemCaption;

						ifcDefaultValue.LabelText = Resources.RunTime.CysaRix_CrossSiteLookup.txt_DefaultValue;
					}
				}
			);
		}
		/// <summary>
		/// Decides whether the Online adding mode is allowed. It is allowed only when the view
		/// filter is off, the selected list is not a document library, and the selected display
		/// column is a writable Text field. It then fixes up the radios and shows only the caption
		/// table for the checked mode.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			TryCatch.Run(
				delegate
				{
					// Starts false and becomes true only if the whole check below completes. An
					// exception thrown inside the delegate, such as from an empty web or list
					// selection, leaves it false.
					bool enableAllowOnlineEditing = false;
					TryCatch.RunWithoutException(
						delegate
						{
							if (!CheckUseFilterByView.Checked)
							{
								SPSite site = SPContext.Current.Site;
								using (SPWeb currentWeb = site.OpenWeb(new Guid(DropDownWeb.SelectedValue)))
								{
									SPList list = currentWeb.Lists[new Guid(DropDownList.SelectedValue)];
									if (list.BaseType != SPBaseType.DocumentLibrary)
									{
										SPField field = Utility.GetFieldByInternalName(list.Fields, DropDownField.SelectedValue);
										enableAllowOnlineEditing = GetIsFieldSupportOnlineItemsAdding(field);
									}
								}
							}
						}
					);

					// If Online is checked but not allowed, for example because the display column
					// is a number, the choice is moved to Custom rather than left checked on a
					// disabled radio.
					if (!enableAllowOnlineEditing && RadioOnlineAdding.Checked)
					{
						RadioOnlineAdding.Checked = false;
						RadioCustomAdding.Checked = true;
					}
					RadioOnlineAdding.Enabled = enableAllowOnlineEditing;

					bool showCustomConfiguration = true;
					if (!showCustomConfiguration && RadioCustomAdding.Checked)
					{
						RadioNoAdding.Checked = true;
					}
					RadioCustomAdding.Visible = showCustomConfiguration;

					// The button-text table is shown only for Online, and the link-text table only
					// for Custom. This matches the mode codes 2 and 1 sent by the client-side
					// onclick.
					TableAddNew.Style[HtmlTextWriterStyle.Display] = (RadioOnlineAdding.Checked ? "" : "none");
					TableAddNewLink.Style[HtmlTextWriterStyle.Display] = (RadioCustomAdding.Checked ? "" : "none");
				}
			);
		}

		#endregion UI

		#region PickersInitialization
		/// <summary>
		/// Fills the column picker from the currently selected web and list, not from the ViewState
		/// IDs.
		/// </summary>
		protected override void FillFieldsPicker()
		{
			TryCatch.Run(
				delegate
				{
					base.FillFieldsPicker(DropDownWeb.SelectedValue, DropDownList.SelectedValue);
				}
			);
		}

		/// <summary>
		/// Builds the document filtering section for the selected list with the given folder ID. It
		/// does nothing when either the web or the list selection is empty. The web is opened in a
		/// using block and disposed after the base call.
		/// </summary>
		protected void InitializeDocumentFilteringSection(int folderId)
		{
			string webId = DropDownWeb.SelectedValue;
			string listId = DropDownList.SelectedValue;
			if (!String.IsNullOrEmpty(webId) && !String.IsNullOrEmpty(listId))
			{
				SPSite site = SPContext.Current.Site;
				using (SPWeb webLookup = site.OpenWeb(new Guid(webId)))
				{
					SPList siteList = webLookup.Lists[new Guid(listId)];

					base.InitializeDocumentFilteringSection(siteList, folderId);
				}
			}
		}

		/// <summary>
		/// Loads the relationships sub-editor from its user control; the cast fails if that control
		/// is not a CommonLookupRelationshipsEditor.
		/// </summary>
		protected override CommonLookupRelationshipsEditor LoadLookupRelationshipsEditor()
		{
			return (CommonLookupRelationshipsEditor)LoadControl("CrossSiteLookupRelationshipsEditor.ascx");
		}

		/// <summary>
		/// Returns an empty string when the web dropdown is hidden, that is when the web is already
		/// stored and shown as a label. Otherwise it returns the selected web GUID string.
		/// </summary>
		protected override string GetCurrentLookupWebID()
		{
			if (!(DropDownWeb.Visible))
			{
				return "";
			}
			else
			{
				return DropDownWeb.SelectedValue;
			}
		}


		#endregion PickersInitialization

		/// <summary>
		/// Rendering goes through LicenseUtility.Render, which receives the product info and
		/// base.Render as the callback that writes the normal output.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			LicenseUtility.Render(CrossSiteLookupField.GetProductInfo(), base.Render, writer, this);
		}

		/// <summary>
		/// Factory the base editor calls to get the cross-site convert helper for a field and list.
		/// </summary>
		protected override CommonLookupFieldEditor.CommonLookupConvertFieldHelper CreateLookupConverterFieldHelper(CommonLookupField @field, SPList list)
		{
			return new CrossSiteLookupFieldEditor.CrossSiteLookupConvertFieldHelper(field, list);
		}

		/// <summary>
		/// When the web changes, it reloads that web's lists, with the column and view dropdowns
		/// below them, and reinitializes the relationships editor. It then moves focus to the list
		/// dropdown and clears the picker selections.
		/// </summary>
		protected void SelectedTargetWebChanged(object sender, EventArgs args)
		{
			TryCatch.Run(
				delegate
				{
					if (DropDownWeb.SelectedIndex > -1)
					{
						SetTargetList(DropDownWeb.SelectedValue, true);
						InitializeRelationshipsEditorWithField(true, true);
						this.Page.SetFocus(DropDownList);
						ClearPickerSelectedItems();
					}
				}
			);

		}
		/// <summary>
		/// When the list changes, it reloads the column and view dropdowns, the relationships
		/// editor and the folder filter, resetting the folder to 0.
		/// </summary>
		protected void SelectedTargetListChanged(object sender, EventArgs args)
		{
			TryCatch.Run(
				delegate
				{
					if (DropDownList.SelectedIndex > -1)
					{
						// If the web dropdown has no items, the stored TargetWebId is used
						// instead.
						string webIdValue = DropDownWeb.Items.Count > 0 ? DropDownWeb.SelectedValue : TargetWebId;
						SetTargetColumn(webIdValue, DropDownList.SelectedValue);
						SetTargetListView(webIdValue, DropDownList.SelectedValue);
						InitializeRelationshipsEditorWithField(true, false);
						InitializeDocumentFilteringSection(0);
						this.Page.SetFocus(DropDownField);
						ClearPickerSelectedItems();
					}
				}
			);
		}
		#region control initializations
		/// <summary>
		/// Fills the web dropdown with every web that GetCurrentSiteAllWebs returns. The preferred
		/// selection is the stored TargetWebId, or the current web when none is stored. If any
		/// items exist, it continues the cascade into the list dropdown.
		/// </summary>
		private void SetTargetWeb()
		{
			DropDownWeb.Items.Clear();
			List<ListItem> items = new List<ListItem>();

			// select all webs within databasescope
			Dictionary<Guid, string> allWebs = Utility.GetCurrentSiteAllWebs();

			// build web dropdownlist items
			foreach (KeyValuePair<Guid, string> pair in allWebs)
			{
				items.Add(new ListItem(pair.Value, pair.Key.ToString()));
			}

			// finialize with the selected web ID, either the current web or the last selected web
			SPWeb web = SPContext.Current.Web;
			string webId = (String.IsNullOrEmpty(TargetWebId) ? web.ID.ToString() : TargetWebId);

			this.AddItemToDropDown(DropDownWeb, items, webId);
			if (items.Count > 0)
			{
				SetTargetList(DropDownWeb.SelectedValue, true);
			}
		}

		/// <summary>
		/// Lists only non-hidden lists of the given web, using their titles as text and braced
		/// GUIDs as values, and prefers the stored TargetListId. When setTargetColumn is false the
		/// column dropdown is not refilled, but the view dropdown always is. Both callers in this
		/// class pass true.
		/// </summary>
		private void SetTargetList(string selectedWebId, bool setTargetColumn)
		{
			DropDownList.Items.Clear();
			// An empty web ID leaves the list dropdown empty, so the column and view dropdowns are
			// not refilled.
			if (!String.IsNullOrEmpty(selectedWebId))
			{
				// get Selected Web Id from Target Web Dropdown list
				SPSite site = SPContext.Current.Site;
				using (SPWeb web = site.OpenWeb(new Guid(selectedWebId)))
				{
					List<ListItem> items = new List<ListItem>();

					SPListCollection lists = web.Lists;
					foreach (SPList list in lists)
					{
						if (!list.Hidden)
						{
							items.Add(new ListItem(list.Title, list.ID.ToString("B")));
						}
					}

					this.AddItemToDropDown(DropDownList, items, TargetListId);
					if (items.Count > 0)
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

		/// <summary>
		/// Clears the view dropdown, then, when both IDs are present, opens the web and fills the
		/// dropdown through the base overload with TargetListViewId as the preferred view.
		/// </summary>
		private void SetTargetListView(string webId, string selectedListId)
		{
			DropDownView.Items.Clear();
			if (!String.IsNullOrEmpty(webId) && !String.IsNullOrEmpty(selectedListId))
			{
				SPSite site = SPContext.Current.Site;
				using (SPWeb web = site.OpenWeb(new Guid(webId)))
				{
					SPList list = web.Lists[new Guid(selectedListId)];
					SetTargetListView(list, TargetListViewId);
				}
			}
		}

		/// <summary>
		/// Clears the column dropdown and, when both IDs are present, fills it through the base
		/// overload with TargetColumnId as the preferred column, "Title" by default.
		/// </summary>
		private void SetTargetColumn(string webId, string selectedListId)
		{
			DropDownField.Items.Clear();
			if (!String.IsNullOrEmpty(webId) && !String.IsNullOrEmpty(selectedListId))
			{
				SPSite site = SPContext.Current.Site;
				using (SPWeb web = site.OpenWeb(new Guid(webId)))
				{
					SPList list = web.Lists[new Guid(selectedListId)];
					SetTargetColumn(list, TargetColumnId);
				}
			}
		}
		#endregion control initializations

		/// <summary>
		/// Online adding is allowed only for single-line Text columns that are not read-only, so a
		/// Note, Number or computed column returns false.
		/// </summary>
		private bool GetIsFieldSupportOnlineItemsAdding(SPField field)
		{
			return (field.Type == SPFieldType.Text && !field.ReadOnlyField);
		}

#region LookupFieldEditor

		/// <summary>
		/// The overrides from here to the end give the base editor the controls declared on this
		/// page, so its shared logic works on them.
		/// </summary>
		protected override CheckBox CheckUseFilterByViewControl
		{
			get { return this.CheckUseFilterByView; }
		}

		protected override DropDownList DropDownViewControl
		{
			get { return this.DropDownView; }
		}

		protected override CheckBox CheckUsePickerDialogControl
		{
			get { return this.CheckUsePickerDialog; }
		}

		protected override GroupedItemPicker PickerShowFieldsPickerControl
		{
			get { return this.PickerShowFieldsPicker; }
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
			get { return this.cbxUnlimitedLengthInDocLib; }
		}

		protected override HtmlGenericControl SpanDocLibWarningControl
		{
			get { return this.SpanDocLibWarning; }
		}

		protected override HtmlGenericControl SpanLengthWarningControl
		{
			get { return this.SpanLengthWarning; }
		}

		protected override HtmlControl CellListViewFilterControl
		{
			get { return this.CellListViewFilter; }
		}

		protected override HtmlControl PickerDialogAreaControl
		{
			get { return this.PickerDialogArea; }
		}

		protected override Label AvailableListColumnsControl
		{
			get { return this.lbAvailableListColumns; }
		}

		protected override Label ShowInPickerDialogControl
		{
			get { return this.lbShowInPickerDialog; }
		}

		protected override HtmlButton ButtonUpControl
		{
			get { return this.ButtonUp; }
		}

		protected override HtmlButton ButtonDownControl
		{
			get { return this.ButtonDown; }
		}

		protected override HtmlButton AddButtonControl
		{
			get { return this.AddButton; }
		}

		protected override HtmlButton RemoveButtonControl
		{
			get { return this.RemoveButton; }
		}

		protected override SPHtmlSelect SelectResultControl
		{
			get { return this.SelectResult; }
		}

		protected override SPHtmlSelect SelectCandidateControl
		{
			get { return this.SelectCandidate; }
		}

		protected override CheckBoxList CheckListDependentLookupFieldsControl
		{
			get { return this.CbxlDependentLookupFields; }
		}

		protected override InputFormControl FormLabelDependentLookupFieldsControl
		{
			get { return this.ifcLabelDependentLookupFields; }
		}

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
			get { return this.DocumentRadioItemTypes; }
		}

		protected override HtmlControl CellSubFoldersFilterControl
		{
			get { return this.CellSubFoldersFilter; }
		}

		/// <summary>
		/// Six view-scope captions, in this order, given to the base class through
		/// STRINGS_DocumentViewModes; the resource strings are read when each editor instance is
		/// created.
		/// </summary>
		private string[] strings_DocumentViewModes = new string[] {
			Resources.RunTime.CysaRix_CrossSiteLookup.txt_ViewScope_ItemsAndFolders,
			Resources.RunTime.CysaRix_CrossSiteLookup.txt_ViewScope_ItemsAndFoldersRecursive,
			Resources.RunTime.CysaRix_CrossSiteLookup.txt_ViewScope_ItemsOnly,
			Resources.RunTime.CysaRix_CrossSiteLookup.txt_ViewScope_ItemsOnlyRecursive,
			Resources.RunTime.CysaRix_CrossSiteLookup.txt_ViewScope_FoldersOnly,
			Resources.RunTime.CysaRix_CrossSiteLookup.txt_ViewScope_FoldersOnlyRecursive
			};

		protected override string[] STRINGS_DocumentViewModes
		{
			get { return this.strings_DocumentViewModes; }
		}

		protected override RadioButtonList DatabaseModeControl
		{
			get { return this.listDatabaseMode; }
		}

		/// <summary>
		/// Two database-mode captions, read-only first and then edit, given to the base class
		/// through STRINGS_DatabaseModes.
		/// </summary>
		private string[] strings_DatabaseModes = new string[] {
			Resources.RunTime.CysaRix_CrossSiteLookup.txt_DatabaseViewMode_ReadOnly,
			Resources.RunTime.CysaRix_CrossSiteLookup.txt_DatabaseViewMode_Edit
			};

		protected override string[] STRINGS_DatabaseModes
		{
			get { return this.strings_DatabaseModes; }
		}

		protected override RadioButtonList ItemsEditingControl
		{
			get { return this.listItemsEditing; }
		}

		/// <summary>
		/// Captions for the two item-editing choices, read from the resources each time they are
		/// requested.
		/// </summary>
		protected override string STRING_AllowItemEditing_None
		{
			get { return Resources.RunTime.CysaRix_CrossSiteLookup.txt_AllowEditItem_None; }
		}

		protected override string STRING_AllowItemEditing_Custom
		{
			get { return Resources.RunTime.CysaRix_CrossSiteLookup.txt_AllowEditItem_Custom; }
		}
		protected override TextBox TextDefaultValueControl
		{
			get { return this.TextDefaultValue; }
		}
#endregion LookupFieldEditor
	}
}
