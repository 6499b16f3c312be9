/*
 * Checks the trial-expiry path of the e-mail attachment feature on the shared SiteSession, using
 * EmailAsAttachmentTests' helpers to make and enable a library. Before expiry the list view
 * carries an empty Expiration value. After a restart with the solution's product-data property
 * backdated, the view carries a non-empty Expiration and a licence page address, and the settings
 * page shows a status message.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using CysaRix.Tests.Helpers;
using Xunit;

namespace CysaRix.Tests.EmailAsAttachment
{
    public class EmailAsAttachmentExpiryTests : IClassFixture<SiteSession>
    {
        /// <summary>
        /// Forms the name of the farm property that is rewritten, "Solution_" + this id +
        /// "_ProductData".
        /// </summary>
        private const string SolutionId = "018b3bf2-67b4-4b73-80c8-c65d2b1a7919";
        private readonly SiteSession _site;

        public EmailAsAttachmentExpiryTests(SiteSession site)
        {
            _site = site;
        }

        [Fact]
        public void OnceTheTrialHasExpiredTheViewGivesTheClientTheExpiryAndTheSettingsPageTheNotice()
        {
            string list = EmailAsAttachmentTests.CreateLibrary(_site, "Archive", "old.txt");
            EmailAsAttachmentTests.SaveSettings(_site, list, true);
            // Empty while the trial runs.
            Assert.Contains("Expiration : ''", _site.Get("Archive/Forms/AllItems.aspx"));

            // The product was installed four days ago: its three-day trial is over.
            _site.Restart(farm => farm.Root.Element("Properties").Elements("Property").Single(p => (string)p.Attribute("Name") == "Solution_" + SolutionId + "_ProductData")
                .Value = DateTime.Now.AddDays(-4).Ticks.ToString(CultureInfo.InvariantCulture));
            string view = _site.Get("Archive/Forms/AllItems.aspx");
            Assert.Matches("Expiration : '[^']+'", view);
            Assert.Matches("window.AB_LicensePage = '[^']+';", view);
            Assert.Contains("addStatus(", _site.Get("_layouts/CysaRix.EmailAsAttachment/EmailSettings.aspx?List=" + list));
        }
    }
}
