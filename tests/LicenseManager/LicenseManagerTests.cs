/*
 * Starts the hosted Central Administration pages in a separate HostProcess that keeps its farm in
 * a temp XML file per test instance. Each test signs in and drives the licence manager pages
 * through a Browser, posting form fields and postback targets scraped from the HTML. One test
 * checks the product grid against the solutions.xml the host deploys. One checks the licence form
 * and its refused keys. One checks the feedback form and the file of feedback posts the host
 * writes next to the data file. Dispose clears HttpContext.Current and deletes both files, so no
 * saved farm or feedback carries over.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Linq;
using CysaRix.Tests.Helpers;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace CysaRix.Tests.LicenseManager
{
    /// <summary>004's Central Administration pages, in the host: the product list, the licence form, the feedback form.</summary>
    public class LicenseManagerTests : IDisposable
    {
        // 016's e-mail web part and 019's shop, as the setup program registers them.
        private const string EmailProduct = "860e99eb-8070-4181-9cd0-f502e2759812";
        private const string ShopProduct = "b7d39338-a6f4-4e27-af89-cbbd22adfc4b";
        private const string Pages = "_admin/CysaRix.LicenseManager/";

        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own file name.
        /// The feedback log is this name plus ".feedback".
        /// </summary>
        private readonly string _dataFile = Path.Combine(Path.GetTempPath(), "cysarix-lm-" + Guid.NewGuid().ToString("N") + ".xml");

        public void Dispose()
        {
            HttpContext.Current = null;
            File.Delete(_dataFile);
            File.Delete(_dataFile + ".feedback");
        }

        [Fact]
        public void ProductListShowsEachDeployedProductWithItsEditionAndLicenceStatus()
        {
            string solutions = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../stubs/Host/solutions.xml");
            using (HostProcess host = Start())
            {
                Browser browser = new Browser();
                string page = SignIn(browser, host.AdminUrl + Pages + "LicenseManager.aspx");
                // Only the listview table is searched, so product IDs that appear elsewhere on the
                // page can't affect the checks.
                string grid = Regex.Match(page, "<table class=\"ms-listviewtable\".*?</table>", RegexOptions.Singleline).Value;
                foreach (XElement solution in XDocument.Load(solutions).Root.Elements("Solution"))
                {
                    string row = "<a href=\"LicenseForm.aspx?ProductID=" + (string)solution.Attribute("Id") + "\">" + (string)solution.Attribute("Product")
                        + "</a></td><td>v" + (string)solution.Attribute("Version") + "</td><td>Evaluation </td><td><span style='color: red'>No license</span></td>";
                    // Solutions flagged LicenseManager must be absent from the grid. Every other
                    // solution must show as a linked row with its version, "Evaluation" and a red
                    // "No license".
                    if ((bool?)solution.Attribute("LicenseManager") == true)
                    {
                        Assert.DoesNotContain((string)solution.Attribute("Id"), grid);
                    }
                    else
                    {
                        Assert.Contains(row, grid);
                    }
                }
            }
        }

        [Fact]
        public void LicenceFormShowsStatusAndFarmIdRefusesKeysThatDoNotDecodeAndGoesBack()
        {
            string farmId;
            using (HostProcess host = Start())
            {
                Browser browser = new Browser();
                string page = SignIn(browser, host.AdminUrl + Pages + "LicenseForm.aspx?ProductID=" + EmailProduct);
                Assert.Contains("<b>CysaRix E-mail Web Part v2.0.0.0</b>", page);
                // The number of trial days left depends on when the farm was created, so any value
                // from 0 to 3 is accepted.
                Assert.Matches("<span style='color: red'>No license \\(You can use product for [0-3] more day\\(s\\)\\)</span>", page);
                // The farm ID comes from the TxtFarmID text box. It must appear in the trial link
                // here, and it must equal the saved farm's ID once the host has stopped.
                farmId = Regex.Match(page, "<input type=\"text\" value=\"([^\"]*)\"[^>]*id=\"[^\"]*TxtFarmID\"").Groups[1].Value;
                Assert.Contains("get-trial-license.aspx?FarmID=" + farmId + "&ProductID=" + EmailProduct, page);
                Assert.DoesNotContain("txtLicense", page);

                // ButtonConvert posts back through __doPostBack. Only the page returned afterwards
                // has the txtLicense box and the Activate button.
                page = browser.Submit(page, "__EVENTTARGET", PostBackTarget(page, "ButtonConvert"), "__EVENTARGUMENT", string.Empty);
                foreach (string key in new[] { "not a licence key", new string('7', 256) })
                {
                    // Each refused key must leave the page on the same form, still showing the
                    // trial status, so the next key is posted from it.
                    page = browser.Submit(page, Name(page, "txtLicense"), key, Name(page, "btnActivate"), "Activate");
                    Assert.Contains("The license key is not valid for this product and farm.", page);
                    Assert.Contains("No license (You can use product for", page);
                }

                // Go Back must land on the product list page itself, not just show its text.
                page = browser.Submit(page, Name(page, "btnGoBack"), "Go Back");
                Assert.Equal("/" + Pages + "LicenseManager.aspx", browser.Url.AbsolutePath);
                Assert.Contains("Installed products", page);
            }
            // Opened only after the host process is disposed, so the file holds the state the host
            // saved. No licence property may exist for the product.
            SPFarm farm = SPFarm.Open(_dataFile);
            Assert.Equal(farm.Id.ToString(), farmId);
            Assert.False(farm.Properties.ContainsKey("_CysaRix_" + EmailProduct));
        }

        [Fact]
        public void FeedbackIsPostedCountedPerProductAndItsFormHidesAndShows()
        {
            using (HostProcess host = Start())
            {
                Browser browser = new Browser();
                string page = SignIn(browser, host.AdminUrl + Pages + "LicenseManager.aspx");
                page = Send(browser, page, EmailProduct, "4", "Works well", "ada@cysarix.example");
                // The hidden counts field lists productId:count. After one send, it holds only the
                // e-mail product, with count 1.
                Assert.Equal(EmailProduct + ":1", Counts(page));
                page = Send(browser, page, EmailProduct, "5", "Still works", "ada@cysarix.example");
                page = Send(browser, page, ShopProduct, "2", "Needs a wish list & more", string.Empty);
                // Contains rather than Equal, because the field now lists two products and the
                // test doesn't fix their order.
                Assert.Contains(EmailProduct + ":2", Counts(page));
                Assert.Contains(ShopProduct + ":1", Counts(page));
                Assert.DoesNotContain("Feedback not sent", page);

                // Each line is one post, and the text after its first tab is the URL-encoded form
                // body. ParseQueryString recovers the fields from it, including the literal & in
                // the third comment.
                string[] posts = File.ReadAllLines(_dataFile + ".feedback");
                Assert.Equal(3, posts.Length);
                NameValueCollection first = HttpUtility.ParseQueryString(posts[0].Split('\t')[1]);
                Assert.Equal(EmailProduct, first["productId"]);
                Assert.Equal("4", first["productRate"]);
                Assert.Equal("Works well", first["comment"]);
                Assert.Equal("ada@cysarix.example", first["email"]);
                Assert.Equal("Needs a wish list & more", HttpUtility.ParseQueryString(posts[2].Split('\t')[1])["comment"]);

                // Hiding the form persists: a fresh GET still lacks txtComment. Showing the form
                // again keeps the counts already sent.
                page = browser.Submit(page, "__EVENTTARGET", PostBackTarget(page, "btnShowHideFeedback"), "__EVENTARGUMENT", string.Empty);
                Assert.Contains("Show Feedback Form", page);
                Assert.DoesNotContain("txtComment", page);
                page = browser.Get(host.AdminUrl + Pages + "LicenseManager.aspx");
                Assert.DoesNotContain("txtComment", page);
                page = browser.Submit(page, "__EVENTTARGET", PostBackTarget(page, "btnShowHideFeedback"), "__EVENTARGUMENT", string.Empty);
                Assert.Contains("Hide Feedback Form", page);
                Assert.Contains(EmailProduct + ":2", Counts(page));
            }
        }

        private HostProcess Start()
        {
            // Every start gets two fresh free ports, while all starts in one test share _dataFile.
            return new HostProcess(_dataFile, HostProcess.FreePort(), HostProcess.FreePort());
        }

        private static string SignIn(Browser browser, string url)
        {
            // Posts the sign-in form from the first GET as a fixed domain user and returns the
            // page reached after signing in.
            return browser.Submit(browser.Get(url), "Users", "CYSARIX\\ada", "SignInButton", "Sign In");
        }

        private static string Send(Browser browser, string page, string product, string rate, string comment, string mail)
        {
            return browser.Submit(page, Name(page, "ddlProducts"), product, Name(page, "rblRate"), rate, Name(page, "txtComment"), comment,
                Name(page, "txtMail"), mail, Name(page, "btnSendFeedback"), "Send Feedback");
        }

        /// <summary>The feedback counts the page keeps for its script ("productId:count;...").</summary>
        private static string Counts(string page)
        {
            return System.Net.WebUtility.HtmlDecode(Regex.Match(page, "<input type=\"hidden\" id=\"[^\"]*hfFeedback\" name=\"[^\"]*\" value=\"([^\"]*)\"").Groups[1].Value);
        }

        /// <summary>The form name of a control of the page, by its ID.</summary>
        private static string Name(string page, string id)
        {
            // Matches a full name ending in "$" plus the ID, such as "a$b$txtLicense" for
            // txtLicense. The test fails if the control is missing.
            Match name = Regex.Match(page, "name=\"([^\"]*\\$" + id + ")\"");
            Assert.True(name.Success, id + " is not on the page");
            return name.Groups[1].Value;
        }

        private static string PostBackTarget(string page, string id)
        {
            // The page HTML-encodes the quotes inside __doPostBack('...') as &#39;, so the pattern
            // matches them encoded and ends the target at the next &.
            Match target = Regex.Match(page, "__doPostBack\\(&#39;([^&]*\\$" + id + ")&#39;");
            Assert.True(target.Success, id + " is not on the page");
            return target.Groups[1].Value;
        }
    }
}
