/*
 * Tests that a web-application feature, while active, lists an HTTP module in the host site's
 * web.config and makes the list web service describe the Parent selector column as a read-only
 * lookup. Switching the feature off removes the module and restores the column's own type, while a
 * list with only standard columns gets the same answer either way. A second test backdates the
 * solution's product-data property and checks that the module stays registered but the schema goes
 * out unchanged. Each test opens its own SiteSession, builds both lists through the site's pages,
 * and calls the service with hand-built SOAP 1.2 posts.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CysaRix.Tests.Helpers;
using Xunit;

namespace CysaRix.Tests.ColumnDataAdapter
{
    /// <summary>002 in the host: SharePoint's list web service describing a Parent selector column as a lookup.</summary>
    public class ColumnDataAdapterTests
    {
        private const string Main = SiteSession.Main;
        /// <summary>
        /// Resolved from the test output folder, so the assertions read the very file the host site
        /// runs with, which the feature's activation and deactivation edit.
        /// </summary>
        private static readonly string WebConfig = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../stubs/Host/bin/Debug/site/web.config"));

        /// <summary>A list "Tree" with a Parent selector column "Parent", and a list "Plain" with standard columns only.</summary>
        private static void CreateLists(SiteSession site)
        {
            // The returned value is what the field pages take as their List= parameter.
            string list = site.CreateList("Tree");
            string page = site.Get("_layouts/FldNew.aspx?List=" + list + "&FieldType=CysaRix.ParentSelector");
            // Posts the new-column form with the selector type, title Parent and Title as the
            // shown column, as a user would.
            site.Browser.Submit(page, Main + "FieldTitle", "Parent", Main + "FieldType", "CysaRix.ParentSelector",
                Main + "FieldEditor$ifsLookupColumnSettings$ifcDisplayColumn$DropDownField", "Title", Main + "OkButton", "OK");
            site.CreateList("Plain");
        }

        /// <summary>A SOAP 1.2 GetListAndView call, as the service's clients make it, at this path of the site.</summary>
        private static string GetListAndView(SiteSession site, string path, string listName)
        {
            string envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap12:Envelope xmlns:soap12=\"http://www.w3.org/2003/05/soap-envelope\"><soap12:Body>"
                + "<GetListAndView xmlns=\"http://schemas.microsoft.com/sharepoint/soap/\"><listName>" + listName + "</listName><viewName></viewName></GetListAndView></soap12:Body></soap12:Envelope>";
            // SOAP 1.2 carries the action as a parameter of the content type rather than in a
            // separate header, so the service picks GetListAndView from this string.
            return site.Browser.Send(site.Host.SiteUrl + path, Encoding.UTF8.GetBytes(envelope),
                "application/soap+xml; charset=utf-8; action=\"http://schemas.microsoft.com/sharepoint/soap/GetListAndView\"");
        }

        private static string ParentField(string response)
        {
            // Returns only the opening tag of the first matching Field element, so callers test
            // attributes by substring; with no match the result is empty and every Contains check
            // on it fails.
            return Regex.Match(response, "<Field [^>]*Name=\"Parent\"[^>]*>").Value;
        }

        private static void ToggleFeature(SiteSession site)
        {
            string page = site.Browser.Get(site.Host.AdminUrl + "_admin/ManageFeatures.aspx?Scope=WebApplication");
            // Group 1 is the button's form name and group 2 its current caption; posting them
            // presses that one button, so each call flips the feature to its other state.
            Match button = Regex.Match(page, "name=\"([^\"]+Fa880453cb6ca44c5bea9ea7dc6a93fd9)\" value=\"([^\"]+)\"");
            site.Browser.Submit(page, button.Groups[1].Value, button.Groups[2].Value);
        }

        [Fact]
        public void WhileTheFeatureIsActiveTheServiceDescribesTheColumnAsALookupAndDeactivatingRemovesTheModule()
        {
            using (SiteSession site = new SiteSession())
            {
                CreateLists(site);
                Assert.Contains("<add name=\"ColumnDataAdapterModule\" type=\"CysaRix.ColumnDataAdapter.ColumnDataAdapterModule, CysaRix.ColumnDataAdapter", File.ReadAllText(WebConfig));
                // The capitalised Lists.asmx here and lowercase lists.asmx below both reach the
                // service, so the module's work does not depend on the path's case.
                string field = ParentField(GetListAndView(site, "_vti_bin/Lists.asmx", "Tree"));
                // The surrounding spaces make the match cover the whole attribute, so a longer
                // type value that merely begins with Lookup would not pass.
                Assert.Contains(" Type=\"Lookup\" ", field);
                Assert.Contains(" ReadOnly=\"TRUE\"", field);
                // Kept so the same call after deactivation can be compared byte for byte, showing
                // the module never changes a list without the selector column.
                string plain = GetListAndView(site, "_vti_bin/lists.asmx", "Plain");

                // The feature starts active in a new session, so this first toggle deactivates it.
                ToggleFeature(site);
                Assert.DoesNotContain("ColumnDataAdapterModule", File.ReadAllText(WebConfig));
                field = ParentField(GetListAndView(site, "_vti_bin/lists.asmx", "Tree"));
                Assert.Contains(" Type=\"CysaRix.ParentSelector\" ", field);
                Assert.DoesNotContain("ReadOnly", field);
                Assert.Equal(plain, GetListAndView(site, "_vti_bin/lists.asmx", "Plain"));
            }
        }

        [Fact]
        public void OnceTheLicenceHasExpiredTheSchemaIsLeftAsItIs()
        {
            using (SiteSession site = new SiteSession())
            {
                CreateLists(site);
                // Rewrites the farm's stored product-data property to the ticks of a moment four
                // days back, then restarts so the site reads it.
                site.Restart(farm => farm.Root.Element("Properties").Elements("Property")
                    .Single(p => (string)p.Attribute("Name") == "Solution_98108787-33b8-4402-9e11-d7c058ba3798_ProductData").Value = DateTime.Now.AddDays(-4).Ticks.ToString());
                // Expiry leaves the module registered; only its effect on the Parent column goes
                // away.
                Assert.Contains("ColumnDataAdapterModule", File.ReadAllText(WebConfig));
                Assert.Contains(" Type=\"CysaRix.ParentSelector\" ", ParentField(GetListAndView(site, "_vti_bin/lists.asmx", "Tree")));
            }
        }
    }
}
