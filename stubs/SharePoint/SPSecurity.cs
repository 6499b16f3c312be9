// Stand-in for SharePoint's SPSecurity: code run elevated runs as the system account (see
// SPWeb.CurrentUser); the stand-in has no separate process identity to switch to.
using System;

namespace Microsoft.SharePoint
{
    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        [ThreadStatic]
        private static int s_elevated;

        /// <summary>True while code passed to RunWithElevatedPrivileges runs on this thread.</summary>
        internal static bool IsElevated { get { return s_elevated > 0; } }

        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            s_elevated++;
            try
            {
                secureCode();
            }
            finally
            {
                s_elevated--;
            }
        }

        public static bool CatchAccessDeniedException { get; set; }
    }
}
