using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace CysaRix.SharePoint.Common
{
    /// <summary>
    /// The LoggingService class serves as the entry point for all the logging activities.
    /// </summary>
    public class LoggingService : SPDiagnosticsServiceBase
    {
        #region Public constant fields

        /// <summary>
        /// The diagnostics area for categories to be associated 
        /// </summary>
        public const string AREA_Diagnostic = "CysaRix Web Parts";

        /// <summary>
        /// The category describes the error features by all the bugs
        /// </summary>
        public const string CATEGORY_Error = "Error";

        /// <summary>
        /// The category is the general monitoring.
        /// </summary>
        public const string CATEGORY_Monitoring = "Monitoring";

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <c>LoggingService</c> class.
        /// </summary>
        private LoggingService()
            : base("CysaRix Logging Service", SPFarm.Local)
        {
        }

        #endregion

        #region Private static fields

        private static LoggingService _current = null;
        private static object _lock = new object();
        #endregion

        #region Public static properties
        /// <summary>
        /// The lock makes sure that only one instance is ever created.
        /// </summary>
        public static LoggingService Current
        {
            get
            {
                lock (_lock)
                {
                    if (_current == null)
                    {
                        _current = new LoggingService();
                    }
                    return _current;
                }
            }
        }
        #endregion

        #region Protected instance methods

        /// <summary>
        /// These names must match the constants used by TraceLog and LogError. Otherwise the
        /// category lookup fails.
        /// </summary>
        protected override IEnumerable<SPDiagnosticsArea> ProvideAreas()
        {
            List<SPDiagnosticsArea> list = new List<SPDiagnosticsArea>
            {
                new SPDiagnosticsArea(AREA_Diagnostic, new List<SPDiagnosticsCategory>
                {
                    new SPDiagnosticsCategory(CATEGORY_Monitoring, TraceSeverity.Monitorable, EventSeverity.Information),                    
                    new SPDiagnosticsCategory(CATEGORY_Error, TraceSeverity.Unexpected, EventSeverity.Information)
                })
            };
            return list;
        }

        #endregion

        #region Public static methods

        public static void TraceLog(string message)
        {
            // Uses Monitorable severity under the "CysaRix Web Parts" area.
            SPDiagnosticsCategory category = Current.Areas[LoggingService.AREA_Diagnostic].Categories[LoggingService.CATEGORY_Monitoring];
            Current.WriteTrace(0, category, TraceSeverity.Monitorable, message);
        }

        public static void LogError(string errorMessage)
        {
            SPDiagnosticsCategory category = Current.Areas[LoggingService.AREA_Diagnostic].Categories[LoggingService.CATEGORY_Error];
            // Uses Unexpected severity, the level used for errors.
            Current.WriteTrace(0, category, TraceSeverity.Unexpected, errorMessage);
        }

        #endregion
    }

}
