/*
 * Configures a SharePoint list source that is shown through a calendar view. The view constructor
 * asks CalendarWebPart.GetCalendarViewColumns which columns the view uses for title, location,
 * start and end, and copies them into the inherited field-name properties.
 * CreateRelatedAggregation pairs this config with an AggregationCalendarList.
 */
using System;
using Microsoft.SharePoint;
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint.WebControls;

namespace CysaRix.WebParts
{
    [System.CLSCompliant(false)]
    public class AggregationConfigCalendarList : AggregationConfigList
    {
        public AggregationConfigCalendarList()
            : base()
        {
        }

        public AggregationConfigCalendarList(SPView view)
            : this()
        {
            string titleFieldName, locationFieldName, startDateFieldName, endDateFieldName;

            CalendarWebPart.GetCalendarViewColumns(view, out titleFieldName, out locationFieldName,
                                                   out startDateFieldName, out endDateFieldName);

            this.StartDateFieldName = startDateFieldName;
            this.EndDateFieldName = endDateFieldName;
            this.TitleFieldName = titleFieldName;
            this.LocationFieldName = locationFieldName;
        }

        public override AggregationBase CreateRelatedAggregation(SPCalendarViewType viewType)
        {
            return new AggregationCalendarList(this, viewType);
        }
    }
}
