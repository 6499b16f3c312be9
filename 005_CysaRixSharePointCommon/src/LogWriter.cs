using Microsoft.SharePoint;

using Microsoft.SharePoint.Administration;

namespace CysaRix.SharePoint.Common
{
    /// <summary>
    /// The LogWriter class serves as the entry point for all the logging activities.
    /// </summary>
    public static class LogWriter
    {
        #region Public methods

        public static void WriteToLog(string message)
        {
            WriteToLog("CysaRix Products", message);
        }

        /// <summary>
        /// The category argument is ignored. Every message goes to the Monitoring category.
        /// </summary>
        public static void WriteToLog(string category, string message)
        {
            LoggingService.TraceLog(message);
        }
        #endregion
    }
}
