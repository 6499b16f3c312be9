using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using CysaRix.SharePoint.Common;
using CysaRix.SiteColumns.Resources.RunTime;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Security.Permissions;

namespace CysaRix.SiteColumns
{
    /// <summary>
    /// Threshold settings shared by the editor control and the stored indicator data.
    /// </summary>
    public interface IKPIDisplayRuleData
    {
        /// <summary>
        /// Which values are considered to be better.
        /// </summary>
        KPIBetterValue BetterValue { get; set; }

        /// <summary>
        /// Value that is considered to be GOAL for this KPI.
        /// </summary>
        string GoalValue { get; set; }

        /// <summary>
        /// Value than is considered to be warning level for this KPI.
        /// </summary>
        string WarningValue { get; set; }

        /// <summary>
        /// Specifies the column set the goal value.
        /// </summary>
        string GoalColumn { get; set; }

        /// <summary>
        /// Specifies the column that will set the warning state for this KPI.
        /// </summary>
        string WarningColumn { get; set; }
    }

    /// <summary>
    /// Where an indicator gets its value from: the web, list and views, the column used, and how
    /// the values are combined.
    /// </summary>
    [System.CLSCompliant(false)]
    public interface IKPIListValueCalculationData
    {
        /// <summary>
        /// Field this data belongs to.
        /// </summary>
        KPIField Field { get; }

        /// <summary>
        /// How this kpi gets it's value from.
        /// </summary>
        KPICalculationType CalculationType { get; set; }

        /// <summary>
        /// List web identificator.
        /// </summary>
        string WebId { get; set; }

        /// <summary>
        /// List identificator.
        /// </summary>
        string ListId { get; set; }

        /// <summary>
        /// List view identificator
        /// </summary>
        string ViewId { get; set; }

        /// <summary>
        /// Identifier for a view where the column is getting calculation value from.
        /// </summary>
        string CalculationViewId { get; set; }

        /// <summary>
        /// Identifier of a column that is used for calculation.
        /// </summary>
        string CalculationFieldId { get; set; }

        /// <summary>
        /// Type of calcualtion that defined to get value for specific column.
        /// Applied only if KPICalculationType is equal to KPICalculationType.ItemColumnValue.
        /// </summary>
        KPICalculationValueType CalculationValueType { get; set; }

        /// <summary>
        /// The type of aggregation that applies.
        /// </summary>
        KPIAggregationFunction AggregationFunctionType { get; set; }

        /// <summary>
        /// Specifies the column id for the function defined by AggregationFunctionType.
        /// </summary>
        string AggregationFunctionFieldId { get; set; }

        /// <summary>
        /// Helper method to get list and view for this kpi.
        /// </summary>
        void GetListAndView(SPWeb web, bool throwException,
                            out SPList list, out SPView view);

        /// <summary>
        /// Helper method to get list and calculation view for this kpi.
        /// </summary>
        SPView GetCalcualtionView(SPList list, bool throwException);
    }
}

namespace CysaRix.SiteColumns
{
    /// <summary>
    /// The settings of a KPI over a list: its display rules and how its value is calculated (the
    /// field's own settings, or an item's own for a user-defined KPI).
    /// </summary>
    [System.CLSCompliant(false)]
    public interface IKPIListViewData : IKPIDisplayRuleData, IKPIListValueCalculationData
    {
    }
}
