/*
 * Hosts the calendar on a SharePoint 2010 AJAX calendar page. It turns client drag and resize
 * arguments into new dates for the item's aggregation, adds a hidden date picker, registers
 * scripts and CSS, and emits color rules for each aggregation. It also builds the script that
 * starts the SharePoint client calendar, using reflection to read data that AjaxCalendarView does
 * not expose publicly. OnInit hooks PreRenderComplete, so the start-up script is built after
 * OnPreRender has registered resources. _picker must be created in CreateChildControls before
 * BuildControlcustructionDescriptor reads its ClientID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Script.Serialization;
using Microsoft.SharePoint.WebControls;
using CysaRix.SharePoint.Common;
using CysaRix.SharePoint.Common.Common;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint;
using System.Globalization;
using System.Web.UI.HtmlControls;
using CysaRix.WebParts.Common;
using System.Reflection;
using System.Drawing;
using Microsoft.SharePoint.ApplicationPages.WebControls;


namespace CysaRix.WebParts
{
    [System.CLSCompliant(false)]
    public class CalendarContainer : CalendarContainerBase
    {
        public CalendarContainer(CalendarWebPart calendar)
            : base(calendar)
        {
        }

        /// <summary>
        /// arrArgs[3..6] hold the row shift, the day shift, the time-drop flag and the month-view
        /// flag as integers.
        /// </summary>
        protected override void DoDragItem(ABCalendarItemBase calItem, string[] arrArgs)
        {
            var agg = calItem.Aggregation;
            DateTime startDate = calItem.StartDate;
            DateTime endDate = calItem.EndDate;
            bool isAllDay = calItem.IsAllDayEvent;
            
            int rowCnt = Int32.Parse(arrArgs[3]);
            int cntDays = Int32.Parse(arrArgs[4]);
            bool isTimeDropped = (Int32.Parse(arrArgs[5]) == 1);
            bool isMonthView = (Int32.Parse(arrArgs[6]) == 1);

            if (isMonthView)
            {
                // In month view, the time-drop flag is replaced by whether the item is all-day, so
                // DragItem keeps the item's all-day or timed kind.
                isTimeDropped = isAllDay;
            }

            TimeSpan duration = endDate - startDate;

            int shiftDays = 0, shiftMinutes = 0;
            if (isMonthView)
            {
                // A month grid row is a week; for example, 1 row down and 2 cells right gives 9
                // days.
                shiftDays = rowCnt * 7 + cntDays;
            }
            else
            {
                shiftDays = cntDays;
                // Outside month view, each row is 30 minutes. An all-day item moved with the time
                // flag off starts at (rowCnt-1)*30 minutes minus its current minute; for example,
                // rowCnt 19 from 00:00 gives 540 minutes, which is 09:00. The flag on with a timed
                // item gives no minute shift, and the other two combinations shift by rowCnt*30.
                if (isAllDay || !isTimeDropped)
                {
                    if (isAllDay && !isTimeDropped)
                    {
                        // cut event, free space at bottom
                        shiftMinutes = (rowCnt - 1) * 30 - startDate.Minute;
                    }
                    else
                    {
                        shiftMinutes = rowCnt * 30;
                    }
                }
                
            }

            startDate = startDate.AddDays(shiftDays);
            startDate = startDate.AddMinutes(shiftMinutes);
            // In that same all-day, flag-off case outside month view, the item gets a fixed length
            // of Calendar.TimeInterval minutes; every other drop keeps the original duration.
            if (isAllDay && !isTimeDropped && !isMonthView)
            {
                // free cell dragged
                endDate = startDate.AddMinutes((int)(Calendar.TimeInterval));
            }
            else 
            {
                endDate = startDate + duration;
            }

            agg.DragItem(calItem, startDate, endDate, isTimeDropped);
        }

        /// <summary>
        /// arrArgs[3] is the size change in 30-minute steps, and arrArgs[4] says which edge moved.
        /// </summary>
        protected override void DoResizeItem(ABCalendarItemBase calItem, string[] arrArgs)
        {
            var agg = calItem.Aggregation;
            DateTime startDate = calItem.StartDate;
            DateTime endDate = calItem.EndDate;

            int shiftDelta = Int32.Parse(arrArgs[3]);
            bool isTop = (arrArgs[4] == "top");
            if (isTop)
            {
                int curOffset = startDate.Minute - (startDate.Minute / 30) * 30;  // positive always
                // The start is first snapped down to the half hour; for example, 10:40 with delta
                // -1 gives 10:40 - 40 min = 10:00.
                startDate = startDate.AddMinutes(shiftDelta * 30 - curOffset);
            }
            else
            {
                int curOffset = endDate.Minute - (endDate.Minute / 30) * 30;
                if (curOffset != 0)
                {
                    // The end is snapped up to the next half hour before the shift; for example,
                    // 11:10 with delta 2 gives 11:30 and then 12:30.
                    endDate = endDate.AddMinutes(30 - curOffset);
                }
                endDate = endDate.AddMinutes(shiftDelta * 30);
            }
            agg.ResizeItem(calItem, startDate, endDate);
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // PreRenderComplete fires after every control's PreRender, so the start-up script sees
            // the final AJAX calendar state.
            Page.PreRenderComplete += new EventHandler(Page_PreRenderComplete);
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            TryCatch.Run(() =>
            {
                // The picker is hidden and has no view state; only its ClientID is passed to the
                // client as pickerId.
                _picker = new CalendarDatePicker();
                _picker.EnableViewState = false;
                _picker.ID = "DatePicker";
                _picker.Style[HtmlTextWriterStyle.Display] = "none";
                this.Controls.Add(_picker);
            });
        }

        protected override CommonScriptControlDescriptor BuildControlcustructionDescriptor()
        {
            CommonScriptControlDescriptor baseDescr = base.BuildControlcustructionDescriptor();

            baseDescr.AddProperty("qualifier", Calendar.Qualifier);
            baseDescr.AddProperty("pickerId", _picker.ClientID);
            baseDescr.AddProperty("_loadingText", Resources.RunTime.CysaRix_ProfessionalCalendar.Text_LoadingCalendar);
            baseDescr.AddProperty("_expandByDefault", Calendar.ExpandByDefault);

            // The standard date-picker markup is sent only during async postbacks on a calendar
            // list view; _dateString is sent only for the day view.
            if (IsInAsyncPostBack() && IsPlacedInsideCalendarView())
            {
                string spHTML = GenerateStandardDatePickerHTML();
                baseDescr.AddProperty("_pickerHTML", spHTML);
            }
            if (SPCalendarViewType.Day == GetCalendarViewType())
            {
                baseDescr.AddProperty("_dateString", CalendarDate);
            }

            return baseDescr;
        }

        protected override Dictionary<string, object> BuildItemData(ABCalendarItemBase calItem)
        {
            Dictionary<string, object> dictionary = base.BuildItemData(calItem);

            var agg = calItem.Aggregation;

            // The class requested with true is the one RegisterAggregationColor targets with
            // text-color rules, and the class requested with false is the one it targets with
            // background rules. Both are joined with a space and added only if the result is
            // non-empty.
            string allDayCSS = calItem.GetColorCSSClass(calItem.IsAllDayEvent, true);
            string timeCSS = calItem.GetColorCSSClass(calItem.IsAllDayEvent, false);
            
            string cssClassesForCalItem = Utility.JoinStrings(" ", allDayCSS, timeCSS);
            
            if (!string.IsNullOrEmpty(cssClassesForCalItem))
            {
                dictionary.Add("CssClass", cssClassesForCalItem);
            }

            // The AllDay flag is sent only outside month view.
            if (this.GetCalendarViewType() != SPCalendarViewType.Month && calItem.IsAllDayEvent)
            {
                dictionary.Add("AllDay", true);
            }

            // Only Simple tooltip mode puts the item description into the item data.
            if (agg.Config.GetTooltipMode() == CalendarTooltipMode.Simple)
            {
                dictionary.Add("Tooltip", calItem.Description);
            }

            return dictionary;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            TryCatch.Run(() =>
            {

                ScriptManager manager = ScriptManager.GetCurrent(this.Page);

                ScriptReference sr = new ScriptReference("CysaRix.WebParts.Scripts.calendarwebpartbase.js", typeof(CalendarContainer).Assembly.FullName);
                // The base script is added before the 2010-specific one, so the two load in that
                // order.
                manager.Scripts.Add(sr);

                ScriptReference srSP = new ScriptReference("CysaRix.WebParts.Scripts.calendarwebpart2010.js", typeof(CalendarContainer).Assembly.FullName);
                manager.Scripts.Add(srSP);
                
                WebResourceManager.RegisterCSSResource(this, typeof(CalendarContainer), "CysaRix.WebParts.CSS.base2010.css");
                
                // forms.css is registered only when extended tooltips are shown.
                if (GetIsShowExtendedTooltip())
                {
                    Microsoft.SharePoint.WebControls.CssRegistration.Register("forms.css");
                }
                MarkAggrigationItems();


                HideCalendarAggregationPanelIfNeeded();

            });

        }

        void Page_PreRenderComplete(object sender, EventArgs e)
        {
            TryCatch.Run(() =>
            {
                var ajaxCalendar = this.GetChildControlByType<AjaxCalendarView>();
                if (ajaxCalendar != null)
                {
                    // On a first load or a full postback, the init function goes through
                    // ClientScript. During an async postback, it is also pushed onto
                    // _spBodyOnLoadFunctionNames and called directly. That direct call names the
                    // function with Calendar.Qualifier while the function itself is named with
                    // ajaxCalendar.CtxId, so the two values must match. Keying by the calendar's
                    // ClientID keeps one script per calendar.
                    if (!this.Page.IsPostBack || !IsInAsyncPostBack())
                    {
                        string script = GetBodyOnLoadScript(ajaxCalendar, false);
                        if (!string.IsNullOrEmpty(script))
                        {
	                        this.Page.ClientScript.RegisterStartupScript(typeof(AjaxCalendarView), "fixAjaxCalendar" + ajaxCalendar.ClientID, script, true);
                        }
                    }
                    else
                    {
                        // we in async postback, os we should cal this manually not via Sys.WebForms.add_endRequest(__initScriptBlock);
                        string script = GetBodyOnLoadScript(ajaxCalendar, true);
                        if (!string.IsNullOrEmpty(script))
                        {
                            string script2 = String.Format("_spAjaxOnLoadWait{0}();", this.Calendar.Qualifier);
                            ScriptManager.RegisterStartupScript(this, typeof(CalendarContainer), "fixAjaxCalendar" + ajaxCalendar.ClientID, script + script2, true);
                        }
                    }
                }
            });
        }

        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            base.RenderBeginTag(writer);

            TryCatch.Run(() =>
            {
                if (!IsInAsyncPostBack())
                {
                    // document.write injects the override script and the calendar view script
                    // outside async postbacks. The closing tag is split as '</' + 'script>' so the
                    // browser does not end the surrounding script block early.
                    Page.ClientScript.RegisterStartupScript(
                        typeof(CalendarContainer), "fix Script",
                        String.Format(
                            "document.write('<script type=\"text/javascript\" src=\"{0}\"></' + 'script><script type=\"text/javascript\" src=\"{1}\"></' + 'script>');",
                            Page.ClientScript.GetWebResourceUrl(typeof(CalendarContainer), "CysaRix.WebParts.Scripts.overridecalendarscript2010.js"),
                            Page.ClientScript.GetWebResourceUrl(typeof(CalendarContainer), "CysaRix.WebParts.Scripts.calendarview2010.js")),
                        true);
                }
            });
            
        }

        protected override void RegisterAggregationColor(ABCalendarItemBase calItem, bool duringRendering)
        {
            var agg = calItem.Aggregation;

            // Background rules cover three states: normal, hover and selected. Hover is the fill
            // adjusted by -5, selected is hover adjusted by -5 again, and the normal and hover
            // borders use -25 and -50; the selected border is always black. In the template, {{
            // and }} are string.Format escapes for literal braces. The registration key includes
            // the fill color.
            if (!calItem.UseDefaultBackColor)
            {
                // Custom colors
                string template = "\r\n" +
                    ".ms-acal-item.{0}\r\n" +
                    "{{\t\r\n" +
                    "\tbackground-color: {1};\t\r\n" +
                    "    border-color:{4};\r\n" +
                    "}}\r\n" +
                    "\r\n" +
                    ".ms-acal-default-hover.{0}\r\n" +
                    "{{\r\n" +
                    "    background-color: {2};\t\r\n" +
                    "    border-color:{5};\r\n" +
                    "}}\r\n" +
                    "\r\n" +
                    ".ms-acal-selected.{0}\r\n" +
                    "{{\t\r\n" +
                    "    background-color: {3};\r\n" +
                    "\tborder-color:#000000;\r\n" +
                    "}}\r\n"
                    ;

                string fillColorHTML = agg.GetBackColorHtml(calItem);
                Color fillColor = CysaRix.SharePoint.Common.ColorUtility.FromHtml(fillColorHTML);
                Color fillColorHover = CysaRix.SharePoint.Common.ColorUtility.GiveColorLight(fillColor, -5);
                Color fillColorHoverHilight = CysaRix.SharePoint.Common.ColorUtility.GiveColorLight(fillColorHover, -5);


                Color fillColorDarker25 = CysaRix.SharePoint.Common.ColorUtility.GiveColorLight(fillColor, -25);
                Color fillColorDarker50 = CysaRix.SharePoint.Common.ColorUtility.GiveColorLight(fillColor, -50);

                string cssBody = string.Format(template,
                                    calItem.GetColorCSSClass(calItem.IsAllDayEvent, false),
                                    ColorUtility.ConvertColorToHtml(fillColor),
                                    ColorUtility.ConvertColorToHtml(fillColorHover),
                                    ColorUtility.ConvertColorToHtml(fillColorHoverHilight),

                                    ColorUtility.ConvertColorToHtml(fillColorDarker25),
                                    ColorUtility.ConvertColorToHtml(fillColorDarker50)
                                    );

                WebResourceManager.RegisterCSSString(this, "CalendarBackColor" + fillColorHTML, cssBody, duringRendering);
            }
        
            if (!calItem.UseDefaultTextColor)
            {
                // The text color is forced with !important onto the class and onto its divs, links
                // in every state and inputs.
                string template = "\r\n" +
                    ".{0},\r\n" +
                    ".{0} div,\r\n" +
                    ".{0} A,\r\n" +
                    ".{0} A:link,\r\n" +
                    ".{0} A:hover,\r\n" +
                    ".{0} A:visited,\r\n" +
                    ".{0} INPUT\r\n" +
                    "{{\t\r\n" +
                    "\tcolor:{1} !important;\r\n" +
                    "}}"
                    ;

                string colorHtml = agg.GetTextColorHtml(calItem);
                string cssBody = string.Format(template, calItem.GetColorCSSClass(calItem.IsAllDayEvent,true), colorHtml);

                WebResourceManager.RegisterCSSString(this, "CalendarTextColor" + colorHtml, cssBody, duringRendering);
            }
      }

        protected override void RegisterAddNewButtonColor(AggregationConfigBase config, bool duringRendering)
        {
            // Add-button rules use fixed keys, and each is emitted only when the config has that
            // color set. The border is the back color darkened by GetBorderColorHtml.
            if (!string.IsNullOrEmpty(config.BackColor))
            {
                string backColor = config.GetBackColorHtml();

                string cssBody1 = string.Format("\r\n" +
                    ".BtnAddItem\r\n" +
                    "{{\r\n" +
                    "    border:1px solid {1};\r\n" +
                    "\tbackground-color: {0};\r\n" +
                    "}}\r\n"
                    , backColor, config.GetBorderColorHtml());
                
                WebResourceManager.RegisterCSSString(
                    this, "AddNewEventButton_BackColor", cssBody1, duringRendering);
            }

            if (!string.IsNullOrEmpty(config.TextColor))
            {
                string cssBody2 = string.Format("\r\n" +
                    ".BtnAddItem div,\r\n" +
                    ".BtnAddItem input\r\n" +
                    "{{\r\n" +
                    "    color: {0};\r\n" +
                    "}}\r\n",
                    config.GetTextColorHtml());
                WebResourceManager.RegisterCSSString(
                    this, "AddNewEventButton_TextColor", cssBody2, duringRendering);
            }
        }

        string GetBodyOnLoadScript(AjaxCalendarView ajaxCalendar, bool addToBodyLoad)
        {
            string bodyLoadScript = "";
            string calCtxScripts = GetCalendarContextScripts(ajaxCalendar);
            string calendarStartListScript = GetStartupDataScripts(ajaxCalendar);
            // Both the context JSON and the start-up data are required; if either is missing, the
            // result is empty and the caller registers nothing. The emitted function waits for
            // SP.UI.ApplicationPages.Calendar.js and then calls CalendarContainerFactory.create.
            // The date is ECMAScript-encoded because it sits inside single quotes.
            if (!string.IsNullOrEmpty(calCtxScripts) && !string.IsNullOrEmpty(calendarStartListScript))
            {
                bodyLoadScript = String.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "function _spAjaxOnLoadWait{0}(){{\r\n" +
                        " function _spAjaxCalendarInit{0}(){{\r\n" +
                        "   SP.UI.ApplicationPages.CalendarContainerFactory.create(document.getElementById('{1}'),{5},'{2}','{3}',{6}); \r\n" +
                        " }}\r\n" +
                        " ExecuteOrDelayUntilScriptLoaded(_spAjaxCalendarInit{0}, \"{4}\");\r\n" +
                    "}}\r\n",
                ajaxCalendar.CtxId, ajaxCalendar.ClientID, ajaxCalendar.ViewType, SPHttpUtility.EcmaScriptStringLiteralEncode(this.CalendarDate), "SP.UI.ApplicationPages.Calendar.js", calCtxScripts, calendarStartListScript);

                if (addToBodyLoad)
                    bodyLoadScript += String.Format("_spBodyOnLoadFunctionNames.push(\"_spAjaxOnLoadWait{0}\");", ajaxCalendar.CtxId);
            }
            return bodyLoadScript;
        }

        string GetCalendarContextScripts(AjaxCalendarView ajaxCalendar)
        {
            string ccontextFundamentalGenerateJSON = "";
            // Reads the non-public m_cctx field and calls its parameterless non-public
            // GenerateJSON. If any step is not found, the result is an empty string; a non-string
            // result becomes null.
            FieldInfo ccontextFundamental = typeof(AjaxCalendarView).GetField("m_cctx", BindingFlags.Instance | BindingFlags.NonPublic);
            if (ccontextFundamental != null)
            {
                object ccontextFundamentalObject = ccontextFundamental.GetValue(ajaxCalendar);
                if (ccontextFundamentalObject != null)
                {
                    MethodInfo generateJSONEvent = ccontextFundamentalObject.GetType().GetMethod("GenerateJSON", BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[0], null);
                    if (generateJSONEvent != null)
                    {
                        ccontextFundamentalGenerateJSON = generateJSONEvent.Invoke(ccontextFundamentalObject, null) as string;
                    }
                }
            }
            return ccontextFundamentalGenerateJSON;
        }

        string GetStartupDataScripts(AjaxCalendarView ajaxCalendar)
        {
            string _startupData = "";
            Type[] paramsType = { typeof(string), typeof(string) };
            // Calls the non-public CreateStartupData(string, string) with the view type and the
            // calendar date; an empty string is returned if the method is not found.
            MethodInfo createStartupDataMethod = typeof(AjaxCalendarView).GetMethod("CreateStartupData", BindingFlags.Instance | BindingFlags.NonPublic, null, paramsType, null);
            if (createStartupDataMethod != null)
            {
                object[] parms = { ajaxCalendar.ViewType, this.CalendarDate };
                _startupData = createStartupDataMethod.Invoke(ajaxCalendar, parms) as string;
            }
            return _startupData;
        }

        string GenerateStandardDatePickerHTML()
        {
            SPDatePickerControl datepicker = null;
            // The month view gets a month picker and other views get a day picker. Both are
            // configured from the current web's regional settings, with zero start and end
            // offsets.
            if (GetCalendarViewType() == SPCalendarViewType.Month)
            {
                datepicker = new SPMonthPickerControl();
            }
            else
            {
                datepicker = new SPDatePickerControl();
            }
            SPContext spContext = SPContext.GetContext(this.Context);

            datepicker.FirstDayOfWeek = (int)spContext.RegionalSettings.FirstDayOfWeek;
            datepicker.LocaleId = (int)spContext.RegionalSettings.LocaleId;
            datepicker.Calendar = (SPCalendarType)((int)spContext.RegionalSettings.CalendarType);
            datepicker.HijriAdjustment = (int)spContext.RegionalSettings.AdjustHijriDays;
            datepicker.FirstWeekOfYear = spContext.RegionalSettings.FirstWeekOfYear;
            datepicker.WorkWeek = BitsToString(spContext.RegionalSettings.WorkDays, 7);
            datepicker.ShowWeekNumber = spContext.RegionalSettings.ShowWeeks;
            datepicker.TimeZone = SPUtility.GetTimeSpanFromTimeZone(spContext.RegionalSettings.TimeZone);
            datepicker.StartOffset = 0;
            datepicker.EndOffset = 0;
            datepicker.SelectedDate = this.CalendarDate;
            string datePickerScript = datepicker.GetControlHTML();
            return datePickerScript;
        }

        /// <summary>
        /// Bit i lands at position len-1-i, so the lowest bit is the rightmost character; for
        /// example, bits 62 with len 7 gives "0111110".
        /// </summary>
        internal static string BitsToString(short bits, int len)
        {
            string strReturn = String.Empty;
            for (int i = 0; i < len; i++)
            {
                strReturn = ((bits >> i & 0x1) > 0 ? "1" : "0") + strReturn;
            }
            return strReturn;
        }

        private bool IsInAsyncPostBack()
        {
            bool result = false;
            // Design mode, a missing page, a non-postback request or a missing ScriptManager all
            // give false.
            if (!DesignMode && Page != null && Page.IsPostBack)
            {
                ScriptManager manager = ScriptManager.GetCurrent(Page);
                result = (manager != null) && manager.IsInAsyncPostBack;
            }
            return result;
        }


        void HideCalendarAggregationPanelIfNeeded()
        {
            if (!IsInAsyncPostBack() && IsPlacedInsideCalendarView())
            {
                // hide default Calendar Aggregation block which located above Calendar dropdown
                const string bodyCSS =
                    "\r\n" +
                    ".ms-acal-apanel-outer\r\n" +
                    "{\r\n" +
                    "    display:none;\r\n" +
                    "}\r\n";
                WebResourceManager.RegisterCSSString(this, "HideCalendarAggregationPanel", bodyCSS, false);
            }
        }


        bool IsPlacedInsideCalendarView()
        {
            // The check requires UI version 4 or later, an Events list and a current view of
            // Calendar type. An absent CalendarViewPresentOnPage item counts as inside a calendar
            // view.
            if (SPContext.Current.Web.UIVersion < 4)
            {
                return false;
            }

            SPList list = SPContext.Current.List;
            if (list == null || list.BaseTemplate != SPListTemplateType.Events)
            {
                return false;
            }
            SPView view = SPContext.Current.ViewContext.View;
            if (view == null || SPViewCollection.StringToSPViewType(view.Type) != SPViewCollection.SPViewType.Calendar)
            {
                return false;
            }

            object itemsFlag = this.Context.Items["CalendarViewPresentOnPage"];
            if (itemsFlag != null && (int)itemsFlag == 0)
            {
                // a grid view
                return false;
            }

            return true;

        }

        /// <summary>
        /// Created in CreateChildControls and read by BuildControlcustructionDescriptor.
        /// </summary>
        CalendarDatePicker _picker;
    }
}
