/*
 * Formats log messages and passes them to LogWriter.WriteToLog, which sends only the message text
 * to LoggingService.TraceLog, so the category and product name arguments are not recorded.
 * LogUserWarning adds the client IP address, user name and server machine name to the warning
 * text.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Web;

namespace CysaRix.SharePoint.Common
{
    public class LogScope : IDisposable
    {
        #region Constructors

        ///<summary>
        /// Initializes a new instance of the LogScope class.
        ///</summary>
        public LogScope()
        {
        }


        #endregion

        public void Log(string category, string message)
        {
            LogWriter.WriteToLog(category, message);
        }

        public void LogWarning(string productName, string message)
        {
            Log(productName, message);
        }

        public void LogUserWarning(HttpContext context, string productName, string warning)
        {
            string userName = AccountManager.GetUserLoginDisplayName();
            LogUserWarning(context, userName, productName, warning);            
        }

        public void LogUserWarning(HttpContext context, string userName, string productName, string warning)
        {
            // context must not be null; only a null Server is handled, while Request is read
            // directly.
            string machineName = context.Server == null ? "(null)" : context.Server.MachineName;
            string hostAddress = context.Request.UserHostAddress;

            // Blank parts become "(null)", except a blank warning, which becomes empty. Warning
            // "Denied", no host address, user "u1" and server "S1" give "Denied IP Adress: (null),
            // User: u1, Server: S1.".
            string message = string.Format(
                @"{0} IP Adress: {1}, User: {2}, Server: {3}.",
                (string.IsNullOrEmpty(warning) ? "" : warning),
                (string.IsNullOrEmpty(hostAddress) ? "(null)" : hostAddress),
                (string.IsNullOrEmpty(userName) ? "(null)" : userName),
                (string.IsNullOrEmpty(machineName) ? "(null)" : machineName));

            LogWarning(productName, message);
        }

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion
    }

}
