/*
 * Provides the editor section for a category column's settings, where each category is a name with
 * a color, plus edit and view formats, fill-in, default value, tooltip mode and image look.
 * CreateChildControls fills the option lists and labels on the first request, and
 * InitializeWithField calls EnsureChildControls before selecting stored values in them, so the
 * lists exist before FindByValue runs. OnSaveChange writes the control values back through
 * categoryField.Helper and sets the field Type to the single-value or multi-value type by edit
 * format. The categories are kept both as the field's Choices and as a "CategorySettings" string
 * of the form Name|HEX;Name|HEX, built by EncodeCategorySettings and read by
 * DecodeCategorySettings. OnPreRender rebinds the default-category list after postback events and
 * attaches the client-side onclick scripts.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebControls;

using CysaRix.SharePoint.Common;
using CysaRix.License;
using CysaRix.SiteColumns.Resources.RunTime;



namespace CysaRix.SiteColumns
{
	//***********************************************************************
	/// <summary>
	///  Provides UI for configuring Categories
	/// </summary>
	[CLSCompliant(false)]
	public class CategoryFieldEditor : UserControl, IFieldEditor
	{
		#region Nested Types
		/// <summary>
		/// Gives the shared convert section the category-specific pieces it needs: the target type
		/// names, which fields may be converted, and the localized section and button texts.
		/// </summary>
		private class CategoryConvertFieldHelper : ConvertFieldHelper
		{
			/// <summary>
			/// Holds no state of its own; the field and list are only passed on to the base class.
			/// </summary>
			public CategoryConvertFieldHelper(SPField @field, SPList list)
				: base(@field, list)
			{ }

			/// <summary>
			/// SPFieldChoice values become the single-value type. Any other field that reaches this
			/// point, which CanFieldBeConvertedToCysaRixColumn limits to SPFieldMultiChoice,
			/// becomes the multi-value type.
			/// </summary>
			protected override string GetNewFieldCysaRixType(SPField field)
			{
				var type = string.Empty;
				if (field is SPFieldChoice)
				{
					type = "CysaRix.Category";
				}
				else
				{
					type = "CysaRix.CategoryMulti";
				}

				return type;
			}

			/// <summary>
			/// Gives the built-in type for converting a category column back: "MultiChoice" when
			/// AllowMultipleValues is set, otherwise "Choice". Any field that is not a
			/// CategoryField yields an empty string.
			/// </summary>
			protected override string GetNewFieldCustomType(SPField field)
			{
				CategoryField categoryField = field as CategoryField;
				var type = string.Empty;
				if (categoryField != null)
				{
					type = categoryField.AllowMultipleValues ? "MultiChoice" : "Choice";
				}

				return type;
			}
			
			/// <summary>
			/// A field qualifies only if the base check passes, it is an SPFieldMultiChoice, and it
			/// is not already a CategoryField. SPFieldChoice derives from SPFieldMultiChoice, so
			/// single-choice columns pass the type test too.
			/// </summary>
			protected override bool CanFieldBeConvertedToCysaRixColumn(SPField field)
			{
				return base.CanFieldBeConvertedToCysaRixColumn(field)
						&& field is SPFieldMultiChoice
						&& !(field is CategoryField);
			}

			/// <summary>
			/// Texts for converting to a category column come from the CysaRix_Category resources.
			/// </summary>
			protected override string ConvertTo_FormSectionTitle { get { return CysaRix_Category.ConvertTo_FormSectionTitle; } }
			protected override string ConvertTo_FormSectionDescription { get { return CysaRix_Category.ConvertTo_FormSectionDescription; } }
			protected override string ConvertTo_FormControlTitle { get { return CysaRix_Category.ConvertTo_FormControlTitle; } }
			protected override string ConvertTo_ButtonText { get { return CysaRix_Category.ConvertTo_ButtonText; } }
			protected override string ConvertTo_ConfirmMessage { get { return CysaRix_Category.ConvertTo_ConfirmMessage; } }

			/// <summary>
			/// Texts for converting from a category column back to a choice column.
			/// </summary>
			protected override string ConvertFrom_FormSectionTitle { get { return CysaRix_Category.ConvertFrom_FormSectionTitle; } }
			protected override string ConvertFrom_FormSectionDescription { get { return CysaRix_Category.ConvertFrom_FormSectionDescription; } }
			protected override string ConvertFrom_FormControlTitle { get { return CysaRix_Category.ConvertFrom_FormControlTitle; } }
			protected override string ConvertFrom_ButtonText { get { return CysaRix_Category.ConvertFrom_ButtonText; } }
			protected override string ConvertFrom_ConfirmMessage { get { return CysaRix_Category.ConvertFrom_ConfirmMessage; } }

			protected override string Convert_ListColumns_SelectColumn { get { return CysaRix_Category.Convert_ListColumns_SelectColumn; } }
		}

		
		private enum CategoryTooltipMode
		{
			Simple,
			AllCategories,
			ValueFromOtherColumn
		}
		#endregion Nested Types

		//***********************************************************************
		#region Constants
		private const string ConvertPageUrl = "ConvertCategoryPage.aspx";
		#endregion

		//***********************************************************************
		#region Privat members
		CategoryField _categoryField = null;
		/// <summary>
		/// No field in this group is assigned in this class, yet each is used as non-null. They
		/// must therefore be bound to server controls with the same IDs in the user control's
		/// markup.
		/// </summary>
		protected InputFormSection ifsCategorySettings;
		protected Label lbCategories;
		protected Label lbDisplayChoicesAs;
		protected Label lbAllowFillIn;
		protected Label lbDefaultValue;
		protected Label lbViewCategory;
		/// <summary>
		/// tblCategories holds the editable category rows. tblFillIn holds a single element for the
		/// fill-in color, and OnSaveChange reads it as Categories[0].
		/// </summary>
		protected CategoryTable tblCategories;
		protected CategoryTable tblFillIn;
		protected RadioButtonList rblEditFormat;
		protected RadioButtonList rblViewFormat;
		protected RadioButton rbFillInYes;
		protected RadioButton rbFillInNo;
		protected CheckBox cbShowEmptyItem;
		/// <summary>
		/// Item values are category Ids, not names. The first item is an empty entry that means "no
		/// default".
		/// </summary>
		protected DropDownList dlistDefaultCategry;
		protected Label lbViewCategoryDisplayForm;
		protected RadioButtonList rblViewFormatDisplayForm;
		protected Label lbTooltip;
		protected RadioButton RadioTooltipSimple;
		protected RadioButton RadioTooltipAllCategopries;
		protected RadioButton RadioTooltipOtherColumn;
		protected CheckBox CheckTooltipSPStyle;
		protected DropDownList ListTooltipColumns;
		protected HtmlControl ContTooltipSPStyle;
		protected HtmlControl ContTooltipColumns;
		protected InputFormSection ifsCategoryLookSettings;
		protected Label lblImageSize;
		protected Literal LiteralWidth;
		protected Literal LiteralHeight;
		protected TextBox TextImageWidth;
		protected TextBox TextImageHeight;
		protected Label lblAllignment;
		protected DropDownList ListAlignment;
		protected Label LabelCategoryLook;
		protected RadioButtonList rblCategoryLook;
		/// <summary>
		/// Loaded dynamically in InitializeWithField, so it is null until that call. OnSaveChange
		/// and the validation step both depend on it.
		/// </summary>
		protected CommonColumnValidationEditor _validationEditor;

		/// <summary>
		/// Each entry's index becomes its item value in CreateChildControls, and
		/// InitializeWithField selects by (int)imageAlign. The array order must therefore follow
		/// the numeric values of CategoryAlignment.
		/// </summary>
		internal string[] CategoryAlignments = 
				new[] 
				{ 
					CysaRix_Category.txt_ProgressTextAlign_Left, 
					CysaRix_Category.txt_ProgressTextAlign_Center, 
					CysaRix_Category.txt_ProgressTextAlign_Right,
				};
		
		#endregion Privat members
		
		//***********************************************************************
		#region Private Properties
		bool AllowMultipleValue
		{
			get
			{
				// Reads the posted edit-format selection. Only CheckBoxes counts as multi-value.
				// An empty SelectedValue would make int.Parse throw a FormatException.
				CategoryEditFormatType format = (CategoryEditFormatType)int.Parse(this.rblEditFormat.SelectedValue);
				if (format == CategoryEditFormatType.CheckBoxes)
					return true;

				return false;
			}
		}
		#endregion Private properties

		//***********************************************************************
		#region Initialization Methods

		public bool DisplayAsNewSection
		{ get { return true; } }


		/// <summary>
		/// Called with the field being edited, or null for a new column. The validation editor and
		/// the convert section are added on every request, postbacks included, because dynamically
		/// added controls must be recreated each time to get their posted state back. Control
		/// values are set only on the first request; after that, view state carries them.
		/// </summary>
		public void InitializeWithField(SPField field)
		{
			TryCatch.Run(
				delegate
				{
					// Runs CreateChildControls now, so the radio lists have their items. Without
					// this, the FindByValue calls below would return null and setting Selected
					// would throw.
					EnsureChildControls();

					// Add the validation settings.
					_validationEditor = (CommonColumnValidationEditor)LoadControl("CategoryValidationEditor.ascx");
					Controls.Add(_validationEditor);

					// Add the ConvertField section initializtion.
					SPList list = SPContext.Current.List;
					CategoryConvertFieldHelper helper = new CategoryConvertFieldHelper(field, list);
					ConvertFieldFormSection convertFieldFormSection = new ConvertFieldFormSection(helper);
					Controls.Add(convertFieldFormSection);


					// categoryField is null both for a new column and for a field that is not a
					// CategoryField. In either case the defaults below are kept.
					bool isNew = field == null;
					CategoryField categoryField = field as CategoryField;
					if (!IsPostBack)
					{
						// defaukt values
						bool showAdvToolTip = true;
						ToolTipStyle toolTipStyle = ToolTipStyle.Simple;
						string toolTipSourceColumn = string.Empty;
						CategoryEditFormatType editMode = CategoryEditFormatType.RadioButtons;
						CategoreViewFormatType viewMode = CategoreViewFormatType.Image,
							viewMode2 = CategoreViewFormatType.AsInListView;

						// Three default categories in the same Name|HEX;Name|HEX format that
						// DecodeCategorySettings reads.
						string cateqoryStettings = "Category 1|FF0000;Category 2|00FF00;Category 3|0000FF";
						Color fillinColor;

						var imageAlign = CategoryAlignment.Left;
						var imageLook = CategoryLook.Advanced;
						int imgWidth = 14;
						int imgHeight = 14;

						if (categoryField != null)
						{
							showAdvToolTip = categoryField.ShowAdvancedToolTip;
							toolTipStyle = categoryField.AdvancedToolTipStyle;
							editMode = categoryField.EditFormat;
							viewMode = categoryField.ViewFormat;
							viewMode2 = categoryField.ViewFormatInItemDisplayForm;
							rbFillInYes.Checked = categoryField.FillInChoice;
							// FillInColor is stored without the leading '#', so it is added here
							// for ColorTranslator.FromHtml.
							fillinColor = ColorTranslator.FromHtml("#" + categoryField.FillInColor);
							cateqoryStettings = categoryField.CategorySettings;
							cbShowEmptyItem.Checked = categoryField.ShowEmptyItem;
							cbShowEmptyItem.Enabled = !categoryField.Required;
							_categoryField = categoryField;
							toolTipSourceColumn = categoryField.TooltipColumn;
							imageAlign = categoryField.Alignment;
							imageLook = categoryField.CategoryLook;
							imgWidth = categoryField.ImageWidth;
							imgHeight = categoryField.ImageHeight;

							// Sync the Category_Settings with the choices of the field; Users can easily edit the field with 
							// SharePoint designer. So when we read the categories from the Category_Settings property. Please 
							// note the the choices are based of the XML definition part. It is possible that this "old" 
							// (now out of sync) Category_Settings based on the manual user choices only. Users can manually
							// set choices in Designer. This code syncs those.
							bool choicesWereOutOfSync = false;
							// Compares the category names in CategorySettings with Choices
							// position by position. For example, settings "A|FF0000;B|00FF00" with
							// choices A, C differ at index 1, so the settings are rebuilt as
							// "A|D3D3D3;C|D3D3D3" and the saved color for A is lost as well.
							var categories = categoryField.CategorySettings.Split(new[] { ';' });
							if (categories.Length != categoryField.Choices.Count)
							{
								choicesWereOutOfSync = true;
							}
							else
							{
								for (int i = 0; i < categoryField.Choices.Count; i++)
								{
									// Only the name before '|' is compared; the color part is
									// ignored.
									var cat = categories[i].Split(new[] { '|' })[0];
									if (cat != categoryField.Choices[i])
									{
										choicesWereOutOfSync = true;
										break;
									}
								}
							}
							if (choicesWereOutOfSync)
							{
								// In the rebuilt settings every choice gets the same color, in the
								// order of Choices.
								cateqoryStettings = string.Empty;
								for (int i = 0; i < categoryField.Choices.Count; i++)
								{
									cateqoryStettings += categoryField.Choices[i] + "|" + "D3D3D3"; // gray
									if (i < categoryField.Choices.Count - 1)
										cateqoryStettings += ";";
								}
							}
						}
						else
						{
							rbFillInYes.Checked = false;
							fillinColor = ColorTranslator.FromHtml("#D3D3D3");
						}

						// Selects by the enum's numeric value as invariant text, which matches the
						// item values added in CreateChildControls.
						ListAlignment.SelectedValue = ((int)imageAlign).ToString(CultureInfo.InvariantCulture);
						// Sizes are shown in the current culture because ConvertTextToInteter
						// parses them in the same culture on save.
						TextImageWidth.Text = ConvertIntegerToText(imgWidth);
						TextImageHeight.Text = ConvertIntegerToText(imgHeight);

						// Fills the column list on the first load. The stored source column is
						// preselected, or "Title" when none is stored.
						this.SetTooltipColumns(categoryField, this.ListTooltipColumns, toolTipSourceColumn);

						// Two stored values map onto three radios, and exactly one ends up
						// checked: advanced off gives Simple, advanced with no source column gives
						// All categories, and advanced with a column gives Other column.
						RadioTooltipSimple.Checked = !showAdvToolTip;
						RadioTooltipAllCategopries.Checked = showAdvToolTip && string.IsNullOrEmpty(toolTipSourceColumn);
						RadioTooltipOtherColumn.Checked = showAdvToolTip && !string.IsNullOrEmpty(toolTipSourceColumn);
						// The SharePoint-style checkbox is only set when the style option is shown
						// at all.
						if (ShowAdvancedTooltipStylesRadio)
						{
							CheckTooltipSPStyle.Checked = (toolTipStyle == ToolTipStyle.SharePointTheme);
						}

						// Each stored enum value must have a matching item, or FindByValue returns
						// null. AsInListView exists only in the display-form list.
						rblEditFormat.Items.FindByValue(((int)editMode).ToString()).Selected = true;
						rblViewFormat.Items.FindByValue(((int)viewMode).ToString()).Selected = true;
						rblViewFormatDisplayForm.Items.FindByValue(((int)viewMode2).ToString()).Selected = true;
						rbFillInNo.Checked = !rbFillInYes.Checked;
						rblCategoryLook.Items.FindByValue(((int)imageLook).ToString()).Selected = true;
						// An empty settings string decodes to null, and then no rows are added.
						List<CategoryElement> settings = DecodeCategorySettings(cateqoryStettings);
						if (settings != null)
						{
							foreach (CategoryElement element in settings)
							{
								tblCategories.AddCategory(element);
							}
						}
						// The fill-in table always gets exactly one element: the resource caption
						// with the stored or default color.
						CategoryElement fillInCategory = new CategoryElement(CysaRix_Category.txt_FillInCategory, fillinColor);
						tblFillIn.AddCategory(fillInCategory);

						// The stored default is a category name. It is turned into that row's Id
						// because the dropdown values are Ids. A name with no matching row leaves
						// the empty item selected.
						string initDefaultCategory = "";
						if (!isNew)
						{
							CategoryElement categoryElement = tblCategories.GetCategoryByName(categoryField.DefaultValue);
							if (categoryElement != null)
								initDefaultCategory = categoryElement.Id;
						}

						this.BindDefaultCategories(initDefaultCategory);
					}
					// Set on every request, so the fill-in color row follows the Yes/No radio
					// after each postback.
					this.tblFillIn.Visible = rbFillInYes.Checked;
					// Runs on every request, postbacks included, after the editor's own setup.
					_validationEditor.InitializeWithField(field);
				}
			);
		}

		/// <summary>
		/// Lists the candidate source columns from FieldUtility.GetFieldCollection, leaving out
		/// hidden and computed fields. If the collection is null, the list stays empty.
		/// </summary>
		private void SetTooltipColumns(SPField categoryField, DropDownList listColumns, string selectedColumn)
		{
			if (string.IsNullOrEmpty(selectedColumn))
			{
				selectedColumn = "Title";  // default
			}

			var collection = FieldUtility.GetFieldCollection(categoryField, this.Request);
			if (collection != null)
			{
				ControlUtility.AddFieldsToDropDown(listColumns, collection, selectedColumn,
					(field) => (!field.Hidden && field.Type != SPFieldType.Computed));
			}
		}

		#endregion

		#region Saving
		
		/// <summary>
		/// Called when the column is saved; it does nothing unless the field is a CategoryField.
		/// Values are written through categoryField.Helper with isNew passed along. Categories,
		/// choices and the Type attribute are written after the tooltip and format properties, and
		/// the validation settings are written last.
		/// </summary>
		public void OnSaveChange(SPField field, bool isNew)
		{
			TryCatch.Run(
				delegate
				{
					CategoryField categoryField = field as CategoryField;
					if (categoryField != null)
					{
						List<CategoryElement> categories = this.tblCategories.GetCategories(true);
						CategoryEditFormatType editMode = (CategoryEditFormatType)int.Parse(rblEditFormat.SelectedValue);

						categoryField.FillInChoice = rbFillInYes.Checked;
						
						// Tooltip
						{
							// Gets a fresh id on every save: "Category_ToolTip_" followed by a
							// GUID in "N" format, which is 32 hex digits with no hyphens.
							categoryField.Helper.SetPropertyValue("ToolTipId",
										"Category_ToolTip_" + Guid.NewGuid().ToString("N"),
										isNew);

							// Show tooltip:
							bool showToolTip = RadioTooltipAllCategopries.Checked || RadioTooltipOtherColumn.Checked;

							// A source column is kept only for the Other column mode. Any other
							// mode saves an empty string, so the next load checks Simple or All
							// categories.
							string sourceColumn = RadioTooltipOtherColumn.Checked ? this.ListTooltipColumns.SelectedValue : "";
							if (RadioTooltipOtherColumn.Checked && string.IsNullOrEmpty(sourceColumn))
							{
								// It is not posible to get here via UI
								// How can we select the second option but leave blank?
								showToolTip = false;
							}


							// Together these two values decide which tooltip radio
							// InitializeWithField checks on the next load. If the guard above
							// fired, Simple is checked.
							categoryField.Helper.SetPropertyValue("ShowAdvancedToolTip", showToolTip, isNew);
							categoryField.Helper.SetPropertyValue("ToltipColumn", sourceColumn, isNew);

							// advanced tooltip style
							if (RadioTooltipAllCategopries.Checked)
							{
								// SharePointTheme is saved only when the style option is shown and
								// checked, otherwise Simple. Outside All categories mode the
								// stored style is left unchanged.
								ToolTipStyle toolTipStyle = this.ShowAdvancedTooltipStylesRadio && CheckTooltipSPStyle.Checked
										? ToolTipStyle.SharePointTheme
										: ToolTipStyle.Simple;
								categoryField.Helper.SetPropertyValue("AdvancedToolTipStyle", toolTipStyle, isNew);
							}
						}
						// SelectedValue holds the numeric enum text given to each item in
						// CreateChildControls, so parsing it back recovers the enum.
						categoryField.Helper.SetPropertyValue("EditFormat", editMode,  isNew);
						categoryField.Helper.SetPropertyValue("ViewFormat", (CategoreViewFormatType)int.Parse(this.rblViewFormat.SelectedValue),  isNew);
						categoryField.Helper.SetPropertyValue("ViewFormatInItemDisplayForm", (CategoreViewFormatType)int.Parse(this.rblViewFormatDisplayForm.SelectedValue),  isNew);
						if (rbFillInYes.Checked)
						{
							// The color comes from the single fill-in row. When fill-in is off,
							// the previously stored color is kept.
							categoryField.Helper.SetPropertyValue("FillInColor", tblFillIn.Categories[0].ColorHex,  isNew);
						}
						// Always false for a required column, which matches the checkbox being
						// disabled for required fields on load.
						categoryField.Helper.SetPropertyValue("ShowEmptyItem",  !categoryField.Required && cbShowEmptyItem.Checked);
						
						// An empty selection clears the default. Otherwise the Id is looked up,
						// and the category's name is stored, because DefaultValue holds names. An
						// Id with no row also clears it.
						if (dlistDefaultCategry.SelectedValue == string.Empty)
						{
							categoryField.DefaultValue  = string.Empty;
						}
						else
						{
							CategoryElement element = this.tblCategories.GetCategoryByID(dlistDefaultCategry.SelectedValue);
							if (element == null)
								categoryField.DefaultValue  = string.Empty;
							else
								categoryField.DefaultValue = element.Name;
						}

						// Writes Choices and CategorySettings from the same list in the same
						// order, so the position-by-position sync check in InitializeWithField
						// finds them matching.
						SetCategorySettings(categoryField, categories, isNew);

						// create XML schema for CategoryMulti
						// 
						// as new Column Type
						// http://msdn.microsoft.com/en-us/library/ff631550.aspx
						//
						// Understanding SPWeb.AllowUnsafeUpdates and Request Validation
						// http://blogs.msdn.com/b/sharepoint/archive/2010/06/02/understanding-spweb-allowunsafeupdates-and-request-validation.aspx
						bool allowMultipleValue = editMode == CategoryEditFormatType.CheckBoxes;
						// The field type switches with the edit format: checkboxes make a
						// multi-value type and the other formats a single-value type. This matches
						// GetNewFieldCysaRixType.
						if (allowMultipleValue)
						{
							categoryField.Helper.SetFieldAttributeValue("Type", "CysaRix.CategoryMulti");
						}
						else
						{
							categoryField.Helper.SetFieldAttributeValue("Type", "CysaRix.Category");
						}
						// "CHOICE" | "TRUE" | "FALSE"
						// The default value is "TRUE"; a value of "FALSE" implies that values of 
						// the field cannot be used to sort the list. Currently, this attribute is
						// not used by the schema compiler. For more information,
						// see "Name" above "Structure of the Field Element (Part)".
						categoryField.Helper.SetFieldAttributeValue("Sortable",
								allowMultipleValue ? "FALSE" : "TRUE");

						// Category Look And Feel properties
						categoryField.Helper.SetPropertyValue("Alignment", ListAlignment.SelectedValue, isNew);
						// Alignment and look are saved as the selected item's value, which is the
						// enum's numeric text.
						categoryField.Helper.SetPropertyValue("CategoryLook", rblCategoryLook.SelectedValue, isNew);
						// Empty, non-numeric or non-positive sizes fall back to 14, the same as
						// the new-column default. For example, "0" makes ConvertTextToInteter
						// return null, so 14 is saved.
						int? imgWidth = ConvertTextToInteter(TextImageWidth.Text);
						categoryField.Helper.SetPropertyValue("ImageWidth", imgWidth == null ? 14 : imgWidth.Value, isNew);

						int? imgHeight = ConvertTextToInteter(TextImageHeight.Text);
						categoryField.Helper.SetPropertyValue("ImageHeight", imgHeight == null ? 14 : imgHeight.Value, isNew);
						
						// validation properties
						_validationEditor.SaveChanges(categoryField.Helper, isNew);
					}
					
				}
			);
		}

		//***********************************************************************
		#endregion Saving

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			// Keeps the scroll position when postbacks such as the fill-in radio redraw the long
			// settings page.
			this.Page.MaintainScrollPositionOnPostBack = true;
		}

		/// <summary>
		/// Builds the item lists and label texts only on the first request; postbacks restore them
		/// from view state. InitializeWithField runs this early through EnsureChildControls, before
		/// selecting values.
		/// </summary>
		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			TryCatch.Run(
				delegate
				{
					if (!IsPostBack)
					{
						// Display choices using
						// checkbox
						rblEditFormat.Items.Add(new ListItem(CysaRix_Category.txt_EditFormat_DropDown, ((int)CategoryEditFormatType.DropDown).ToString()));
						rblEditFormat.Items.Add(new ListItem(CysaRix_Category.txt_EditFormat_RadioButtons, ((int)CategoryEditFormatType.RadioButtons).ToString()));
						rblEditFormat.Items.Add(new ListItem(CysaRix_Category.txt_EditFormat_CheckBoxes, ((int)CategoryEditFormatType.CheckBoxes).ToString()));

						// The alignment items get the values "0", "1" and "2", written with the
						// invariant culture.
						for (int i = 0; i < CategoryAlignments.Length; i++)
						{
							ListAlignment.Items.Add(new ListItem(CategoryAlignments[i], i.ToString(CultureInfo.InvariantCulture)));
						}


						// This code is to handle the issue with disabling the "Enforce Unique Values"
						// when using Checkbox style
						if (Utility.IsSharePoint2010)
						{
							// When Utility.IsSharePoint2010 is true, each edit-format option calls
							// the client function with the list's client id. OnPreRender also
							// registers a startup call to the same function.
							for (int i = 0; i < rblEditFormat.Items.Count; i++)
							{
								rblEditFormat.Items[i].Attributes["onclick"] =
									string.Format("Category_DisableUniquenessIfMultiChoice('{0}')", rblEditFormat.ClientID);
							}
						}

						rblCategoryLook.Items.Add(new ListItem(CysaRix_Category.txt_CategoryLook_Simple, ((int)CategoryLook.Simple).ToString()));
						rblCategoryLook.Items.Add(new ListItem(CysaRix_Category.txt_CategoryLook_Advanced, ((int)CategoryLook.Advanced).ToString()));

						
						// View choices as
						rblViewFormat.Items.Add(new ListItem(CysaRix_Category.txt_ViewFormat_Image, ((int)CategoreViewFormatType.Image).ToString()));
						// The item-form list offers the same three options plus AsInListView.
						rblViewFormat.Items.Add(new ListItem(CysaRix_Category.txt_ViewFormat_ImageAndText, ((int)CategoreViewFormatType.ImageAndText).ToString()));
						rblViewFormat.Items.Add(new ListItem(CysaRix_Category.txt_ViewFormat_Text, ((int)CategoreViewFormatType.Text).ToString()));

						// View choices as for Display Form
						rblViewFormatDisplayForm.Items.Add(new ListItem(CysaRix_Category.txt_ViewFormat_Image, ((int)CategoreViewFormatType.Image).ToString()));
						rblViewFormatDisplayForm.Items.Add(new ListItem(CysaRix_Category.txt_ViewFormat_ImageAndText, ((int)CategoreViewFormatType.ImageAndText).ToString()));
						rblViewFormatDisplayForm.Items.Add(new ListItem(CysaRix_Category.txt_ViewFormat_Text, ((int)CategoreViewFormatType.Text).ToString()));
						rblViewFormatDisplayForm.Items.Add(new ListItem(CysaRix_Category.txt_ViewFormat_AsInListView, ((int)CategoreViewFormatType.AsInListView).ToString()));

						// Labels are set only on the first request and then kept by view state.
						ifsCategorySettings.Title = CysaRix_Category.txt_CategoryColumnSettings;
						ifsCategorySettings.Description = CysaRix_Category.txt_PropertiesGroupCategory;
						lbCategories.Text = CysaRix_Category.txt_Categories;
						lbDisplayChoicesAs.Text = CysaRix_Category.txt_EditCategoryAs;
						lbViewCategory.Text = CysaRix_Category.txt_ViewCategoryAs;
						lbViewCategoryDisplayForm.Text = CysaRix_Category.txt_ViewCategoryInItemFormsAs;
						lbAllowFillIn.Text = CysaRix_Category.txt_AllowFillInCcategories;
						rbFillInYes.Text = CysaRix_Category.txt_Yes;
						rbFillInNo.Text = CysaRix_Category.txt_No;
						lbDefaultValue.Text = CysaRix_Category.txt_DefaultCategory;
						cbShowEmptyItem.Text = CysaRix_Category.txt_ShowEmptyItemLabel;

						lbTooltip.Text = CysaRix_Category.txt_TooltipCaption;
						RadioTooltipSimple.Text = CysaRix_Category.txt_Tooltip_Simple;
						RadioTooltipAllCategopries.Text = CysaRix_Category.txt_Tooltip_AllCategories;
						RadioTooltipOtherColumn.Text = CysaRix_Category.txt_Tooltip_OtherColumn;
						CheckTooltipSPStyle.Text = CysaRix_Category.txt_ToolTipStyle_Skined;

						
						// Category Look And Feel
						ifsCategoryLookSettings.Title = CysaRix_Category.txt_CategoryLookAndFeel;
						
						lblImageSize.Text = CysaRix_Category.txt_ImageSize;
						LiteralWidth.Text = CysaRix_Category.txt_ImageWidth;
						LiteralHeight.Text = CysaRix_Category.txt_ImageHeight;
						lblAllignment.Text = CysaRix_Category.txt_ProgressTextAlign;
						LabelCategoryLook.Text = CysaRix_Category.txt_CategoryLook;

					}
				}
			);
		}

		/// <summary>
		/// Builds a call to the client function CategoryToolTip_CheckChanged with the clicked
		/// element, an array of client ids and a flag. Invisible controls are skipped because they
		/// are not rendered, so no element with their id exists. For example, ids A and B with true
		/// give "CategoryToolTip_CheckChanged( this, ['A','B'], true );".
		/// </summary>
		private string GetScriptToDisableOnCheckChanged(bool disableOnChecked, params Control[] controlsToDisable)
		{
			List<string> ids = new List<string>();
			for (int i = 0; i < controlsToDisable.Length; i++)
			{
				var ctrl = controlsToDisable[i];
				if (!ctrl.Visible)
				{
					continue;
				}

				ids.Add(ctrl.ClientID);
			}
			string script = string.Format(@"CategoryToolTip_CheckChanged( this, [{0}], {1} );",
				"'" + Utility.JoinStrings("','", ids.ToArray()) + "'",
				disableOnChecked ? "true" : "false");
			return script;
		}

        private void BindDefaultCategories(string selValue)
        {
            // Rebuilds the list from the current table rows: an empty item first, then one item
            // per category whose value is its Id.
            dlistDefaultCategry.Items.Clear();

            List<CategoryElement> categories = tblCategories.Categories;
            dlistDefaultCategry.Items.Add(new ListItem(string.Empty, string.Empty));
            foreach (CategoryElement element in categories)
            {
                dlistDefaultCategry.Items.Add(new ListItem(element.Name, element.Id));
            }

            // With zero or one category the list is disabled.
            dlistDefaultCategry.Enabled = (categories.Count > 1);
            
            //LOOKUP DefaultValue based on Id
            ListItem selected = dlistDefaultCategry.Items.FindByValue(selValue);
            // Restores the previous selection by Id. If that category was removed, for example
            // deleted during this postback, the empty item is selected instead.
            dlistDefaultCategry.SelectedIndex = selected == null ? 0 : dlistDefaultCategry.Items.IndexOf(selected);
        }

		/// <summary>
		/// Runs after postback events, so category rows added or removed in this request are
		/// already in tblCategories. Script wiring is done here, once the final control state is
		/// known.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			TryCatch.Run(
				delegate
				{

					// The current selection is passed in so the rebuild keeps it.
					this.BindDefaultCategories(this.dlistDefaultCategry.SelectedValue);

					{
						// NOTE: for some reason this code won't work on the CreateChildControls event.
						Control optSettingsList = Parent.FindControl("OptionalSettings");
						if (optSettingsList != null)
						{
							var requiredField = optSettingsList.FindControl("RequiredProperty") as InputFormControl;
							if (requiredField != null)
							{
								var requiredTrue = (RadioButton)requiredField.TemplateControl.FindControl("onetidRequiredTrue");
								var requiredFalse = (RadioButton)requiredField.TemplateControl.FindControl("onetidRequiredFalse");
								if (requiredTrue != null && requiredFalse != null)
								{
									// The three edit-format options and the two Required radios
									// all need to refresh the show-empty-item checkbox when
									// clicked.
									IAttributeAccessor[] atrCategorys = { rblEditFormat.Items[0], rblEditFormat.Items[1], rblEditFormat.Items[2], requiredTrue, requiredFalse };

									foreach (var acc in atrCategorys)
									{
										string jsVal = acc.GetAttribute("onclick");

										// The update call is placed in front of any existing
										// onclick script, so handlers added earlier, such as the
										// uniqueness call, still run after it.
										jsVal = String.Format(" Category_updateShowEmtyItemControl('{0}', '{1}', '{2}'); {3}", cbShowEmptyItem.ClientID, requiredTrue.ClientID, rblEditFormat.ClientID, jsVal);
										acc.SetAttribute("onclick", jsVal);
									}
								}
							}
						}
					}

					// These server-side enable states match the current radios; the client scripts
					// keep them in step after clicks.
					this.ListTooltipColumns.Enabled = this.RadioTooltipOtherColumn.Checked;
					if (!ShowAdvancedTooltipStylesRadio)
					{
						// When the style option is not shown, its container is hidden.
						// GetScriptToDisableOnCheckChanged then leaves its id out of the scripts.
						this.ContTooltipSPStyle.Visible = false;
					}
					else
					{
						this.CheckTooltipSPStyle.Enabled = RadioTooltipAllCategopries.Checked;
					}

					// Set javascript to "Advanced Tooltip" radio buttons:
					this.RadioTooltipSimple.Attributes["onclick"] =
						GetScriptToDisableOnCheckChanged(true, ContTooltipSPStyle, ContTooltipColumns);

					this.RadioTooltipAllCategopries.Attributes["onclick"] =
							GetScriptToDisableOnCheckChanged(false, ContTooltipSPStyle)
							+ GetScriptToDisableOnCheckChanged(true, ContTooltipColumns);

					this.RadioTooltipOtherColumn.Attributes["onclick"] =
							GetScriptToDisableOnCheckChanged(false, ContTooltipColumns)
							+ GetScriptToDisableOnCheckChanged(true, ContTooltipSPStyle);

					// Registered under a fixed key, so it is added only once per page. It applies
					// the uniqueness rule for the edit format that is selected when the page
					// loads.
					Page.ClientScript.RegisterStartupScript(typeof(CategoryFieldEditor),
					 "UpdateEmforceUniqueValues",
					 string.Format(@"Category_DisableUniquenessIfMultiChoice('{0}');", rblEditFormat.ClientID),
					 true);
				}
			);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// Rendering goes through LicenseUtility.Render, which receives the product info and
			// base.Render as the callback for this control's own output.
			LicenseUtility.Render(CategoryField.GetProductInfo(), base.Render, writer, this);
		}

		/// <summary>
		/// Server-side handler for the image size validator. Width is checked first, and through
		/// &amp;&amp; height is checked only if width passes, so the message and focus always point
		/// at the first failing box. Empty boxes pass.
		/// </summary>
		protected void ValidateImageSize(object source, ServerValidateEventArgs args)
		{
			TryCatch.Run(
				delegate
				{
					InputFormCustomValidator validator = (InputFormCustomValidator)source;
					bool result = false;
					if (ValidateTextBoxPositiveInteger(this.TextImageWidth, validator)
					 && ValidateTextBoxPositiveInteger(this.TextImageHeight, validator))
					{
						result = true;
					}

					args.IsValid = result;
				}
			);
		}

		//***********************************************************************
		#region Internal codecs
		internal static string EncodeCategorySettings(List<CategoryElement> categories)
		{
			// Joins the rows as Name|ColorHex separated by ';', with no trailing separator. For
			// example, rows A/FF0000 and B/00FF00 give "A|FF0000;B|00FF00". An empty list gives an
			// empty string.
			string categoriesSettings = string.Empty;
			int i = 0;
			foreach (CategoryElement element in categories)
			{
				categoriesSettings += element.Name + "|";
				categoriesSettings += element.ColorHex;
				if (i < categories.Count - 1)
					categoriesSettings += ";";
				++i;
			}

			return categoriesSettings;
		}

		/// <summary>
		/// An empty string returns null, and callers check for that. Each ';' entry is split on
		/// '|': index 0 is the name and index 1 is the hex color with '#' added. An entry without
		/// '|' makes category[1] throw.
		/// </summary>
		internal static List<CategoryElement> DecodeCategorySettings(string settings)
		{
			if (settings != string.Empty)
			{
				string[] categories = settings.Split(new char[] { ';' });
				List<CategoryElement> categoryList = new List<CategoryElement>(categories.Length);
				for (int i = 0; i < categories.Length; i++)
				{
					string [] category = categories[i].Split(new char[]{'|'});
					CategoryElement element = new CategoryElement(category[0], ColorTranslator.FromHtml("#" + category[1]));
					categoryList.Add(element);
				}
				return categoryList;
			}
			return null;
		}


		internal static void SetCategorySettings(CategoryField categoryField, List<CategoryElement> categories, bool isNew)
		{
			// Choices are cleared and replaced in row order, then the encoded settings are stored,
			// so both hold the same names at the same positions.
			categoryField.Choices.Clear();
			StringCollection choices = new StringCollection();
			foreach (CategoryElement element in categories)
			{
				choices.Add(element.Name);
			}
			categoryField.Helper.SetFieldChoicesValue(choices);
			categoryField.Helper.SetPropertyValue("CategorySettings", EncodeCategorySettings(categories), isNew);
		}

		//**********************************************
		private bool ShowAdvancedTooltipStylesRadio
		{
			get
			{
				// Computed on first use and cached in the nullable field for the life of the
				// control. It is true unless Utility.IsSharePoint2010 is true.
				if (_showAdvancedTooltipStylesRadio == null)
				{
					_showAdvancedTooltipStylesRadio = !Utility.IsSharePoint2010;
				}

				return _showAdvancedTooltipStylesRadio.Value;
			}
		}
		private bool? _showAdvancedTooltipStylesRadio = null;

        /// <summary>
        /// Validate the <param name="textBox"/> value to be a positive integer verifying its cultureinfo or empty string
        /// </summary>
        /// <param name="textBox">TextBox containing the value for validation</param>
        /// <param name="validator">InputFormCustomValidator control from page that will be populated if any error occurs</param>
        /// <returns>true if textBox content is a positive integer (or empty string) matching the current cultureinfo</returns>
        internal static bool ValidateTextBoxPositiveInteger(TextBox textBox, InputFormCustomValidator validator)
        {
            // Empty text passes, and is later saved as 14. Any other text must parse to a positive
            // integer; "-3" or "abc" set the error message, focus the box and fail.
            bool result = true;
            string value = textBox.Text;
            if (!String.IsNullOrEmpty(value))
            {
                if (ConvertTextToInteter(value) == null)
                {
                    validator.ErrorMessage = CysaRix_Category.ImageSizeNumber_Error_Text;
                    result = false;
                    textBox.Focus();
                }
            }
            return result;
        }

        /// <summary>
        /// Convert <param name="text"/> value to int matching the current cultureinfo
        /// </summary>
        /// <param name="text">string to convert</param>
        /// <returns>positive int value of the string in the current culture, or null if it is not a positive integer</returns>
        private static int? ConvertTextToInteter(string text)
        {
            int value;

            // NumberStyles.Integer allows surrounding whitespace and a leading sign, so " 20 "
            // gives 20. Zero and negative values are rejected by the > 0 test, and a value beyond
            // Int32 makes TryParse fail, which also returns null.
            if (Int32.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value) && value > 0)
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// Convert <param name="val"/> value to string matching the current cultureinfo
        /// </summary>
        /// <param name="val">int value to convert</param>
        /// <returns>string value of the int in the current culture</returns>
        private static string ConvertIntegerToText(int val)
        {
            // Uses the current culture so the text round-trips through ConvertTextToInteter.
            string value = val.ToString(CultureInfo.CurrentCulture);
            return value;
        }
		#endregion Internal codecs
	}
}
