/*
 * Adapts the aggregated list source to calendar lists that have recurring events. BuildQuery adds
 * the recurrence and all-day columns to the view fields. GetCalendarItem reads those columns to
 * mark each item as all-day, recurring or an exception, and builds an ID that names the series and
 * the occurrence. Delete, resize and drag all go through EnsureGetItemForAction: for a plain
 * occurrence of a series, it builds a new exception item copied from the series item instead of
 * returning the series item. SetStartEndDate and SetAllDayValue then write the dates and the
 * all-day flag on the returned item, and the caller saves it with Update.
 */
using System;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using CysaRix.SharePoint.Common;
using CysaRix.WebParts.Resources.RunTime;

namespace CysaRix.WebParts
{
    [CLSCompliant( false )]
    public class AggregationCalendarList : AggregationList
    {
        public AggregationCalendarList( AggregationConfigCalendarList config,
                                        SPCalendarViewType viewType )
            : base( config, viewType )
        {
        }

        /// <summary>
        /// These field IDs read and write the recurrence and all-day columns directly by GUID;
        /// other members of this class look up fields such as fAllDayEvent by internal name
        /// instead.
        /// </summary>
        static readonly Guid _quidField_EventType           = new Guid( "5d1d4e76-091a-4e03-ae83-6a59847731c0" );
        static readonly Guid _quidField_MasterSeriesItemID  = new Guid( "9b2bed84-7769-40e3-9b1d-7954a4053834" );
        static readonly Guid _quidField_RecurrenceID        = new Guid( "dfcc8fff-7c4c-45d6-94ed-14ce0719efef" );
        static readonly Guid _quidField_RecurrenceData      = new Guid( "d12572d0-0a1e-4438-89b5-4d0430be7603" );
        static readonly Guid _quidField_fRecurrence         = new Guid( "f2e63656-135e-4f1c-8fc2-ccbe74071901" );
        static readonly Guid _quidField_fAllDayEvent        = new Guid( "7d95d1f4-f5fd-4a70-90cd-b35abc9b5bc8" );

        //
        //  1. SPView.ViewFields are not including "fAllDayEvent", so that event are all Not All Day event - on querying SPList
        //  2. Regular Calendar also add this ViewFields - BUT it needs this ViewFields to render Yellow color for all day event
        //
        protected override SPQuery BuildQuery()
        {
            SPQuery query = base.BuildQuery();

            // GetCalendarItem and the action methods read these columns from the query results, so
            // each FieldRef is appended to the view fields the base query already has.
            query.ViewFields += "\r\n<FieldRef Name='fAllDayEvent'/>" +
                                "\r\n<FieldRef Name='fRecurrence'/>" +
                                "\r\n<FieldRef Name='EventType' />" +
                                "\r\n<FieldRef Name='UID' />" +
                                "\r\n<FieldRef Name='RecurrenceID'/>" +
                                "\r\n<FieldRef Name='EventCanceled'/>" +
                                "\r\n<FieldRef Name='Duration'/>" +
                                "\r\n<FieldRef Name='RecurrenceData'/>" +
                                "\r\n<FieldRef Name='MasterSeriesItemID'/>";

            return query;
        }

        protected override ABCalendarItemBase GetCalendarItem(SPListItem item)
        {
            ABCalendarItemBase calItem = base.GetCalendarItem( item );

            object obj;
            
            // A null value counts as false; any other value is unboxed as bool.
            obj = item[ _quidField_fAllDayEvent ];
            calItem.IsAllDayEvent = ( obj != null )
                ? (bool)obj
                : false;

            obj = item[ _quidField_fRecurrence ];
            calItem.IsRecurrence = ( obj != null )
                ? (bool)obj
                : false;

            // Non-recurring items keep this plain list item ID as their ItemID.
            string itemId = ConvertUtility.ConvertIntegerToString( item.ID );

            if ( calItem.IsRecurrence )
            {
				// An EventType of "4" marks an exception; CreateExceptionToRecurrenceItem writes
				// the same value on the exceptions it creates.
				object val = item[ _quidField_EventType ];
				calItem.IsRecurrenceException = ( val != null )
					? val.ToString() == "4"
					: false;

				// by definition, recurrence exceptions have  overwritten values so -
				//		PROBLEM: if exception & master item are in different weeks 
				//				 (e.g. having different UIDs), we show exception event (dragging is ok)
				//				 but events are not connected (no recurrence controls to navigate)
				//		SOLUTION: would be to treat only master item as recurrence
				if ( calItem.IsRecurrenceException )
				{
					// From here on an exception is treated as a single event, so
					// EnsureGetItemForAction returns it directly instead of creating another
					// exception; for item 12 its ID becomes "12.1." followed by the
					// MasterSeriesItemID value.
					calItem.IsRecurrence = false;
				}

                // aggregation need the item id to represent recurrence ( [MasterSeriesItemID].[instance counter].[Date occurance] )
                if ( calItem.IsRecurrenceException )
                    itemId = string.Format( "{0}.{1}.{2}", itemId, "1", item[ _quidField_MasterSeriesItemID ] );
                else
                {
                    // For an occurrence of item 12 that starts at 09:00 local time, the ID becomes
                    // "12.0." followed by the ISO 8601 form of that start converted to UTC;
                    // all-day starts are used without conversion.
                    DateTime itemDate = calItem.StartDate;
                    if ( ! calItem.IsAllDayEvent )
                    {
                        // The conversion uses the time zone from the current regional settings.
                        SPRegionalSettings rs = CultureUtility.GetCurrentRegionalSettings();
                        itemDate = rs.TimeZone.LocalTimeToUTC( itemDate );
                    }

                    itemId = string.Format( "{0}.0.{1}", itemId, SPUtility.CreateISO8601DateTimeFromSystemDateTime( itemDate ) );
                }
            }

            // ItemID is set for every item, recurring or not, once the all-day and recurrence
            // flags are settled.
            calItem.ItemID = itemId;

            return calItem;
        }

        // 
        // Recurrent events are not deleted, they're updated as deleted exceptions
        // 
        public override void DeleteItem(ABCalendarItemBase calItem)
        {
            // Plain occurrences and existing exceptions both come here; for a plain occurrence
            // EnsureGetItemForAction returns a new exception item, and for an exception it returns
            // that item itself.
            if ( calItem.IsRecurrence || calItem.IsRecurrenceException )
            {
                SPListItem item = EnsureGetItemForAction( (ABCalendarListItem)calItem );
                // The title gets SharePoint's prefix for deleted exceptions, and EventType 3 marks
                // the item as a deleted occurrence instead of removing any list item.
                SetRecurrenceDeleteTitle( item );
                item[ _quidField_EventType ] = 3; // Deleted Occurences
                item.Update();
                int id = item.ID;
                return;
            }

            // Non-recurring items fall through to the base deletion.
            base.DeleteItem( calItem );
        }

        public override void ResizeItem(ABCalendarItemBase calItem, DateTime dtStartDate, DateTime dtEndDate)
        {
            // For a plain occurrence this is a new exception item, so only that occurrence gets
            // the new dates.
            SPListItem item = EnsureGetItemForAction( (ABCalendarListItem)calItem );

            SetStartEndDate( item, dtStartDate, dtEndDate );

            item.Update();
        }

        public override void DragItem(ABCalendarItemBase calItem, DateTime dtStartDate, DateTime dtEndDate, bool allDay)
        {
            ABCalendarListItem listCalItem = (ABCalendarListItem)calItem;

            // The old flag is read from the original list item before the action item is fetched
            // and its all-day flag is changed.
            bool oldAllDay = GetAllDayValue( listCalItem );

            SPListItem item = EnsureGetItemForAction( listCalItem );

            SetAllDayValue( item, allDay );

            // 
            // If an all day event stays an all day event 
            // the starting and ending dates are aligned to whole days
            // 
            if ( oldAllDay && allDay )
            {
                // Example: a drop with start 14:30 and end 16:00 gives start 00:00 of the start's
                // day and end 23:59 of the end's day, the same shape AddAllDayItem uses.
                dtStartDate = dtStartDate.Date;
                dtEndDate = dtEndDate.Date.AddDays( 1 ).AddMinutes( -1 );
            }

            SetStartEndDate( item, dtStartDate, dtEndDate );

            item.Update();
        }

        public override void AddItem(string title, DateTime dtStart, DateTime dtEnd)
        {
            // Timed items are added with the all-day flag set to false.
            AddItem( title, false, dtStart, dtEnd );
        }

        public override void AddAllDayItem(string title, DateTime dt)
        {
            // The item spans the whole day, from 00:00 to 23:59 of dt's date.
            DateTime dtStart = dt.Date;
            DateTime dtEnd = dt.Date.AddDays( 1 ).AddMinutes( -1 );
            AddItem( title, true, dtStart, dtEnd );
        }

        protected override SPListItem EnsureGetItemForAction(ABCalendarListItem calItem)
        {
            // Only plain occurrences of a series become new exceptions; exceptions and
            // non-recurring items are fetched by the base class.
            SPListItem item = calItem.IsRecurrence && ! calItem.IsRecurrenceException
                ? CreateExceptionToRecurrenceItem( calItem.ListItem )
                : base.EnsureGetItemForAction( calItem );

            return item;
        }

        /// <summary>
        /// The item is created, filled and saved inside OpenWebListView's callback, which supplies
        /// the list the item is added to.
        /// </summary>
        private void AddItem(string title, bool allDay, DateTime dtStart, DateTime dtEnd)
        {
            OpenWebListView( delegate(SPWeb web, SPList list, SPView view)
                             {
                                 SPListItem item = list.Items.Add();

                                 SetAllDayValue( item, allDay );

                                 item[ GetFieldTitle().Id ] = title;

                                 SetStartEndDate( item, dtStart, dtEnd );

                                 item.Update();
                             } );
        }

        /// <summary>
        /// Writes the same start and end to the configured start and end fields. When the list's
        /// EventDate and EndDate fields exist, are writable and are not those configured fields, it
        /// writes them too so they stay in step. Nothing is saved here; callers call Update.
        /// </summary>
        private void SetStartEndDate(SPListItem item, DateTime dtStart, DateTime dtEnd)
        {
            SPField fieldStartDate = GetFieldStartDate();
            SPField fieldEndDate = GetFieldEndDate();

            // 
            // Check if list has EventDate field
            // 
            {
                SPField field = GetFieldByInternalName( "EventDate" );
                if ( field != null && ! field.ReadOnlyField )
                    if ( ! field.Id.Equals( fieldStartDate.Id ) )
                        item[ field.Id ] = dtStart;
            }

            // 
            // Check if list has EndDate field
            // 
            {
                SPField field = GetFieldByInternalName( "EndDate" );
                if ( field != null && ! field.ReadOnlyField )
                    if ( ! field.Id.Equals( fieldEndDate.Id ) )
                        item[ field.Id ] = dtEnd;
            }

            // 
            // Assign starting and ending date to list's primary item
            // 
            item[ fieldStartDate.Id ] = dtStart;
            item[ fieldEndDate.Id ] = dtEnd;
        }

        /// <summary>
        /// A missing fAllDayEvent field or a null value gives false.
        /// </summary>
        private bool GetAllDayValue(ABCalendarListItem calIem)
        {
            bool fAll_DayEvent = false;

            SPField field = GetFieldByInternalName( "fAllDayEvent" );
            if ( field != null )
            {
                SPListItem item = calIem.ListItem;

                object objAllDay = item[ field.Id ];
                fAll_DayEvent = objAllDay != null;
                if ( fAll_DayEvent )
                    fAll_DayEvent = (bool)objAllDay;
            }

            return fAll_DayEvent;
        }

        /// <summary>
        /// Lists without an fAllDayEvent field are left unchanged.
        /// </summary>
        private void SetAllDayValue(SPListItem item, bool val)
        {
            SPField field = GetFieldByInternalName( "fAllDayEvent" );
            if ( field != null )
            {
                item[ field.Id ] = val;
            }
        }

        /// <summary>
        /// The ID of the occurrence passed in loads the series item. Its editable, visible,
        /// non-attachment fields, plus UID and owshiddenversion, are copied onto a new unsaved
        /// item. The occurrence's own start and end replace the copied dates, and
        /// MasterSeriesItemID, EventType 4 and a RecurrenceID taken from the occurrence link the
        /// item to the series; the caller saves it.
        /// </summary>
        private SPListItem CreateExceptionToRecurrenceItem(SPListItem exceptionItem)
        {
            SPList list = exceptionItem.ParentList;

            SPListItem masterItem = Utility.GetListItemById( list, exceptionItem.ID );

            SPListItem itemRec = list.Items.Add();

            for ( int i = 0; i < masterItem.Fields.Count; ++i )
            {
                SPField field = masterItem.Fields[ i ];

                if ( field != null )
                {
                    if (( field.Type != SPFieldType.Attachments && ! field.ReadOnlyField && ! field.Hidden ) ||
                        ( field.InternalName == "UID" ||
                          field.InternalName == "owshiddenversion" ))
                    {
                        CopyItemValue( itemRec, masterItem, field );
                    }
                }
            }

            itemRec[ GetFieldStartDate().Id ] = exceptionItem[ GetFieldStartDate().Id ];
            itemRec[ GetFieldEndDate().Id ] = exceptionItem[ GetFieldEndDate().Id ];

            // RecurrenceData is set to a resource text, not to the series rule.
            itemRec[ _quidField_RecurrenceData ] = CysaRix_ProfessionalCalendar.Text_ExceptionEventRecurrence;

            itemRec[ _quidField_MasterSeriesItemID ] = masterItem.ID;
            itemRec[ _quidField_EventType ] = 4; // Recurrent Event Exception
            SetRecurrenceID( itemRec, exceptionItem.RecurrenceID );
            return itemRec;
        }

        /// <summary>
        /// The value moves from the item in the third argument into the item in the first;
        /// CreateExceptionToRecurrenceItem passes the new item first, so the series value is
        /// written onto it.
        /// </summary>
        private void CopyItemValue(SPListItem source, SPListItem target, SPField field)
        {
            TryCatch.RunWithoutException( delegate() { source[ field.Id ] = target[ field.Id ]; } );
        }

        private void SetRecurrenceDeleteTitle(SPListItem item)
        {
            item[ "Title" ] = SPResource.GetString( "TitlePrefixForDeletedException", new object[0] ) +  item[ "Title" ];
        }

        /// <summary>
        /// Takes the text after the last dot (the date part of an ID such as "12.0.&lt;date&gt;"),
        /// or the whole string when there is no dot. It parses that text as ISO 8601 and stores it
        /// converted from UTC to local time, which reverses the conversion in GetCalendarItem.
        /// </summary>
        private void SetRecurrenceID( SPListItem itemRec, string recurrenceID )
        {
            string strDate = recurrenceID.Substring( recurrenceID.LastIndexOf( '.' ) + 1 );
            DateTime dt = SPUtility.CreateDateTimeFromISO8601DateTimeString( strDate );
            SPRegionalSettings rs = CultureUtility.GetCurrentRegionalSettings();
            itemRec[ _quidField_RecurrenceID ] = rs.TimeZone.UTCToLocalTime( dt );
        }
    }
}
