/*
 * Provides a SharePoint calendar web part that hosts a calendar container inside an UpdatePanel,
 * with an optional list-view toolbar in a div above it. Its settings are personalizable properties
 * kept in ViewState, with enums stored as ints. OnInit may first hide and delete a part bound to
 * another view, then builds the children: the script manager, the toolbar div and the container
 * inside the update panel. OnPreRender sets visibility from preview mode, the license check and
 * ToolBarType, and dispatches postbacks itself in preview. The shared _container is dereferenced
 * by most members, so child controls must exist before they run.
 */
#region Using Directives

using CysaRix.License;
using CysaRix.SharePoint.Common;
using CysaRix.WebParts.Resources.RunTime;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;

#endregion

namespace CysaRix.WebParts
{
    [ToolboxItem(false)]
    public sealed class CalendarWebPart : Microsoft.SharePoint.WebPartPages.WebPart, IPostBackEventHandler
    {
        #region Fields

        /// <summary>
        /// Product identifier used both for the license lookup in GetProductInfo and for
        /// LicenseProvider.AllowProductRendering in OnPreRender.
        /// </summary>
        internal static readonly Guid CalendarGuid = new Guid("e200e782-1136-46a0-bc9b-46d43aa8f926");

        /// <summary>
        /// These constants serve both as DefaultValue attribute arguments and as the ViewState
        /// fallbacks in the property accessors below, so changing one here changes both the
        /// declared and the runtime default.
        /// </summary>
        internal const CalendarTimeInterval DEFAULT_TimeInterval = CalendarTimeInterval.ThirtyMin;
        internal const CalendarToolBarType DEFAULT_ToolBarType = CalendarToolBarType.None;
        internal const CalendarAJAXType DEFAULT_AJAXType = CalendarAJAXType.Full;
        internal const CalendarViewType DEFAULT_DefaultScope = CalendarViewType.Month;
        internal const CalendarTimeFormat DEFAULT_TimeFormat = CalendarTimeFormat.StartTime;
        internal const bool DEFAULT_ShowWorkWeek = false;
        internal const CalendarItemEditMode DEFAULT_EditMode = CalendarItemEditMode.Inline;
        internal const CalendarItemAddMode DEFAULT_AddMode = CalendarItemAddMode.Inline;

        /// <summary>
        /// Created in CreateChildControls and then read by pre-render, rendering, postback and
        /// toolbar code, so those paths depend on child controls having been built first.
        /// </summary>
        private CalendarContainerBase _container;
        /// <summary>
        /// _toolbar stays null until EnsureToolBar finds a matching list aggregation and a
        /// rendering context. _contToolBar is the div that holds it.
        /// </summary>
        private ViewToolBar _toolbar;
        private System.Web.UI.HtmlControls.HtmlControl _contToolBar;
        /// <summary>
        /// Filled on the first read of the ProductInfo property.
        /// </summary>
        private ProductInfo _productInfo;

        #endregion

        [Personalizable(PersonalizationScope.Shared)]
        [DefaultValue(DEFAULT_TimeInterval)]
        [WebBrowsable(false)]
        [Browsable(true)]
        [WebDescription("The interval for the time to get displayed in a daily and weekly Calendar view.")]
        [Description("The interval for the time to get diplayed in a daily and weekly Calendar view.")]
        public CalendarTimeInterval TimeInterval
        {
            // Enum settings are written to ViewState as their int values and cast back on read,
            // with the DEFAULT_ constant passed as the fallback.
            get { return (CalendarTimeInterval)GetViewStateValue<int>("TimeInterval", (int)DEFAULT_TimeInterval); }
            set { SetViewStateValue<int>("TimeInterval", (int)value, (int)DEFAULT_TimeInterval); }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [DefaultValue(DEFAULT_ToolBarType)]
        [Browsable(true)]
        [WebBrowsable(false)]
        [WebDescription("Gets or sets the type of toolbar used in this calendar view.")]
        [Description("Gets or sets the type of toolbar used in this calendar view.")]
        public CalendarToolBarType ToolBarType
        {
            get { return (CalendarToolBarType)GetViewStateValue<int>("ToolBarType", (int)DEFAULT_ToolBarType); }
            set { SetViewStateValue<int>("ToolBarType", (int)value, (int)DEFAULT_ToolBarType); }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [DefaultValue(DEFAULT_AJAXType)]
        [Browsable(true)]
        [WebBrowsable(false)]
        [WebDescription("Gets or sets the type of AJAX used in this calendar view.")]
        [Description("Gets or sets the type of AJAX used in this calendar view.")]
        public CalendarAJAXType AJAXType
        {
            get { return (CalendarAJAXType)GetViewStateValue<int>("AJAXType", (int)DEFAULT_AJAXType); }
            set { SetViewStateValue<int>("AJAXType", (int)value, (int)DEFAULT_AJAXType); }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [DefaultValue(DEFAULT_DefaultScope)]
        [Browsable(true)]
        [WebBrowsable(false)]
        [WebDescription("You can change this at any time while using the calendar.")]
        [Description("Initial calendar view.")]
        public CalendarViewType DefaultScope
        {
            get { return (CalendarViewType)GetViewStateValue<int>("DefaultScope", (int)DEFAULT_DefaultScope); }
            set { SetViewStateValue<int>("DefaultScope", (int)value, (int)DEFAULT_DefaultScope); }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [DefaultValue(DEFAULT_TimeFormat)]
        [Browsable(true)]
        [WebBrowsable(false)]
        [WebDescription("Gets or sets the time display format of calendar events to be displayed in daily view.")]
        [Description("Gets or sets the time display format of calendar events to be displayed in daily view.")]
        public CalendarTimeFormat TimeFormatInDailyView
        {
            get { return (CalendarTimeFormat)GetViewStateValue<int>("TimeFormatInDailyView", (int)DEFAULT_TimeFormat); }
            set { SetViewStateValue<int>("TimeFormatInDailyView", (int)value, (int)DEFAULT_TimeFormat); }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [DefaultValue(DEFAULT_TimeFormat)]
        [Browsable(true)]
        [WebBrowsable(false)]
        [WebDescription("Gets or sets the time display format of calendar events to be displayed in weekly view.")]
        [Description("Gets or sets the time display format of calendar events to be displayed in weekly view.")]
        public CalendarTimeFormat TimeFormatInWeeklyView
        {
            get { return (CalendarTimeFormat)GetViewStateValue<int>("TimeFormatInWeeklyView", (int)DEFAULT_TimeFormat); }
            set { SetViewStateValue<int>("TimeFormatInWeeklyView", (int)value, (int)DEFAULT_TimeFormat); }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [DefaultValue(DEFAULT_TimeFormat)]
        [Browsable(true)]
        [WebBrowsable(false)]
        [WebDescription("Gets or sets the time display format of calendar events to be displayed in monthly view.")]
        [Description("Gets or sets the time display format of calendar events to be displayed in monthly view.")]
        public CalendarTimeFormat TimeFormatInMonthlyView
        {
            get { return (CalendarTimeFormat)GetViewStateValue<int>("TimeFormatInMonthlyView", (int)DEFAULT_TimeFormat); }
            set { SetViewStateValue<int>("TimeFormatInMonthlyView", (int)value, (int)DEFAULT_TimeFormat); }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [DefaultValue(true)]
        [Browsable(false)]
        [WebBrowsable(false)]
        [Description("List aggregation urls.")]
        [Bindable(false)]
        public string CalendarsString
        {
            get
            {
                // Reads ViewState directly rather than through GetViewStateValue; a missing entry
                // yields an empty string.
                object objCalendars = ViewState["CalendarsString"];
                return objCalendars != null ? (string)objCalendars : ("");
            }
            set { ViewState["CalendarsString"] = value; }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [DefaultValue("")]
        [Browsable(false)]
        [WebBrowsable(false)]
        [Description("Calendar ID, for which items will be added to.")]
        public string CalendarIDForItemAdding
        {
            // The ViewState key is CalendarForItemAdding, not the property name, so stored data is
            // found only under that key.
            get { return GetViewStateValue<string>("CalendarForItemAdding", ""); }
            set { SetViewStateValue<string>("CalendarForItemAdding", value, ""); }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [DefaultValue("")]
        [Browsable(false)]
        [WebBrowsable(false)]
        [Description("Calendar ID, that toolbar will be associated with")]
        public string ToolbarCalendarID
        {
            get { return GetViewStateValue<string>("ToolbarCalendarID", ""); }
            set { SetViewStateValue<string>("ToolbarCalendarID", value, ""); }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [DefaultValue("")]
        [Browsable(false)]
        [WebBrowsable(false)]
        [Description("ListView web part id.")]
        public string ListViewWebPartId
        {
            get { return GetViewStateValue<string>("ListViewWebPartId", ""); }
            set { SetViewStateValue<string>("ListViewWebPartId", value, ""); }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [DefaultValue("")]
        [Browsable(false)]
        [WebBrowsable(false)]
        [Description("id of view, that contains this web part.")]
        public string OwnerViewId
        {
            get { return GetViewStateValue<string>("OwnerViewId", ""); }
            set { SetViewStateValue<string>("OwnerViewId", value, ""); }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [DefaultValue(DEFAULT_ShowWorkWeek)]
        [Browsable(true)]
        [WebBrowsable(true)]
        [Description("Indicates to show \"Work Week\" and \"Full Week\" actions on weekly view.")]
        public bool ShowWorkWeek
        {
            get { return GetViewStateValue<bool>("ShowWorkWeek", DEFAULT_ShowWorkWeek); }
            set { SetViewStateValue<bool>("ShowWorkWeek", value, DEFAULT_ShowWorkWeek); }
        }

        /// <summary>
        /// Wraps this web part in a new AggregationConfigCollection on every get; two reads return
        /// two separate instances.
        /// </summary>
        internal AggregationConfigCollection Calendars
        {
            get { return new AggregationConfigCollection(this); }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [DefaultValue(true)]
        [Browsable(true)]
        [WebBrowsable(false)]
        [Bindable(true), Category("Behavior")]
        [Description("Indicates whether to allow the user to show edit icon for editing of the item's title.")]
        public bool EditItemTitle
        {
            get { return GetViewStateValue<bool>("EditItemTitle", true); }
            set { SetViewStateValue<bool>("EditItemTitle", value, true); }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [DefaultValue(DEFAULT_EditMode)]
        [WebBrowsable(false)]
        [Browsable(true)]
        [WebDescription("Gets or sets the item edit mode (inline item editing or via edit item form).")]
        [Description("Gets or sets the item edit mode (inline item editing or via edit item form).")]
        public CalendarItemEditMode ItemEditMode
        {
            get { return (CalendarItemEditMode)GetViewStateValue<int>("ItemEditMode", (int)DEFAULT_EditMode); }
            set { SetViewStateValue<int>("ItemEditMode", (int)value, (int)DEFAULT_EditMode); }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [DefaultValue(false)]
        [Browsable(true)]
        [WebBrowsable(false)]
        [Bindable(true), Category("Behavior")]
        [Description("Indicates whether to allow the user to add new items.")]
        public bool AddItem
        {
            get { return GetViewStateValue<bool>("AddItem", false); }
            set { SetViewStateValue<bool>("AddItem", value, false); }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [DefaultValue(DEFAULT_AddMode)]
        [Browsable(true)]
        [WebBrowsable(false)]
        [WebDescription("Gets or sets the item add mode (inline item adding or via new item form).")]
        [Description("Gets or sets the item add mode (inline item adding or via new item form).")]
        public CalendarItemAddMode ItemAddMode
        {
            get { return (CalendarItemAddMode)GetViewStateValue<int>("ItemAddMode", (int)DEFAULT_AddMode); }
            set { SetViewStateValue<int>("ItemAddMode", (int)value, (int)DEFAULT_AddMode); }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [DefaultValue(true)]
        [Browsable(true)]
        [WebBrowsable(false)]
        [Bindable(true), Category("Behavior")]
        [Description("Indicates whether to allow the user to delete the item.")]
        public bool DeleteItem
        {
            get { return GetViewStateValue<bool>("DeleteItem", true); }
            set { SetViewStateValue<bool>("DeleteItem", value, true); }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [DefaultValue(true)]
        [Browsable(true)]
        [WebBrowsable(false)]
        [Bindable(true), Category("Behavior")]
        [Description("Indicates whether to allow the user to drag the item.")]
        public bool DragItem
        {
            get { return GetViewStateValue<bool>("DragItem", true); }
            set { SetViewStateValue<bool>("DragItem", value, true); }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [DefaultValue(true)]
        [Browsable(true)]
        [WebBrowsable(false)]
        [Bindable(true), Category("Behavior")]
        [Description("Indicates whether to allow the user to resize the item.")]
        public bool ResizeItem
        {
            get { return GetViewStateValue<bool>("ResizeItem", true); }
            set { SetViewStateValue<bool>("ResizeItem", value, true); }
        }

        [Personalizable(PersonalizationScope.Shared)]
        [DefaultValue(false)]
        [Browsable(true)]
        [WebBrowsable(false)]
        [Bindable(true), Category("Behavior")]
        [Description("Determines to expand events by default for month scope.")]
        public bool ExpandByDefault
        {
            get { return GetViewStateValue<bool>("ExpandByDefault", false); }
            set { SetViewStateValue<bool>("ExpandByDefault", value, false); }
        }

        internal ProductInfo ProductInfo
        {
            get
            {
                // Fetched once per web part instance; later reads return the same object.
                if (_productInfo == null)
                {
                    _productInfo = GetProductInfo();
                }
                return _productInfo;
            }
        }

        public static ProductInfo GetProductInfo()
        {
            // Passes the product GUID together with a set of localized license message resources
            // to the shared product lookup.
            return ProductInfo.GetProductInfo(
                CalendarGuid,
                CysaRix_ProfessionalCalendar.license_LicenseCenter_notfound,
                CysaRix_ProfessionalCalendar.license_LicenseCenter_notdeployed,
                CysaRix_ProfessionalCalendar.license_NotFound,
                CysaRix_ProfessionalCalendar.license_NotFound_init,
                CysaRix_ProfessionalCalendar.license_Trial,
                CysaRix_ProfessionalCalendar.license_Expired,
                CysaRix_ProfessionalCalendar.license_Trial_short);
        }

        #region Overriden

        [Personalizable(false)]
        [Browsable(false)]
        [WebBrowsable(false)]
        [Bindable(false)]
        public override ContentDirection Direction
        {
            get { return ContentDirection.LeftToRight; }
            set { }
        }

        #endregion

        public CalendarWebPart()
        {
        }

        #region Overriden

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Runs before any child controls are built, so a part bound to another view is hidden
            // and deleted before it creates controls.
            TryCatch.Run(() =>
            {
                DeleteWebPartIfNecessary();
            });

            if (Page != null)
            {
                // Scroll position restoration is requested only at run time, not in the designer.
                if (!DesignMode)
                {
                    Page.MaintainScrollPositionOnPostBack = true;
                }
                // Building children during Init, not on demand, means the container and update
                // panel exist before view state and postback data are processed in the page
                // lifecycle.
                EnsureChildControls();
            }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            TryCatch.Run(() =>
            {
                // An UpdatePanel needs a ScriptManager on the page, so one is ensured before the
                // panel below is created.
                EnsureScriptManager();

                // Create container control
                _container = new CalendarContainer(this);

                // Create calendar toolbar
                _contToolBar = new HtmlGenericControl("div");
                // The toolbar div is added before the update panel, so it renders ahead of the
                // calendar and outside the partially refreshed region.
                Controls.Add(_contToolBar);
                // Needs _container, created above, because the toolbar's list is looked up among
                // the container's aggregations.
                EnsureToolBar();

                // Create update panel
                UpdatePanel up = new UpdatePanel();
                // Fixed IDs give the panel and container stable unique IDs across requests; the
                // preview postback match in OnPreRender compares against the container's UniqueID.
                up.ID = "Update";
                Controls.Add(up);

                _container.ID = "Calendar";
                // Inside the UpdatePanel content template, the container's postbacks can refresh
                // only the calendar region when partial rendering is active.
                up.ContentTemplateContainer.Controls.Add(_container);
            });
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            TryCatch.Run(() =>
            {
                // Preview mode always shows the container; elsewhere visibility depends on the
                // license check for CalendarGuid.
                bool isInPreview = IsInPreviewView();
                _container.Visible = isInPreview || CysaRix.License.LicenseProvider.AllowProductRendering(CalendarGuid);

                // Called a second time because the attempt in CreateChildControls can leave
                // _toolbar null. Once a toolbar exists, it is not rebuilt.
                EnsureToolBar();
                if (_toolbar != null)
                {
                    // Shown only outside preview and only for the ListViewToolBar type; every
                    // other ToolBarType hides it.
                    _toolbar.Visible = !isInPreview && this.ToolBarType == CalendarToolBarType.ListViewToolBar;
                }
                // The wrapper div gets display:none whenever there is no visible toolbar, and an
                // empty value otherwise.
                _contToolBar.Style[HtmlTextWriterStyle.Display] = _toolbar != null && _toolbar.Visible ? "" : "none";

                if (this.Page.IsPostBack)
                {
                    // In preview, a postback aimed at the container is matched by reading the
                    // standard __EVENTTARGET and __EVENTARGUMENT form fields. It is then
                    // dispatched here by hand, and the ID comparison ignores case.
                    if (isInPreview)
                    {
                        HttpRequest request = this.Page.Request;
                        if (this._container.UniqueID.Equals(request.Form["__EVENTTARGET"], StringComparison.InvariantCultureIgnoreCase))
                        {
                            _container.RaisePostBackEvent(request.Form["__EVENTARGUMENT"]);
                        }
                    }
                }
            });
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);

            // Outside the designer, the outer element is marked as a calendar web part and carries
            // the container's ClientID, linking the web part element to its calendar in the
            // rendered markup.
            if (!DesignMode)
            {
                writer.AddAttribute("CalendarWebPart", "true");
                writer.AddAttribute("CalendarContainerID", _container.ClientID);
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            TryCatch.Run(() =>
            {
                // Builds the absolute URL of the current request and URL-encodes it as a key/value
                // string before passing it to the license renderer.
                string urlCallbackInPreview = SPHttpUtility.UrlKeyValueEncode(SPContext.Current.Web.Site.MakeFullUrl(this.Page.Request.RawUrl));
                // An empty delegate is passed as the output callback. Child controls are still
                // rendered afterwards by base.RenderContents, outside the TryCatch wrapper.
                LicenseUtility.Render(ProductInfo,
                                      output => { },
                                      writer,
                                      urlCallbackInPreview, this, false);
            });
            base.RenderContents(writer);
        }

        #endregion

        public override ToolPart[] GetToolParts()
        {
            ToolPart[] result = new ToolPart[2];

            TryCatch.Run(() =>
            {
                // The calendar settings editor comes first, followed by the standard web part tool
                // part.
                result[0] = CreateCalendarToolPart();
                result[1] = new WebPartToolPart();
            });

            return result;
        }

        #region Public members

        /// <summary>
        /// Derives field internal names for a calendar view. Title and location start as Title and
        /// Location, and FieldRef elements with a matching calendar Type in the view's ViewData
        /// override them.
        /// </summary>
        internal static void GetCalendarViewColumns(SPView view, out string titleFieldName, out string locationFieldName, out string stardDateFieldName, out string endDateFieldName)
        {
            titleFieldName = "Title";
            locationFieldName = "Location";

            // Look for title, location and start/end date fields
            SPViewFieldCollection fields = view.ViewFields;
            // The start field comes from the view only when it has at least two fields, and the
            // end field only when it has at least three. With two fields, start is fields[0] and
            // end falls back to EndDate; with one field, both fall back to EventDate and EndDate.
            stardDateFieldName = fields.Count > 1 ? fields[0] : "EventDate";
            endDateFieldName = fields.Count > 2 ? fields[1] : "EndDate";

            // ViewData is a fragment of sibling elements, so it is wrapped in a single root
            // element to parse as one XML document; an empty ViewData parses as an empty root.
            XmlTextReader xr = new XmlTextReader(new StringReader("<ViewData>" + view.ViewData + "</ViewData>"));
            while (xr.Read())
            {
                // Element names and Type values are compared ignoring case, using the invariant
                // culture.
                if (String.Compare(xr.LocalName, "FieldRef", true, CultureInfo.InvariantCulture) == 0)
                {
                    string type = xr.GetAttribute("Type");
                    if (!String.IsNullOrEmpty(type))
                    {
                        // The checks are independent and run for every FieldRef in document order,
                        // so the last match wins. For example, CalendarMonthTitle with Name=A
                        // followed by CalendarDayTitle with Name=B leaves titleFieldName as B. A
                        // matching FieldRef without a Name attribute sets the field to null.
                        if (String.Compare(type, "CalendarMonthTitle", true, CultureInfo.InvariantCulture) == 0)
                        {
                            titleFieldName = xr.GetAttribute("Name");
                        }
                        if (String.Compare(type, "CalendarWeekTitle", true, CultureInfo.InvariantCulture) == 0)
                        {
                            titleFieldName = xr.GetAttribute("Name");
                        }
                        if (String.Compare(type, "CalendarDayTitle", true, CultureInfo.InvariantCulture) == 0)
                        {
                            titleFieldName = xr.GetAttribute("Name");
                        }
                        if (String.Compare(type, "CalendarWeekLocation", true, CultureInfo.InvariantCulture) == 0)
                        {
                            locationFieldName = xr.GetAttribute("Name");
                        }
                        if (String.Compare(type, "CalendarDayLocation", true, CultureInfo.InvariantCulture) == 0)
                        {
                            locationFieldName = xr.GetAttribute("Name");
                        }
                    }
                }
            }
            xr.Close();
        }

        #endregion

        #region Internal methods

        internal List<AggregationBase> Aggregations
        {
            get
            {
                // Builds the child controls if needed, so _container exists even when this is read
                // early in the lifecycle.
                EnsureChildControls();
                return _container.Aggregations;
            }
        }

        internal bool IsInDesignView()
        {
            bool result = false;
            // Without a WebPartManager, the part is treated as not in design view.
            if (WebPartManager != null)
            {
                WebPartDisplayMode displayMode = WebPartManager.DisplayMode;
                // Both the design and edit display modes count as design view.
                result =
                    displayMode == WebPartManager.DesignDisplayMode ||
                    displayMode == WebPartManager.EditDisplayMode;
            }
            return result;
        }

        internal bool IsInPreviewView()
        {
            bool result = false;
            // Preview detection applies only outside the designer and outside design or edit
            // display modes. It is a case-insensitive search for WPPrevw.aspx anywhere in the
            // request path.
            if (!DesignMode && !IsInDesignView())
            {
                string path = Page.Request.Path;
                result = !String.IsNullOrEmpty(path) && (-1 != path.IndexOf("WPPrevw.aspx", StringComparison.InvariantCultureIgnoreCase));
            }
            return result;
        }

        #endregion

        #region Private members

        private CalendarToolPart CreateCalendarToolPart()
        {
            CalendarToolPart result = new CalendarToolPart();
            result.ID = "CalendarEditor";
            result.Title = CysaRix_ProfessionalCalendar.Text_CalendarSettings;
            // The editor receives the current aggregation string, so it starts from the part's
            // existing list configuration.
            result.CalendarsString = CalendarsString;
            return result;
        }

        private ScriptManager EnsureScriptManager()
        {
            ScriptManager scriptManager;
            scriptManager = ScriptManager.GetCurrent(this.Page);
            // A page may hold only one ScriptManager, so a new one is added only when none exists.
            // In the designer none is added, and the method can return null.
            if (scriptManager == null && !DesignMode)
            {
                scriptManager = new ScriptManager();
                Controls.Add(scriptManager);
            }
            return scriptManager;
        }

        private T GetViewStateValue<T>(string key, T valueDefault)
        {
            // Both helpers hand this control's ViewState, the key and the default to
            // ControlUtility, so each property names its fallback in one place.
            return ControlUtility.GetViewStateValue<T>(ViewState, key, valueDefault);
        }

        private void SetViewStateValue<T>(string key, T value, T valueDefault)
        {
            ControlUtility.SetViewStateValue<T>(ViewState, key, value, valueDefault);
        }

        /// <summary>
        /// Every postback that targets the web part itself is forwarded unchanged to the calendar
        /// container.
        /// </summary>
        void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
        {
            _container.RaisePostBackEvent(eventArgument);
        }

        private void EnsureToolBar()
        {
            // Creation happens at most once; after _toolbar is set, later calls do nothing.
            if (_toolbar == null)
            {
                // A toolbar is built only when ToolbarCalendarID names an aggregation that is an
                // AggregationList. No match or another aggregation type leaves it absent.
                AggregationList list = _container.FindAggregationByID(ToolbarCalendarID) as AggregationList;
                if (list != null)
                {
                    SPContext context = GetToolBarRenderingContext(list);
                    if (context != null)
                    {
                        _toolbar = new ViewToolBar();
                        _toolbar.ID = "CalendarToolBar";
                        _toolbar.RenderContext = context;
                        // View state is off for the toolbar, so it is rebuilt from its rendering
                        // context on each request instead of being restored.
                        _toolbar.EnableViewState = false;
                        _contToolBar.Controls.Add(_toolbar);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a SharePoint context for the aggregation's web, list and view, or null when the
        /// aggregation is null or the callback never runs.
        /// </summary>
        internal SPContext GetToolBarRenderingContext(AggregationList aggregation)
        {
            SPContext context = null;
            if (aggregation != null)
            {
                aggregation.OpenWebListView(
                    (web, list, view) =>
                    {
                        // Get context for the view that is associated with ListView web part with current id
                        Guid viewGuid = view.ID;
                        Guid listGuid = list.ID;
                        // If the current page context is on the same list, the view resolved from
                        // that context replaces the aggregation's own view; otherwise the
                        // aggregation's view ID is kept.
                        SPContext currentContext = SPContext.Current;
                        if (currentContext != null)
                        {
                            if (currentContext.ListId.Equals(listGuid))
                            {
                                SPView currentContextView = Utility.GetViewByCurrentContext();
                                if (currentContextView != null)
                                {
                                    viewGuid = currentContextView.ID;
                                }
                            }
                        }
                        // Combines the current HttpContext with the chosen view, list and web, and
                        // assigns the result to the outer variable that the method returns.
                        context = SPContext.GetContext(this.Context, viewGuid, listGuid, web);
                    }
                );
            }
            return context;
        }

        private void DeleteWebPartIfNecessary()
        {
            // Only parts that have an OwnerViewId are checked; an empty value leaves the part
            // untouched.
            if (!String.IsNullOrEmpty(OwnerViewId))
            {
                SPContext context = SPContext.Current;
                if (context.Web != null && WebPartManager != null)
                {
                    SPView view = Utility.GetViewByCurrentContext();
                    // new Guid throws when OwnerViewId is not in GUID format. If the current
                    // context has no view, or its ID differs from OwnerViewId, the part is
                    // removed.
                    if (view == null || !view.ID.Equals(new Guid(OwnerViewId)))
                    {
                        // Hidden is set before the delete attempt, so the part stays hidden for
                        // this request even if DeleteWebPart throws, because the empty catch
                        // swallows that exception.
                        Hidden = true;
                        SPWeb web = context.Web;
                        bool allowUnsafeUpdates = web.AllowUnsafeUpdates;
                        try
                        {
                            // The web's original AllowUnsafeUpdates value is saved and restored in
                            // finally, so the temporary change never outlasts the delete attempt.
                            web.AllowUnsafeUpdates = true;
                            WebPartManager.DeleteWebPart(this);
                        }
                        catch
                        {
                        }
                        finally
                        {
                            web.AllowUnsafeUpdates = allowUnsafeUpdates;
                        }
                    }
                }
            }
        }

        #endregion
    }
}
