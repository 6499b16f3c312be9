/*
 * Edits the settings of a date-time column on the field settings page: display format, default
 * value, minimum and maximum dates and validation rules, plus a section for converting a column to
 * or from the CysaRix.DateTime type. CreateChildControls builds three calendars and places them in
 * the existing cells and label. InitializeWithField calls EnsureChildControls first, then adds the
 * validation editor and conversion section and, on the first request only, fills the controls from
 * the field. On postback, ValidateDateTimeValueSettings checks the entered values and OnSaveChange
 * writes them back, turning the default from local time into UTC. Rendering goes through
 * LicenseUtility.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CysaRix.License;
using CysaRix.SharePoint.Common;
using CysaRix.SiteColumns.Resources.RunTime;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using WebControl = System.Web.UI.WebControls.WebControl;
using Control = System.Web.UI.Control;
using Calendar = CysaRix.SharePoint.Common.Calendar;
using System.Web.UI;

namespace CysaRix.SiteColumns
{
    /// <summary>
    /// Implements IFieldEditor as a user control; the protected controls below are not created
    /// here, except the calendars, which CreateChildControls builds and inserts into them.
    /// </summary>
    [System.CLSCompliant(false)]
    public class DateTimeFieldEditor : UserControl, IFieldEditor
    {
        #region Controls

        /// <summary>
        /// Cells that host the minimum and maximum calendars once CreateChildControls has added
        /// them.
        /// </summary>
        protected HtmlTableCell CellMinDate;
        protected HtmlTableCell CellMaxDate;

        /// <summary>
        /// On save only RadioDateTime is read: checked gives DateTime, anything else gives
        /// DateOnly.
        /// </summary>
        protected RadioButton RadioDateOnly;
        protected RadioButton RadioDateTime;
        /// <summary>
        /// The three default choices map to an empty default, the "[today]" token or an ISO 8601
        /// date from _calendarDefault, both when loading and when saving.
        /// </summary>
        protected RadioButton RadioDefaultNone;
        protected RadioButton RadioDefaultToday;
        protected RadioButton RadioDefaultSet;
        /// <summary>
        /// Label around the set-date choice; it hosts _calendarDefault and carries the client
        /// script tied to RadioDefaultSet.
        /// </summary>
        protected HtmlGenericControl Label_RadioDefaultSet;
        
        /// <summary>
        /// Recreated in each CreateChildControls call and null before it; min and max show dates
        /// only, the default shows date and time.
        /// </summary>
        protected Calendar _calendarMin, _calendarMax, _calendarDefault;

        /// <summary>
        /// Loaded in InitializeWithField; OnSaveChange and validation rely on it already being set.
        /// </summary>
        protected CommonColumnValidationEditor _validationEditor;
        protected InputFormSection FormSection;

        /// <summary>
        /// Supplies the date-time specifics to ConvertFieldHelper: the target type names, the
        /// eligibility test and the localized texts for the conversion section.
        /// </summary>
        private class DateTimeConvertFieldHelper : ConvertFieldHelper
        {
            public DateTimeConvertFieldHelper(SPField field, SPList list) : base(field, list)
            {
            }

            /// <summary>
            /// Type name used when a column is converted to the CysaRix type.
            /// </summary>
            protected override string GetNewFieldCysaRixType(SPField field)
            {
                return "CysaRix.DateTime";
            }

            protected override string GetNewFieldCustomType(SPField field)
            {
                return "DateTime";
            }

            /// <summary>
            /// A field qualifies only if the base check passes and it is an SPFieldDateTime; the
            /// type test is skipped once the base check refuses.
            /// </summary>
            protected override bool CanFieldBeConvertedToCysaRixColumn(SPField field)
            {
                bool convertPossible = base.CanFieldBeConvertedToCysaRixColumn(field);

                if (convertPossible)
                {
                    SPFieldDateTime to = field as SPFieldDateTime;
                    convertPossible = (null != to);
                }

                return convertPossible;
            }

            /// <summary>
            /// This and the following overrides return texts from the CysaRix_DateTime resources
            /// for the convert-to and convert-from UI.
            /// </summary>
            protected override string ConvertTo_FormSectionTitle
            {
                get { return CysaRix_DateTime.ConvertTo_FormSectionTitle; }
            }

            protected override string ConvertTo_FormSectionDescription
            {
                get { return CysaRix_DateTime.ConvertTo_FormSectionDescription; }
            }

            protected override string ConvertTo_FormControlTitle
            {
                get { return CysaRix_DateTime.ConvertTo_FormControlTitle; }
            }

            protected override string ConvertTo_ButtonText
            {
                get { return CysaRix_DateTime.ConvertTo_ButtonText; }
            }

            protected override string ConvertTo_ConfirmMessage
            {
                get { return CysaRix_DateTime.ConvertTo_ConfirmMessage; }
            }

            protected override string ConvertFrom_FormSectionTitle
            {
                get { return CysaRix_DateTime.ConvertFrom_FormSectionTitle; }
            }

            protected override string ConvertFrom_FormSectionDescription
            {
                get { return CysaRix_DateTime.ConvertFrom_FormSectionDescription; }
            }

            protected override string ConvertFrom_FormControlTitle
            {
                get { return CysaRix_DateTime.ConvertFrom_FormControlTitle; }
            }

            protected override string ConvertFrom_ButtonText
            {
                get { return CysaRix_DateTime.ConvertFrom_ButtonText; }
            }

            protected override string ConvertFrom_ConfirmMessage
            {
                get { return CysaRix_DateTime.ConvertFrom_ConfirmMessage; }
            }

            protected override string Convert_ListColumns_SelectColumn
            {
                get { return CysaRix_DateTime.Convert_ListColumns_SelectColumn; }
            }
        }

        #endregion Controls

        #region Properties

        /// <summary>
        /// Always true, so the settings page shows this editor as a section of its own.
        /// </summary>
        public bool DisplayAsNewSection
        {
            get { return true; }
        }

        #endregion Properties

        #region Methods
        
        /// <summary>
        /// Builds the calendars on every request, postbacks included, so they exist before
        /// InitializeWithField or validation read them.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            TryCatch.Run(
                            delegate
                                {
                                    // on mouse down, we will check RadioDataInternal_Value 
                                    // in order to synchronize values between RadioDefaultSet and CalendarDefaultValue
                                    string jscriptCheckRadioDefaultSetButton = string.Format("DateTime_CheckRadioButton('{0}', event);", RadioDefaultSet.ClientID);
                                    // Mouse and keyboard use the same script, with the radio's
                                    // client id passed in so the browser code can find it.
                                    Label_RadioDefaultSet.Attributes["onmousedown"] = jscriptCheckRadioDefaultSetButton;
                                    Label_RadioDefaultSet.Attributes["onkeydown"] = jscriptCheckRadioDefaultSetButton;

                                    // Set calendar mode
                                    SPRegionalSettings regSettings = CultureUtility.GetCurrentRegionalSettings(SPContext.Current.Web);
                                    // The web's regional calendar type is mapped through
                                    // GetGregorianCalendarType, and all three calendars share that
                                    // result, so they display the same calendar system.
                                    SPCalendarType calendarType = DateTimeFieldControl.GetGregorianCalendarType((SPCalendarType) regSettings.CalendarType);
                                    // The default calendar's ID is derived from this control's ID,
                                    // while the min and max calendars use fixed IDs.
                                    _calendarDefault = new Calendar(regSettings, calendarType) { ID = ID + "_Calendar", DisplayMode = SPDateTimeFieldFormatType.DateTime};
                                    Label_RadioDefaultSet.Controls.Add(_calendarDefault);
                                                                        
                                    _calendarMin = new Calendar(regSettings, calendarType) { ID = "CalendarMinDate", DisplayMode = SPDateTimeFieldFormatType.DateOnly };
                                    CellMinDate.Controls.Add(_calendarMin);

                                    _calendarMax = new Calendar(regSettings, calendarType) { ID = "CalendarMaxDate", DisplayMode = SPDateTimeFieldFormatType.DateOnly };
                                    CellMaxDate.Controls.Add(_calendarMax);

                                    // Title and description are assigned only on the first
                                    // request, not again on postbacks.
                                    if (!Page.IsPostBack)
                                    {
                                        FormSection.Title = CysaRix_DateTime.txt_ColumnSettings;
                                        FormSection.Description = CysaRix_DateTime.txt_PropertiesGroupDescription;
                                    }
                                });
        }

        /// <summary>
        /// Called with the field being edited; child controls are ensured first because the
        /// calendars must exist before values are pushed into them.
        /// </summary>
        public void InitializeWithField(SPField field)
        {
            TryCatch.Run(
                delegate
                    {
                        // Creates all child controls
                        EnsureChildControls();

                        // Loaded and added on every request, so its controls exist on postback for
                        // validation and saving.
                        _validationEditor = (CommonColumnValidationEditor)LoadControl("DateTimeValidationEditor.ascx");
                        Controls.Add(_validationEditor);

                        SPList currentList = SPContext.Current.List;
                        // The conversion section is built around the current list and the field,
                        // and added after the validation editor.
                        ConvertFieldHelper helper = new DateTimeConvertFieldHelper(field, currentList);
                        ConvertFieldFormSection convertFormSection = new ConvertFieldFormSection(helper);
                        Controls.Add(convertFormSection);

                        // Controls are filled from the field only on the first request, so on
                        // postback the user's entries are not overwritten.
                        if (!IsPostBack)
                        {
                            // A field that is not a DateTimeField starts with DateOnly and no
                            // default.
                            DateTimeField dateTimeField = field as DateTimeField;

                            SPDateTimeFieldFormatType formatType = dateTimeField != null
                                                             ? dateTimeField.DisplayFormat
                                                             : SPDateTimeFieldFormatType.DateOnly;


                            string defaultVal = dateTimeField != null ? dateTimeField.DefaultValue : "";

                            // For example, an empty default selects None, "[today]" selects Today,
                            // and any other string selects the set-date option and is parsed into
                            // the calendar.
                            switch (defaultVal)
                            {
                                case null:
                                case "":
                                    RadioDefaultNone.Checked = true;
                                    break;

                                case "[today]":
                                    RadioDefaultToday.Checked = true;
                                    break;

                                default:
                                    RadioDefaultSet.Checked = true;
                                    TryCatch.RunWithoutException(
                                                    delegate
                                                        {
                                                            // Datetime that comes from Sharepoint is in the format "2006-5-22 12:00:00" without format string 
                                                            DateTime tm = SPUtility.CreateSystemDateTimeFromXmlDataDateTimeFormat(defaultVal);

                                                            SPRegionalSettings regSettings = CultureUtility.GetCurrentRegionalSettings(SPContext.Current.Web);
                                                            // The stored default is UTC and is shown in the
                                                            // web's time zone, the reverse of the conversion in
                                                            // OnSaveChange.
                                                            _calendarDefault.Value = regSettings.TimeZone.UTCToLocalTime(tm);
                                                        }
                                                    );
                                    break;
                            }

                            RadioDateOnly.Checked = formatType == SPDateTimeFieldFormatType.DateOnly;
                            RadioDateTime.Checked = formatType == SPDateTimeFieldFormatType.DateTime;

                            if (!IsPostBack && dateTimeField != null)
                            {
                                // MinDate and MaxDate are shown as stored, without time-zone
                                // conversion, matching how OnSaveChange writes them.
                                _calendarMin.Value = dateTimeField.MinDate;					
                                _calendarMax.Value = dateTimeField.MaxDate;					
                            }
                        }

                        // Runs on every request so the validation editor is set up from the same
                        // field.
                        _validationEditor.InitializeWithField(field);
                    }
                );
        }        
        
        /// <summary>
        /// Writes the editor's state into the field; the field is cast to DateTimeField and isNew
        /// is passed through to the property helper and validation editor.
        /// </summary>
        public void OnSaveChange( SPField field, bool isNew )
        {
            TryCatch.Run(
                delegate
                    {
                        DateTimeField targetField = field as DateTimeField;

                        targetField.DisplayFormat = RadioDateTime.Checked ? SPDateTimeFieldFormatType.DateTime : SPDateTimeFieldFormatType.DateOnly;
                        string defaultValue = ""; // If none is selected, the value is already empty so just working with case RadioDefaultSet.Checked
                        if (RadioDefaultToday.Checked)
                        {
                            defaultValue = "[today]";
                        }
                        else if (RadioDefaultSet.Checked)
                        {
                            DateTime? dateVal = _calendarDefault.Value;
                            // With set-date chosen but an empty calendar, the default stays an
                            // empty string, the same as None.
                            if (dateVal != null)
                            {
                                DateTime dt = _calendarDefault.Value.Value;
                                SPRegionalSettings regSettings = CultureUtility.GetCurrentRegionalSettings(SPContext.Current.Web);

                                // Sharepoint date object are always in UTC so we must convert current time to UTC
                                // http://www.infopathdev.com/forums/t/26558.aspx
                                dt = regSettings.TimeZone.LocalTimeToUTC(dt);
                                // For example, noon entered in a UTC+2 zone is converted to 10:00
                                // UTC and stored as an ISO 8601 string.
                                defaultValue = SPUtility.CreateISO8601DateTimeFromSystemDateTime(dt);
                            }
                        }
                        // Always assigned, so choosing None clears any earlier default.
                        targetField.DefaultValue = defaultValue;

                        // Min and max are written as entered, without the UTC conversion applied
                        // to the default value.
                        DateTime? minDate = _calendarMin.Value;
                        string strMinDate = (minDate != null) 
                                                  ? SPUtility.CreateISO8601DateTimeFromSystemDateTime(minDate.Value) 
                                                  : "";
                        // An empty calendar stores an empty string, which clears the bound.
                        targetField.Helper.SetPropertyValue("MinDate", strMinDate, isNew);

                        DateTime? maxDate = _calendarMax.Value;
                        string strMaxDate = (maxDate != null)
                                                  ? SPUtility.CreateISO8601DateTimeFromSystemDateTime(maxDate.Value) 
                                                  : "";
                        targetField.Helper.SetPropertyValue("MaxDate", strMaxDate, isNew);

                        // Validation
                        _validationEditor.SaveChanges(targetField.Helper, isNew);
                    }
                );
        }

        /// <summary>
        /// Server-side handler for a custom validator; it reports at most one message, taken from
        /// the first failed check.
        /// </summary>
        protected void ValidateDateTimeValueSettings(object source, ServerValidateEventArgs args)
        {
            TryCatch.Run(
                delegate
                    {
                        if (source == null)
                        {
                            throw new ArgumentNullException("source");
                        }

                        if (args == null)
                        {
                            throw new ArgumentNullException("args");
                        }

                        // The source is cast without a type test, so the handler has to be
                        // attached to an InputFormCustomValidator.
                        var validator = (InputFormCustomValidator) source;
                        bool bResult = true;

                        var minDateVal = _calendarMin.Value;
                        var maxDateVal = _calendarMax.Value;
                        string errorMessage = "";

                        // Checks run in order and stop at the first failure: min format, max
                        // format, min not after max, then the default value.
                        if (!_calendarMin.Validate())
                        {
                            errorMessage = CysaRix_DateTime.EnterValidMinValue;    
                            bResult = false;
                        }
                        else if (!_calendarMax.Validate())
                        {
                            errorMessage = CysaRix_DateTime.EnterValidMaxValue;    
                            bResult = false;
                        }
                        else
                        {
                            // Bounds are compared only when both are set; for example, a min on
                            // the 10th with a max on the 5th fails here, while equal dates pass.
                            if (minDateVal != null && maxDateVal != null && minDateVal.Value > maxDateVal.Value)
                            {
                                errorMessage = CysaRix_DateTime.EnterValidMaxMinValue;    
                                bResult = false;
                            }
                            else
                            {
                                if (RadioDefaultSet.Checked) // If some calendar default value is set, we must ensure it will be in bounds of the maxValue and minValue
                                {
                                    // The default must parse first; a valid but empty default
                                    // passes, since the bound checks run only when it has a value.
                                    if (!_calendarDefault.Validate())
                                    {
                                        errorMessage = CysaRix_DateTime.EnterValidDefValue;    
                                        bResult = false;
                                    }
                                    else
                                    {
                                        var defVal = _calendarDefault.Value;
                                        if (defVal != null)
                                        {
                                            // A default equal to a bound passes, because only
                                            // strictly earlier or later values fail.
                                            if (minDateVal != null && defVal.Value < minDateVal.Value)
                                            {
                                                // The bound in the message uses the calendar's short
                                                // date pattern, formatted under the invariant
                                                // culture.
                                                errorMessage = string.Format(CultureInfo.InvariantCulture, CysaRix_DateTime.EnterValidDefValueGreaterMin, minDateVal.Value.ToString(_calendarMin.DateOptions.ShortDatePattern, CultureInfo.InvariantCulture));    
                                                bResult = false;
                                            }
                                            else if (maxDateVal != null && defVal.Value > maxDateVal.Value)
                                            {
                                                errorMessage = string.Format(CultureInfo.InvariantCulture, CysaRix_DateTime.EnterValidDefValueLessMax, maxDateVal.Value.ToString(_calendarMax.DateOptions.ShortDatePattern, CultureInfo.InvariantCulture));    
                                                bResult = false;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Final calculation
                        args.IsValid = bResult;
                        // The validator's message is replaced only on failure; on success it keeps
                        // whatever it held.
                        if (!bResult)
                            validator.ErrorMessage = errorMessage;
                    }
                );
        }

        #endregion Methods

        /// <summary>
        /// Runs before child controls are built; the only addition is asking the page to keep its
        /// scroll position.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // http://www.codeproject.com/aspnet/PreserveScrollPos.asp
            Page.MaintainScrollPositionOnPostBack = true;
        }

        /// <summary>
        /// Passes base rendering to LicenseUtility.Render as a delegate, together with the field's
        /// product info, the writer and this control.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            LicenseUtility.Render(DateTimeField.GetProductInfo(), delegate{ base.Render(writer); }, writer, this);
        }
    }
}
