/*
 * Timer job that walks every site collection of its web application and reads each root web's
 * password-expiration settings. For each site user it looks up the account in Active Directory and
 * emails users whose password expires within the configured grace period. Execute returns at once
 * when the license check fails; otherwise it runs elevated, clears the set of seen users and
 * visits the sites by index. CheckPasswordExpiration handles one root web and records each login,
 * so a user found in an earlier site is not checked again in the same run. The site index, user
 * count and site count fields are shared with UpdateJobProgress, which turns them into a
 * percentage after each user and after each site.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using CysaRix.SharePoint.Common;
using CysaRix.SharePoint.Common.AD;
using static CysaRix.SharePoint.Common.Utility;
using CysaRix.License;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace CysaRix.WebParts
{
    public class PasswordExpirationAlertJob : SPJobDefinition
    {
       

        /// <summary>
        /// Job display name
        /// </summary>
        internal const string JOB_DisplayName = "CysaRix Password Expiration Alert";
        /// <summary>
        /// Holds the logins already processed in the current run. The table is created on the first
        /// Add and dropped by Clear, and Contains returns false while the table is absent.
        /// </summary>
        private class UserHash
        {
            private Hashtable _hash;

            public void Clear()
            {
                _hash = null;
            }

            public void Add(string userLogin)
            {
                if (_hash == null)
                {
                    _hash = new Hashtable();
                }
                // The stored value is only a placeholder: Contains tests for a non-null entry, and
                // adding the same login twice changes nothing.
                _hash[userLogin] = new object();
            }

            public bool Contains(string userLogin)
            {
                bool result = _hash != null && (null != _hash[userLogin]);
                return result;
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="PasswordExpirationAlertJob"/> class. 
        /// </summary>
        /// <remarks>Required for SharePoint Job Execution</remarks>
        public PasswordExpirationAlertJob()
        {
            Title = JOB_DisplayName;
        }

        public PasswordExpirationAlertJob(string jobName, SPService service, SPServer server, SPJobLockType targetType)
            : base(jobName, service, server, targetType)
        {
            Title = JOB_DisplayName;
        }
        /// <summary>
        /// The feature receiver uses this constructor; with SPJobLockType.Job, each scheduled run
        /// executes on only one server.
        /// </summary>
        public PasswordExpirationAlertJob(string jobName, SPWebApplication webApplication)
            : base(jobName, webApplication, null, SPJobLockType.Job)
        {
            Title = JOB_DisplayName;
        }

        public override void Execute(Guid targetInstanceId)
        {
            if (LicenseProvider.AllowProductRendering(PasswordExpirationWebPart.PRODUCT_Guid, PasswordExpirationWebPart.PRODUCT_MajorVersion) == false)
            {
                return;
            }

            SPWebApplication webApp = Parent as SPWebApplication;
            SecurityUtility.RunWithElevatedPrivileges(delegate
                {
                    using (LogScope log = new LogScope())
                    {
                        SPSiteCollection sites = webApp.Sites;

                        // The set is emptied on every run, so users who were emailed last week are
                        // checked again. Within one run it spans all site collections.
                        Hash.Clear();
                        _sitesCount = sites.Count;
                        // The value stays -1 until a site's user collection has been read.
                        // UpdateJobProgress divides by it only for per-user steps, and those
                        // happen after it is set.
                        _siteUsersCount = -1; //no users for now
                        _siteIdx = 0;
                        while (_siteIdx < _sitesCount)
                        {
                            // Each SPSite is disposed once its root web has been processed, so
                            // only one site collection is open at a time.
                            using (SPSite site = sites[_siteIdx])
                            {
                                SPWeb web = site.RootWeb;
                                CheckPasswordExpiration(web, log);
                            }
                            // Marks the site as finished: with a user index of -1, the progress
                            // moves to the end of this site's share.
                            UpdateJobProgress();
                            _siteIdx++;
                        }
                    }

                });
        }
        private int _siteIdx = -1;
        private int _siteUsersCount = -1;
        private int _sitesCount = -1;

        /// <summary>
        /// Reads the settings stored on the root web and checks every user of that web. It does
        /// nothing when the domain or the administrator name is not configured, and it logs a
        /// warning when the administrator account fails validation.
        /// </summary>
        private void CheckPasswordExpiration(SPWeb web, LogScope log)
        {
            var settings = PasswordExpirationSettings.GetCurrent(web, false);

            if (string.IsNullOrEmpty(settings.Domain) || string.IsNullOrEmpty(settings.AdminName))
            {
                return;
            }

            bool isValidPrincipal;
            using (var principal = settings.CreateAdminPrincipal(out isValidPrincipal))
            {
                if (isValidPrincipal == false)
                {
                    LogWarning(log, "Administrative Account is not valid.");
                    return;
                }

                SPUserCollection users = web.AllUsers;
                // The policy is built once per web from the administrator credentials and reused
                // for each user's expiration lookup.
                var adPolicy = new DomainPolicy(settings.AdminName, settings.AdminPassword);

                _siteUsersCount = users.Count;

                for (int i = 0; i < _siteUsersCount; i++)
                {
                    string userName = "";
                    try
                    {

                        SPUser user = users[i];
                        string userKey = user.LoginName;
                        // The login is recorded before the directory lookup, so a user whose
                        // lookup throws is not retried in later site collections during this run.
                        if (Hash.Contains(userKey)) continue;

                        Hash.Add(userKey);

                        userName = AccountManager.GetUserLoginDisplayName(user);

                        using (var adUser = new UserWrapper(principal, userName))
                        {
                            if (adUser.Disabled)
                            {
                                continue;
                            }
                            // When no expiration date is returned, the user is skipped without a
                            // warning.
                            DateTime? expirationDate = ADHelper.GetPaswordExpirationDate(adPolicy, adUser);
                            if (expirationDate.HasValue)
                            {

                                int daysLeft = ADHelper.GetPasswordExpirationDaysLeft(expirationDate.Value);
                                // An email is sent only when 0 < daysLeft <= GracePeriod. With the
                                // default of 14, a user with 3 days left is emailed, and users
                                // with 0 or 20 days left are not.
                                bool sendEmail = daysLeft > 0 &&  //don't run emails  past due
                                                 daysLeft <= settings.GracePeriod; //it is time to send an email about password expiration

                                string email = adUser.Email;
                                if (sendEmail)
                                {
                                    if (false == string.IsNullOrEmpty(email))
                                    {
                                        // Tokens such as $DAYSLEFT$ in both the subject and the
                                        // body are filled from this user's values and the root
                                        // web.
                                        var templateKeys = new TemplateKeysImpl(web)
                                            {
                                                DaysLeft = daysLeft,
                                                ExpirationDate = expirationDate.Value,
                                                User = user
                                            };
                                        string emailBody = templateKeys.ReplaceKeys(settings.EmailBody);
                                        bool emailSent = SendEmail(emailBody,
                                                                   new List<string> {email},
                                                                   new List<string>(),
                                                                   new List<string> {settings.EmailBcc},
                                                                   templateKeys.ReplaceKeys(settings.EmailSubject),
                                                                   settings.EmailFrom,
                                                                   web);
                                        if (false == emailSent)
                                        {
                                            LogWarning(log, "Email was not be sent.", userName);
                                        }
                                    }
                                    else
                                    {
                                        LogWarning(log, "Email notification can not be sent. User email address is empty.", userName);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure for one user is logged with whatever name had been resolved so
                        // far, which is empty if the error came earlier, and the loop continues
                        // with the next user.
                        LogWarning(log, string.Format("Unexpected Error. {0}", ex.Message), userName);
                    }
                    // Users skipped by continue, because they were already seen or are disabled,
                    // never reach this call, so progress is reported only for users that were
                    // processed or failed.
                    UpdateJobProgress(i);
                }
            }
        }
        /// <summary>
        /// Appends the user name to the message before logging it under the job's category.
        /// </summary>
        private void LogWarning(LogScope log, string message, string userName)
        {
            message = string.Format("{0} User Name: {1}", message, userName);
            LogWarning(log, message);
        }
        private void LogWarning(LogScope log, string message)
        {
            log.LogWarning("Password Expiration Alert Job", message);
        }
        #region Properties

        private UserHash _hash;
        /// <summary>
        /// Created on first use and kept for the life of this job object; Execute clears its
        /// contents at the start of each run.
        /// </summary>
        private UserHash Hash
        {
            get
            {
                if (null == _hash)
                {
                    _hash = new UserHash();
                }
                return _hash;
            }
        }

        #endregion

        #region Progress

        private void UpdateJobProgress()
        {
            UpdateJobProgress(-1);
        }

        /// <summary>
        /// Site i owns the progress range from 1 - 1/3^i to 1 - 1/3^(i+1), so the first site takes
        /// two thirds of the bar and each later site a third of what remains. Example: at site 0
        /// with 10 users, user index 4 gives xUser 0.5 and xTotal 0.333, reported as 33. Finishing
        /// site 1 reports 88, and the result is truncated, not rounded.
        /// </summary>
        private void UpdateJobProgress(int userIdx)
        {

            //Site index gets more portion of the progress

            double xSiteFrom = 1 - (1 / Math.Pow(3, _siteIdx));
            double xSiteTo = 1 - (1 / Math.Pow(3, _siteIdx + 1));

            double xUser = (userIdx == -1) ? 1 : (double)(userIdx + 1) / (double)_siteUsersCount;
            double xTotal = xSiteFrom + (xUser * (xSiteTo - xSiteFrom));
            int progress = (int)(100 * (xTotal));
            UpdateProgress(progress);
        }
        #endregion

        /// <summary>
        /// Adapts the argument order to Email.SendEmail. The body is passed as the fifth argument,
        /// and the remaining parameters get fixed values.
        /// </summary>
        private bool SendEmail(string email, List<string> listTo, List<string> listCc, List<string> listBcc, string subject, string emailFrom, SPWeb web)
        {
            return Email.SendEmail(listTo, listCc, listBcc, subject, email, emailFrom, "", web, null);
        }
    }
}
