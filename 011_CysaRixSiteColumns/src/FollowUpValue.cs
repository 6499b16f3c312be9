using System;
using System.Globalization;
using CysaRix.SharePoint.Common;
using CysaRix.SiteColumns.Resources.RunTime;
using Microsoft.SharePoint.Utilities;

namespace CysaRix.SiteColumns
{
    /// <summary>
    /// Represents single FollowUp value - i.e. date and whether followup is completed or not
    /// </summary>
    [CLSCompliant(false)]
    public class FollowUpValue
    {
        // workaround for SP2007 DateTime filter bug
        // min valid value is 1753 but filter throws error if filter fot this date is defined
        private static readonly DateTime DateTime_MinValue = new DateTime(1900, 1, 1);

        #region Fields

        private bool _completed;
        private DateTime? _dateTime;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FollowUpValue"/> class.
        /// </summary>
        /// <param name="dateTime">The date time.</param>
        /// <param name="completed">if set to <c>true</c> [completed].</param>
        public FollowUpValue(DateTime? dateTime, bool completed)
        {
            _dateTime = dateTime;

            Completed = completed;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FollowUpValue"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        public FollowUpValue(object value)
        {
            if (value is DateTime?)
            {
                DateTime? dateTime = (DateTime?)value;
                _dateTime = dateTime;
                // Any stored value whose seconds are exactly 1 counts as complete; e.g.
                // 2024-03-05T00:00:01 is a completed 5 March.
                Completed = dateTime != null && dateTime.Value.Second == 1;
                return;
            }

            if (value is string)
            {
                string s = (string)value;
                if (!String.IsNullOrEmpty(s))
                {
                    _dateTime = SPUtility.CreateSystemDateTimeFromXmlDataDateTimeFormat(s);
                    _completed = _dateTime != null && _dateTime.Value.Second == 1;
                }
            }
        }

        internal FollowUpValue(DateTime? dateTime)
            : this((object) dateTime)
        {
        }

        /// <summary>
        /// The chained constructor already parses the string; the body repeats the same parse with
        /// the same result.
        /// </summary>
        internal FollowUpValue(string value)
            : this((object) value)
        {
            if (!String.IsNullOrEmpty(value))
            {
                _dateTime = SPUtility.CreateSystemDateTimeFromXmlDataDateTimeFormat(value);
                _completed = _dateTime != null && _dateTime.Value.Second == 1;
            }
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Exposes "public" date part (without seconds) to users
        /// </summary>
        public DateTime? Date
        {
            get
            {
                // Hides both the seconds flag and the min-date placeholder: 1900-01-01T00:00:01
                // gives a null Date.
                DateTime? result = (IsNullDateTime(_dateTime)) ? (DateTime?)null : _dateTime.Value.Date;

                return result;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether followup is completed.
        /// </summary>
        /// <c>true</c> if completed; otherwise, <c>false</c>.
        public bool Completed
        {
            get { return _completed; }
            set
            {
                if (value != _completed)
                {
                    //set new value
                    _completed = value;

                    // set "technical" date with seconds as a marker
                    if (_completed)
                    {
                        DateTime dateTime = (_dateTime != null) ? _dateTime.Value : DateTime_MinValue;
                        // mark "complete"
                        _dateTime = dateTime.AddSeconds(1 - dateTime.Second);
                    }
                    else
                    {
                        // remove DateTime is value is in "empty"
                        if (IsNullDateTime(_dateTime))
                        {
                            // A placeholder date that only carried the done flag goes back to no
                            // date at all.
                            _dateTime = null;
                        }
                        else
                        {
                            // workaround of incorrect sorting in DataGrid
                            DateTime dateTime = _dateTime.Value;
                            // Seconds are set back to 0 so open and completed items sort only by
                            // their real date and time.
                            _dateTime = dateTime.AddSeconds(-dateTime.Second);
                        }
                    }
                }
            }
        }

        public DatePeriod DatePeriod
        {
            get
            {
                return GetDatePeriod();
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static FollowUpValue GetValue(object value)
        {
            // Existing instances are returned as is, so changes to the result change the caller's
            // object.
            FollowUpValue ret = value as FollowUpValue;
            if (null == ret)
            {
                ret = new FollowUpValue(value);
            }

            return ret;
        }

        /// <summary>
        /// Internal function. Allow code to reconvert the value into simple DateTime used for internal storage of data.
        /// INTERNAL USE ONLY
        /// </summary>
        /// <returns></returns>
        internal object GetBaseValue()
        {
            object ret = null;

            bool isEmptyDateTime = IsNullDateTime(_dateTime);
            // Returns null only when there is no real date and it is not complete; a completed
            // empty value gives 1900-01-01T00:00:01.
            if (!isEmptyDateTime || Completed)
            {
                DateTime dateTime = (isEmptyDateTime && Completed) ? DateTime_MinValue : _dateTime.Value;

                //if complete then flag seconds as not 0
                if (Completed)
                {
                    dateTime = dateTime.AddSeconds(1 - dateTime.Second);
                }

                ret = dateTime;
            }

            return ret;
        }

		public override string ToString()
		{
		    object dateTime = GetBaseValue();
		    string val = "";

		    if (null != dateTime)
            {
                // Uses the ISO form with a literal Z and invariant culture; the value itself is
                // not converted to UTC.
                val = ((DateTime)dateTime).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", DateTimeFormatInfo.InvariantInfo);
            }

		    return val;
        }
        #endregion Methods

        #region Helpers

        /// <summary>
        /// Determines whether the specified date time is empty.
        /// </summary>
        /// <param name="dateTime">The date time.</param>
        /// <returns>
        /// 	<c>true</c> if the specified date time is empty; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsNullDateTime(DateTime? dateTime)
        {
            // Treats null, the min date, and the min date with any seconds flag as empty.
            return dateTime == null ||
                DateTime_MinValue.Equals(dateTime) ||
                DateTime_MinValue.Equals(dateTime.Value.AddSeconds(-dateTime.Value.Second));
        }

	    /// <summary>
	    /// Gets the date period.
	    /// </summary>
	    private DatePeriod GetDatePeriod()
	    {
	        DatePeriod datePeriod = DatePeriod.None;

	        if (Date != null)
	        {
	            DateTime dateTime = Date.Value;
	            DateTime now = DateTime.Today;

	            DateTime datetimeNoSeconds = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day);

	            // Checks go in order, so today and tomorrow win over this week; a past date
	            // earlier this week is Expired.
	            if (datetimeNoSeconds < now)
	            {
	                datePeriod = DatePeriod.Expired;
	            }
	            else if (datetimeNoSeconds == now)
	            {
	                datePeriod = DatePeriod.Today;
	            }
	            else if (datetimeNoSeconds == now.AddDays(1))
	            {
	                datePeriod = DatePeriod.Tomorrow;
	            }
	            else if (
	                datetimeNoSeconds >= DateUtility.GetStartOfThisWeek() &&
	                datetimeNoSeconds <= DateUtility.GetEndOfThisWeek()
	                )
	            {
	                datePeriod = DatePeriod.ThisWeek;
	            }
	            else if (
	                datetimeNoSeconds >= DateUtility.GetStartOfNextWeek() &&
	                datetimeNoSeconds <= DateUtility.GetEndOfNextWeek()
	                )
	            {
	                datePeriod = DatePeriod.NextWeek;
	            }
	            else
	            {
	                // date is custom
	                datePeriod = DatePeriod.Custom;
	            }
	        }
	        else
	        {
	            // date is empty
	            datePeriod = DatePeriod.None;
	        }

	        return datePeriod;
	    }

	    #endregion
	}
	

    /// <summary>
    /// Weeks run Sunday to Saturday from DateTime.Today; e.g. on Wednesday the 10th this week is
    /// the 7th to the 13th and next week the 14th to the 20th.
    /// </summary>
    internal static class DateUtility
    {
        public static DateTime GetStartOfThisWeek()
        {
            DateTime day = DateTime.Today;

            int weekDay = (int)DateTime.Today.DayOfWeek; // in .Net Sunday = 0
            return day.AddDays(-1 * weekDay);
        }

        public static DateTime GetEndOfThisWeek()
        {
            DateTime day = DateTime.Today;

            int weekDay = (int)DateTime.Today.DayOfWeek; // in .Net Sunday = 0
            return day.AddDays(6 - weekDay);
        }

        public static DateTime GetStartOfNextWeek()
        {
            return GetEndOfThisWeek().AddDays(1);
        }

        public static DateTime GetEndOfNextWeek()
        {
            DateTime day = DateTime.Today;

            int weekDay = (int)DateTime.Today.DayOfWeek; // in .Net Sunday = 0
            return day.AddDays(6 - weekDay + 7);
        }
    }
}
