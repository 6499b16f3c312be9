/*
 * Checks the e-mail part's licence gate. The page shows the part's new-email button until the
 * farm's product-data property for the Product id is set to a tick count four days in the past and
 * the site is restarted. After that, only the "is not provided" notice renders.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace CysaRix.Tests.WebParts
{
    /// <summary>016 once its trial is over.</summary>
    public class EmailLicenceTests
    {
        // 016's product and solution, as the setup program registers it.
        private const string Product = "860e99eb-8070-4181-9cd0-f502e2759812";

        [Fact]
        public void OnceTheTrialIsOverThePartShowsTheNoticeOnly()
        {
            using (EmailSite site = new EmailSite())
            {
                string url = site.AddWebPartPage("Expired");
                Assert.Contains("BtnNewEmail", EmailSite.Body(site.Get(url)));
                site.Restart(farm => farm.Root.Element("Properties").Elements("Property")
                    .Single(p => (string)p.Attribute("Name") == "Solution_" + Product + "_ProductData").Value = DateTime.Now.AddDays(-4).Ticks.ToString());
                string body = EmailSite.Body(site.Get(url));
                Assert.Contains("is not provided", body);
                Assert.DoesNotContain("BtnNewEmail", body);
            }
        }
    }
}
