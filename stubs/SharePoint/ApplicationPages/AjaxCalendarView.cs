// Stand-in for SharePoint 2010's AJAX calendar view (the control SPCalendarView draws through): it
// renders the calendar's root element and starts SharePoint's calendar script
// (SP.UI.ApplicationPages.Calendar.js, /_layouts) on it once the page has loaded, with the
// calendar's context (m_cctx: the web's regional settings) and the startup data of the view (the
// visible days and the items on them, CreateStartupData), both as JSON.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint.ApplicationPages.WebControls
{
    /// <summary>
    /// Renders a div with class ms-acal-rootdiv and, in OnPreRender, builds the calendar context
    /// from the current SPContext's regional settings (locale 1033 and Sunday as first day when
    /// there are none), registers the calendar script and stylesheet, and queues a body-load
    /// function that creates the calendar on this div once the script has loaded. The startup data
    /// spans the selected day for "day", the week that holds it for "week", and, for any other view
    /// type, the whole month padded out to full weeks. It lists only the items that overlap that
    /// span, with an end before the start replaced by the start. The context id is the qualifier of
    /// the nearest ancestor web part, or the ClientID when there is none.
    /// </summary>
    public class AjaxCalendarView : WebControl
    {
        private const string ScriptName = "SP.UI.ApplicationPages.Calendar.js";

        private CalendarContext m_cctx;

        public AjaxCalendarView() : base(HtmlTextWriterTag.Div)
        {
        }

        /// <summary>"day", "week" or "month".</summary>
        public string ViewType { get; set; }

        internal string SelectedDate { get; set; }

        internal SPCalendarItemCollection Items { get; set; }

        /// <summary>The id of the calendar's client context: its web part's qualifier (e.g. "WPQ1").</summary>
        public string CtxId
        {
            get
            {
                for (Control parent = Parent; parent != null; parent = parent.Parent)
                {
                    WebPartPages.WebPart part = parent as WebPartPages.WebPart;
                    if (part != null)
                    {
                        return part.Qualifier;
                    }
                }
                return ClientID;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            SPContext context = SPContext.GetContext(Context);
            m_cctx = new CalendarContext(CtxId, context == null ? null : context.RegionalSettings);
            ScriptLink.Register(Page, ScriptName, false);
            CssRegistration.Register("calendar.css");
            string script = string.Format(CultureInfo.InvariantCulture,
                "function _spAjaxOnLoadWait{0}(){{ ExecuteOrDelayUntilScriptLoaded(function(){{ SP.UI.ApplicationPages.CalendarContainerFactory.create(document.getElementById('{1}'),{2},'{3}','{4}',{5}); }}, \"{6}\"); }}\r\n_spBodyOnLoadFunctionNames.push(\"_spAjaxOnLoadWait{0}\");",
                CtxId, ClientID, m_cctx.Json, ViewType, SPHttpUtility.EcmaScriptStringLiteralEncode(SelectedDate ?? string.Empty), CreateStartupData(ViewType, SelectedDate), ScriptName);
            Page.ClientScript.RegisterStartupScript(typeof(AjaxCalendarView), "calendar" + ClientID, script, true);
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "ms-acal-rootdiv");
        }

        /// <summary>The view's days (first and last shown, the selected one) and the items on them, as JSON.</summary>
        private string CreateStartupData(string viewType, string selectedDate)
        {
            SPRegionalSettings settings = m_cctx.Settings;
            CultureInfo culture = m_cctx.Culture;
            DateTime selected;
            if (!DateTime.TryParse(selectedDate, culture, DateTimeStyles.AllowWhiteSpaces, out selected))
            {
                selected = DateTime.Today;
            }
            selected = selected.Date;
            DayOfWeek firstDay = (DayOfWeek)(settings == null ? 0 : (int)settings.FirstDayOfWeek);
            DateTime first = selected, last = selected;
            switch (viewType)
            {
                case "week":
                    while (first.DayOfWeek != firstDay) first = first.AddDays(-1);
                    last = first.AddDays(6);
                    break;
                case "day":
                    break;
                default:
                    first = new DateTime(selected.Year, selected.Month, 1);
                    while (first.DayOfWeek != firstDay) first = first.AddDays(-1);
                    last = new DateTime(selected.Year, selected.Month, 1).AddMonths(1);
                    while (last.DayOfWeek != firstDay) last = last.AddDays(1);
                    last = last.AddDays(-1);
                    break;
            }
            List<Dictionary<string, object>> items = new List<Dictionary<string, object>>();
            if (Items != null)
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    SPCalendarItem item = Items[i];
                    if (item.StartDate < last.AddDays(1) && item.EndDate >= first)
                    {
                        items.Add(new Dictionary<string, object>
                        {
                            { "ItemID", item.ItemID },
                            { "Title", item.Title ?? string.Empty },
                            { "Location", item.Location ?? string.Empty },
                            { "Description", item.Description ?? string.Empty },
                            { "Start", Iso(item.StartDate) },
                            { "End", Iso(item.EndDate < item.StartDate ? item.StartDate : item.EndDate) },
                            { "AllDay", item.IsAllDayEvent },
                            { "Recurrence", item.IsRecurrence },
                            { "Exception", item.IsRecurrenceException },
                            { "DisplayFormUrl", item.DisplayFormUrl ?? string.Empty },
                            { "CssClass", item.BackgroundColorClassName ?? string.Empty }
                        });
                    }
                }
            }
            return new JavaScriptSerializer().Serialize(new Dictionary<string, object>
            {
                { "ViewType", viewType },
                { "SelectedDate", selected.ToString("d", culture) },
                { "Selected", Iso(selected) },
                { "FirstDate", Iso(first) },
                { "LastDate", Iso(last) },
                { "Items", items }
            });
        }

        internal static string Iso(DateTime date)
        {
            return date.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>The calendar's client context: the web's regional settings as the calendar script reads them.</summary>
        internal sealed class CalendarContext
        {
            private readonly string _ctxId;

            internal CalendarContext(string ctxId, SPRegionalSettings settings)
            {
                _ctxId = ctxId;
                Settings = settings;
                Culture = CultureInfo.GetCultureInfo(settings == null ? 1033 : (int)settings.LocaleId);
            }

            internal SPRegionalSettings Settings { get; private set; }

            internal CultureInfo Culture { get; private set; }

            private string GenerateJSON()
            {
                DateTimeFormatInfo format = Culture.DateTimeFormat;
                return new JavaScriptSerializer().Serialize(new Dictionary<string, object>
                {
                    { "ctxId", _ctxId },
                    { "firstDayOfWeek", Settings == null ? 0 : (int)Settings.FirstDayOfWeek },
                    { "workDays", Settings == null ? 62 : (int)Settings.WorkDays },
                    { "time24", Settings != null && Settings.Time24 },
                    { "dateFormat", format.ShortDatePattern },
                    { "dayNames", format.DayNames },
                    { "abbreviatedDayNames", format.AbbreviatedDayNames },
                    { "monthNames", format.MonthNames }
                });
            }

            internal string Json { get { return GenerateJSON(); } }
        }
    }
}
