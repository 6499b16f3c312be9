// Stand-in for Central Administration's pages: its home page (with the links features add at the
// Microsoft.SharePoint.Administration.* locations), solution management (each solution's
// deployment and its time), and the timer job definitions with "Run Now".
using System;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace CysaRix.Host.Pages
{
    public class CentralAdminPage : HostPage
    {
        protected Literal Links;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            RequireFarmAdministrator();
            StringBuilder html = new StringBuilder("<h3>System Settings</h3><ul>");
            html.Append("<li>").Append(Link("/_admin/Solutions.aspx", "Manage farm solutions")).Append("</li>");
            html.Append("<li>").Append(Link("/_admin/ManageFeatures.aspx?Scope=Farm", "Manage farm features")).Append("</li>");
            html.Append("<li>").Append(Link("/_admin/ManageFeatures.aspx?Scope=WebApplication", "Manage web application features")).Append("</li>");
            // Only these four links and the custom actions that features add appear here, while
            // SharePoint's Central Administration home page shows many more groups and links.
            html.Append("</ul><h3>Monitoring</h3><ul><li>").Append(Link("/_admin/ServiceJobDefinitions.aspx", "Review job definitions")).Append("</li></ul>");
            html.Append(SiteSettingsPage.CustomActionLinks(Web, "Microsoft.SharePoint.Administration.", Guid.Empty));
            Links.Text = html.ToString();
        }
    }

    public class SolutionsPage : HostPage
    {
        protected Literal Solutions;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            RequireFarmAdministrator();
            StringBuilder html = new StringBuilder("<table class=\"ms-settingsframe\"><tr><th>Name</th><th>Solution Id</th><th>Status</th><th>Last Operation Time</th></tr>");
            foreach (SPSolution solution in SPFarm.Local.Solutions)
            {
                html.Append("<tr><td>").Append(Encode(solution.Name)).Append("</td><td>").Append(solution.SolutionId)
                    .Append("</td><td>").Append(solution.Deployed ? "Deployed" : "Not Deployed")
                    .Append("</td><td class=\"deployed\">").Append(solution.LastOperationEndTime.ToString("yyyy-MM-dd HH:mm:ss.fff")).Append("</td></tr>");
            }
            Solutions.Text = html.Append("</table>").ToString();
        }
    }

    public class TimerJobsPage : HostPage
    {
        protected PlaceHolder Jobs;
        protected Label Message;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            RequireFarmAdministrator();
            Jobs.Controls.Add(new LiteralControl("<table class=\"ms-settingsframe\"><tr><th>Title</th><th>Web Application / Service</th><th>Schedule</th><th>Last Run</th><th>Next Run</th><th>Last Error</th><th></th></tr>"));
            foreach (SPJobDefinition job in SPFarm.Local._jobs.ToArray())
            {
                DateTime next = job.NextRunTime;
                Jobs.Controls.Add(new LiteralControl("<tr><td>" + Encode(job.DisplayName) + "</td><td>" + Encode(job.Parent.Name)
                    + "</td><td>" + Encode(job.Schedule == null ? "(none)" : job.Schedule.ToString())
                    + "</td><td>" + (job.LastRunTime == DateTime.MinValue ? "N/A" : job.LastRunTime.ToString("yyyy-MM-dd HH:mm:ss"))
                    + "</td><td>" + (next == DateTime.MaxValue ? "N/A" : next.ToString("yyyy-MM-dd HH:mm:ss"))
                    + "</td><td>" + Encode(job.LastError) + "</td><td>"));
                // Each job gets its Run Now button right in this list, while SharePoint offers Run
                // Now on each job's own edit page.
                Button run = new Button { ID = "R" + job.Id.ToString("N"), Text = "Run Now", CommandArgument = job.Id.ToString() };
                run.Click += RunNow;
                Jobs.Controls.Add(run);
                Jobs.Controls.Add(new LiteralControl("</td></tr>"));
            }
            Jobs.Controls.Add(new LiteralControl("</table>"));
        }

        private void RunNow(object sender, EventArgs e)
        {
            Guid id = new Guid(((Button)sender).CommandArgument);
            SPJobDefinition job = SPFarm.Local._jobs.Find(j => j.Id == id);
            if (job != null)
            {
                job.RunNow();
                Message.Text = Encode(job.DisplayName) + " will run now.";
            }
        }
    }
}
