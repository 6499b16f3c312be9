/*
 * Keeps a single weekly password-expiration alert timer job on a SharePoint web application.
 * Activation deletes every job whose name matches the job's display name, ignoring case, and then
 * creates and schedules a new one. Deactivation deletes the matching jobs and does not recreate
 * them. Both steps run through SecurityUtility.RunWithElevatedPrivileges, and the feature's parent
 * is cast to the web application.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using CysaRix.SharePoint.Common;


namespace CysaRix.WebParts
{
    [Guid("7655241f-ff9e-4275-8188-f39ee015dd8c")]
    public class PasswordExpirationAlertEventReceiver : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            SPWebApplication webApp = properties.Feature.Parent as SPWebApplication;
            // Same-named jobs are deleted first so that activating the feature again does not
            // leave several copies of the job.
            SecurityUtility.RunWithElevatedPrivileges(delegate
                {
                    foreach (SPJobDefinition job in webApp.JobDefinitions)
                    {
                        if (job.Name.ToLower() == PasswordExpirationAlertJob.JOB_DisplayName.ToLower())
                        {
                            job.Delete();
                        }
                    }

                    //add our job
                    var passwordExpirationJob = new PasswordExpirationAlertJob(PasswordExpirationAlertJob.JOB_DisplayName, webApp);
                    // The job runs once a week, on Sunday at 12:00, and Update persists the new
                    // job with this schedule.
                    passwordExpirationJob.Schedule = SPSchedule.FromString("weekly at sun 12:00:00");
                    passwordExpirationJob.Update();
                });
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            SPWebApplication webApp = properties.Feature.Parent as SPWebApplication;

            SecurityUtility.RunWithElevatedPrivileges(delegate
                {
                    foreach (SPJobDefinition job in webApp.JobDefinitions)
                    {
                        if (job.Name.ToLower() == PasswordExpirationAlertJob.JOB_DisplayName.ToLower())
                        {
                            job.Delete();
                        }
                    }
                });
        }
    }
}
