/*
 * Provides the settings editor for follow-up columns. InitializeWithField adds a column-conversion
 * section on every request. On first load it also fills the checkboxes and the description-mode
 * list from the field, or from defaults when there is no follow-up field. OnSaveChange writes
 * those three choices back as field properties and makes sure the related filter column exists.
 * CreateChildControls must fill the radio list before InitializeWithField selects an item, and the
 * EnsureChildControls call guarantees that order. The nested helper converts plain date-time
 * columns into follow-up columns and back.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using CysaRix.License;
using CysaRix.SharePoint.Common;
using CysaRix.SiteColumns.Resources.RunTime;
using Microsoft.SharePoint;

namespace CysaRix.SiteColumns
{
    [CLSCompliant(false)]
    public class FollowUpFieldEditor : UserControl, IFieldEditor
    {
        #region Controls

        /// <summary>
        /// Bound by ID from the control's markup; their captions and the radio list items are set
        /// in CreateChildControls.
        /// </summary>
        protected CheckBox chkShowStatusImage;
        protected CheckBox chkShowCompleteOption;
        protected RadioButtonList rblDescriptionMode;
        protected Label lbShowDescriptionAs;
        protected InputFormSection ifsFollowUpSettings;

        #endregion

        #region IFieldEditor members

        /// <summary>
        /// Returning true asks SharePoint to show this editor as a section of its own on the column
        /// settings page.
        /// </summary>
        public bool DisplayAsNewSection
        {
            get { return true; }
        }

        public void InitializeWithField(SPField field)
        {
            TryCatch.Run(delegate
                             {
                                 // Forces CreateChildControls to run first, so the radio list
                                 // already has its four items when FindByValue looks for one
                                 // below; otherwise nothing would be selected.
                                 EnsureChildControls();

                                 //check "convert field" action
                                 FollowUpField followUpField = field as FollowUpField;
                                 // The field is null while a new column is being created, and the
                                 // cast also yields null for other field types; both cases use the
                                 // defaults below.
                                 SPList list = SPContext.Current.List;

                                 // The conversion section is added outside the first-load check
                                 // because dynamically added controls must be recreated on each
                                 // request for their postback events to fire.
                                 ConvertFieldHelper helper = new FollowUpConvertFieldHelper(field, list);
                                 ConvertFieldFormSection convertFieldFormSection = new ConvertFieldFormSection(helper);
                                 this.Controls.Add(convertFieldFormSection);

                                 // Only on first load: on postback the controls already carry the
                                 // user's posted choices, and overwriting them would discard the
                                 // edits.
                                 if (!Page.IsPostBack)
                                 {
                                     // These defaults match FollowUpField's property defaults:
                                     // description mode Date, status image shown, complete option
                                     // hidden.
                                     DescriptionMode descriptionMode = (followUpField == null)
                                                                           ? DescriptionMode.Date
                                                                           : followUpField.DescriptionMode;

                                     chkShowStatusImage.Checked = followUpField == null || followUpField.ShowStatusImage;
                                     chkShowCompleteOption.Checked = followUpField != null && followUpField.ShowCompleteOption;

                                     // Items are matched by the enum's integer value as text,
                                     // against the values "0" to "3" given in CreateChildControls;
                                     // an unmatched value leaves no item selected.
                                     ListItem descModeItem = rblDescriptionMode.Items.FindByValue(((int)descriptionMode).ToString());
                                     if (descModeItem != null)
                                     {
                                         descModeItem.Selected = true;
                                     }
                                 }
                             });
        }

        public void OnSaveChange(SPField field, bool isNew)
        {
            TryCatch.Run(delegate
                             {
                                 bool showStatusImage = chkShowStatusImage.Checked;
                                 // The selected value is the enum's integer text, as set up in
                                 // CreateChildControls. With no option chosen, SelectedValue is
                                 // empty and int.Parse throws inside TryCatch.Run.
                                 DescriptionMode descriptionMode = (DescriptionMode)int.Parse(rblDescriptionMode.SelectedValue);
                                 bool showCompleteOption = chkShowCompleteOption.Checked;

                                 FollowUpField followUpField = field as FollowUpField;
                                 followUpField.Helper.SetPropertyValue(FollowUpField.PROPERTY_ShowStatusImage, showStatusImage, isNew);
                                 followUpField.Helper.SetPropertyValue(FollowUpField.PROPERTY_DescriptionMode, descriptionMode, isNew);
                                 followUpField.Helper.SetPropertyValue(FollowUpField.PROPERTY_ShowCompleteOption, showCompleteOption, isNew);
                                 // The related filter column is added only when it is missing, so
                                 // repeated saves do not create duplicates.
                                 // AddRelatedFilterableField does nothing on SharePoint 2010.
                                 if (FieldUtility.GetRelatedField(followUpField) == null)
                                 {
                                     followUpField.AddRelatedFilterableField();
                                 }

                                 // On SharePoint 2010 no companion filter column is created, and
                                 // the field's own Filterable attribute is set to FALSE instead.
                                 if (Utility.IsSharePoint2010)
                                 {
                                     followUpField.Helper.SetFieldAttributeValue("Filterable", "FALSE");
                                 }
                             });
        }

        #endregion

        #region Control overrides

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Keeps the page at the same scroll position after postbacks, such as those raised by
            // the conversion section's button.
            Page.MaintainScrollPositionOnPostBack = true;
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            TryCatch.Run(delegate
                             {
                                 // List items and captions are added only on the first request
                                 // because they persist in view state; adding them again on
                                 // postback would duplicate the four radio options.
                                 if (!IsPostBack)
                                 {
                                     rblDescriptionMode.Items.Add(new ListItem(CysaRix_FollowUp.txt_None, "0"));
                                     rblDescriptionMode.Items.Add(new ListItem(CysaRix_FollowUp.txt_Date, "1"));
                                     rblDescriptionMode.Items.Add(new ListItem(CysaRix_FollowUp.txt_Text, "2"));
                                     rblDescriptionMode.Items.Add(new ListItem(CysaRix_FollowUp.txt_TextAndDate, "3"));

                                     ifsFollowUpSettings.Title = CysaRix_FollowUp.txt_FollowUpColumnSettings;
                                     ifsFollowUpSettings.Description = CysaRix_FollowUp.txt_PropertiesGroupDescription;
                                     chkShowStatusImage.Text = CysaRix_FollowUp.txt_ShowStatusImage;
                                     lbShowDescriptionAs.Text = CysaRix_FollowUp.txt_ShowDescriptionAs;
                                     chkShowCompleteOption.Text = CysaRix_FollowUp.txt_ShowCompleteOption;
                                 }
                             });
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Rendering goes through LicenseUtility, with the follow-up product info and
            // base.Render passed as the callback that produces the normal output.
            LicenseUtility.Render(FollowUpField.GetProductInfo(), new LicenseUtility.renderDelegate(base.Render), writer, this);
        }

        #endregion

        #region Private classes

        /// <summary>
        /// Supplies the ConvertFieldHelper base with the target type names, the eligibility check,
        /// the steps in both directions and localized captions.
        /// </summary>
        private class FollowUpConvertFieldHelper : ConvertFieldHelper
        {
            public FollowUpConvertFieldHelper(SPField field, SPList list) : base(field, list)
            {
            }

            protected override string GetNewFieldCysaRixType(SPField field)
            {
                // The type name assigned when a date column is converted into a follow-up column.
                return FollowUpField.FOLLOWUP_TYPENAME;
            }

            protected override string GetNewFieldCustomType(SPField field)
            {
                // The type name used when converting back to a standard column: plain DateTime.
                return SPFieldType.DateTime.ToString();
            }

            protected override bool CanFieldBeConvertedToCysaRixColumn(SPField field)
            {
                // A field qualifies only when the base check passes and the field is an
                // SPFieldDateTime.
                bool result = base.CanFieldBeConvertedToCysaRixColumn(field);

                if (result)
                {
                    SPFieldDateTime fieldDateTime = field as SPFieldDateTime;

                    result = (null != fieldDateTime);
                }

                return result;
            }

            protected override void ConvertToCysaRixColumn(SPField field)
            {
                // Sets all three follow-up properties; the complete option is turned on here,
                // while the editor's default for a new column is off.
                CommonFieldHelper helper = new CommonFieldHelper(field);

                field.SetCustomProperty(FollowUpField.PROPERTY_ShowStatusImage, true);
                field.SetCustomProperty(FollowUpField.PROPERTY_ShowCompleteOption, true);
                field.SetCustomProperty(FollowUpField.PROPERTY_DescriptionMode, DescriptionMode.Date);

                SPFieldDateTime fieldDateTime = field as SPFieldDateTime;
                if (fieldDateTime != null)
                {
                    // Saves the current display format's name, for example "DateTime", in the
                    // DateTimeFormat attribute, so ConvertToCustomColumn can restore it. The
                    // format is then forced to DateOnly, as the FollowUpField constructors do.
                    helper.SetFieldAttributeValue("DateTimeFormat", Enum.GetName(typeof(SPDateTimeFieldFormatType), fieldDateTime.DisplayFormat));
                }
                // This line is outside the null check, so it relies on
                // CanFieldBeConvertedToCysaRixColumn having allowed only SPFieldDateTime.
                fieldDateTime.DisplayFormat = SPDateTimeFieldFormatType.DateOnly;

                base.ConvertToCysaRixColumn(field);
            }

            protected override void ConvertToCustomColumn(SPField field)
            {
                FollowUpField fieldFollowUp = field as FollowUpField;
                if (fieldFollowUp != null)
                {
                    // Completion is stored as a seconds value of 1 in each date. It is stripped
                    // first so plain date values do not keep that marker after conversion.
                    RemoveCompleteValue(fieldFollowUp);

                    // Restores the display format saved by ConvertToCysaRixColumn and clears the
                    // attribute. When the attribute is empty, the current format is kept.
                    string dateTimeFormatString = CommonFieldHelper.GetFieldAttributeValue(field, "DateTimeFormat");
                    if (!String.IsNullOrEmpty(dateTimeFormatString))
                    {
                        fieldFollowUp.DisplayFormat = (SPDateTimeFieldFormatType)Enum.Parse(typeof(SPDateTimeFieldFormatType), dateTimeFormatString);
                        fieldFollowUp.Helper.SetFieldAttributeValue("DateTimeFormat", null);
                    }

                    TryCatch.RunWithoutException(delegate
                                                     {
                                                         // The hidden companion filter column is removed
                                                         // before the base conversion.
                                                         FieldUtility.DeleteRelatedField(fieldFollowUp);
                                                     });
                }

                base.ConvertToCustomColumn(field);
            }

            private void RemoveCompleteValue(FollowUpField followUp)
            {
                // Items are only touched when the field belongs to a list; a site column with no
                // parent list is skipped.
                SPList parentList = followUp.ParentList;

                if (parentList != null)
                {
                    //select only needed fields for performance
                    SPQuery query = new SPQuery();
                    // Restricting the query's ViewFields to the single follow-up column keeps each
                    // retrieved item small.
                    query.ViewFields = String.Format(@"
<FieldRef Name='{0}'/>", followUp.InternalName);

                    SPListItemCollection items = parentList.GetItems(query);
                    for (int index = 0; index < items.Count; index++)
                    {
                        SPListItem item = items[index];
                        FollowUpValue value = FollowUpValue.GetValue(item[followUp.Id]);
                        // Only completed items are rewritten. Setting Completed to false moves the
                        // seconds back to 0, so a stored time ending in :01 ends in :00.
                        if (value != null && value.Completed)
                        {
                            value.Completed = false;
                            item[followUp.Id] = value;
                            // SystemUpdate(false) saves the item without changing its Modified and
                            // Editor values and without creating a new version.
                            item.SystemUpdate(false);
                        }
                    }
                }
            }

            protected override string ConvertTo_FormSectionTitle
            {
                // This and the following overrides supply the localized captions for the
                // convert-to and convert-from sections, their buttons, confirmations and column
                // picker.
                get { return CysaRix_FollowUp.ConvertTo_FormSectionTitle; }
            }

            protected override string ConvertTo_FormSectionDescription
            {
                get { return CysaRix_FollowUp.ConvertTo_FormSectionDescription; }
            }

            protected override string ConvertTo_FormControlTitle
            {
                get { return CysaRix_FollowUp.ConvertTo_FormControlTitle; }
            }

            protected override string ConvertTo_ButtonText
            {
                get { return CysaRix_FollowUp.ConvertTo_ButtonText; }
            }

            protected override string ConvertTo_ConfirmMessage
            {
                get { return CysaRix_FollowUp.ConvertTo_ConfirmMessage; }
            }

            protected override string ConvertFrom_FormSectionTitle
            {
                get { return CysaRix_FollowUp.ConvertFrom_FormSectionTitle; }
            }

            protected override string ConvertFrom_FormSectionDescription
            {
                get { return CysaRix_FollowUp.ConvertFrom_FormSectionDescription; }
            }

            protected override string ConvertFrom_FormControlTitle
            {
                get { return CysaRix_FollowUp.ConvertFrom_FormControlTitle; }
            }

            protected override string ConvertFrom_ButtonText
            {
                get { return CysaRix_FollowUp.ConvertFrom_ButtonText; }
            }

            protected override string ConvertFrom_ConfirmMessage
            {
                get { return CysaRix_FollowUp.ConvertFrom_ConfirmMessage; }
            }

            protected override string Convert_ListColumns_SelectColumn
            {
                get { return CysaRix_FollowUp.Convert_ListColumns_SelectColumn; }
            }
        }

        #endregion
    }
}
