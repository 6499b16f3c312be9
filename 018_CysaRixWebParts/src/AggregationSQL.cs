/*
 * Turns rows of one SQL Server table into read-only calendar items. GetItems builds a date-window
 * SELECT from the configured table and column names and has CalendarSourceSQLOpener run it. It
 * then maps each DataRow to an ABCalendarSQLItem, with start and end shifted from UTC to the
 * site's time zone. The color and tooltip overrides read values back from that stored row, so they
 * accept only ABCalendarSQLItem instances. Every edit, add and delete permission is false, and
 * back/forward navigation is reported as disabled.
 */
using System;
using System.Collections.Generic;
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint;
using System.Data;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;

namespace CysaRix.WebParts
{
    [CLSCompliant(false)]
    public class AggregationSQL : AggregationBase
    {
        /// <summary>
        /// The config is handed to the base class, which keeps it; the Config property below reads
        /// it back with its SQL type.
        /// </summary>
        public AggregationSQL(SPCalendarViewType viewType, AggregationConfigSQL config) : base(config, viewType)
        {
        }



        #region Properties
        /// <summary>
        /// Gets the config as SQL config.
        /// </summary>
        /// <value>The config.</value>
        public AggregationConfigSQL Config
        {
            // Hides the base Config with the SQL type. Since the constructor only accepts
            // AggregationConfigSQL, the cast returns that same instance.
            get { return base.Config as AggregationConfigSQL; }
        }
        #endregion Properties 

        #region Public Members
        public override List<ABCalendarItemBase> GetItems()
        {
            List<ABCalendarItemBase> items = new List<ABCalendarItemBase>();

            SPWeb web = SPContext.Current.Web;


            // Selects rows whose event overlaps the view window: the start column must be on or
            // before the upper bound and the end column after the lower bound. Both bounds are
            // local midnights converted to UTC and written in the sortable "s" pattern. When
            // StartDate and EndDate fall on the same day, the bounds are that day's midnight and
            // the next day's midnight. An event ending exactly at the lower midnight is left out
            // by the strict '>'.
            string selectCommand = string.Format("SELECT * FROM [{0}] WHERE [{1}] <= '{4}' AND [{2}] > '{3}'",
                                EscapeIdentifier(Config.DataTable),
                                EscapeIdentifier(Config.StartDateFieldName),
                                EscapeIdentifier(Config.EndDateFieldName),
                                this.LocalTimeToUTC(StartDate.Date).ToString("s"),
                                this.LocalTimeToUTC(EndDate.Date.AddDays(1.0)).ToString("s"));

            // The opener builds its own connection from the config. If the query fails, its
            // GetItems returns null and sets IsValid to false, which is why IsValid is checked
            // before the rows are touched.
            CalendarSourceSQLOpener opener = new CalendarSourceSQLOpener(Config);
            DataRowCollection rows = opener.GetItems(selectCommand);

            if (opener.IsValid)
            {
                for (int index = 0; index < rows.Count; index ++)
                {
                    DataRow row = rows[index];

                    ABCalendarSQLItem abitem = new ABCalendarSQLItem(this, row);

                    // Null, DBNull and non-date cells give null here, and the item's date is then
                    // left as it was.
                    DateTime? startDateTime = GetDateTimeValue(row, Config.StartDateFieldName);

                    if (startDateTime != null)
                    {
                        abitem.StartDate = this.UTCToLocalTime(startDateTime.Value);
                    }

                    DateTime? endDateTime = GetDateTimeValue(row, Config.EndDateFieldName);

                    if (endDateTime != null)
                    {
                        abitem.EndDate = this.UTCToLocalTime(endDateTime.Value);
                    }

                    // All-day is decided on the stored UTC values, before any time-zone shift.
                    // Both must have hour and minute zero: 00:00 to 00:00 qualifies, while 00:00
                    // to 09:30 does not.
                    if (startDateTime != null && IsDateOnly(startDateTime.Value) && endDateTime != null && IsDateOnly(endDateTime.Value))
                    {
                        abitem.IsAllDayEvent = true;
                    }

                    // SetTitle also stores the text as OriginalTitle. An empty column name yields
                    // empty text rather than an error.
                    abitem.SetTitle(this.GetDataColumnValueAsText(row, Config.TitleFieldName));
                    abitem.Location = this.GetDataColumnValueAsText(row, Config.LocationFieldName);

                    if (!string.IsNullOrEmpty(Config.TooltipFieldName))
                    {
                        abitem.Description = this.GetDataColumnValueAsText(row, Config.TooltipFieldName);
                    }
                    // The row's position in the result becomes the item ID. DataSourceEquals
                    // compares ItemID and the aggregation ID, so it matches items by position
                    // within the same query result.
                    abitem.ItemID = index.ToString();

                    items.Add(abitem);
                }
            }
            return items;
        }

        public override bool HasPermissionToEditItem(ABCalendarItemBase item)
        {
            return false;
        }


        public override bool HasPermissionToDeleteItem(ABCalendarItemBase item)
        {
            return false;
        }

        public override bool ReadOnly
        {
            get
            {
                return true;
            }
        }

        public override bool AllowEditItems
        {
            get
            {
                return false;
            }
        }

        public override bool AllowAddItemsInline
        {
            get
            {
                return false;
            }
        }

        public override bool AllowAddItemsViaForm
        {
            get
            {
                // we don't have create new item page for SQL data source
                return false;
            }
        }

        public override bool AllowDelete
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region Override AggregationBase

        /// <summary>
        /// Gets the tooltip data.
        /// </summary>
        /// <param name="calItem">The cal item.</param>
        /// <returns></returns>
        public override Dictionary<string, object> GetTooltipData(ABCalendarItemBase calItem)
        {
            Dictionary<string, object> values = null;

            // Returns null when no tooltip fields are configured; otherwise returns a map from
            // field name to the row's text.
            List<string> fieldNames = Config.GetTooltipsFieldNames();

            if (0 < fieldNames.Count)
            {
                values = new Dictionary<string, object>();

                // Any item type other than ABCalendarSQLItem makes this cast throw
                // InvalidCastException.
                DataRow row = ((ABCalendarSQLItem)calItem).Row;

                for (int index = 0; index < fieldNames.Count; index++)
                {
                    string fName = fieldNames[index];

                    string fVal = this.GetDataColumnValueAsText(row, fName);

                    // Empty names and empty values are skipped. A name repeated in the list makes
                    // Dictionary.Add throw.
                    if (!string.IsNullOrEmpty(fName) && !string.IsNullOrEmpty(fVal))
                    {
                        values.Add(fName, fVal);
                    }
                }
            }
            return values;
        }

        public override List<string> GetTooltipsTitles()
        {
            // Returns the same list whose names become the keys in GetTooltipData.
            List<string> fieldNames = this.Config.GetTooltipsFieldNames();

            return fieldNames;
        }

        /// <summary>
        /// Gets the back color of the item (web color)
        /// </summary>
        /// <returns></returns>
        public override string GetBackColorHtml(ABCalendarItemBase calItem)
        {
            string backColor = "";

            ABCalendarSQLItem itemData = ((ABCalendarSQLItem)calItem);
            // A per-row color column, when configured, wins over the fixed config color. An empty
            // cell falls back to the config color.
            if (!string.IsNullOrEmpty(Config.BackColorFieldName))
            {
                backColor = GetDataColumnValueAsText(itemData.Row, Config.BackColorFieldName);
            }

            if (string.IsNullOrEmpty(backColor))
            {
                backColor = Config.GetBackColorHtml();
            }
            return backColor;
        }

        /// <summary>
        /// Gets the text color of the item (web color)
        /// </summary>
        /// <param name="calItem"></param>
        /// <returns></returns>
        public override string GetTextColorHtml(ABCalendarItemBase calItem)
        {
            string textColor = "";

            ABCalendarSQLItem itemData = ((ABCalendarSQLItem)calItem);
            // Same order as the back color: the row's own column first, then the config color when
            // that is empty.
            if (!string.IsNullOrEmpty(Config.TextColorFieldName))
            {
                textColor = GetDataColumnValueAsText(itemData.Row, Config.TextColorFieldName);
            }

            if (string.IsNullOrEmpty(textColor))
            {
                textColor = Config.GetTextColorHtml();
            }
            return textColor;
        }

        /// <summary>
        /// Gets the border color of the item (web color)
        /// </summary>
        /// <param name="calItem"></param>
        /// <returns></returns>
        public override string GetBorderColorHtml(ABCalendarItemBase calItem)
        { 
            string borderColor = "";

            // The border follows the resolved back color, whether it comes from the row or the
            // config. The base version, which asks the config without a color, is used only when
            // no back color exists at all.
            string backColor = GetBackColorHtml(calItem);

            if (!string.IsNullOrEmpty(backColor))
            {
                borderColor = Config.GetBorderColorHtml(backColor);
            }
            else
            {
                borderColor = base.GetBorderColorHtml(calItem);
            }
            return borderColor;
        }

        /// <summary>
        /// Gets a value indicating whether [navigation disabled].
        /// </summary>
        /// <value><c>true</c> if [navigation disabled]; otherwise, <c>false</c>.</value>
        public override bool GetNavigationDisabled()
        {
            // we want to disable back forward navigation 
            // navigation for SQL aggregation does not work because no navigation links provided
            return true;
        }
        #endregion

        #region Utility Methods

        /// <summary>
        /// Escapes a name for use inside square brackets in a SQL statement.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        private static string EscapeIdentifier(string name)
        {
            // Doubling ']' keeps the whole name inside the brackets: "a]b" is written as [a]]b]. A
            // null name stays null, which string.Format writes as nothing, giving [].
            return name == null ? null : name.Replace("]", "]]");
        }

        /// <summary>
        /// Gets the date time value.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <returns></returns>
        private DateTime? GetDateTimeValue(DataRow row, string columnName)
        {
            DateTime? dt = null;

            if (!string.IsNullOrEmpty(columnName))
            {
                // DataRow's indexer throws ArgumentException if the table has no column of this
                // name.
                object val = row[columnName];

                dt = GetDateTimeValue(val);
            }
            return dt;
        }

        /// <summary>
        /// Gets the date time value.
        /// </summary>
        /// <param name="val">The val.</param>
        /// <returns></returns>
        private DateTime? GetDateTimeValue(object val)
        {
            DateTime? dt = null;

            if (val != null)
            {
                // A plain DateTime is taken as is and a DateTimeOffset is turned into its UTC
                // DateTime. Anything else, including DBNull, gives null.
                if (val is DateTime)
                {
                    dt = (DateTime)val;
                }
                else if (val is DateTime?)
                {
                    dt = (DateTime?)val;
                }
                else if (val is DateTimeOffset)
                {
                    dt = ((DateTimeOffset)val).UtcDateTime;
                }
            }
            return dt;
        }

        private bool IsDateOnly(DateTime dt)
        {
            // Seconds are not checked, so 00:00:30 still counts as date only.
            bool dateOnly = (dt.Hour ==0 && dt.Minute ==0);

            return dateOnly;
        }


        private DateTime UTCToLocalTime(DateTime dt)
        {
            // Both conversions use the time zone of the current regional settings. The UTC bounds
            // in the query and the local times on the items therefore match.
            SPRegionalSettings settings = CultureUtility.GetCurrentRegionalSettings();

            DateTime initialVal = settings.TimeZone.UTCToLocalTime(dt);

            return initialVal;
        }

        private DateTime LocalTimeToUTC(DateTime dt)
        {
            SPRegionalSettings settings = CultureUtility.GetCurrentRegionalSettings();

            DateTime initialVal = settings.TimeZone.LocalTimeToUTC(dt);

            return initialVal;
        }

        /// <summary>
        /// Gets the data column value as text.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <returns></returns>
        private string GetDataColumnValueAsText(DataRow row, string columnName)
        {
            string val = "";

            if (!string.IsNullOrEmpty(columnName))
            {
                // DBNull.ToString gives an empty string, so null cells read as empty text.
                object initialVal = row[columnName];

                if (initialVal != null)
                {
                    DateTime? dt = this.GetDateTimeValue(initialVal);

                    if (dt != null)
                    {
                        SPRegionalSettings settings = CultureUtility.GetCurrentRegionalSettings();

                        // Formatted for the current web, as date only when hour and minute are
                        // zero. The value is formatted as stored, with no UTC-to-local shift.
                        val = SPUtility.FormatDate(SPContext.Current.Web, (DateTime)dt, IsDateOnly((DateTime)dt) ? SPDateFormat.DateOnly : SPDateFormat.DateTime);

                    }
                    else
                    {
                        val = initialVal.ToString();
                    }
                }
            }
            return val;
        }
        #endregion

    }
}
