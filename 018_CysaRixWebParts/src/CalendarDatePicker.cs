/*
 * A date-only Calendar that renders as an icon alone and sends client date selection to one fixed
 * script function. Before rendering, it takes its date from the nearest enclosing
 * CalendarContainer, if there is one.
 */
using System;
using System.Web.UI;
using Microsoft.SharePoint;
using CysaRix.SharePoint.Common;
using System.Diagnostics.CodeAnalysis;

namespace CysaRix.WebParts
{
    [ToolboxData("<{0}:CalendarDatePicker runat=server></{0}:CalendarDatePicker>")]
    [CLSCompliant(false)]
    public class CalendarDatePicker : Calendar
    {
        public CalendarDatePicker()
        {
            DisplayMode = SPDateTimeFieldFormatType.DateOnly;
        }

        protected override bool ShowOnlyIcon
        {
            get { return true; }
        }

        public override string OnClientDateSelect
        {
            get
            {
                // The getter always returns this name; a value given to the setter is stored in
                // the base but is not returned here.
                return "Calendar_OnDateSelect";
            }
            set
            {
                base.OnClientDateSelect = value;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            var parent = ControlUtility.GetParentControlByType<CalendarContainer>(this);
            // With no enclosing container, Value is left as it was.
            if (parent != null)
                Value = parent.GetCalendarDate();

            base.OnPreRender(e);
        }
    }
}
