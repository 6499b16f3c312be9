using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint.WebControls;

namespace CysaRix.WebParts
{
    /// <summary>
    /// base class for items aggregation provider
    /// </summary>
    [CLSCompliant(false)]
    public abstract class AggregationBase : IDisposable
    {
        private AggregationConfigBase _config = null;

        private SPCalendarViewType _viewType = SPCalendarViewType.None;

        public abstract bool AllowAddItemsInline
        { get; }

        public abstract bool AllowAddItemsViaForm
        { get; }

        public abstract bool AllowEditItems
        { get; }

        public abstract bool AllowDelete
        { get; }

        /// <summary>
        /// Edit and delete rights are decided per item, so one source can allow some items and
        /// refuse others.
        /// </summary>
        public abstract bool HasPermissionToEditItem(ABCalendarItemBase item);

        public abstract bool HasPermissionToDeleteItem(ABCalendarItemBase item);

        /// <summary>
        /// This method implemented is defrerent classes
        /// </summary>
        /// <returns></returns>
        public abstract List<ABCalendarItemBase> GetItems();

        /// <summary>
        /// All three dates start as today until the caller sets the visible range.
        /// </summary>
        private DateTime _startDate = DateTime.Today;
        private DateTime _endDate = DateTime.Today;
        private DateTime _selectedDate = DateTime.Today;

        /// <summary>
        /// Caches the view-permission result; null means it has not been worked out yet.
        /// </summary>
        private bool? _hidden = null;

        #region Constructor
        public AggregationBase(AggregationConfigBase config, SPCalendarViewType viewType)
        {
            _config = config;
            _viewType = viewType;
        }
        #endregion

        public virtual AggregationConfigBase Config
        {
            get { return _config; }
        }

        public DateTime StartDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }

        public DateTime EndDate
        {
            get { return _endDate; }
            set { _endDate = value; }
        }

        public DateTime SelectedDate
        {
            get { return _selectedDate; }
            set { _selectedDate = value; }
        }

        /// <summary>
        /// Gets the type of the view.
        /// </summary>
        /// <value>The type of the view.</value>
        public SPCalendarViewType ViewType
        {
            get { return _viewType; }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="AggregationBase"/> is read only.
        /// If the source is read only we don't show invalid items 
        /// </summary>
        /// <value><c>true</c> if read only; otherwise, <c>false</c>.</value>
        public virtual bool ReadOnly
        {
            get
            {
                // Read-only sources hide invalid items; the base class is never read-only.
                return false;
            }
        }

        #region Properties (10)

        public virtual string ID
        { get { return Config.ID; } }

        public virtual bool AllowItemTitleEditing
        {
            get 
            {
                // By default, editing the title, dragging and resizing are all allowed exactly
                // when editing is.
                return this.AllowEditItems;
            }
        }

        public virtual bool AllowDragItem
        {
            get
            {
                return this.AllowEditItems;
            }
        }

        public virtual bool AllowResizeItem
        {
            get 
            {
                return this.AllowEditItems;
            }
        }

        public virtual bool AllowClearTitle
        {
            get { return true; }
        }

        /// <summary>
        /// The add, delete, edit, resize and drag methods do nothing here; a source has to override
        /// them to support the action.
        /// </summary>
        public virtual void AddItem(string title, DateTime dtStart, DateTime dtEnd)
        { 
        }

        public virtual void AddAllDayItem(string title, DateTime dt)
        { 
        }

        public virtual void DeleteItem(ABCalendarItemBase calItem)
        { 
        }

        public virtual void EditItemTitle(ABCalendarItemBase calItem, string title)
        { 
        }

        public virtual void ResizeItem(ABCalendarItemBase calItem, DateTime dtStartDate, DateTime dtEndDate)
        { 
        }

        public virtual void DragItem(ABCalendarItemBase calItem, DateTime dtStartDate, DateTime dtEndDate, bool allDay)
        {
        }

        /// <summary>
        /// Gets the tooltips titles.
        /// </summary>
        /// <returns></returns>
        public virtual List<string> GetTooltipsTitles()
        {
            // Null means the source shows no tooltip fields.
            return null;
        }

        /// <summary>
        /// Gets the tooltip data.
        /// </summary>
        /// <param name="calItem">The cal item.</param>
        /// <returns></returns>
        public virtual Dictionary<string, object> GetTooltipData(ABCalendarItemBase calItem)
        {
            return null;
        }

        /// <summary>
        /// Gets whether the BackColor should be dislayed by default
        /// </summary>
        /// <returns></returns>
        public virtual bool UseDefaultBackColor(ABCalendarItemBase calItem)
        {
            // An empty color from the config means the default style is kept.
            bool useDefault = string.IsNullOrEmpty(GetBackColorHtml(calItem));

            return useDefault;
        }

        /// <summary>
        /// Gets whether the ForeColor should be dislayed by default
        /// </summary>
        /// <returns></returns>
        public virtual bool UseDefaultTextColor(ABCalendarItemBase calItem)
        {
            bool useDefault = string.IsNullOrEmpty(GetTextColorHtml(calItem));

            return useDefault;
        }

        /// <summary>
        /// Gets the back color of the item (web color)
        /// </summary>
        /// <param name="calItem"></param>
        /// <returns></returns>
        public virtual string GetBackColorHtml(ABCalendarItemBase calItem)
        {
            string backColor = Config.GetBackColorHtml();

            return backColor;
        }

        /// <summary>
        /// Gets the text color of the item (web color)
        /// </summary>
        /// <param name="calItem"></param>
        /// <returns></returns>
        public virtual string GetTextColorHtml(ABCalendarItemBase calItem)
        {
            string textColor = Config.GetTextColorHtml();
            return textColor;
        }

        /// <summary>
        /// Gets the border color of the item (web color)
        /// </summary>
        /// <param name="calItem"></param>
        /// <returns></returns>
        public virtual string GetBorderColorHtml(ABCalendarItemBase calItem)
        {
            string color = Config.GetBorderColorHtml();

            return color;
        }

        public virtual string GetNewItemFormUrl()
        {
            return "";
        }

        public virtual string GetEditItemFormUrl()
        {
            return "";
        }

        public virtual string GetDisplayItemFormUrl()
        {
            return "";
        }

        #endregion

        #region IDisposable Members

        public virtual void Dispose()
        { 
        }

        /// <summary>
        /// Determines whether the current user may view this source.
        /// </summary>
        /// <returns></returns>
        public virtual bool DoesCurrentUserHavePermssionToViewSource()
        {
            // Worked out once per instance; later calls reuse the cached result even if the user
            // or the config changes.
            if(!_hidden.HasValue)
            {
                // VisibleForAll overrides the account list.
                if (_config.VisibleForAll)
                {
                    _hidden = false;
                }
                else if (this.Config.Accounts.Count == 0)
                {
                    // A source that is not visible for all and has no accounts is hidden from
                    // everyone.
                    _hidden = true;
                }
                else
                {
                    SPWeb web = SPContext.Current.Web;

                    SPUser currentUser = web.CurrentUser;

                    // Anonymous users, where CurrentUser is null, never see a restricted source.
                    _hidden = currentUser == null || UserIncludedType.None == Utility.User.GetUserIncludedType(((SPPrincipal)currentUser).LoginName, this.Config.Accounts, web, false);
                }
            }
            return !_hidden.Value;
        }


        /// <summary>
        /// Gets a value indicating whether [next previous disabled].
        /// </summary>
        /// <value><c>true</c> if [next previous disabled]; otherwise, <c>false</c>.</value>
        public virtual bool GetNavigationDisabled()
        {
            return false;
        }
        #endregion
    }
}
