using System;
using System.Collections.Generic;
using Microsoft.SharePoint;

namespace CysaRix.SharePoint.Common
{
    /// <summary>
    /// Utility class for SharePoint security related procedures.
    /// </summary>
    public static class SecurityUtility
    {
        /// <summary>
        /// Executes the role definition catching and executing UnauthorizedAccessException, using delegate that can be executed in non elevated context.
        /// </summary>
        /// <param name="secureCode">The code to be executed capable of access denied exceptions on elevated context.</param>
        public static void RunWithoutAccessDenied(SPSecurity.CodeToRunElevated secureCode)
        {
            // cache for later restoring
            bool catchAccessDeniedExceptionOnCache = SPSecurity.CatchAccessDeniedException;
            // The finally block puts the flag back even when secureCode throws. A nested call
            // saves false and restores false, so the outermost call alone restores the original
            // value.
            try
            {
                // turn off access denied exception when elevating priviledges
                SPSecurity.CatchAccessDeniedException = false;

                // invoke secure code
                secureCode();
            }
            finally
            {
                //  restore last value
                SPSecurity.CatchAccessDeniedException = catchAccessDeniedExceptionOnCache;
            }
        }
        /// <summary>
        /// Delegate to be executed on UnauthorizedAccessException
        /// </summary>
        public delegate void CatchAccessDenied(UnauthorizedAccessException e);

        /// <summary>
        /// Executes the role definition catching and executing UnauthorizedAccessException, using delegate that can be executed in non elevated context.
        /// </summary>
        /// <param name="secureCode">The code to be executed capable of access denied exceptions on elevated context.</param>
        /// <param name="catchCode">The code to handle UnauthorizedAccessException.</param>
        public static void RunWithoutAccessDenied(SPSecurity.CodeToRunElevated secureCode, CatchAccessDenied catchCode)
        {
            // cache for later restoring
            bool catchAccessDeniedExceptionOnCache = SPSecurity.CatchAccessDeniedException;
            try
            {
                // turn off access denied exception when elevating priviledges
                SPSecurity.CatchAccessDeniedException = false;

                // Only UnauthorizedAccessException is passed to catchCode. Any other exception
                // propagates. catchCode itself still runs while the flag is false, and the flag is
                // restored only after catchCode returns.
                try
                {
                    // invoke secure code
                    secureCode();
                }
                catch (UnauthorizedAccessException aE)
                {
                    // pass exception to caller code
                    catchCode(aE);
                }
            }
            finally
            {
                //  restore last value
                SPSecurity.CatchAccessDeniedException = catchAccessDeniedExceptionOnCache;
            }
        }

        /// <summary>
        /// Delegate that executes code with elevated priviledge on a given web
        /// </summary>
        public delegate void RunWithElevatedPrivilegesOnWeb(SPWeb web);
        /// <summary>
        /// Delegate that executes code with elevated priviledge on a given SPList
        /// </summary>
        public delegate void RunWithElevatedPrivilegesOnList(SPList list);

        /// <summary>
        /// Executes a code with elevated priviledge on a given web, opening both web as site as they are defined
        /// in elevated context.
        /// </summary>
        /// <param name="web">Web to work as a base when opening context.</param>
        /// <param name="secureCode">Code to be executed on elevated context.</param>
        public static void RunWithElevatedPrivileges( SPWeb web,  RunWithElevatedPrivilegesOnWeb secureCode )
        {
            RunWithoutAccessDenied(delegate
            {
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    // Site and web are reopened by ID inside the elevated delegate so they carry
                    // the elevated identity. The passed web only supplies the IDs. Both objects
                    // are disposed when secureCode returns, so secureCode must not keep a
                    // reference to siteWeb.
                    using (SPSite site = new SPSite(web.Site.ID))
                    {
                        using (SPWeb siteWeb = site.OpenWeb(web.ID))
                        {
                            secureCode(siteWeb);
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Executes a code with elevated priviledge on a given web, opening both web as site as they are defined
        /// in elevated context.
        /// </summary>
        /// <param name="list">List to work as a base when opening context.</param>
        /// <param name="secureCode">Code to be executed on elevated context.</param>
        public static void RunWithElevatedPrivileges(SPList list, RunWithElevatedPrivilegesOnList secureCode)
        {
            SPWeb web = list.ParentWeb;
            RunWithElevatedPrivileges(web, delegate(SPWeb _web)
                                      {
                                          // The list is fetched again by ID from the elevated web.
                                          // The caller's list object only supplies ParentWeb and
                                          // ID.
                                          SPList siteList = _web.Lists[list.ID];
                                          secureCode(siteList);
                                      }
                );
        }
        /// <summary>
        /// Executes a code with elevated priviledge, catching exception of access denied and crerating a new elevated context.
        /// </summary>
        /// <param name="secureCode">Code to be executed on elevated context.</param>
        public static void RunWithElevatedPrivileges(SPSecurity.CodeToRunElevated secureCode)
        {
            RunWithoutAccessDenied(delegate()
            {
                // Order matters: the access-denied flag is switched off before elevation and stays
                // off for the whole elevated call.
                SPSecurity.RunWithElevatedPrivileges(secureCode);
            });
        }
    }
}
