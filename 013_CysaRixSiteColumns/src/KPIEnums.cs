using System;
using CysaRix.SiteColumns.Resources.RunTime;

namespace CysaRix.SiteColumns
{
    /// <summary>
    /// Define the type of the indicator for KPI.
    /// </summary>
    public enum KPIIndicatorType
    {
        /// <summary>
        /// Value that is entered by the KPI owner is a number and fixed throughout the life of KPI.
        /// </summary>
        FixedList = 0,    

        /// <summary>
        /// Reference point for this KPI is the value of a lookup column from the KPI item itself.
        /// </summary>
        CurrentItem = 1,

        /// <summary>
        /// Reference point for this KPI is a value entered by the viewer
        /// </summary>
        UserDefined = 2,

        /// <summary>
        /// Value that is entered in a custom list the KPI owner has to specify and can change throughout the life of KPI.
        /// </summary>
        DynamicList = 3,

        /// <summary>
        /// The list-based source, as FixedList (its value is the list view's).
        /// </summary>
        List = FixedList,

        /// <summary>
        /// The list-based source, as FixedList.
        /// </summary>
        ListValue = FixedList
    }

    /// <summary>
    /// What to update when this KPI is shown.
    /// </summary>
    public enum KPIUpdateRules
    {
        /// <summary>
        /// KPI will be updated after everytime it is shown.
        /// </summary>
        RecaclulateForEveryViewer = 0,
        /// <summary>
        /// KPI list can be manually updated by the specified user.
        /// </summary>
        ManuallyUpdate = 1
    }

    /// <summary>
    /// How to show kpi value.
    /// </summary>
    public enum KPIShowValue
    {
        /// <summary>
        /// Show an icon indicating status.
        /// </summary>
        IconOnly = 0,
        /// <summary>
        /// Show target value and an icon indicating status.
        /// </summary>
        GoalValue = 1,
        /// <summary>
        /// Show calculation value and an icon indicating status.
        /// </summary>
        ColumnValue = 2,
        /// <summary>
        /// Show calculation value, target value and an icon indicating status.
        /// </summary>
        GoalAndColumnValues = 3
    }

    /// <summary>
    /// Calculation type.
    /// </summary>
    public enum KPICalculationType
    {
        /// <summary>
        /// Number of items in a specified view.
        /// </summary>
        NumberOfItemsInView = 0,

        /// <summary>
        /// Percentgage of items with a specified value in a specified view.
        /// </summary>
        PercentageOfItemsInView = 1,

        /// <summary>
        /// From any of the list items sort occurs by ascending modified time.
        /// </summary>
        CalculationUsingAllItems = 2,

        /// <summary>
        /// Calculation uses a specified column value from a first sorted item.
        /// Column is specified w/ calculation type enumerator.
        /// </summary>
        ItemColumnValue = 3
    }

    /// <summary>
    /// How column values are combined when CalculationType is ItemColumnValue.
    /// </summary>
    public enum KPICalculationValueType
    {
        /// <summary>
        /// Sum calculation.
        /// </summary>
        Sum = 0,

        /// <summary>
        /// Average calculation.
        /// </summary>
        Average = 1,

        /// <summary>
        /// Minimum calculation.
        /// </summary>
        Minimum = 2,

        /// <summary>
        /// Maximum calculation.
        /// </summary>
        Maximum = 3
    }

    /// <summary>
    /// Which item is chosen for the aggregation column.
    /// </summary>
    public enum KPIAggregationFunction
    {
        FirstItem = 0,

        LastItem = 1
    }

    /// <summary>
    /// Values that is better when is highter - lower.
    /// </summary>
    public enum KPIBetterValue
    {
        /// <summary>
        /// Higher values are better.
        /// </summary>
        Higher = 0,

        /// <summary>
        /// Lower values are better.
        /// </summary>
        Lower = 1
    }

    /// <summary>
    /// What image does KPI show.
    /// </summary>
    public enum KPIStatusIcon
    {
        Flags = 0,
        TrafficLights = 1,
        Dots = 2,
        DotsAndMarks = 3,
        Shapes = 4,
        Marks = 5,
        Balls = 6,
        Clouds = 7,
        Suns = 8
    }
}
