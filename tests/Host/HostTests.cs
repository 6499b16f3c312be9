/*
 * End-to-end tests of the host process. One test signs in through the home page's form and
 * switches users. The other checks that a first start registers the solutions, that the e-mail
 * part's license starts active with a three-day expiry, and that a restart on the same data file
 * keeps the deployment times. xUnit creates a new instance for each test, so each gets its own
 * data file and ports; Dispose deletes the file and clears the static HttpContext.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using CysaRix.License;
using CysaRix.Tests.Helpers;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace CysaRix.Tests.Host
{
    public class HostTests : IDisposable
    {
        // 016's e-mail web part: a part's solution as the setup program registers it.
        private static readonly Guid EmailSolution = new Guid("860e99eb-8070-4181-9cd0-f502e2759812");

        /// <summary>
        /// A new temporary path per instance, so tests never share host state.
        /// </summary>
        private readonly string _dataFile = Path.Combine(Path.GetTempPath(), "cysarix-host-" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly int _contentPort = HostProcess.FreePort();
        private readonly int _adminPort = HostProcess.FreePort();

        public void Dispose()
        {
            // HttpContext.Current is static; clearing it keeps one test's context from reaching
            // the next.
            HttpContext.Current = null;
            File.Delete(_dataFile);
        }

        [Fact]
        public void StartServesTheHomePageAndSignInSwitchesUsers()
        {
            using (HostProcess host = new HostProcess(_dataFile, _contentPort, _adminPort))
            {
                Browser browser = new Browser();
                string page = browser.Get(host.SiteUrl);
                Assert.Contains("Sign In", page);

                // Signs in through the form by choosing the account in Users and naming the
                // button. The redirect lands on default.aspx.
                page = browser.Submit(page, "Users", "CYSARIX\\bob", "SignInButton", "Sign In");
                Assert.Equal("/default.aspx", browser.Url.AbsolutePath);
                Assert.Contains("Team Site", page);
                Assert.Contains("Bob Member", page);
                Assert.DoesNotContain("Site Settings", page);

                // Source sends the browser back to the home page after signing in as the other
                // user.
                page = browser.Get(host.SiteUrl + "_layouts/Authenticate.aspx?Source=%2fdefault.aspx");
                page = browser.Submit(page, "Users", "CYSARIX\\ada", "SignInButton", "Sign In");
                Assert.Contains("Ada Admin", page);
                Assert.DoesNotContain("Bob Member", page);
                Assert.Contains("Site Settings", page);
            }
        }

        [Fact]
        public void FirstStartRegistersTheProductsAndARestartKeepsTheirDeploymentTimes()
        {
            string first;
            using (HostProcess host = new HostProcess(_dataFile, _contentPort, _adminPort))
            {
                first = DeploymentTimes(host);
            }
            // Checked after the host is disposed, so the data file is closed before it is opened
            // in this process below.
            Assert.Matches("CysaRix.WebParts.Email.wsp</td><td>" + EmailSolution + "</td><td>Deployed", first);

            SPFarm.Open(_dataFile);
            // Gives the license code a request for the content port's site, as if it ran inside a
            // page.
            HttpContext.Current = new HttpContext(new HttpRequest(string.Empty, "http://127.0.0.1:" + _contentPort + "/", string.Empty), new HttpResponse(TextWriter.Null));
            ProductInfo info = ProductInfo.GetProductInfo(EmailSolution, 2);
            DateTime deployed = SPFarm.Local.Solutions[EmailSolution].LastOperationEndTime;
            Assert.Equal(LicenseType.None, info.LicenseType);
            Assert.Equal(LicenseState.Active, info.LicenseState);
            // Expiry is three days after deployment, compared by date only: a deployment on day D
            // expires on day D+3.
            Assert.Equal(deployed.Date.AddDays(3), info.ExpiredDate.Date);
            Assert.True(LicenseProvider.AllowProductRendering(EmailSolution, 2));

            // Same file and same ports; an identical table, times included, shows the restart did
            // not deploy again.
            using (HostProcess host = new HostProcess(_dataFile, _contentPort, _adminPort))
            {
                Assert.Equal(first, DeploymentTimes(host));
            }
        }

        /// <summary>Central Administration's solution list (names, ids, status and deployment times).</summary>
        private static string DeploymentTimes(HostProcess host)
        {
            Browser browser = new Browser();
            string page = browser.Get(host.AdminUrl + "_admin/Solutions.aspx");
            page = browser.Submit(page, "Users", "CYSARIX\\ada", "SignInButton", "Sign In");
            // Singleline lets .*? span lines, and the lazy match stops at the first closing table
            // tag. The value is empty if there is no table.
            return Regex.Match(page, "<table class=\"ms-settingsframe\">.*?</table>", RegexOptions.Singleline).Value;
        }
    }
}
