using System.Security.Permissions;
using System.Web.UI;

namespace CysaRix.WebParts
{
    using CysaRix.SharePoint.Common.Common;

    /// <summary>
    /// Explicit numbers fix the integer behind each choice in this and the following enums.
    /// Renumbering changes what previously stored integers read back as.
    /// </summary>
    public enum CalendarItemEditMode
    {
        Inline = 0,
        ItemEditForm  = 1,
        EditInline = Inline,
        FormPage = ItemEditForm,
    }

    public enum CalendarToolBarType
    {
        None = 0,
        ListViewToolBar = 1
    }

    public enum CalendarAJAXType
    {
        Full = 0,
        OnlyForOnFlyAction = 1,
        None = 2,
        Default = Full,
        ActionsAJAX = OnlyForOnFlyAction,
        NoAJAX = None,
    }

    public enum CalendarViewType
    {
        /// <summary>
        /// default view month
        /// </summary>
        Month = 0,
        /// <summary>
        /// default view week
        /// </summary>
        Week = 1,
        /// <summary>
        /// default view day
        /// </summary>
        Day = 2,
    }

    public enum CalendarItemAddMode
    {
        Inline = 0,
        ItemNewForm = 1,
        AddInline = Inline,
        FormPage = ItemNewForm,
    }

    public enum CalendarTooltipMode
    {
        None = 0,

        /// <summary>
        /// all appropriate columns to be shown in the tooltip.
        /// </summary>
        Simple = 1,

        /// <summary>
        /// manually created columns to be shown in the tooltip. 
        /// Note: use columns names from connected data source
        /// </summary>
        Extended = 2,
    }

    /// <summary>
    /// Each value is a number of minutes per time slot, so a day view has 60 divided by the value
    /// slots per hour. For example, FifteenMin gives 4 per hour and FiveMin gives 12.
    /// </summary>
    public enum CalendarTimeInterval
    {
        OneHour = 60,
        ThirtyMin = 30,
        TwentyMin = 20,
        FifteenMin = 15,
        TenMin = 10,
        FiveMin = 5,
    }

    /// <summary>
    /// StartAndEndTime is the only value that includes the end time.
    /// </summary>
    public enum CalendarTimeFormat
    {
        None = 0,
        StartTime = 1,
        StartAndEndTime = 2,
    }

    internal enum ECalendarSite
    {
        CurrentSite = 0,
        ExternalSite = 1,
    }

    internal enum EGoogleAuthentication
    {
        PublicAccess = 0,
        GoogleAuthentication = 1,
    }

    internal enum ESQLAuthentication
    {
        TrustedConnection = 0,
        SQLServerAuthentication = 1,
        Windows = TrustedConnection,
        SQLServer = SQLServerAuthentication,
    }

}
