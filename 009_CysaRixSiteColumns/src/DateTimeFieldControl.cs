/*
 * Builds a calendar child control from the field's settings, moves values between the list item
 * and that calendar, checks required and range rules, and renders through a license check.
 * CreateChildControls makes the calendar from the web's regional settings and a calendar type
 * found by GetCalendarType, then copies the display format and any stored bounds. The Value
 * accessors and Validate call EnsureChildControls first, so the calendar exists before they read
 * or write it.
 */
using System;
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using CysaRix.License;
using CysaRix.SharePoint.Common;
using Calendar = CysaRix.SharePoint.Common.Calendar;

namespace CysaRix.SiteColumns
{
    [CLSCompliant(false)]
    public class DateTimeFieldControl : BaseFieldControl
    {
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            TryCatch.Run(delegate
            {
                // The calendar type comes from GetCalendarType, so it is always one of the
                // Gregorian variants.
                _calendar = new Calendar(this.Web.RegionalSettings, GetCalendarType());
                _calendar.ID = "Calendar";
                _calendar.DisplayMode = ((DateTimeField)Field).DisplayFormat;

                DateTimeField field = Field as DateTimeField;
                // Bounds are copied only when stored; the field's MinDate and MaxDate return null
                // for an empty or unparsable stored string.
                if (field != null)
                {
                    if (field.MinDate != null)
                    {
                        _calendar.MinDate = field.MinDate.Value;
                    }
                    if (field.MaxDate != null)
                    {
                        _calendar.MaxDate = field.MaxDate.Value;
                    }
                }

                Controls.Add(_calendar);
            });
        }

        public override object Value
        {
            get
            {
                this.EnsureChildControls();
                object value = null;

                // An empty calendar gives null, which the field treats as no value.
                DateTime? calendarValue = _calendar.Value;
                if (calendarValue != null)
                {
                    value = calendarValue.Value;
                }

                return value;
            }
            set
            {
                // Assigning null is ignored, so the calendar keeps whatever value it already
                // holds.
                if (value != null)
                {
                    this.EnsureChildControls();
                    TryCatch.RunCode body = delegate
                    {
                        DateTime? time = null;
                        // Strings are parsed in SharePoint's XML date format; a value of any other
                        // type leaves time null.
                        if (value is string)
                            time = SPUtility.CreateSystemDateTimeFromXmlDataDateTimeFormat((string)value);
                        else if (value is DateTime)
                            time = (DateTime)value;
                        
                        // On the first load of a new item in an Events list, the time is rounded
                        // down to the hour, using now if none was given: 14:37:25 becomes 14:37:25
                        // minus 37 minutes and 25 seconds, so 14:00:00, with milliseconds kept.
                        if (!Page.IsPostBack && ControlMode == SPControlMode.New && List != null && List.BaseTemplate == SPListTemplateType.Events)
                        {
                            DateTime dt = time == null ? DateTime.Now : time.Value;
                            time = dt.AddMinutes(-dt.Minute).AddSeconds(-dt.Second);
                        }

                        _calendar.Value = time;
                    };

                    TryCatch.Run(body);
                }
            }
        }

        public override void Validate()
        {
            // Skipped in display mode or when an earlier check has already marked the control
            // invalid.
            if (ControlMode != SPControlMode.Display && IsValid)
            {
                base.Validate();

                this.EnsureChildControls();
                if (this.Field.Required)
                {
                    // Returning here keeps the required-field message from being overwritten by
                    // the range message below.
                    if (_calendar.Value == null)
                    {
                        IsValid = false;
                        ErrorMessage = SPResource.GetString("MissingRequiredField");
                        return;
                    }
                }
                if (!_calendar.Validate())
                {
                    // Both bounds use the calendar's short date pattern and the invariant culture,
                    // filling the two placeholders of the range message.
                    string minString = _calendar.MinDate.ToString(_calendar.DateOptions.ShortDatePattern, System.Globalization.CultureInfo.InvariantCulture);
                    string maxString = _calendar.MaxDate.ToString(_calendar.DateOptions.ShortDatePattern, System.Globalization.CultureInfo.InvariantCulture); 

                    IsValid = false;
                    ErrorMessage = String.Format(System.Globalization.CultureInfo.InvariantCulture, SPResource.GetString("ErrorMessageValidatorRange"), minString, maxString);
                }

            }
        }

        /// <summary>
        /// Stays null until CreateChildControls runs.
        /// </summary>
        private Calendar _calendar;
        #region ---- Core Methods ----------
        protected override void Render(HtmlTextWriter output)
        {
            LicenseUtility.renderDelegate rd = base.Render;
            // base.Render is handed to the license utility as a delegate along with the product
            // info, rather than being called here.
            LicenseUtility.Render(DateTimeField.GetProductInfo(), rd, output, this);
        }

        #region Calendar static methods
        private SPCalendarType GetCalendarType()
        {
            SPFieldDateTime dateTimeField = this.Field as SPFieldDateTime;
            // The field's own calendar type wins; None falls back to the item context's regional
            // calendar type.
            SPCalendarType calendarType = dateTimeField != null ? dateTimeField.CalendarType : SPCalendarType.None;
            
            if (calendarType == SPCalendarType.None)
            {
                calendarType = (SPCalendarType)this.ItemContext.RegionalSettings.CalendarType;
            }
           
            return CheckCalendarType(calendarType);
        }

        internal static SPCalendarType CheckCalendarType(SPCalendarType calendarType)
        {
            return GetGregorianCalendarType(calendarType);
        }

        internal static SPCalendarType GetGregorianCalendarType(SPCalendarType calendarType)
        {
            // Any type outside the five Gregorian variants, such as Hijri, is replaced with plain
            // Gregorian; the variants pass through unchanged.
            if (calendarType != SPCalendarType.Gregorian && calendarType != SPCalendarType.GregorianArabic
                && calendarType != SPCalendarType.GregorianMEFrench && calendarType != SPCalendarType.GregorianXLITEnglish
                && calendarType != SPCalendarType.GregorianXLITFrench)
            {
                calendarType = SPCalendarType.Gregorian;
            }

            return calendarType;
        }
        #endregion

        #endregion
    }
}
