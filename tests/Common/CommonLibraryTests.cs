/*
 * Exercises the shared SharePoint library against an in-process TestFarm. It covers settings
 * stored on a list and on a web that must survive a farm restart, CAML built by QueryBuilder and
 * run against real items, bracketed template keys replaced in text, and e-mail with copies and a
 * library attachment delivered to a local SMTP listener. xUnit creates a new instance for every
 * test, so each test gets a fresh farm, and Dispose tears it down afterwards.
 */
using System;
using System.Collections.Generic;
using CysaRix.SharePoint.Common;
using CysaRix.SharePoint.Common.AD;
using CysaRix.Tests.Helpers;
using Microsoft.SharePoint;
using Xunit;

namespace CysaRix.Tests.Common
{
    public class CommonLibraryTests : IDisposable
    {
        private readonly TestFarm _farm = new TestFarm();

        public void Dispose()
        {
            _farm.Dispose();
        }

        public class ListSettings
        {
            public string Name { get; set; }

            public int Count { get; set; }
        }

        /// <summary>
        /// Settings class under test: with KEY "test_" its single Sender value is kept under a
        /// "test_"-prefixed property and is empty until set.
        /// </summary>
        public class SiteSettings : WebCustomSettings<SiteSettings>
        {
            protected override string KEY { get { return "test_"; } }

            protected override Dictionary<string, string> DefaultValues
            {
                get { return new Dictionary<string, string> { { "Sender", "" } }; }
            }

            public string Sender
            {
                get { return GetPropertyValue("Sender"); }
                set { SetPropertyValue("Sender", value); }
            }
        }

        [Fact]
        public void SettingsAreKeptOnTheListAndOnTheSiteAcrossARestart()
        {
            SPWeb web = _farm.Web;
            Guid listId = web.Lists.Add("Tasks", "", SPListTemplateType.GenericList);
            SPWeb sub = web.Webs.Add("team", "Team", "", 1033, "STS", false, false);
            // The settings are taken from the subsite only; nothing is set on the root web.
            SiteSettings site = SiteSettings.GetCurrent(sub);
            site.Sender = "team@example.org";
            // Saved as a manager's pages would; the test's request has no signed-in user, so elevated.
            SPSecurity.RunWithElevatedPrivileges(() =>
            {
                // The object is stored on the list under the "tasksettings" name and must later be
                // loaded with the same name and type.
                ListPropertySaver.SaveSettings(new ListSettings { Name = "weekly", Count = 3 }, typeof(ListSettings), web.Lists[listId], "tasksettings", false);
                site.Save(sub);
            });

            _farm.Restart();
            // The web is fetched again because the object held before the restart belongs to the
            // farm that was discarded.
            web = _farm.Web;
            ListSettings loaded = ListPropertySaver.LoadSettings<ListSettings>(web.Lists[listId], typeof(ListSettings), "tasksettings", false);
            Assert.Equal("weekly", loaded.Name);
            Assert.Equal(3, loaded.Count);
            Assert.Equal("team@example.org", SiteSettings.GetCurrent(web.Webs[0]).Sender);
            // The root web reads the same Sender even though Save was only called with the
            // subsite.
            Assert.Equal("team@example.org", SiteSettings.GetCurrent(web).Sender);
        }

        [Fact]
        public void QueryBuilderSelectsItemsByOperatorsLookupAndDate()
        {
            SPWeb web = _farm.Web;
            // Items get ids in insert order, so Oslo is 1 and Bergen is 2, which AddTrip relies on
            // when it writes its lookup text.
            SPList cities = web.Lists[web.Lists.Add("Cities", "", SPListTemplateType.GenericList)];
            foreach (string name in new[] { "Oslo", "Bergen" })
            {
                SPListItem item = cities.AddItem();
                item["Title"] = name;
                item.Update();
            }
            SPList trips = web.Lists[web.Lists.Add("Trips", "", SPListTemplateType.GenericList)];
            trips.Fields.AddLookup("City", cities.ID, false);
            trips.Fields.Add("Start", SPFieldType.DateTime, false);
            trips.Fields.Add("Days", SPFieldType.Number, false);
            // Trips are A (Oslo, 10 Jan, 3 days), B (Bergen, 10 Feb, 5 days) and C (Oslo, 10 Mar,
            // 8 days).
            AddTrip(trips, "A", 1, new DateTime(2026, 1, 10), 3);
            AddTrip(trips, "B", 2, new DateTime(2026, 2, 10), 5);
            AddTrip(trips, "C", 1, new DateTime(2026, 3, 10), 8);

            SPQuery query = new SPQuery();
            string city = QueryBuilder.BuildQueryOperand(trips.Fields["City"], new SPFieldLookupValue(1, "Oslo"), QueryBuilder.ArithmeticOperator.Eq, true);
            string days = QueryBuilder.BuildQueryOperand(trips.Fields["Days"], "4", QueryBuilder.ArithmeticOperator.Gt);
            // The cast to object picks the overload that takes the value as an object rather than
            // a string.
            string start = QueryBuilder.BuildQueryOperand(trips.Fields["Start"], (object)new DateTime(2026, 3, 1), QueryBuilder.ArithmeticOperator.Lt, true);
            QueryBuilder.AppendQueryOperandToQuery(query, city, QueryBuilder.ArithmeticOperator.And);
            // The query reads City = Oslo AND (Days > 4 OR Start < 1 Mar). A passes on its January
            // start, B fails on its city, and C passes on its 8 days.
            QueryBuilder.AppendQueryOperandToQuery(query, QueryBuilder.UnionOperands("Or", days, start), QueryBuilder.ArithmeticOperator.And);
            // The expected order C (8 days) then A (3 days) shows that false sorts by Days in
            // descending order.
            QueryBuilder.AppendQueryOrder(query, trips.Fields["Days"], false);

            List<string> titles = new List<string>();
            foreach (SPListItem item in trips.GetItems(query))
            {
                titles.Add(item.Title);
            }
            Assert.Equal(new[] { "C", "A" }, titles);
        }

        private static void AddTrip(SPList trips, string title, int city, DateTime start, int days)
        {
            SPListItem item = trips.AddItem();
            item["Title"] = title;
            item["City"] = new SPFieldLookupValue(city, city == 1 ? "Oslo" : "Bergen");
            item["Start"] = start;
            item["Days"] = days;
            item.Update();
        }

        private class LinkKeys : CommonTemplateKey
        {
            /// <summary>
            /// The keys include their brackets, so replacement matches the brackets literally.
            /// </summary>
            public override Dictionary<string, string> BuildKeys()
            {
                return new Dictionary<string, string> { { "[Title]", "Report" }, { "[Url]", "http://127.0.0.1/report" } };
            }
        }

        [Fact]
        public void TemplateKeysAreReplacedInAText()
        {
            LinkKeys keys = new LinkKeys();
            Assert.Equal("See Report at http://127.0.0.1/report", keys.ReplaceKeys("See [Title] at [Url]"));
            // The keys are joined with ", " in the order they were added.
            Assert.Equal("[Title], [Url]", keys.ToDisplayString());
        }
    
        [Fact]
        public void EmailWithCopiesAndALibraryAttachmentReachesTheServer()
        {
            SPWeb web = _farm.Web;
            SPList library = web.Lists[web.Lists.Add("Shared Documents", "", SPListTemplateType.DocumentLibrary)];
            library.RootFolder.Files.Add("report.txt", System.Text.Encoding.UTF8.GetBytes("quarterly figures"));

            // The listener records every message it receives, so the test can read the headers and
            // count deliveries.
            using (SmtpServer smtp = new SmtpServer(2526))
            {
                // The three lists are To, Cc and Bcc recipients. The dictionary maps a
                // library-relative file URL to the name the attachment will carry, and host and
                // port point at the local listener.
                bool sent = Utility.Email.SendEmail(new List<string> { "ann@example.org" }, new List<string> { "bob@example.org" }, new List<string> { "cy@example.org" },
                    "Report", "<p>Attached.</p>", "sender@example.org", "", web,
                    new Dictionary<string, string> { { "Shared Documents/report.txt", "report.txt" } }, null, null,
                    null, null, false, "127.0.0.1", smtp.Port, null);

                Assert.True(sent);
                string message = Assert.Single(smtp.Messages);
                Assert.Contains("To: ann@example.org", message);
                Assert.Contains("Cc: bob@example.org", message);
                // The listener's recipient header lists all three envelope addresses, so cy is
                // delivered to while appearing in neither To nor Cc.
                Assert.Contains("X-RcptTo: ann@example.org, bob@example.org, cy@example.org", message);
                Assert.Contains("report.txt", message);
                // The attachment arrives Base64-encoded, so the file's bytes are checked in that
                // form.
                Assert.Contains(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("quarterly figures")), message);

                Assert.False(Utility.Email.IsEmailAdress("ann.example.org"));
                // An address with no @ makes SendEmail throw a FormatException, or a type derived
                // from it, instead of returning false.
                Assert.ThrowsAny<FormatException>(() => Utility.Email.SendEmail(new List<string> { "ann.example.org" }, null, null,
                    "Report", "body", "sender@example.org", "", web, null, null, null, null, null, false, "127.0.0.1", smtp.Port, null));
                // Still one message, so the failed call delivered nothing.
                Assert.Single(smtp.Messages);
            }
        }
    }
}
