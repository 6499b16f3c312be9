/*
 * Provides a date or date-and-time input made of a text box, optional hour and minute drop-downs
 * and a jQuery datepicker popup attached to the text box on the client. The constructors take
 * regional settings and a calendar type, derive DateOptions from them and set MinDate and MaxDate
 * for that calendar. Writing Value turns a Gregorian DateTime into short date text in the display
 * calendar and selects the time items. Reading Value parses that text back, converts it to
 * Gregorian and adds the selected time. DisplayMode must be set before child controls are built,
 * because the time lists exist only in DateTime mode.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using Microsoft.SharePoint.Utilities;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint;
using System.ComponentModel;
using System.Globalization;
using Microsoft.SharePoint.Security;
using System.Web.UI.HtmlControls;
using CysaRix.SharePoint.Common.Common;


namespace CysaRix.SharePoint.Common
{
	/// <summary>
	/// Custom calendar control
	/// </summary>
	[ToolboxData("<{0}:Calendar runat=server></{0}:Calendar>"), DefaultProperty("Text")]
	public class Calendar : WebControl
    {
        /// <summary>
        /// Holds the date text. It is a visible text input normally and a hidden input when
        /// ShowOnlyIcon is true, and the datepicker script is attached to its client ID.
        /// </summary>
        HtmlInputControl _text;

        /// <summary>
        /// Created only when DisplayMode is DateTime at the moment child controls are built;
        /// otherwise these stay null.
        /// </summary>
        private DropDownList _listHours;
        private DropDownList _listMins;
        private SPRegionalSettings _regionalSettings;
        /// <summary>
        /// Localized names, patterns and calendar conversion settings, derived in the constructor
        /// from _regionalSettings and _calendarType and used for both formatting and parsing.
        /// </summary>
        private DateOptions _dateOptions;
        /// <summary>
        /// The calendar that dates are shown in; InitMinMaxDateTime uses it to pick the MinDate and
        /// MaxDate pair.
        /// </summary>
        private SPCalendarType _calendarType;
        private DateTime _maxDate;
        private DateTime _minDate;

        private static readonly string DEFAULT_Culture = System.Globalization.CultureInfo.CurrentCulture.Name;



        /// <summary>
        /// Uses the regional settings of the current web, so a current SharePoint context must
        /// exist when the control is constructed.
        /// </summary>
        public Calendar()
            : this(CultureUtility.GetCurrentRegionalSettings(SPContext.Current.Web))
        {
        }

        public Calendar(SPRegionalSettings regionalSettings)
            : this(regionalSettings, SPCalendarType.None)
        {
        }

        /// <summary>
        /// SPCalendarType.None means no explicit choice, so the regional settings' own calendar
        /// type is used. DateOptions and the date range then follow whichever type was chosen.
        /// </summary>
        public Calendar(SPRegionalSettings regionalSettings, SPCalendarType calendarType)
        {
            // These are starting values only. InitMinMaxDateTime overwrites MinDate for every
            // calendar type and MaxDate for the listed types, so an unlisted type keeps
            // DateTime.MaxValue.
            _maxDate = DateTime.MaxValue;
            _minDate = DateTime.MinValue;

            _regionalSettings = regionalSettings;
            _calendarType = (calendarType == SPCalendarType.None) ? ((SPCalendarType)(_regionalSettings.CalendarType)) : calendarType;

            _dateOptions = CultureUtility.GetDateOptionsFromRegionalSettings(_regionalSettings, _calendarType);

            // Must run after _calendarType is set, because the range depends on it.
            InitMinMaxDateTime();

        }

        /// <summary>
        /// DateOptions parameters which is taken from Calendar's SPRegionalSettings
        /// </summary>
        public DateOptions DateOptions
        {
            get
            {
                return _dateOptions;
            }
        }

        public SPRegionalSettings RegionalSettings
        {
            get
            {
                return _regionalSettings;
            }
        }

        /// <summary>
        /// Date value of control. When null the control is empty. 
        /// Notice: Don't use DateTime.MinValue for default value (it means empty). 
        /// </summary>
        public DateTime? Value
        {
            // Returns null when the text is empty, cannot be parsed, is not a valid local date or
            // falls outside MinDate to MaxDate. Otherwise it returns a Gregorian date, with the
            // time taken from the drop-downs in DateTime mode.
            get
            {
                DateTime? result = null;
                DateTime date;
                if(TryParseDateFromTextBox(out date))
                {
                    result = date;
                }

                return result;
            }

            set
            {
                // Makes sure _text and, in DateTime mode, the lists exist before they are written.
                this.EnsureChildControls();

                // A value outside the allowed range, or one that cannot be converted to the
                // display calendar, is written as empty text.
                _text.Value = ((value.HasValue) ? (DateTimeToString(value.Value)) : (""));

                if (DisplayMode == SPDateTimeFieldFormatType.DateTime)
                {
                    if (value.HasValue)
                    {
                        // The hour is used directly as the item index, which is how
                        // TryParseDateFromTextBox reads it back.
                        _listHours.SelectedIndex = value.Value.Hour;
                        // Minutes are rounded down to a listed step. With TimeInterval 5, the time
                        // 14:37 gives index 37 / 5 = 7, which is item "35", so reading the value
                        // back yields 14:35.
                        _listMins.SelectedIndex = value.Value.Minute / TimeInterval;
                    }
                    else
                    {
                        // An index of -1 clears the selection, so no time shows for an empty date.
                        _listHours.SelectedIndex = -1;
                        _listMins.SelectedIndex = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Stored in view state with DateOnly as the default. Changing it after child controls
        /// exist does not add or remove the time lists until RecreateChildControls runs.
        /// </summary>
        [
		System.ComponentModel.DefaultValue(SPDateTimeFieldFormatType.DateOnly),
		System.ComponentModel.Browsable(true),
		System.ComponentModel.Bindable(true),
        System.ComponentModel.Category("Data")
		]
        public SPDateTimeFieldFormatType DisplayMode
        {
            get
            {
                return (SPDateTimeFieldFormatType)ControlUtility.GetViewStateValue<int>(ViewState, "DisplayMode", (int)SPDateTimeFieldFormatType.DateOnly);
            }
            set
            {
                ControlUtility.SetViewStateValue<int>(ViewState, "DisplayMode", (int)value, (int)SPDateTimeFieldFormatType.DateOnly);
            }
        }        

        /// <summary>
        /// Compared as a full DateTime, time included, in ValidateDateTimeRange, and sent to the
        /// datepicker as its minDate option.
        /// </summary>
        [
        System.ComponentModel.Bindable(false),
        System.ComponentModel.Category("Data"),
        System.ComponentModel.DefaultValue("")
        ]
        public DateTime MinDate
        {
            get
            {
                return _minDate;
            }
            set
            {
                _minDate = value;
            }
        }

        /// <summary>
        /// ValidateDateTimeRange uses only its year, month and day, so any time on the MaxDate day
        /// is accepted.
        /// </summary>
        [
        System.ComponentModel.Bindable(false),
        System.ComponentModel.DefaultValue(""),
        System.ComponentModel.Category("Data"),
        ]
        public DateTime MaxDate
        {
            get
            {
                return _maxDate;
            }
            set
            {
                _maxDate = value;
            }
        }

		/// <summary>
		/// In icon-only mode the control renders as a link around a hidden input. Subclasses turn
		/// it on by overriding this property.
		/// </summary>
		protected virtual bool ShowOnlyIcon
		{
			get
			{
				return false;
			}
		}

        /// <summary>
        /// Client script passed to the datepicker as its onSelect handler. It is left out of the
        /// options when empty.
        /// </summary>
        [
        System.ComponentModel.Category("Actions"),
        System.ComponentModel.Bindable(true),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.DefaultValue("")
        ]
        public virtual string OnClientDateSelect
        {
            get
            {
                return ControlUtility.GetViewStateValue<string>(ViewState, "OnClientDateSelect", string.Empty);
            }
            set
            {
                ControlUtility.SetViewStateValue<string>(ViewState, "OnClientDateSelect", value, string.Empty);
            }
        }

        [Browsable(true), Bindable(true),
            Category("Behavior"),
            DefaultValue(5)]
        public int TimeInterval
        {
            get
            {
                // This is the step in minutes between minute items. A value of zero or less falls
                // back to 5, which keeps both the list-building loop step and the minute-to-index
                // division in the Value setter positive.
                int interval = ControlUtility.GetViewStateValue<int>(ViewState, "TimeInterval", 5);
                if(interval <= 0)
                {
                    interval = 5;
                }
                return interval;
            }
            set
            {
                ControlUtility.SetViewStateValue<int>(ViewState, "TimeInterval", value, 5);
            }
        }        

        /// <summary>
        /// Empty text counts as valid, since an empty control means no date. Any other text must
        /// parse to a valid local date within the range.
        /// </summary>
        public bool Validate()
        {
            bool result = true;
            this.EnsureChildControls();

            if(!string.IsNullOrEmpty(_text.Value))
            {
                DateTime date;
                result = TryParseDateFromTextBox(out date) && ValidateDateTimeRange(date);
            }
            
            return result;
        }

        /// <summary>
        /// Recreate Child. Useful when we need to Create/Recreate Child controls in execution Run-time
        /// </summary>
        protected virtual void RecreateChildControls()
        {
            // Setting ChildControlsCreated to false drops the existing children. The next call
            // then builds them again from the current DisplayMode and ShowOnlyIcon.
            ChildControlsCreated = false;
            this.EnsureChildControls();
        }

        public override ControlCollection Controls
        {
            get
            {
                // Any access to the child collection builds the children first.
                this.EnsureChildControls();
                return base.Controls;
            }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                // The outer tag is an anchor in icon-only mode and a div otherwise.
                return (ShowOnlyIcon) ? (HtmlTextWriterTag.A) : (HtmlTextWriterTag.Div);
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Building the children during Init lets the text box and lists take part in view
            // state and postback data loading.
            this.EnsureChildControls();
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            TryCatch.Run(delegate
            {
                // The stylesheet name depends on the web's UI version; see DatePickerCssFileName.
                CssRegistration.Register(DatePickerCssFileName);

				if (ShowOnlyIcon)
				{
					// With only the icon shown, the date still has to post back with the form, so
					// a hidden input carries it.
					_text = new HtmlInputHidden();
				}
				else
				{
					_text = new HtmlInputText();
				}
				// Child IDs are built from this control's ID, so each Calendar on a page needs its
				// own ID.
				_text.ID = this.ID + "_Text";

                // The 4px gap goes after the text box in reading direction: a left margin on
                // right-to-left pages and a right margin otherwise.
                if(Utility.IsRTL())
                {
                    _text.Style[HtmlTextWriterStyle.MarginLeft] = "4px";
                }
                else
                {
                    _text.Style[HtmlTextWriterStyle.MarginRight] = "4px";
                }

				_text.Attributes["class"] = "ms-input";

				if (!ShowOnlyIcon)
				{
					// Build full calendar control
					HtmlTable childTable = new HtmlTable();
					childTable.CellPadding = 0;
					childTable.CellSpacing = 0;
					this.Controls.Add(childTable);

					HtmlTableRow row = new HtmlTableRow();
					childTable.Rows.Add(row);

					HtmlTableCell cell = new HtmlTableCell();
					cell.Attributes["class"] = "ms-dtinput";
					cell.Style[HtmlTextWriterStyle.WhiteSpace] = "nowrap";
					row.Cells.Add(cell);
					cell.Controls.Add(_text);

					// The time lists exist only in DateTime mode, and Value and
					// TryParseDateFromTextBox also read them only in that mode.
					if (DisplayMode == SPDateTimeFieldFormatType.DateTime)
					{
						HtmlTableCell cell2 = new HtmlTableCell();
						row.Cells.Add(cell2);
						cell2.Attributes["dir"] = "ltr";
						cell2.Attributes["class"] = "ms-dtinput";

						_listHours = new DropDownList();
						_listHours.ID = this.ID + "_hours";
						cell2.Controls.Add(_listHours);

						// Hour texts come from DateOptions in 12- or 24-hour form, and each item's
						// position is treated as its hour.
						BuildHourSelectItems(_listHours);

						_listMins = new DropDownList();
						_listMins.ID = this.ID + "_mins";
						cell2.Controls.Add(_listMins);

						// Minute items run from 00 up to, but not including, 60 in TimeInterval
						// steps.
						BuildSelectItems(_listMins, 0, 60, TimeInterval);
					}
				}
				else
				{
					// Build only the text
					this.Controls.Add(_text);
				}
            });
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // Alt and a do-nothing href are written on the outer tag, whichever tag TagKey chose.
            writer.AddAttribute(HtmlTextWriterAttribute.Alt, string.Empty);
            writer.AddAttribute(HtmlTextWriterAttribute.Href, "javascript:''");
            base.AddAttributesToRender(writer);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            TryCatch.Run(delegate
            {
                // Resources are registered in this order: jQuery, the calendar script, the
                // construction code that creates the datepicker on the text box, and then the base
                // stylesheet.
                WebResourceManager.RegisterJQueryScriptResource(this);

                WebResourceManager.RegisterScriptResource(this, typeof(Calendar), "CysaRix.SharePoint.Common.Controls.Calendar.Scripts.calendar.js");

                string constructionCode = GetControlConstructionCode();

                WebResourceManager.RegisterControlConstructionCode(this, typeof(Calendar), constructionCode);

                WebResourceManager.RegisterCSSResource(this, typeof(Calendar), "CysaRix.SharePoint.Common.Controls.Calendar.CSS.calendar_base.css");
            });
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // During an asynchronous postback, both stylesheets are registered again from Render
            // with the extra true argument, in addition to the OnPreRender registrations.
            if(WebResourceManager.IsAjaxAsyncPostBack(this.Page))
            {
                WebResourceManager.RegisterCSS(this, "/_layouts/1033/styles/" + DatePickerCssFileName, true);
                WebResourceManager.RegisterCSSResource(this, typeof(Calendar), "CysaRix.SharePoint.Common.Controls.Calendar.CSS.calendar_base.css", true);
            }

            base.Render(writer);
        }

        private string DatePickerCssFileName
        {
            get
            {
                string datePickerCssFileName = "datepicker.css";

                SPContext sharepointContext = SPContext.Current;
                // UI version 3 or lower gets the older stylesheet, while a newer UI version, or no
                // current web, gets datepickerv4.css. The first assignment above is always
                // replaced.
                datePickerCssFileName = ((sharepointContext != null) && (sharepointContext.Web != null) && (sharepointContext.Web.UIVersion <= 3)) ? "datepicker.css" : "datepickerv4.css";
                return datePickerCssFileName;
            }
        }

        /// <summary>
        /// Builds the script that turns the text box into a jQuery datepicker. It supplies button
        /// and navigation texts, and month names, day names and the first weekday from DateOptions.
        /// The date format is converted from the short date pattern so the picker writes text that
        /// ParseShortDate can read back. It also passes the footer link and the same MinDate and
        /// MaxDate used on the server.
        /// </summary>
        private string GetControlConstructionCode()
        {
			jQueryComponentDescriptor jQueryComponentDescriptor = new jQueryComponentDescriptor("datepicker", _text.ClientID);

			jQueryComponentDescriptor.AddProperty("showOn", @"button");
			jQueryComponentDescriptor.AddProperty("buttonImage", @"/_layouts/images/calendar.gif");
			jQueryComponentDescriptor.AddProperty("buttonImageOnly", true);
			jQueryComponentDescriptor.AddProperty("changeMonth", true);
			jQueryComponentDescriptor.AddProperty("changeYear", true);
			jQueryComponentDescriptor.AddProperty("showOtherMonths", true);
			jQueryComponentDescriptor.AddProperty("buttonText", SPResource.GetString("CalendariconAltText"));
			jQueryComponentDescriptor.AddProperty("prevText", SPResource.GetString("DatePickerPreviousMonth"));
			jQueryComponentDescriptor.AddProperty("nextText", SPResource.GetString("DatePickerNextMonth"));
			// The popup container ID is built from this control's client ID, so each calendar gets
			// its own container.
			jQueryComponentDescriptor.AddProperty("mainDivId", this.ClientID + "_popup");
			jQueryComponentDescriptor.AddProperty("isRTL", Utility.IsRTL());

            // A fixed date is passed when asking DateOptions for the month names.
            SimpleDate date = new SimpleDate(2009, 1, 1);
            jQueryComponentDescriptor.AddProperty("monthNames", DateOptions.GetMonthNames(date));
            jQueryComponentDescriptor.AddProperty("monthNamesShort", DateOptions.GetMonthNamesAbbreviation());
			jQueryComponentDescriptor.AddProperty("dayNames", DateOptions.DayNames);
			jQueryComponentDescriptor.AddProperty("dayNamesShort", DateOptions.GetDaysAbbreviation());
			jQueryComponentDescriptor.AddProperty("dayNamesMin", DateOptions.GetDaysSuperShortAbbreviation());
			jQueryComponentDescriptor.AddProperty("firstDay", DateOptions.FirstDayOfWeek);
			jQueryComponentDescriptor.AddProperty("dateFormat", jQueryComponentDescriptor.GetjQueryShortDateFormat(DateOptions.ShortDatePattern));

			jQueryComponentDescriptor.AddProperty("showAnim", @"show");
			jQueryComponentDescriptor.AddProperty("duration", "");

			jQueryComponentDescriptor.AddProperty("showButtonPanel", true);
			jQueryComponentDescriptor.AddProperty("showTodayButtonAsLink", true);
			jQueryComponentDescriptor.AddProperty("currentNavigateHTML", GetFooterHTML());

			// ValidateDateTimeRange still checks the range on postback, whatever the popup allows.
			jQueryComponentDescriptor.AddProperty("maxDate", MaxDate);
			jQueryComponentDescriptor.AddProperty("minDate", MinDate);

            if(!string.IsNullOrEmpty(OnClientDateSelect))
            {
				jQueryComponentDescriptor.AddEvent("onSelect", OnClientDateSelect);
            }
            
            return jQueryComponentDescriptor.ToString();
        }

        private string GetFooterHTML()
        {
            string textTemplate = SPResource.GetString("TodayDate");
            // The resource string is a template with a {0} placeholder. The link put into it moves
            // this text box's datepicker to today, and its text is today's long date with the
            // weekday, HTML-encoded.
            string aTempl = string.Format(CultureInfo.InvariantCulture, @"<a style=""text-decoration:none"" href=""javascript:DP_jQuery.datepicker._gotoToday('#{0}')"">{1}</a>", _text.ClientID, SPHttpUtility.HtmlEncode(DateOptions.GetDowLongDateString(DateOptions.Today)));
            // Formatted with the current culture, unlike the invariant link template above.
            string footerText = string.Format(textTemplate, aTempl);

            string result = footerText;
            return result;
		}

        /// <summary>
        /// The editor is unable to set dates outside of this range or use CalType for
        /// hijri adjustment beyond the following ranges.
        /// </summary>
        private void InitMinMaxDateTime()
        {
            // Every calendar starts at 1 January 1900, except Taiwan, which starts at 1 January
            // 1912. MaxDate differs by calendar type; a type that is not listed keeps its current
            // MaxDate, which is DateTime.MaxValue when called from the constructor.
            MinDate = new DateTime(1900, 1, 1);
            switch (_calendarType)
            {
                case SPCalendarType.Gregorian:
                case SPCalendarType.GregorianArabic:
                case SPCalendarType.GregorianMEFrench:
                case SPCalendarType.GregorianXLITEnglish:
                case SPCalendarType.GregorianXLITFrench:
                    MaxDate = new DateTime(8900, 12, 31);
                    break;

                case SPCalendarType.Japan:
                    MaxDate = new DateTime(2087, 12, 31);
                    break;

                case SPCalendarType.Taiwan:
                    MinDate = new DateTime(1912, 1, 1);
                    MaxDate = new DateTime(3922, 12, 31);
                    break;

                case SPCalendarType.Korea:
                case SPCalendarType.Thai:
                    MaxDate = new DateTime(3999, 12, 31);
                    break;

                case SPCalendarType.Hijri:
                    MaxDate = new DateTime(3999, 12, 20);
                    break;

                case SPCalendarType.Hebrew:
                    MaxDate = new DateTime(2239, 9, 29);
                    break;

                case SPCalendarType.SakaEra:
                    MaxDate = new DateTime(3999, 12, 21);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Converts DateTime to string corresponding to SharePoint culture settings
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private string DateTimeToString(DateTime dt)
        {
            // Returns empty text when the date cannot be converted to the display calendar or lies
            // outside MinDate to MaxDate. The range is checked on the Gregorian input dt, not on
            // the converted date.
            string result = "";

            // The value is taken as it is, with no time-zone shift, matching how the text box is
            // read back and how the hour and minute lists are filled.
            DateTime localTime = dt;
            var simpleDate = new SimpleDate(localTime.Year, localTime.Month, localTime.Day);

            // The date parts above are in the Gregorian calendar and give a wrong hijri date.
            // We need to convert the incorrect date by converting it to julian day in the base calendar ...
            if (DateOptions.CalendarType != SPCalendarType.Gregorian)
            {
                try
                {
                    // The Gregorian year, month and day are turned into a julian day number, which
                    // is then read back as a date in the display calendar with its hijri
                    // adjustment. simpleDate is replaced in place through ref.
                    int jdn = SPIntlCal.LocalToJulianDay(SPCalendarType.Gregorian, ref simpleDate);
                    SPIntlCal.JulianDayToLocal(DateOptions.CalendarType, jdn, ref simpleDate, DateOptions.HijriAdjustment);
                }
                catch (ArgumentException)
                {
                    // A date the conversion rejects gives empty text, just as an out-of-range date
                    // does.
                    return "";
                }
            }

            try
            {
                // Any other exception while formatting also leaves the result empty.
                if (ValidateDateTimeRange(dt))
                {
                    result = DateOptions.GetShortDateString(simpleDate);
                }
            }
            catch
            {
                // If unable to get local dateTime, ignore
            }

            return result;
        }

        /// <summary>
        /// On success, dt is the Gregorian date with the hour and minute from the lists and zero
        /// seconds. On failure, the method returns false and dt is DateTime.MaxValue, never a
        /// partial value.
        /// </summary>
        private bool TryParseDateFromTextBox(out DateTime dt)
        {
            var result = false;

            dt = DateTime.MaxValue;

            this.EnsureChildControls();
            
            SimpleDate parsedDate;
            // Parses with the display calendar's short date pattern, so parsedDate holds the local
            // calendar's year, month and day.
            var parsed = DateOptions.ParseShortDate(_text.Value, out parsedDate );

			// ParseShortDate has succeeded and in addition IsLocalDateValid has succeded
            if (parsed && SPIntlCal.IsLocalDateValid(DateOptions.CalendarType, ref parsedDate, DateOptions.HijriAdjustment))
            {
                // Convert the date from base(the calendar the date value is written in) to Julian day
				// Unless thats what we originally were reading from, in which case we do not want to convert, because that would change the value
                if (DateOptions.CalendarType != SPCalendarType.Gregorian)
                {
                    // This reverses the conversion in DateTimeToString: the local date, with hijri
                    // adjustment, becomes a julian day and then Gregorian parts.
                    var julianDay =
                        SPIntlCal.LocalToJulianDay(DateOptions.CalendarType, ref parsedDate, DateOptions.HijriAdjustment);
                    SPIntlCal.JulianDayToLocal(SPCalendarType.Gregorian, julianDay, ref parsedDate);
                }

                var 
                    hours = 0;
                var 
                    minutes = 0;

                if (DisplayMode == SPDateTimeFieldFormatType.DateTime)
                {
                    // The hour is the selected index in the hour list, while the minute is the
                    // item's value. For example, a 15-minute list with "45" selected gives 45
                    // regardless of the item's position.
                    hours = _listHours.SelectedIndex;
					minutes = int.Parse(_listMins.SelectedItem.Value, CultureInfo.InvariantCulture);
                }

                // The explicit GregorianCalendar makes the parts be read as Gregorian, whatever
                // calendar the thread culture uses.
                var 
                    date = new DateTime(parsedDate.Year, parsedDate.Month, parsedDate.Day, hours, minutes, 0, 0,
                                                  new GregorianCalendar());

                if (ValidateDateTimeRange(date))
                {
                    dt = date;
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// A function to validate the date range. Supports NOT Gregorian calendar e.g. validate by hijri calendar.
        /// </summary>
        /// <param name="dt">datetime value to validate</param>
        /// <returns>true - if value is valid, false - invalid</returns>
        private bool ValidateDateTimeRange(DateTime dt)
        {
            // MinDate is compared as a full DateTime. MaxDate is compared by year, then month,
            // then day only, so its time is ignored. With MaxDate 3999-12-20 00:00, a value of
            // 3999-12-20 23:55 is accepted and 3999-12-21 00:00 is rejected.
            bool result = dt >= MinDate && ((dt.Year < MaxDate.Year) || (dt.Year == MaxDate.Year && (dt.Month < MaxDate.Month || (dt.Month == MaxDate.Month && dt.Day <= MaxDate.Day))));
            return result;
        }

        private void BuildHourSelectItems(DropDownList select)
        {
            // Hour texts follow the regional 12- or 24-hour setting. Only the selected index is
            // later used as the hour.
            select.DataSource = DateOptions.GetHoursString(RegionalSettings.Time24, false);
            select.DataBind();
        }

        private void BuildSelectItems(DropDownList select, int minVal, int maxVal, int step)
        {
            // Clearing first keeps a rebuild from adding duplicate items.
            select.Items.Clear();

            // minVal is included and maxVal excluded, so 0, 60 and step 15 give 00, 15, 30 and 45.
            // The text is padded to two digits, and the value is the plain invariant number that
            // TryParseDateFromTextBox parses.
            for (int i = minVal; i < maxVal; i += step)
            {
                ListItem item = new ListItem(i.ToString("00"), i.ToString(CultureInfo.InvariantCulture));
                select.Items.Add(item);
            }
        }
    }
}
