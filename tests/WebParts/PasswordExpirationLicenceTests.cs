/*
 * Starts its own site host instead of a shared fixture, because it stops the host, rewrites a farm
 * property and starts the host again. Before the settings are saved, the web part asks a manager
 * to open the tool pane and shows nothing to a member. After saving, the member is warned. Once
 * the trial data is moved into the past, only a notice shows and the job sends no mail.
 */
using System;
using System.Web;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace CysaRix.Tests.WebParts
{
    /// <summary>017 before it is configured, and once its trial is over.</summary>
    public class PasswordExpirationLicenceTests
    {
        // 017's product and solution, as the setup program registers it.
        private const string Product = "0ca5252c-88d1-4915-92f5-40cc71315a2c";

        [Fact]
        public void UnconfiguredTheManagerIsSentToTheToolPaneAndOnceExpiredOnlyTheNoticeShowsAndNoMailIsSent()
        {
            using (PasswordSite site = new PasswordSite())
            {
                string url = site.AddWebPartPage("Expiry");
                string body = PasswordSite.Body(site.Get(url));
                Assert.Matches("<a href=\"javascript:MSOTlPn_ShowToolPane2Wrapper\\('Edit', '129', 'g_[0-9a-f_]+'\\)\">Open the tool pane</a> to configure this web part.", body);
                Assert.Equal(string.Empty, PasswordSite.Body(site.As("CYSARIX\\bob").Get(site.Host.SiteUrl + url)));

                site.SaveSettings("Adm1n!2026");
                Assert.DoesNotContain("Open the tool pane", PasswordSite.Body(site.Get(url)));
                Assert.Contains("Your password will be expiring in 5 day(s).", PasswordSite.Body(site.As("CYSARIX\\bob").Get(site.Host.SiteUrl + url)));

                site.Host.Dispose();
                SPFarm farm = SPFarm.Open(site.DataFile);
                // Stores the product data as the ticks of a moment four days ago, with the host
                // stopped so the file is not in use.
                farm.Properties["Solution_" + Product + "_ProductData"] = DateTime.Now.AddDays(-4).Ticks.ToString();
                farm.Update();
                HttpContext.Current = null;
                site.Start();

                body = PasswordSite.Body(site.As("CYSARIX\\bob").Get(site.Host.SiteUrl + url));
                Assert.Contains("is not provided", body);
                Assert.DoesNotContain("expiring", body);
                int before = site.Mail.Length;
                Assert.NotEqual("N/A", site.RunJob());
                Assert.Equal(before, site.Mail.Length);
            }
        }
    }
}
