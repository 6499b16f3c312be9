/*
 * Serves a calendar from a SharePoint list: it resolves a configured web, list and view on demand,
 * queries the selected month, turns list items into calendar items, and writes title and date
 * changes back to the list. Nearly every list access goes through OpenWebListView, which checks
 * the user's right to view the source, resolves web, list and view, and runs the callback only
 * when a view was found; otherwise callers return their defaults ("", false, null or an empty
 * list). Field lookups are cached and looked up again whenever the configured internal name
 * changes. Dispose closes the web through the opener that opened it.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using CysaRix.SharePoint.Common;

namespace CysaRix.WebParts
{
    /// <summary>
    /// Calendar source for one configured list and view; the edit, drag, resize and inline-add
    /// capabilities it reports all require the list to sit in the current site collection.
    /// </summary>
    [System.CLSCompliant(false)]
    public class AggregationList : AggregationBase
    {
        /// <summary>
        /// Callback that receives the resolved web, list and view; OpenWebListView invokes it only
        /// after a view has been found.
        /// </summary>
        internal delegate void OpenAggregationHandler(SPWeb web, SPList list, SPView view);
        /// <summary>
        /// Cached field lookups; each getter checks the cached field's internal name against the
        /// config and looks it up again on a mismatch or null.
        /// </summary>
        SPField _fieldStartDate;
        SPField _fieldEndDate;
        SPField _fieldTitle;
        SPField _fieldLocation;
        SPField _fieldTooltip;
        SPField _fieldBackColor;
        SPField _fieldTextColor;

        /// <summary>
        /// Filled in order by EnsureWeb, EnsureList and EnsureView, and reset to null by Dispose.
        /// </summary>
        SPWeb _web;
        SPList _list;
        SPView _view;

        /// <summary>
        /// Created at most once by EnsureWeb; Dispose uses it to close the web it opened.
        /// </summary>
        CalendarSourceListOpener _opener;

        public AggregationList(AggregationConfigList configList, SPCalendarViewType viewType) : base(configList, viewType)
        {
        }

        /// <summary>
        /// Yields null if the base config is not an AggregationConfigList.
        /// </summary>
        public AggregationConfigList Config
        {
            get { return base.Config as AggregationConfigList; }
        }

        /// <summary>
        /// Stays "" when the view cannot be resolved, because the callback then never runs.
        /// </summary>
        public override string GetNewItemFormUrl()
        {
            string url = "";
            OpenWebListView(delegate(SPWeb web, SPList list, SPView view)
            {
                url = Utility.Url.GetListFormUrl(web, list, PAGETYPE.PAGE_NEWFORM, UseCurrrentSite);
            });
            return url;
        }

        public override string GetEditItemFormUrl()
        {
            string url = "";
            OpenWebListView(delegate(SPWeb web, SPList list, SPView view)
            {
                url = Utility.Url.GetListFormUrl(web, list, PAGETYPE.PAGE_EDITFORM, UseCurrrentSite);
            });
            return url;
        }

        /// <summary>
        /// Only set for a list in another site collection; for the current site, GetCalendarItem
        /// gives each item its own DisplayFormUrl.
        /// </summary>
        public override string GetDisplayItemFormUrl()
        {
            string url = "";
            OpenWebListView(delegate(SPWeb web, SPList list, SPView view)
            {
                if (!UseCurrrentSite)
                {
                    url = Utility.Url.GetListFormUrl(web, list, PAGETYPE.PAGE_DISPLAYFORM, false);
                }
            });
            return url;
        }

        #region Backend permissions
        /// <summary>
        /// Inline adding needs the current site, add permission, and writable DateTime start/end
        /// fields plus a Text or Note title field, because the inline form writes exactly these
        /// three values.
        /// </summary>
        public override bool AllowAddItemsInline
        {
            get
            {
                bool fAllow = false;
                OpenWebListView(delegate(SPWeb web, SPList list, SPView view)
                {
                    if (UseCurrrentSite)
                    {
                        fAllow = list.DoesUserHavePermissions(SPBasePermissions.AddListItems)
                            && GetIsStartEndDateFieldsEditable()
                            && GetIsTitleFieldEditable();
                    }
                });
                return fAllow;
            }
        }

        /// <summary>
        /// Unlike inline adding, adding through the list form only needs the add permission.
        /// </summary>
        public override bool AllowAddItemsViaForm
        {
            get
            {
                bool fAllow = false;
                OpenWebListView(delegate(SPWeb web, SPList list, SPView view)
                {
                    fAllow = list.DoesUserHavePermissions(SPBasePermissions.AddListItems);
                });
                return fAllow;
            }
        }

        public override bool AllowDelete
        {
            get
            {
                bool fAllow = false;
                OpenWebListView(delegate(SPWeb web, SPList list, SPView view)
                {
                    if (UseCurrrentSite) // can only delete if given web part has list view
                    {
                        fAllow = list.DoesUserHavePermissions(SPBasePermissions.DeleteListItems);
                    }
                });
                return fAllow;
            }
        }

        public override bool AllowEditItems
        {
            get
            {
                bool fAllow = false;
                OpenWebListView(delegate(SPWeb web, SPList list, SPView view)
                {
                    fAllow = list.DoesUserHavePermissions(SPBasePermissions.EditListItems);
                });
                return fAllow;
            }
        }

        /// <summary>
        /// False when no title field resolves; otherwise the title may be cleared only if the field
        /// is not required.
        /// </summary>
        public override bool AllowClearTitle
        {
            get
            {
                SPField field = GetFieldTitle();
                return field != null && !field.Required;
            }
        }

        public override bool AllowItemTitleEditing
        {
            get
            {
                bool allow = UseCurrrentSite && base.AllowItemTitleEditing && GetIsTitleFieldEditable();
                return allow;
            }
        }

        public override bool AllowDragItem
        {
            get
            {
                bool fAllow = UseCurrrentSite && base.AllowDragItem && GetIsStartEndDateFieldsEditable();
                return fAllow;
            }
        }

        public override bool AllowResizeItem
        {
            get
            {
                // Besides writable date fields, the start and end lookups must return different
                // field objects.
                bool fAllow = UseCurrrentSite && base.AllowResizeItem && GetIsStartEndDateFieldsEditable() && GetFieldStartDate() != GetFieldEndDate();
                return fAllow;
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException for calendar items that are not ABCalendarListItem.
        /// </summary>
        public override bool HasPermissionToDeleteItem(ABCalendarItemBase calItem)
        {
            ABCalendarListItem item = (ABCalendarListItem)calItem;
            return item.ListItem.DoesUserHavePermissions(SPBasePermissions.DeleteListItems);
        }

        public override bool HasPermissionToEditItem(ABCalendarItemBase calItem)
        {
            ABCalendarListItem item = (ABCalendarListItem)calItem;
            return item.ListItem.DoesUserHavePermissions(SPBasePermissions.EditListItems);
        }



        #endregion

        /// <summary>
        /// Returns an empty list when the view cannot be resolved. The CAML query narrows the
        /// results to the month of the selected date, and IsItemInDateRange then trims them to the
        /// exact StartDate..EndDate window.
        /// </summary>
        public override List<ABCalendarItemBase> GetItems()
        {
            List<ABCalendarItemBase> calItems = new List<ABCalendarItemBase>();

            OpenWebListView(delegate(SPWeb web, SPList list, SPView view)
            {
                SPQuery query = BuildQuery();

                // load only items of the selected month, then filter once more by the date range
                FilterItemsByDate(query, list);

                SPListItemCollection items = list.GetItems(query);

                DateTime dtMin = this.StartDate;
                // One day is added so items on the last shown day still overlap: with EndDate on
                // the 31st at 00:00, dtMax is the 1st of the next month at 00:00, so an event at
                // 14:00 on the 31st passes.
                DateTime dtMax = EndDate.AddDays(1);

                for (int index = 0; index < items.Count; index++)
                {
                    SPListItem item = items[index];
                    if (IsItemInDateRange(item, dtMin, dtMax))
                    {
                        ABCalendarItemBase calItem = GetCalendarItem(item);
                        calItems.Add(calItem);
                    }
                }
            });

            return calItems;
        }

        /// <summary>
        /// The title, start and end lookups must resolve, since each is dereferenced for its Id;
        /// Update commits the new item.
        /// </summary>
        public override void AddItem(string title, DateTime dtStart, DateTime dtEnd)
        {
            OpenWebListView(delegate(SPWeb web, SPList list, SPView view)
            {
                SPListItem item = list.Items.Add();
                item[GetFieldTitle().Id] = title;
                item[GetFieldStartDate().Id] = dtStart;
                item[GetFieldEndDate().Id] = dtEnd;
                item.Update();
            });
        }

        /// <summary>
        /// Fills the whole day: for any day D at 15:30, start is D 00:00 and end is D 23:59.
        /// </summary>
        public override void AddAllDayItem(string title, DateTime dt)
        {
            DateTime dtStart = dt.Date;
            DateTime dtEnd = dt.Date.AddDays(1).AddMinutes(-1);
            AddItem(title, dtStart, dtEnd);
        }

        /// <summary>
        /// The item is fetched again by ID before deletion. It is recycled only when the recycle
        /// bin is enabled and the list has no external data source; otherwise it is deleted
        /// permanently.
        /// </summary>
        public override void DeleteItem(ABCalendarItemBase calItem)
        {
            SPListItem item = EnsureGetItemForAction((ABCalendarListItem)calItem);
            SPList list = item.ParentList;
            if (Utility.RecycleBinEnabled(list) && !list.HasExternalDataSource)
            {
                item.Recycle();
            }
            else
            {
                item.Delete();
            }
        }

        /// <summary>
        /// Writes into the field GetFieldTitle returns, which may be the built-in Title field.
        /// </summary>
        public override void EditItemTitle(ABCalendarItemBase calItem, string title)
        {
            SPListItem item = EnsureGetItemForAction((ABCalendarListItem)calItem);

            SPField title_field = GetFieldTitle();
            item[title_field.Id] = title;

            item.Update();
        }

        /// <summary>
        /// Both dates are written to a freshly loaded copy of the item and saved in a single
        /// Update.
        /// </summary>
        public override void ResizeItem(ABCalendarItemBase calItem, DateTime dtStartDate, DateTime dtEndDate)
        {
            SPListItem item = EnsureGetItemForAction((ABCalendarListItem)calItem);

            item[GetFieldStartDate().Id] = dtStartDate;
            item[GetFieldEndDate().Id] = dtEndDate;

            item.Update();
        }

        public override void DragItem(ABCalendarItemBase calItem, DateTime dtStartDate, DateTime dtEndDate, bool allDay)
        {
            SPListItem item = EnsureGetItemForAction((ABCalendarListItem)calItem);

            item[GetFieldStartDate().Id] = dtStartDate;
            item[GetFieldEndDate().Id] = dtEndDate;

            item.Update();
        }

        /// <summary>
        /// Returns null when the view is missing and an empty list when no tooltip fields are
        /// configured; configured names with no matching list field are skipped.
        /// </summary>
        public override List<string> GetTooltipsTitles()
        {
            List<string> titles = null;
            OpenWebListView(delegate(SPWeb web, SPList list, SPView view)
            {
                titles = new List<string>();
                List<string> fieldNames = Config.GetTooltipsFieldNames();
                if (fieldNames.Count > 0)
                {
                    for (int index = 0; index < fieldNames.Count; index++)
                    {
                        string fieldInternalName = fieldNames[index];
                        SPField field = Utility.GetFieldByInternalName(list.Fields, fieldInternalName);
                        if (field != null)
                        {
                            titles.Add(field.Title);
                        }
                    }
                }
            });
            return titles;
        }

        /// <summary>
        /// Returns null when the view is missing or no tooltip fields are configured. Values are
        /// keyed by field display title, so two fields sharing a title make Dictionary.Add throw
        /// ArgumentException.
        /// </summary>
        public override Dictionary<string, object> GetTooltipData(ABCalendarItemBase calItem)
        {
            Dictionary<string, object> tooltip = null;
            OpenWebListView(delegate(SPWeb web, SPList list, SPView view)
            {
                List<string> fieldNames = Config.GetTooltipsFieldNames();
                if (fieldNames.Count > 0)
                {
                    tooltip = new Dictionary<string, object>();
                    SPListItem item = ((ABCalendarListItem)calItem).ListItem;
                    for (int index = 0; index < fieldNames.Count; index++)
                    {
                        string fieldInternalName = fieldNames[index];
                        SPField field = Utility.GetFieldByInternalName(list.Fields, fieldInternalName);
                        if (field != null)
                        {
                            string value = Utility.GetItemValueAsHtml(item, field);
                            // Values that render to an empty div or paragraph are treated like
                            // empty strings and left out.
                            bool notEmptyValue = !string.IsNullOrEmpty(value)
                                && !value.Equals("<div></div>", StringComparison.InvariantCultureIgnoreCase) // some controls generate this html (such as HTML/Rich Text fields)
                                && !value.Equals("<p></p>", StringComparison.InvariantCultureIgnoreCase); // some controls generate this html (such as HTML/Rich Text fields)
                            if (notEmptyValue)
                            {
                                tooltip.Add(field.Title, value);
                            }
                        }
                    }
                }
            });
            return tooltip;
        }


        /// <summary>
        /// The opener is closed only if a web was actually opened; cached references are cleared
        /// before the base class is disposed.
        /// </summary>
        public override void Dispose()
        {
            if (_web != null)
            {
                _opener.CloseWeb();
                _web = null;
                _list = null;
                _view = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// The item's own color field wins; if that field is not configured, is missing or yields
        /// no color, the config's default back color is used.
        /// </summary>
        public override string GetBackColorHtml(ABCalendarItemBase calItem)
        {
            string color = "";
            AggregationConfigList config = Config;
            if (!string.IsNullOrEmpty(config.BackColorFieldName))
            {
                SPField field = GetFieldBackColor();
                if (field != null)
                {
                    color = GetItemColorValue(((ABCalendarListItem)calItem).ListItem, field);
                }
            }
            if (string.IsNullOrEmpty(color))
            {
                color = Config.GetBackColorHtml();
            }
            return color;
        }

        public override string GetTextColorHtml(ABCalendarItemBase calItem)
        {
            string color = "";
            AggregationConfigList config = Config;
            if (!string.IsNullOrEmpty(config.TextColorFieldName))
            {
                SPField field = GetFieldTextColor();
                if (field != null)
                {
                    color = GetItemColorValue(((ABCalendarListItem)calItem).ListItem, field);
                }
            }
            if (string.IsNullOrEmpty(color))
            {
                color = Config.GetTextColorHtml();
            }
            return color;
        }

        /// <summary>
        /// The border is derived from the resolved back color; the base implementation is used only
        /// when no back color results at all.
        /// </summary>
        public override string GetBorderColorHtml(ABCalendarItemBase calItem)
        {
            string color = "";
            string backColor = GetBackColorHtml(calItem);
            if (!string.IsNullOrEmpty(backColor))
            {
                color = Config.GetBorderColorHtml(backColor);
            }
            else
            {
                color = base.GetBorderColorHtml(calItem);
            }
            return color;
        }

        /// <summary>
        /// Reloads the item by ID from its parent list, so edits are applied to a current copy
        /// rather than to the one loaded for display.
        /// </summary>
        protected SPListItem GetItem(ABCalendarListItem calItem)
        {
            SPListItem item = calItem.ListItem;
            SPListItem item2 = Utility.GetListItemById(item.ParentList, item.ID);
            return item2;
        }

        /// <summary>
        /// Override point for loading the item before delete, title edit, resize or drag.
        /// </summary>
        protected virtual SPListItem EnsureGetItemForAction(ABCalendarListItem calItem)
        {
            return GetItem(calItem);
        }

        /// <summary>
        /// Interval overlap test: max(range start, item start) &lt;= min(range end, item end).
        /// Example: range from the 1st to the 1st of next month, item from the 28th of the prior
        /// month to the 2nd gives max = the 1st and min = the 2nd, so it is included. If the end is
        /// before the start, the start is moved to the end and the item counts as a single point in
        /// time. DateTime.MaxValue is passed as the conversion fallback.
        /// </summary>
        protected virtual bool IsItemInDateRange(SPListItem item, DateTime dtMin, DateTime dtMax)
        {
            bool detected = false;

            SPField fieldStart = GetFieldStartDate();
            SPField fieldEnd = GetFieldEndDate();
            if ((fieldStart != null) && (fieldEnd != null))
            {
                object objStartDate = item[fieldStart.Id];
                object objEndDate = item[GetFieldEndDate().Id];
                if ((objStartDate != null) && (objEndDate != null))
                {
                    DateTime dStartDate = ConvertUtility.ConvertToDateTime(objStartDate, DateTime.MaxValue);
                    DateTime dEndDate = ConvertUtility.ConvertToDateTime(objEndDate, DateTime.MaxValue);
                    if (dEndDate < dStartDate)
                    {
                        dStartDate = dEndDate;
                    }
                    detected = Math.Max(dtMin.Ticks, dStartDate.Ticks) <= Math.Min(dtMax.Ticks, dEndDate.Ticks);
                }
            }

            return detected;
        }

        /// <summary>
        /// Starts from the view's CAML query, then adds the fields the calendar reads: ID, title,
        /// location, tooltip, dates, color fields and PermMask for per-item permission checks.
        /// </summary>
        protected virtual SPQuery BuildQuery()
        {
            SPQuery query = new SPQuery();
            // int.MaxValue as the row limit keeps the query from capping results at a page size.
            query.RowLimit = (uint)int.MaxValue;
            OpenWebListView(delegate(SPWeb web, SPList list, SPView view)
            {
                query.Query = view.Query;
            });
            SPField fieldLocation = GetFieldLocation();
            SPField fieldTooltip = GetFieldTooltip();
            query.ViewFields += (QueryBuilder.BuildViewFieldsPart(new string[] { "ID", GetFieldTitle().InternalName,
                fieldLocation == null ? null : fieldLocation.InternalName,
                fieldTooltip == null ? null : fieldTooltip.InternalName,
                Config.StartDateFieldName, Config.EndDateFieldName,
                this.Config.BackColorFieldName, this.Config.TextColorFieldName, // Colors
                "PermMask" // Permissions
            }));
            // In extended tooltip mode the tooltip fields are loaded with the items so
            // GetTooltipData can read them from the item.
            if (Config.GetTooltipMode() == CalendarTooltipMode.Extended)
            {
                List<string> tooltipFields = Config.GetTooltipsFieldNames();
                if (tooltipFields != null && tooltipFields.Count > 0)
                {
                    query.ViewFields += QueryBuilder.BuildViewFieldsPart(tooltipFields.ToArray());
                }
            }

            // Produces Type="CALENDAR" Scope="Recursive", so items inside folders are returned and
            // the query is treated as a calendar query.
            string viewAttributes = @"Type=""CALENDAR""";
            SPViewScope viewScope = SPViewScope.Recursive;
            if (viewScope != SPViewScope.Default)
            {
                viewAttributes += string.Format(" Scope=\"{0}\"", viewScope);
            }
            query.ViewAttributes = viewAttributes;
            // Recurring events are expanded into single occurrences around CalendarDate; this
            // works together with the DateRangesOverlap clause added in FilterItemsByDate.
            query.ExpandRecurrence = true;
            query.CalendarDate = base.SelectedDate;

            return query;
        }

        /// <summary>
        /// ANDs a DateRangesOverlap clause onto the query, built from the start and end fields
        /// (only if they are real DateTime fields), RecurrenceID if the list has it, and the Month
        /// value element from GetDateRangeCommand.
        /// </summary>
        protected virtual void FilterItemsByDate(SPQuery query, SPList list)
        {
            SPField fieldStart = GetFieldStartDate();
            SPField fieldEnd = GetFieldEndDate();

            string viewFields =
                QueryBuilder.BuildViewFieldsPart(
                    new string[] 
                    {
                        fieldStart is SPFieldDateTime ? fieldStart.InternalName : "", 
                        fieldEnd is SPFieldDateTime ? fieldEnd.InternalName : "" 
                        // skip calculated and other not to break primary query
                    });

            SPField fieldRecurrenceId = Utility.GetFieldByInternalName(list.Fields, "RecurrenceID");
            if (fieldRecurrenceId != null)
            {
                viewFields += @"<FieldRef Name='RecurrenceID' />";
            }

            // No overlap clause is added when no field reference was produced.
            if (!string.IsNullOrEmpty(viewFields))
            {
                QueryBuilder.AppendQueryOperandToQuery(query,
                    string.Format("<DateRangesOverlap>\r\n    {0}\r\n    <Value Type='DateTime'>\r\n        <{1}/>\r\n    </Value>\r\n</DateRangesOverlap>", viewFields, GetDateRangeCommand())
                    , QueryBuilder.ArithmeticOperator.And);
            }
        }

        /// <summary>
        /// Maps one list item to a calendar item. Start and end are set only when their values
        /// parse. The item counts as all-day only when both date fields use the date-only format.
        /// </summary>
        protected virtual ABCalendarItemBase GetCalendarItem(SPListItem item)
        {
            ABCalendarItemBase calItem = new ABCalendarListItem(this, item);

            SPField field = null;
            SPField fieldStartDate = GetFieldStartDate();
            SPField fieldEndDate = GetFieldEndDate();
            object objStartDate = item[fieldStartDate.Id];
            DateTime dtStart;
            if (ConvertUtility.TryDateTimeParse(objStartDate, out dtStart))
            {
                calItem.StartDate = dtStart;
            }
            object objEndDate = item[fieldEndDate.Id];
            DateTime dtEnd;
            if (ConvertUtility.TryDateTimeParse(objEndDate, out dtEnd))
            {
                calItem.EndDate = dtEnd;
            }
            calItem.IsAllDayEvent = HasFieldDateOnlyFormat(fieldStartDate) && HasFieldDateOnlyFormat(fieldEndDate);

            field = GetFieldTitle();
            string title;
            if (field != null)
            {
                title = Utility.GetItemValueAsText(item, field);
                calItem.SetTitle(title);
            }

            field = GetFieldLocation();
            if (field != null)
            {
                calItem.Location = Utility.GetItemValueAsText(item, field);
            }

            calItem.ItemID = ConvertUtility.ConvertIntegerToString(item.ID);

            // The display form URL is server-relative, so it is only set when the list is in the
            // current site collection.
            if (UseCurrrentSite)
            {
                SPForm frmDisplay = item.ParentList.Forms[PAGETYPE.PAGE_DISPLAYFORM];
                if (frmDisplay != null)
                {
                    calItem.DisplayFormUrl = frmDisplay.ServerRelativeUrl;
                }
            }

            field = GetFieldTooltip();
            if (field != null)
            {
                calItem.Description = Utility.GetItemValueAsText(item, field);
            }

            return calItem;
        }

        #region Helper Methods

        /// <summary>
        /// If the user may not view the source, nothing runs and callers keep their default
        /// results.
        /// </summary>
        internal void OpenWebListView(OpenAggregationHandler code)
        {
            SPSecurity.CodeToRunElevated codeElevated = null;
            if (DoesCurrentUserHavePermssionToViewSource())
            {
                if (codeElevated == null)
                {
                    codeElevated = delegate()
                    {
                        TryCatch.RunWithoutException(delegate()
                        {
                            EnsureView();
                        });
                    };
                }
                // EnsureView runs inside TryCatch.RunWithoutException, passed to
                // SecurityUtility.RunWithoutAccessDenied.
                SecurityUtility.RunWithoutAccessDenied(codeElevated);
                // A missing web, list or view leaves _view null, so the callback is skipped.
                if (_view != null)
                {
                    code(_web, _list, _view);
                }
            }
        }

        /// <summary>
        /// If the configured title field cannot be found or does not match the config, the built-in
        /// Title field is used instead; after falling back, the lookup repeats on each call because
        /// the names differ.
        /// </summary>
        protected SPField GetFieldTitle()
        {
            if (_fieldTitle == null)
            {
                _fieldTitle = GetFieldByInternalName(Config.TitleFieldName);
            }
            // opening of external connection can sometimes fail due permission issue in such case we fall back to built-in Title field
            if (_fieldTitle == null || !_fieldTitle.InternalName.Equals(Config.TitleFieldName, StringComparison.InvariantCulture))
            {
                _fieldTitle = GetFieldByInternalName("Title");
            }
            return _fieldTitle;
        }

        /// <summary>
        /// A null result is not cached as such, so a missing field is looked up again on every
        /// call.
        /// </summary>
        protected SPField GetFieldLocation()
        {
            if ((_fieldLocation == null) || !_fieldLocation.InternalName.Equals(Config.LocationFieldName, StringComparison.InvariantCulture))
            {
                _fieldLocation = GetFieldByInternalName(Config.LocationFieldName);
            }
            return _fieldLocation;
        }

        protected SPField GetFieldStartDate()
        {
            if ((_fieldStartDate == null) || !_fieldStartDate.InternalName.Equals(Config.StartDateFieldName, StringComparison.InvariantCulture))
            {
                _fieldStartDate = GetFieldByInternalName(Config.StartDateFieldName);
            }
            return _fieldStartDate;
        }

        protected SPField GetFieldEndDate()
        {
            if ((_fieldEndDate == null) || !_fieldEndDate.InternalName.Equals(Config.EndDateFieldName, StringComparison.InvariantCulture))
            {
                _fieldEndDate = GetFieldByInternalName(Config.EndDateFieldName);
            }
            return _fieldEndDate;
        }

        protected SPField GetFieldTooltip()
        {
            if ((_fieldTooltip == null) || !_fieldTooltip.InternalName.Equals(Config.TooltipFieldName, StringComparison.InvariantCulture))
            {
                _fieldTooltip = GetFieldByInternalName(Config.TooltipFieldName);
            }
            return _fieldTooltip;
        }

        /// <summary>
        /// Clears the cache when no color field is configured; otherwise looks the field up again
        /// when the config name changes.
        /// </summary>
        protected SPField GetFieldBackColor()
        {
            if (string.IsNullOrEmpty(Config.BackColorFieldName))
            {
                _fieldBackColor = null;
            }
            else if ((_fieldBackColor == null) || !_fieldBackColor.InternalName.Equals(Config.BackColorFieldName, StringComparison.InvariantCulture))
            {
                _fieldBackColor = GetFieldByInternalName(Config.BackColorFieldName);
            }
            return _fieldBackColor;
        }

        protected SPField GetFieldTextColor()
        {
            if (string.IsNullOrEmpty(Config.TextColorFieldName))
            {
                _fieldTextColor = null;
            }
            else if ((_fieldTextColor == null) || !_fieldTextColor.InternalName.Equals(Config.TextColorFieldName, StringComparison.InvariantCulture))
            {
                _fieldTextColor = GetFieldByInternalName(Config.TextColorFieldName);
            }
            return _fieldTextColor;
        }

        /// <summary>
        /// Computed once and cached in _useCurrrentSite; the first read opens the web through
        /// EnsureWeb.
        /// </summary>
        internal bool UseCurrrentSite
        {
            get
            {
                if (_useCurrrentSite == null)
                {
                    EnsureWeb();
                    _useCurrrentSite = this.GetIsUseCurrentSite(_web);
                }
                return _useCurrrentSite.Value;
            }
        }
        System.Nullable<bool> _useCurrrentSite;
        /// <summary>
        /// True when no WebURL is configured or the web or its site is unavailable; otherwise
        /// compares the source site collection ID with SPContext.Current.Site.
        /// </summary>
        internal bool GetIsUseCurrentSite(SPWeb web)
        {
            bool fUseCurrentSite = true;
            if (!string.IsNullOrEmpty(Config.WebURL) && web != null && web.Site != null) // WebURL can be null in case we were try to get access to web and got no access
            {
                fUseCurrentSite = SPContext.Current.Site.ID.Equals(web.Site.ID);
            }
            return fUseCurrentSite;
        }

        /// <summary>
        /// The opener is built and validated only on the first call, so a source that fails
        /// validation leaves _web null for the rest of this instance's life.
        /// </summary>
        private void EnsureWeb()
        {
            Config.GetWebGuid();
            if (_opener == null)
            {
                _opener = new CalendarSourceListOpener(Config);
                _opener.Validate();
                if (_opener.IsValid)
                {
                    _web = _opener.OpenWeb();
                }
            }
        }

        /// <summary>
        /// Reuses the cached list unless the configured list ID has changed; an empty GUID leaves
        /// _list null.
        /// </summary>
        private void EnsureList()
        {
            EnsureWeb();
            if (_web == null)
            {
                _list = null;
                return;
            }

            Guid listId = Config.GetListGuid();
            if (_list != null)
            {
                Guid oldListId = _list.ID;
                if (!oldListId.Equals(listId))
                {
                    _list = null;
                }
            }
            if (_list == null)
            {
                Guid emptyGuid = Guid.Empty;
                if (!emptyGuid.Equals(listId))
                {
                    _list = Utility.GetListById(_web.Lists, listId);
                }
            }
        }

        /// <summary>
        /// Same caching rule as EnsureList, applied to the view ID inside the resolved list.
        /// </summary>
        private void EnsureView()
        {
            EnsureList();
            if (_list == null)
            {
                _view = null;
                return;
            }

            Guid viewId = Config.GetViewGuid();
            if (_view != null)
            {
                Guid oldViewId = _view.ID;
                if (!oldViewId.Equals(viewId))
                {
                    _view = null;
                }
            }
            if (_view == null)
            {
                Guid emptyGuid = Guid.Empty;
                if (!emptyGuid.Equals(viewId))
                {
                    _view = Utility.GetViewById(_list.Views, viewId);
                }
            }
        }

        /// <summary>
        /// Name of the CAML value element placed inside DateRangesOverlap; "Month" limits results
        /// to the month around the query's CalendarDate.
        /// </summary>
        protected string GetDateRangeCommand()
        {
            string command = "Month";
            return command;
        }

        /// <summary>
        /// Editable only when the title field is writable and is plain text or multi-line text.
        /// </summary>
        protected internal bool GetIsTitleFieldEditable()
        {
            SPField fieldTitle = GetFieldTitle();
            bool fEditable = !fieldTitle.ReadOnlyField && (fieldTitle.Type == SPFieldType.Text || fieldTitle.Type == SPFieldType.Note);
            return fEditable;
        }

        /// <summary>
        /// Requires both date fields to exist, be writable, and be of type DateTime, which excludes
        /// calculated fields.
        /// </summary>
        protected internal bool GetIsStartEndDateFieldsEditable()
        {
            bool fIsEditable = false;
            SPField fieldStart = GetFieldStartDate();
            SPField fieldEnd = GetFieldEndDate();
            if (fieldStart != null && fieldEnd != null)
            {
                fIsEditable = !fieldStart.ReadOnlyField && !fieldEnd.ReadOnlyField
                    && fieldStart.Type == SPFieldType.DateTime && fieldEnd.Type == SPFieldType.DateTime;
            }
            return fIsEditable;
        }

        /// <summary>
        /// Looks the field up in the resolved list; returns null when the view is missing or the
        /// user lacks view permission.
        /// </summary>
        protected SPField GetFieldByInternalName(string name)
        {
            SPField field = null;
            OpenWebListView(delegate(SPWeb web, SPList list, SPView view)
            {
                field = Utility.GetFieldByInternalName(list.Fields, name);
            });
            return field;
        }

        /// <summary>
        /// With CategorySettings ("value|hex" pairs separated by ';'), the item's string value
        /// picks the matching hex color: for "High|FF0000;Low|00FF00" and value "Low", the result
        /// is "#00FF00". FillInColor is the fallback when nothing matches. Without either property,
        /// the field's text value is used as the color itself.
        /// </summary>
        string GetItemColorValue(SPListItem item, SPField field)
        {
            string color = "";
            string cs = field.GetCustomProperty("CategorySettings") as string;
            string fillInColor = field.GetCustomProperty("FillInColor") as string;
            if (!string.IsNullOrEmpty(fillInColor) || !string.IsNullOrEmpty(cs))
            {
                // fixed colors
                object value = item[field.Id];
                if (value != null && value is string)
                {
                    if (!string.IsNullOrEmpty(cs)) // category colors
                    {
                        string itemValue = (string)value;
                        if (!string.IsNullOrEmpty(itemValue))
                        {
                            string[] strs = cs.Split(new char[] { ';' });
                            foreach (string keyValue in strs)
                            {
                                // Pairs that do not split into exactly two parts, or that have an
                                // empty color, are skipped; the first match with a color ends the
                                // scan.
                                string[] s = keyValue.Split(new char[] { '|' });
                                if (s.Length == 2)
                                {
                                    string k = s[0];
                                    if (itemValue.Equals(k))
                                    {
                                        string v = s[1];
                                        if (!string.IsNullOrEmpty(v))
                                        {
                                            color = "#" + v;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                if (string.IsNullOrEmpty(color) && !string.IsNullOrEmpty(fillInColor))
                {
                    color = "#" + fillInColor;
                }
            }
            else
            {
                // variable colors
                color = Utility.GetItemValueAsText(item, field);
            }
            return color;
        }

        /// <summary>
        /// Date-only format counts for DateTime fields and for calculated fields with a date-only
        /// date format.
        /// </summary>
        private bool HasFieldDateOnlyFormat(SPField field)
        {
            bool output = (field is SPFieldDateTime && ((SPFieldDateTime)field).DisplayFormat == SPDateTimeFieldFormatType.DateOnly)
                || (field is SPFieldCalculated && ((SPFieldCalculated)field).DateFormat == SPDateTimeFieldFormatType.DateOnly);
            return output;
        }

        #endregion

    }
}
