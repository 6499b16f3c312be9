/*
 * Hosts an SPCalendarView and feeds it calendar items merged from several aggregations, each built
 * from one entry in the owning web part's configuration collection. The selected date, view type,
 * work-week flag and filter bits live in view state: OnLoad seeds them from the query string, and
 * RaisePostBackEvent changes them or applies drag, resize, delete, title-edit and add commands
 * sent by client script. BuildAggregations caches the aggregation list and GetCalendarItems caches
 * the merged, sorted items; passing bForce rebuilds both, so they pick up the current date range
 * and filter. OnPreRender binds the view to a forced reload, then registers a client control
 * descriptor with per-aggregation and per-item data, plus startup script that reports server-side
 * state changes back to the browser; Dispose releases the cached aggregations.
 */
#region using


using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;


using CysaRix.SharePoint.Common;
using CysaRix.SharePoint.Common.Common;
using CysaRix.WebParts.Resources.RunTime;
using CysaRix.License;
using System.Globalization;

#endregion

namespace CysaRix.WebParts
{
    /// <summary>
    /// Base container for the calendar web part. Subclasses supply view templates and color
    /// registration through the empty virtual hooks, and can reshape the client descriptor and item
    /// data by overriding the protected builders.
    /// </summary>
    [System.CLSCompliant(false)]
    public class CalendarContainerBase : WebControl, IPostBackEventHandler
    {
        #region private variables

        /// <summary>
        /// Query string key that OnLoad reads only on the first request to seed Filter; later
        /// filter changes arrive through the "filter" postback command.
        /// </summary>
        internal const string FILTER_PARAM_NAME = "CalendarFilter";

        // all calendar items get marked with this string to be able to replace
        protected const string Item_KEY = "{9F2D7CB9-B9D1-41b2-BCCE-B54BDF76E703}";

        /// <summary>
        /// Owning web part. It supplies the aggregation configs, the license info, the default
        /// scope, the time interval and the edit, drag, resize, delete and add switches.
        /// </summary>
        CalendarWebPart _calendar;

        /// <summary>
        /// Created in CreateChildControls; the View property calls EnsureChildControls first so
        /// callers never see it before creation.
        /// </summary>
        SPCalendarView _calendarView = null;

        /// <summary>
        /// Merged, deduplicated and sorted items. Null means the next GetCalendarItems call reloads
        /// them from the aggregations.
        /// </summary>
        SPCalendarItemCollection _calItems = null;

        /// <summary>
        /// Cached aggregations built by BuildAggregations. DeleteAggregations disposes them and
        /// sets this back to null.
        /// </summary>
        List<AggregationBase> _aggregations = null;

        /// <summary>
        /// Computed on first read by FilterStr and kept for the life of this instance; an empty
        /// result is recomputed on the next read.
        /// </summary>
        string _filterStr = string.Empty;

        /// <summary>
        /// Computed on first read by FilterInitScript and then reused unchanged.
        /// </summary>
        string _filterInitScript = string.Empty;

        /// <summary>
        /// True when _calItems was loaded for postback event handling and so holds only items from
        /// aggregations that are not read-only.
        /// </summary>
        bool _loadedItemsToRaiseEvents = false;

        #endregion
      
        #region public properties

        public CalendarContainerBase(CalendarWebPart calendar)
        {
            _calendar = calendar;
        }

        /// <summary>
        /// One bit per config index; a false bit at index i drops config i in BuildAggregations
        /// (professional edition only). Null means no filter, and every config is kept.
        /// </summary>
        protected BitArray Filter
        {
            get
            {
                return (BitArray)this.ViewState["filter"];
            }
            set
            {
                this.ViewState["filter"] = value;
            }
        }

        /// <summary>
        /// JavaScript expression assigned to window.CalendarFilter_Flags. With no Filter it calls
        /// parse with an empty string; otherwise it passes the serialized bits from FilterStr.
        /// </summary>
        protected string FilterInitScript
        {
            get
            {
                if (string.IsNullOrEmpty(_filterInitScript))
                {
                    string s = " CysaRix.WebParts.FlagsArray.parse(\"{0}\")";

                    if (this.Filter == null)
                    {
                        s = string.Format(s, string.Empty);
                    }
                    else
                    {
                        s = string.Format(s, FilterStr);
                    }

                    _filterInitScript = s;
                }

                return _filterInitScript;
            }
        }

        /// <summary>
        /// Serialized form of Filter, sent to the client as _filterStr; it stays empty while Filter
        /// is null.
        /// </summary>
        protected string FilterStr
        {
            get
            {
                if (string.IsNullOrEmpty(_filterStr))
                {
                    if (this.Filter != null)
                    {
                        _filterStr = BitArrayStringSerializer.Serialize(this.Filter);
                    }
                }

                return _filterStr;
            }
        }

        public CalendarWebPart Calendar
        {
            get
            {
                return _calendar;
            }
        }

        /// <summary>
        /// Forces child control creation so the returned view exists.
        /// </summary>
        public SPCalendarView View
        {
            get
            {
                this.EnsureChildControls();

                return _calendarView;
            }
        }

        /// <summary>
        /// Returns the cached list without forcing a rebuild, so its date range reflects the state
        /// at the time it was first built.
        /// </summary>
        public List<AggregationBase> Aggregations
        {
            get
            {
                return BuildAggregations(false);
            }
        }

        /// <summary>
        /// The index of each config matches the bit index used in Filter.
        /// </summary>
        public AggregationConfigCollection Configs
        {
            get
            {
                return _calendar.Calendars;
            }
        }

        /// <summary>
        /// View type name as set by the query string or the "moveview" command; GetCalendarViewType
        /// honours only day, week and month and falls back to the web part default otherwise. Null
        /// is stored as "".
        /// </summary>
        public string CalendarViewType
        {
            get
            {
                return this.ViewState.GetViewStateValue<string>("CalendarViewType", "");
            }
            set
            {
                if (value == null)
                {
                    value = "";
                }

                this.ViewState.SetViewStateValue<string>("CalendarViewType", value, "");
            }
        }

        /// <summary>
        /// Set from the WorkWeek query parameter or the "workweek" command. In week view it
        /// shortens the visible range to five days.
        /// </summary>
        public bool ShowWorkWeek
        {
            get
            {
                return this.ViewState.GetViewStateValue("ShowWorkWeek", false);
            }
            set
            {
                this.ViewState.SetViewStateValue("ShowWorkWeek", value, false);
            }
        }

        /// <summary>
        /// Selected date as a string in the user's regional format; GetCalendarDate parses it, and
        /// an empty value means today.
        /// </summary>
        public string CalendarDate
        {
            get
            {
                return ViewState.GetViewStateValue<string>("CalendarDate", "");
            }
            set
            {
                if (value == null)
                {
                    value = "";
                }

                ViewState.SetViewStateValue<string>("CalendarDate", value, "");
            }
        }

        /// <summary>
        /// The last date value taken from the query string. OnLoad compares against it so an
        /// unchanged URL does not overwrite a date moved by postback, and
        /// RegisterControlConstructionCode emits the date to the client only when the two differ.
        /// </summary>
        protected string CalendarDateQueryValue
        {
            get
            {
                return ViewState.GetViewStateValue<string>("CalendarDateQueryValue", "");
            }
            set
            {
                if (value == null)
                {
                    value = "";
                }

                ViewState.SetViewStateValue<string>("CalendarDateQueryValue", value, "");
            }
        }

        /// <summary>
        /// Last CalendarPeriod value taken from the query string, used like CalendarDateQueryValue
        /// for the view type.
        /// </summary>
        string CalendarViewTypeQueryValue
        {
            get
            {
                return ViewState.GetViewStateValue<string>("CalendarViewTypeQueryValue", "");
            }
            set
            {
                if (value == null)
                {
                    value = "";
                }

                ViewState.SetViewStateValue<string>("CalendarViewTypeQueryValue", value, "");
            }
        }

        /// <summary>
        /// Last WorkWeek value taken from the query string, used like CalendarDateQueryValue for
        /// the work-week flag.
        /// </summary>
        bool ShowWorkWeekQueryValue
        {
            get
            {
                return ViewState.GetViewStateValue("ShowWorkWeekQueryValue", false);
            }
            set
            {
                ViewState.SetViewStateValue("ShowWorkWeekQueryValue", value, false);
            }
        }

        #region public methods 

        /// <summary>
        /// Returns the cached full item set, reloading it if the cache holds only the
        /// event-handling subset.
        /// </summary>
        protected internal SPCalendarItemCollection GetCalendarItems()
        {
            return GetCalendarItems(false, false);
        }

        /// <summary>
        /// Example trace: (false, true) loads only items of non-read-only aggregations and sets the
        /// flag; a later (false, false) sees the flag, drops that subset and reloads every
        /// aggregation; (true, x) always rebuilds aggregations and items, includes all aggregations
        /// and clears the flag.
        /// </summary>
        protected internal SPCalendarItemCollection GetCalendarItems(bool bForce, bool toRaiseEvents)
        {
            if (_loadedItemsToRaiseEvents && toRaiseEvents == false)
            {
                _calItems = null;
            }

            // Remember why the collection was loaded, so a later full-set request knows to discard
            // a subset.
            _loadedItemsToRaiseEvents = bForce ? false : toRaiseEvents;

            if (_calItems == null || bForce)
            {
                _calItems = new SPCalendarItemCollection();

                List<AggregationBase> aggregations = BuildAggregations(bForce);

                for (int i = 0; i < aggregations.Count; i++)
                {
                    AggregationBase aggregation = aggregations[i];

                    // Equivalent to skipping an aggregation only when loading for events, without
                    // force, and the aggregation is read-only.
                    if (bForce || !toRaiseEvents || (toRaiseEvents && !aggregation.ReadOnly))
                    {
                        List<ABCalendarItemBase> items = aggregation.GetItems();

                        for (int j = 0; j < items.Count; j++)
                        {
                            ABCalendarItemBase currItem = items[j];

                            // When two aggregations read the same data source, the item from the
                            // earlier aggregation wins and the later duplicate is dropped.
                            if (!HasBindedDataSource(_calItems, currItem))//if there are more than one aggregation on the same list
                            {
                                _calItems.Add(currItem);
                            }
                        }
                    }
                }

                // Now we should sort calendar items
                // This line is important !!!
                _calItems.Sort(new CalendarItemComparer());
            }

            return _calItems;
        }
        /// <summary>
        /// Case-insensitive match on aggregation ID over the cached list. Returns the first match,
        /// or null for a null or empty ID or no match.
        /// </summary>
        public AggregationBase FindAggregationByID(string sID)
        {
            AggregationBase aggr = null;

            if (!string.IsNullOrEmpty(sID))
            {
                List<AggregationBase> Aggregations = this.Aggregations;

                for (int i = 0; i < Aggregations.Count; i++)
                {
                    AggregationBase temp = Aggregations[i];

                    if (sID.Equals(temp.ID, StringComparison.InvariantCultureIgnoreCase))
                    {                        
                        aggr = temp;
                        break;
                    }
                }
            }

            return aggr;
        }
        /// <summary>
        /// Passes the current flag so a subset loaded for event handling is kept rather than
        /// replaced by the full set. Both the item ID and the aggregation ID must match,
        /// case-insensitively.
        /// </summary>
        public bool FindCalendarItemByID(string itemID, string aggregationID, out ABCalendarItemBase calItem)
        {
            calItem = null;

            bool bFound = false;
            SPCalendarItemCollection items = GetCalendarItems(false, _loadedItemsToRaiseEvents);

            for (int i = 0; i < items.Count; i++)
            {
                ABCalendarItemBase item = items[i] as ABCalendarItemBase;

                if (item.ItemID.Equals(itemID, StringComparison.InvariantCultureIgnoreCase) && item.Aggregation.ID.Equals(aggregationID, StringComparison.InvariantCultureIgnoreCase))
                {
                    calItem = item;
                    bFound = true;
                    break;
                }
            }

            return bFound;
        }
     
        #endregion
        #endregion

        #region public methods

        /// <summary>
        /// Parses CalendarDate through the current user's regional settings and keeps only year,
        /// month and day. Design mode and an empty CalendarDate both yield today.
        /// </summary>
        public DateTime GetCalendarDate()
        {
            DateTime date = DateTime.Today;

            if (!this.DesignMode)
            {
                string sDate = CalendarDate;
                if (!string.IsNullOrEmpty(sDate))
                {

                    SPRegionalSettings settings = CultureUtility.GetCurrentRegionalSettings();
                    DateOptions dateOptions = CultureUtility.GetDateOptionsFromRegionalSettings(settings, sDate);

                    SimpleDate sd = dateOptions.SelectedDate;
                    date = new DateTime(sd.Year, sd.Month, sd.Day);
                }
            }

            return date;
        }

        #endregion

        #region Control overrides

        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                return HtmlTextWriterTag.Div;
            }
        }

        /// <summary>
        /// Query string values override view state on the first request. On a postback they
        /// override only when they differ from the value recorded last time, so navigation done by
        /// postback commands survives while the URL stays the same.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            TryCatch.Run(() =>
            {
                EnsureChildControls();

                string sCalendarPeriod = Page.Request.QueryString["CalendarPeriod"];

                // On the first request a missing parameter is copied too; the setter turns null
                // into "". On a postback an empty parameter never overrides.
                if (!Page.IsPostBack || (!string.IsNullOrEmpty(sCalendarPeriod) && CalendarViewTypeQueryValue != sCalendarPeriod))
                {
                    this.CalendarViewType = sCalendarPeriod;
                    CalendarViewTypeQueryValue = sCalendarPeriod;
                }

                string sWorkWeek = Page.Request.QueryString["WorkWeek"];
                // Any value other than "true" (case-insensitive), including a missing one, counts
                // as false.
                bool bWorkWeek = !string.IsNullOrEmpty(sWorkWeek) && sWorkWeek.Equals("true", StringComparison.InvariantCultureIgnoreCase);

                // Unlike the period, an absent WorkWeek parameter counts as false, so a postback
                // resets ShowWorkWeek when the recorded query value was true. Example: recorded
                // true, URL now lacks it, so the flag becomes false.
                if (!Page.IsPostBack || bWorkWeek != ShowWorkWeekQueryValue)
                {
                    ShowWorkWeek = bWorkWeek;
                    ShowWorkWeekQueryValue = bWorkWeek;
                }

                // The selected date from the request follows the same compare-and-record rule as
                // CalendarPeriod.
                string srcFormatDt = SPUtility.GetSelectedDateFromSource(Context.Request, null, true);

                if (!Page.IsPostBack || (!string.IsNullOrEmpty(srcFormatDt) && CalendarDateQueryValue != srcFormatDt))
                {
                    CalendarDate = srcFormatDt;
                    CalendarDateQueryValue = srcFormatDt;
                }
            });

            // Filter is seeded from the URL only on the first request; postbacks change it through
            // the "filter" command.
            if (!Page.IsPostBack)
            {
                string querySting = Page.Request.QueryString[CalendarContainerBase.FILTER_PARAM_NAME];
                if (!string.IsNullOrEmpty(querySting))
                {
                    Filter = BitArrayStringSerializer.Deserialize(querySting);
                }
            }
        }

        /// <summary>
        /// Subclasses install their templates on the new view before it joins the control tree.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

             TryCatch.Run(() =>
             {
                 _calendarView = new SPCalendarView();

                 this.SetCalendarViewTemplates(_calendarView);

                 Controls.Add(_calendarView);

                 this.UpdateCalendarViewSettings();
             });
        }

        /// <summary>
        /// Runs after postback events, so the view type, date and filter set by RaisePostBackEvent
        /// are already in view state here.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            TryCatch.Run(() =>
            {
                this.EnsureChildControls();

                UpdateCalendarViewSettings();

                // View type and selected date must be set before DataBind so the view renders the
                // requested period.
                _calendarView.ViewType = GetCalendarViewTypeString();
                _calendarView.SelectedDate = CalendarDate;

                // Forces a rebuild because the cached aggregations hold the date range and filter
                // from when they were built, which a postback command may since have changed.
                _calendarView.DataSource = GetCalendarItems(true, false);
                _calendarView.DataBind();

                // Uses the items just loaded: GetItemsData calls GetCalendarItems without force,
                // and the cleared flag keeps this collection.
                RegisterControlConstructionCode();

                WebResourceManager.RegisterCommonScriptResource(this, WebResourceManager.EResourceScript.ControlCallback);

                // The page must host a ScriptManager for the filter script reference to be added.
                ScriptManager scriptManager = ScriptManager.GetCurrent(Page);
                ScriptReference scriptReference = new ScriptReference("CysaRix.WebParts.Scripts.calendarfilter.js", typeof(CalendarContainer).Assembly.FullName);
                scriptManager.Scripts.Add(scriptReference);

                // Registers the color styles during pre-render; Render registers them again with
                // duringRendering set when the request is an AJAX async postback.
                RegisterColorStyles(false);
            });
        }

        /// <summary>
        /// This method should set calendar views
        /// </summary>
        protected virtual void SetCalendarViewTemplates(SPCalendarView calendarView)
        {
        }

        /// <summary>
        /// The container div carries CalendarContainer="true" and its UniqueID as name.
        /// </summary>
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            writer.AddAttribute("CalendarContainer", "true");
            writer.AddAttribute("name", this.UniqueID);
        }

        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            base.RenderBeginTag(writer);

            TryCatch.Run(() =>
            {
                UpdateCalendarViewSettings();
            });
        }

        /// <summary>
        /// During an async postback the styles are registered again while rendering, passing true
        /// so the hooks can tell the two calls apart.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            if (WebResourceManager.IsAjaxAsyncPostBack(Page))
            {
                RegisterColorStyles(true);
            }

            base.Render(writer);
        }

        /// <summary>
        /// Disposes the cached aggregations before the base control is disposed.
        /// </summary>
        public override void Dispose()
        {
            TryCatch.Run(() =>
            {
                DeleteAggregations();
            });

            base.Dispose();
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// The argument is comma-separated and its first token is the command: "filter,bits",
        /// "moveview,date,period", "workweek,flag", "add,year,month,day,hour,minute,allDay,text",
        /// or "command,itemID,aggregationID,..." for drag, resize, delete and edit.
        /// </summary>
        public virtual void RaisePostBackEvent(string eventArgument)
        {
            TryCatch.Run(() =>
            {
                if (!string.IsNullOrEmpty(eventArgument))
                {
                    string[] arrArgs = eventArgument.Split(',');
                    string cmdName = arrArgs[0];

                    switch (cmdName)
                    {
                        case "filter":

                            {
                                string queryString = arrArgs[1];
                                if (!string.IsNullOrEmpty(queryString))
                                {
                                    Filter = BitArrayStringSerializer.Deserialize(queryString);
                                }

                                break;
                            }

                        // An empty date or period leaves that setting unchanged; the view is
                        // rebuilt for the new values in OnPreRender.
                        case "moveview":
                            {
                                string date = arrArgs[1];
                                if (!string.IsNullOrEmpty(date))
                                {
                                    CalendarDate = date;
                                }

                                string period = arrArgs[2];
                                if (!string.IsNullOrEmpty(period))
                                {
                                    this.CalendarViewType = period;
                                }

                                break;
                            }

                        case "workweek":
                            {
                                string showWorkWeek = arrArgs[1];
                                ShowWorkWeek = !string.IsNullOrEmpty(showWorkWeek) && showWorkWeek.Equals("true", StringComparison.InvariantCultureIgnoreCase);

                                break;
                            }

                        // New items always go to the aggregation configured on the web part as the
                        // target for adding.
                        case "add":

                            {
                                AggregationBase aggregation = FindAggregationByID(_calendar.CalendarIDForItemAdding);
                                if (aggregation.AllowAddItemsInline)
                                {
                                    DoAddItem(aggregation, arrArgs, eventArgument);
                                }
                                break;
                            }

                        default:
                            {
                                // Loads the event-handling subset, so items from read-only
                                // aggregations are not found below and their commands have no
                                // effect.
                                GetCalendarItems(false, true);

                                string sItemID = arrArgs[1];
                                string sAggregationID = arrArgs[2];

                                ABCalendarItemBase calItem;
                                if (FindCalendarItemByID(sItemID, sAggregationID, out calItem))
                                {
                                    AggregationBase aggregation = calItem.Aggregation;

                                    switch (cmdName)
                                    {
                                        case "drag":
                                            if (aggregation.AllowDragItem)
                                            {
                                                DoDragItem(calItem, arrArgs);
                                            }
                                            break;

                                        case "resize":
                                            if (aggregation.AllowResizeItem)
                                            {
                                                DoResizeItem(calItem, arrArgs);
                                            }
                                            break;

                                        case "delete":
                                            if (aggregation.AllowDelete)
                                            {
                                                aggregation.DeleteItem(calItem);
                                            }
                                            break;

                                        case "edit":
                                            if (aggregation.AllowItemTitleEditing)
                                            {
                                                // Skips "edit", the item ID, the aggregation ID and
                                                // three commas, so the new title may itself contain
                                                // commas. Example: "edit,12,abc,Hello, world" gives
                                                // 5+3+4 = 12, and the substring is "Hello, world".
                                                int iStart = "edit".Length + 1 + arrArgs[1].Length + 1 + arrArgs[2].Length + 1;
                                                string str2Replace = eventArgument.Substring(iStart);

                                                aggregation.EditItemTitle(calItem, str2Replace);
                                            }
                                            
                                            break;
                                    }
                                }
                                break;
                            }
                    }
                }
            });
        }

        /// <summary>
        /// Token layout after "add": year, month, day, hour, minute, then 1 for an all-day item,
        /// then the title. The title is everything after the seventh comma, so it may contain
        /// commas.
        /// </summary>
        protected virtual void DoAddItem(AggregationBase aggregation, string[] arrArgs, string eventArgument)
        {
            int year = int.Parse(arrArgs[1]);
            int month = int.Parse(arrArgs[2]);
            int day = int.Parse(arrArgs[3]);

            int hour = int.Parse(arrArgs[4]);
            int minute = int.Parse(arrArgs[5]);

            DateTime startDate = new DateTime(year, month, day, hour, minute, 0);

            bool bAllDay = int.Parse(arrArgs[6]) == 1;

            int iStart = 0;
            for (int i = 0; i < 7; i++)
            {
                iStart += arrArgs[i].Length + 1;
            }
            // Offset is the sum of the first seven token lengths plus one comma each.
            string str2Insert = eventArgument.Substring(iStart);

            if (bAllDay)
            {
                aggregation.AddAllDayItem(str2Insert, startDate);
            }
            else
            {
                // A timed item lasts one TimeInterval, taken as minutes. Example: a start at 9:30
                // with an interval value of 30 ends at 10:00.
                aggregation.AddItem(str2Insert, startDate, startDate.AddMinutes((int)_calendar.TimeInterval));
            }
        }

        /// <summary>
        /// Token layout after command, item ID and aggregation ID: year, month, day, hour, minute,
        /// slots per hour, all-day flag, and a flag for a drop on the all-day row. The item keeps
        /// its duration unless it leaves the all-day row for a timed cell.
        /// </summary>
        protected virtual void DoDragItem(ABCalendarItemBase calItem, string[] arrArgs)
        {
            AggregationBase aggregation = calItem.Aggregation;

            DateTime startDate = calItem.StartDate;
            DateTime endDate = calItem.EndDate;
            bool bAllDay = calItem.IsAllDayEvent;

            int year = int.Parse(arrArgs[3]);
            int month = int.Parse(arrArgs[4]);
            int day = int.Parse(arrArgs[5]);

            int hour = int.Parse(arrArgs[6]);
            int minute = int.Parse(arrArgs[7]);
            int interval = int.Parse(arrArgs[8]);

            bool isAllDay = int.Parse(arrArgs[9]) == 1;
            bool onAllDaysCell = int.Parse(arrArgs[10]) == 1;

            // A drop on the all-day row keeps the item's own all-day state, whatever the client
            // sent.
            if (onAllDaysCell)
            {
                isAllDay = bAllDay;
            }

            TimeSpan period = endDate - startDate;

            // Each step shifts by the difference from the current field. If AddMonths clamps the
            // day (a 31st moved into a 30-day month becomes the 30th), AddDays still reaches the
            // target because it uses the clamped Day.
            startDate = startDate.AddYears(year - startDate.Year);
            startDate = startDate.AddMonths(month - startDate.Month);
            startDate = startDate.AddDays(day - startDate.Day);

            if (!isAllDay && !onAllDaysCell)
            {
                startDate = startDate.AddHours(hour - startDate.Hour);

                // interval is slots per hour, so this is minutes per slot, and dif is the start's
                // offset inside its slot. Example: interval 2 gives 30-minute slots; a start at
                // 10:40 has dif 10, and a drop on the 14:30 cell yields 14:40.
                int nAvgPerHour = 60 / interval;
                int nCoef = startDate.Minute / nAvgPerHour;
                int dif = startDate.Minute - nAvgPerHour * nCoef;

                startDate = startDate.AddMinutes(minute - startDate.Minute + dif);
            }

            // An all-day item dragged into a timed cell gets one TimeInterval of length; every
            // other move keeps the original duration.
            if (bAllDay && !isAllDay && !onAllDaysCell)
            {
                endDate = startDate.AddMinutes((int)_calendar.TimeInterval);
            }
            else
            {
                endDate = startDate + period;
            }

            aggregation.DragItem(calItem, startDate, endDate, isAllDay);
        }

        /// <summary>
        /// Token layout after command, item ID and aggregation ID: "top" when the start edge moved,
        /// then hour, minute and slots per hour. Only the time of day changes, and comparisons
        /// ignore the date.
        /// </summary>
        protected virtual void DoResizeItem(ABCalendarItemBase calItem, string[] arrArgs)
        {
            AggregationBase aggregation = calItem.Aggregation;

            DateTime startDate = calItem.StartDate;
            DateTime endDate = calItem.EndDate;

            bool bUp = arrArgs[3] == "top";

            int hour = int.Parse(arrArgs[4]);
            int minute = int.Parse(arrArgs[5]);
            int interval = int.Parse(arrArgs[6]);

            // Minutes per slot, for example 30 when the client reports 2 slots per hour.
            int nAvgPerHour = 60 / interval;

            if (bUp)
            {
                DateTime newStartDate = startDate.AddHours(hour - startDate.Hour);
                newStartDate = newStartDate.AddMinutes(minute - startDate.Minute);

                // If the new start reaches or passes the end, the start is placed before the end
                // by the end's offset inside its slot, or by one whole slot when the end is
                // aligned. Example: with 30-minute slots and the end at 11:00, dragging the top to
                // 11:30 gives a start of 10:30.
                if (newStartDate.Minute + newStartDate.Hour * 60 >= endDate.Minute + endDate.Hour * 60)
                {
                    int diff = (endDate.Minute - (endDate.Minute / nAvgPerHour) * nAvgPerHour);

                    if (diff == 0)
                    {
                        diff = nAvgPerHour;
                    }

                    newStartDate = endDate.AddMinutes(-diff);
                }

                startDate = newStartDate;
            }
            else
            {

                // The end goes to the bottom of the target slot. Example: with 30-minute slots, a
                // drop on the 15:00 cell ends the item at 15:30.
                DateTime newEndDate = endDate.AddHours(hour - endDate.Hour).AddMinutes(minute + nAvgPerHour - endDate.Minute);

                // If the new end is not after the start, the end is set after the start by the
                // start's offset inside its slot, or by one whole slot when aligned.
                if (newEndDate.Minute + newEndDate.Hour * 60 <= startDate.Minute + startDate.Hour * 60)
                {
                    int diff = (startDate.Minute - (startDate.Minute / nAvgPerHour) * nAvgPerHour);

                    if (diff == 0)
                    {
                        diff = nAvgPerHour;
                    }
                    newEndDate = startDate.AddMinutes(diff);
                }

                endDate = newEndDate;
            }

            aggregation.ResizeItem(calItem, startDate, endDate);
        }

        /// <summary>
        /// Prefixes each cached item's title with Item_KEY followed by the serialized aggregation
        /// ID, item ID and original title, so the rendered markup of each item carries its
        /// identity.
        /// </summary>
        protected void MarkAggrigationItems()
        {
            SPCalendarItemCollection calendarItems = GetCalendarItems();
           
            for (int i = 0; i < calendarItems.Count; i++)
            {
                ABCalendarItemBase item = (ABCalendarItemBase)calendarItems[i];

                string sItemID = item.ItemID;
                string sTitle = item.Title;
                string sAggregationID = item.Aggregation.ID;

                string sStroke = StringSerializer.Serialize(true, new string[]{sAggregationID, sItemID, sTitle});
                item.SetTitle(Item_KEY + sStroke, false);
            }
        }
      
        #endregion
        #region private methods

        /// <summary>
        /// Disposes every cached aggregation and clears the cache, so the next BuildAggregations
        /// call creates fresh ones.
        /// </summary>
        private void DeleteAggregations()
        {
            if (_aggregations != null)
            {
                for (int i = 0; i < _aggregations.Count; i++)
                {
                    AggregationBase aggregation = _aggregations[i];
                    aggregation.Dispose();
                }

                _aggregations = null;
            }
        }

        /// <summary>
        /// Builds one aggregation per config that survives the filter and license checks,
        /// deduplicated by aggregation ID, and caches the list until forced or deleted.
        /// </summary>
        private List<AggregationBase> BuildAggregations(bool bForce)
        {
            // Destruct or build
            if (bForce)
            {
                DeleteAggregations();
                _aggregations = null;
            }

            if (_aggregations == null)
            {
                _aggregations = new List<AggregationBase>();

                bool isProfessionalEdition = LicenseUtility.CoverageProfessionalEdition(_calendar.ProductInfo);

                Hashtable filteredAggregations = new Hashtable();

                // Build all aggregations
                for (int i = 0; i < this.Configs.Count; i++)
                {
                    // The filter applies only in the professional edition, and configs beyond the
                    // end of Filter count as selected. Example: bits [true, false] with three
                    // configs keep configs 0 and 2.
                    if (!isProfessionalEdition || this.Filter == null || this.Filter.Count <= i || this.Filter[i])//!=> CalendarFilter is not set or filter is equal true
                    {
                        AggregationConfigBase config = this.Configs[i];

                        // SQL-based configs are skipped outside the professional edition.
                        if (!(config is AggregationConfigSQL) || isProfessionalEdition)
                        {
                            SPCalendarViewType viewType = GetCalendarViewType();
                            AggregationBase aggregation = config.CreateRelatedAggregation(viewType);

                            string aggrStr = aggregation.ID;

                            // Aggregations with an empty ID, or an ID already added, are dropped;
                            // the first config with a given ID wins.
                            if (!string.IsNullOrEmpty(aggrStr) && filteredAggregations[aggrStr] == null)
                            {
                                filteredAggregations[aggrStr] = new object();

                                // The visible range is fixed here, at build time; a later change
                                // of date or view takes effect only after a forced rebuild.
                                aggregation.SelectedDate = GetCalendarDate();
                                aggregation.StartDate = GetFirstVisibleDate();
                                aggregation.EndDate = GetLastVisibleDate();

                                _aggregations.Add(aggregation);
                            }
                        }
                    }
                }
            }

            return _aggregations;
        }

        /// <summary>
        /// Linear scan of the items collected so far, comparing data sources with DataSourceEquals.
        /// </summary>
        private bool HasBindedDataSource(SPCalendarItemCollection items, ABCalendarItemBase item)
        {
            bool hasBindedDS = false;
            for (int i = 0; i < items.Count; i++)
            {
                ABCalendarItemBase it = items[i] as ABCalendarItemBase;
                if (it.DataSourceEquals(item))
                {
                    hasBindedDS = true;
                    break;
                }
            }

            return hasBindedDS;
        }

        private void UpdateCalendarViewSettings()
        {
        }

        /// <summary>
        /// Lowercase enum name, such as "week", used for both the SPCalendarView and the client
        /// descriptor.
        /// </summary>
        private string GetCalendarViewTypeString()
        {
            string viewType = GetCalendarViewType().ToString().ToLowerInvariant();

            return viewType;
        }

        /// <summary>
        /// Returns current calendar view type
        /// </summary>
        protected SPCalendarViewType GetCalendarViewType()
        {
            // The web part's DefaultScope is converted by name, so its string form must match an
            // SPCalendarViewType member.
            SPCalendarViewType viewType = (SPCalendarViewType)Enum.Parse(typeof(SPCalendarViewType), this._calendar.DefaultScope.ToString());

            string sViewType = this.CalendarViewType;

            // Only "day", "week" and "month" (any case) override the default; any other stored
            // value keeps the web part default, and so does design mode.
            if (!this.DesignMode && !string.IsNullOrEmpty(sViewType))
            {
                string lowerScope = sViewType.ToLower();

                if (lowerScope == "day")
                {
                    viewType = SPCalendarViewType.Day;
                }
                else if (lowerScope == "week")
                {
                    viewType = SPCalendarViewType.Week;
                }
                else if (lowerScope == "month")
                {
                    viewType = SPCalendarViewType.Month;
                }
            }

            return viewType;
        }

        /// <summary>
        /// Day view returns the selected date. Week view steps back to the regional first day of
        /// the week, comparing its number with DayOfWeek, where Sunday is 0. Month view steps back
        /// from the first of the month to the week start, so the grid may begin in the previous
        /// month.
        /// </summary>
        private DateTime GetFirstVisibleDate()
        {
            DateTime dt = GetCalendarDate();

            SPCalendarViewType viewType = GetCalendarViewType();
            SPRegionalSettings currentUserRegionalSettings = CultureUtility.GetCurrentRegionalSettings();
            uint dayOfWeek = currentUserRegionalSettings.FirstDayOfWeek;

            // search form first day of week
            if (viewType == SPCalendarViewType.Week)
            {
                while ((int)dayOfWeek != (int)dt.DayOfWeek)
                {
                    dt = dt.AddDays(-1);
                }

                if (ShowWorkWeek)
                {
                    DateOptions dateOptions = CultureUtility.GetDateOptionsFromRegionalSettings(currentUserRegionalSettings);

                    SimpleDate simpleDate = new SimpleDate(dt.Year, dt.Month, dt.Day);

                    // For a work week, the start is advanced by at most two days while
                    // DateOptions.IsWorkDay reports false, testing values that begin one past the
                    // Julian day number of the week start.
                    int iYesterday = SPIntlCal.LocalToJulianDay(dateOptions.CalendarType, ref simpleDate, dateOptions.HijriAdjustment);

                    int iCounter = 0;
                    while (!dateOptions.IsWorkDay(iYesterday + 1) && iCounter < 2)
                    {
                        iYesterday++;
                        iCounter++;
                    }

                    dt = dt.AddDays(iCounter);
                }
            }
            else if (viewType == SPCalendarViewType.Month)
            {
                dt = new DateTime(dt.Year, dt.Month, 1);

                while ((int)dayOfWeek != (int)dt.DayOfWeek)
                {
                    dt = dt.AddDays(-1);
                }
            }

            return dt;
        }

        /// <summary>
        /// Day view ends on the start day, and week view ends four or six days after the start.
        /// Month view goes to the first of the next month, moves forward to a week start and backs
        /// up one day. Example: weeks start Sunday and the next month begins on a Wednesday, so the
        /// range ends on the following Saturday, inside the next month.
        /// </summary>
        private DateTime GetLastVisibleDate()
        {
            DateTime dt = GetCalendarDate();

            DateTime dtStart = GetFirstVisibleDate();

            SPCalendarViewType viewType = GetCalendarViewType();

            switch (viewType)
            {
                case SPCalendarViewType.Day:
                    dt = dtStart;
                    break;
                case SPCalendarViewType.Week:
                    if (ShowWorkWeek)
                    {
                        dt = dtStart.AddDays(4);
                    }
                    else
                    {
                        dt = dtStart.AddDays(6);
                    }
                    break;
                case SPCalendarViewType.Month:
                    dt = new DateTime(dt.Year, dt.Month, 1);
                    dt = dt.AddMonths(1);

                    SPRegionalSettings currentUserRegionalSettings = CultureUtility.GetCurrentRegionalSettings();
                    uint dayOfWeek = currentUserRegionalSettings.FirstDayOfWeek;

                    while ((int)dayOfWeek != (int)dt.DayOfWeek)
                    {
                        dt = dt.AddDays(1);
                    }
                    dt = dt.AddDays(-1);
                    break;
            }

            return dt;
        }

        /// <summary>
        /// Checks every config, including ones the filter hides, and returns true if any uses the
        /// extended tooltip mode.
        /// </summary>
        protected bool GetIsShowExtendedTooltip()
        {
            bool isShow = false;
            AggregationConfigCollection confs = this.Configs;
            for (int i = 0; i < confs.Count; i++)
            {
                AggregationConfigBase conf = confs[i];
                if (conf.GetTooltipMode() == CalendarTooltipMode.Extended)
                {
                    isShow = true;
                    break;
                }
            }

            return isShow;
        }

        private void RegisterControlConstructionCode()
        {
            // construct
            CommonScriptControlDescriptor descriptor = BuildControlcustructionDescriptor();
            // Keys include UniqueID so several containers on one page register separate startup
            // scripts.
            string controlScript = descriptor.GetScript();

            // set fix JS
            ScriptManager.RegisterStartupScript(this, typeof(CalendarContainer), this.UniqueID + "startup", controlScript, true);

            // set "global" queryString JS
            string queryStringScript = "";

            // Each value is sent only when it differs from what the URL supplied, that is, when a
            // postback changed it. Example: the URL says week, the user moves to month, and
            // Calendar_ViewType is set to month.
            if (!string.IsNullOrEmpty(CalendarDate) && !CalendarDate.Equals(CalendarDateQueryValue, StringComparison.InvariantCultureIgnoreCase))
            {
                queryStringScript = queryStringScript + string.Format("window.Calendar_SelectedDate = '{0}';",  EncodeJsString(CalendarDate));
            }
            if (!string.IsNullOrEmpty(CalendarViewType) && !CalendarViewType.Equals(CalendarViewTypeQueryValue, StringComparison.InvariantCultureIgnoreCase))
            {
                queryStringScript = queryStringScript + string.Format("window.Calendar_ViewType = '{0}';",  EncodeJsString(CalendarViewType));
            }
            if (ShowWorkWeek && !ShowWorkWeekQueryValue)
            {
                queryStringScript = queryStringScript + "window.Calendar_WorkWeekVal = true;";
            }
            queryStringScript = queryStringScript + string.Format(" window.CalendarFilter_Flags = {0}; ", FilterInitScript);
            
            if (!String.IsNullOrEmpty(queryStringScript))
            {
                ScriptManager.RegisterStartupScript(this, typeof(CalendarContainer), this.UniqueID + "FixQueryStrings", queryStringScript, true);
            }
        }

        private static string EncodeJsString(string value)
        {
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9'))
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Client properties for the calendar script control. Edit, drag, resize, delete and add
        /// switches are added only outside design view and only when enabled; absent keys mean off.
        /// </summary>
        protected virtual CommonScriptControlDescriptor BuildControlcustructionDescriptor()
        {
            CommonScriptControlDescriptor descriptor = new CommonScriptControlDescriptor("CysaRix.WebParts.Calendar", this);

            descriptor.AddProperty("viewType", this.GetCalendarViewTypeString());
            DateTime firstDate = GetFirstVisibleDate();
            descriptor.AddProperty("firstDate", firstDate);
            descriptor.AddProperty("showProfTooltip", GetIsShowExtendedTooltip());
            descriptor.AddProperty("_filterStr", FilterStr);


            if (!_calendar.IsInDesignView())
            {
                if (_calendar.EditItemTitle)
                {
                    descriptor.AddProperty("allowEditItemTitle", true);
                    descriptor.AddProperty("_editItemMode", (int)_calendar.ItemEditMode);
                }

                if (_calendar.DragItem)
                {
                    descriptor.AddProperty("allowDragItem", true);
                }

                if (_calendar.ResizeItem)
                {
                    descriptor.AddProperty("allowResizeItem", true);
                }

                if (_calendar.DeleteItem)
                {
                    descriptor.AddProperty("allowDeleteItem", true);
                }

                if (_calendar.AddItem)
                {
                    // Adding is offered only when the target aggregation exists and allows the
                    // configured mode: inline adding or the new-item form.
                    AggregationBase addAggregation = FindAggregationByID(_calendar.CalendarIDForItemAdding);

                    if (addAggregation != null)
                    {
                        bool isNewForm = _calendar.ItemAddMode == CalendarItemAddMode.ItemNewForm;
                        bool allowAdd = (_calendar.ItemAddMode == CalendarItemAddMode.AddInline && addAggregation.AllowAddItemsInline) ||
                                (isNewForm && addAggregation.AllowAddItemsViaForm);

                        if (allowAdd)
                        {
                            descriptor.AddProperty("allowAddItem", true);
                            descriptor.AddProperty("_addItemMode", (int)_calendar.ItemAddMode);

                            string newItemUrl = addAggregation.GetNewItemFormUrl();
                            if (!string.IsNullOrEmpty(newItemUrl))
                            {
                                descriptor.AddProperty("newItemUrl", newItemUrl);
                            }

                            // The new-form mode uses the plain Add label for both prompts; inline
                            // mode uses separate labels for timed and all-day items.
                            if (isNewForm)
                            {
                                descriptor.AddProperty("_clickToAddAppointment", Resources.RunTime.CysaRix_ProfessionalCalendar.Command_Add);
                                descriptor.AddProperty("_clickToAddAllDayAppointment", Resources.RunTime.CysaRix_ProfessionalCalendar.Command_Add);
                            }
                            else
                            {
                                descriptor.AddProperty("_clickToAddAppointment", Resources.RunTime.CysaRix_ProfessionalCalendar.Command_AddAppointment);
                                descriptor.AddProperty("_clickToAddAllDayAppointment", Resources.RunTime.CysaRix_ProfessionalCalendar.Command_AddAllDayAppointment);
                            }
                        }
                    }
                }
            }

            descriptor.AddProperty("_ajaxType", (int)_calendar.AJAXType);
            descriptor.AddProperty("_parentCalendarName", _calendar.UniqueID);

            // Calendar Items
            descriptor.AddProperty("items", GetItemsData());

            // Display messages        
            descriptor.AddProperty("_confirmDeleteMesage", Resources.RunTime.CysaRix_ProfessionalCalendar.Confirm_DeleteItem);
            descriptor.AddProperty("_titleEditItem", Resources.RunTime.CysaRix_ProfessionalCalendar.Command_EditItem);
            descriptor.AddProperty("_titleDeleteItem", Resources.RunTime.CysaRix_ProfessionalCalendar.Command_DeleteItem);

            return descriptor;
        }

        /// <summary>
        /// Returns aggregation ID mapped to its data, each with an "Items" dictionary keyed by item
        /// ID. Only aggregations with at least one item appear, and an item ID repeated within one
        /// aggregation makes Dictionary.Add throw.
        /// </summary>
        protected virtual object GetItemsData()
        {
            Dictionary<string, Dictionary<string, object>> aggregations = new Dictionary<string, Dictionary<string, object>>();

            SPCalendarItemCollection itms = this.GetCalendarItems();
            for (int i = 0; i < itms.Count; i++)
            {
                ABCalendarItemBase itm = itms[i] as ABCalendarItemBase;

                AggregationBase aggregation = itm.Aggregation;

                Dictionary<string, object> aggregationData = null;

                if (aggregations.ContainsKey(aggregation.ID))
                {
                    aggregationData = aggregations[aggregation.ID];
                }
                else
                {
                    aggregationData = BuildAggregationData(aggregation);

                    aggregations.Add(aggregation.ID, aggregationData);
                }

                Dictionary<string, object> items = aggregationData["Items"] as Dictionary<string, object>;
                items.Add(itm.ItemID, BuildItemData(itm));
            }

            return aggregations;
        }

        /// <summary>
        /// Restriction flags are added only when they apply, so an absent key means the action is
        /// permitted. EditUrl is included only in form edit mode when the aggregation returns a
        /// URL.
        /// </summary>
        protected virtual Dictionary<string, object> BuildAggregationData(AggregationBase aggregation)
        {
            Dictionary<string, object> aggregationData = new Dictionary<string, object>();

            aggregationData.Add("AllowClearTitle", aggregation.AllowClearTitle);

            // Title editing counts as allowed when the aggregation supports the web part's current
            // edit mode: inline title editing or the edit form.
            bool allowEdit = (_calendar.ItemEditMode == CalendarItemEditMode.EditInline && aggregation.AllowItemTitleEditing) ||
                    (_calendar.ItemEditMode == CalendarItemEditMode.ItemEditForm && aggregation.AllowEditItems);

            if (!allowEdit)
            {
                aggregationData.Add("DisableTitleEditing", true);
            }
            else if (_calendar.ItemEditMode == CalendarItemEditMode.ItemEditForm)
            {
                string url = aggregation.GetEditItemFormUrl();
                if (!string.IsNullOrEmpty(url))
                {
                    aggregationData.Add("EditUrl", url);
                }
            }

            bool bDisableNavigation = aggregation.GetNavigationDisabled();
            if (bDisableNavigation)
            {
                aggregationData.Add("DisableNavigation", bDisableNavigation);
            }

            string displayItemFormUrl = aggregation.GetDisplayItemFormUrl();
            if (!String.IsNullOrEmpty(displayItemFormUrl))
            {
                aggregationData.Add("DisplayUrl", displayItemFormUrl);
            }

            if (!aggregation.AllowDragItem)
            {
                aggregationData.Add("DisableDrag", true);
            }
            if (!aggregation.AllowResizeItem)
            {
                aggregationData.Add("DisableResize", true);
            }

            if (aggregation.Config.GetTooltipMode() == CalendarTooltipMode.Extended)
            {
                List<string> tooltipTitles = aggregation.GetTooltipsTitles();
                aggregationData.Add("Tooltips", tooltipTitles);
            }

            aggregationData.Add("Items", new Dictionary<string, object>());

            return aggregationData;
        }

        /// <summary>
        /// Uses OriginalTitle, so a title changed by MarkAggrigationItems is not sent. Edit and
        /// delete are disabled per item when the aggregation forbids them or the current user lacks
        /// permission for that item.
        /// </summary>
        protected virtual Dictionary<string, object> BuildItemData(ABCalendarItemBase calItem)
        {
            Dictionary<string, object> itemData = new Dictionary<string, object>();
            itemData.Add("Title", calItem.OriginalTitle);

            AggregationBase aggregation = calItem.Aggregation;

            if (!aggregation.AllowEditItems || !aggregation.HasPermissionToEditItem(calItem))
            {
                itemData.Add("EditDisabled", "true");
            }
            if (!aggregation.AllowDelete || !aggregation.HasPermissionToDeleteItem(calItem))
            {
                itemData.Add("DeleteDisabled", "true");
            }

            if (aggregation.Config.GetTooltipMode() == CalendarTooltipMode.Extended)
            {
                Dictionary<string, object> tooltipData = aggregation.GetTooltipData(calItem);

                if (tooltipData != null)
                {
                    itemData.Add("Tooltips", tooltipData);
                }
            }

            return itemData;
        }

        /// <summary>
        /// The color hook runs once per item, so an aggregation with many items is passed to it
        /// repeatedly; the add-button hook runs once, for the target aggregation, if it is found.
        /// </summary>
        protected virtual void RegisterColorStyles(bool duringRendering)
        {
            SPCalendarItemCollection itms = GetCalendarItems();

            for (int i = 0; i < itms.Count; i++)
            {
                ABCalendarItemBase calItem = itms[i] as ABCalendarItemBase;

                RegisterAggregationColor(calItem, duringRendering);
            }

            if (!string.IsNullOrEmpty(Calendar.CalendarIDForItemAdding))
            {
                AggregationBase aggregation = FindAggregationByID(Calendar.CalendarIDForItemAdding);
                if (aggregation != null)
                {
                    RegisterAddNewButtonColor(aggregation.Config, duringRendering);
                }
            }
        }

        /// <summary>
        /// Empty hook; subclasses register item or aggregation colors here.
        /// </summary>
        protected virtual void RegisterAggregationColor(ABCalendarItemBase calItem, bool duringRendering)
        {
        }

        /// <summary>
        /// Empty hook; subclasses register the add-button color here.
        /// </summary>
        protected virtual void RegisterAddNewButtonColor(AggregationConfigBase config, bool duringRendering)
        {
        }

        #endregion
   
        #region Nested classes

        /// <summary>
        /// Orders items by start date and breaks ties by title, using the current culture's string
        /// comparison.
        /// </summary>
        class CalendarItemComparer : IComparer
        {
            #region IComparer Members

            public int Compare(object x, object y)
            {
                ABCalendarItemBase itemX = x as ABCalendarItemBase;
                ABCalendarItemBase itemY = y as ABCalendarItemBase;

                int result = itemX.StartDate.CompareTo(itemY.StartDate);
                if (result == 0)
                {
                    result = itemX.Title.CompareTo(itemY.Title);
                }
                return result;
            }

            #endregion
        }

        #endregion

    }
}
