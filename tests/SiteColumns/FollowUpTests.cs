/*
 * Covers a follow-up column: its settings page, item forms that post a period drop-down, a custom
 * date and a completion box, and the flag images and captions a list view builds from today's
 * date. Also covers a filter page that fills a hidden text column per item, and converting a date
 * column to a follow-up column and back. Most tests use the shared `SiteSession` fixture. The
 * filter test runs its own host twice on a temporary data file and edits the stored XML between
 * the two runs. The helpers are static and take a browser and a site URL so that test can aim them
 * at its own host.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using CysaRix.Tests.Helpers;
using Xunit;

namespace CysaRix.Tests.SiteColumns
{
    public class FollowUpTests : IClassFixture<SiteSession>
    {
        private const string Main = SiteSession.Main;
        /// <summary>
        /// Prefix of the follow-up settings controls inside the column editor.
        /// </summary>
        private const string Settings = Main + "FieldEditor$ifsFollowUpSettings$ifcFollowUp$";
        /// <summary>
        /// Prefix of the conversion controls, which hold the source column choice and the convert
        /// button.
        /// </summary>
        private const string Convert = Main + "FieldEditor$ctl01$ctl02$";
        /// <summary>
        /// The site renders dates as en-US short dates, so expected captions must be built with the
        /// same culture.
        /// </summary>
        private static readonly CultureInfo English = CultureInfo.GetCultureInfo("en-US");
        private readonly SiteSession _site;

        public FollowUpTests(SiteSession site)
        {
            _site = site;
        }

        /// <summary>Adds a Follow-up column "Due" on the column page of this browser's host, with its editor's settings (name, value).</summary>
        private static string AddColumn(Browser browser, string siteUrl, string list, params string[] settings)
        {
            string page = browser.Get(siteUrl + "_layouts/FldNew.aspx?List=" + list + "&FieldType=CysaRix.FollowUp");
            return browser.Submit(page, SiteSession.Append(settings, Main + "FieldTitle", "Due", Main + "FieldType", "CysaRix.FollowUp", Main + "OkButton", "OK"));
        }

        /// <summary>Adds an item with a follow-up period (the drop-down's value), a date for a custom period, and the "complete" mark.</summary>
        private static string AddItem(Browser browser, string siteUrl, string listUrl, string title, string period, string date = "", bool complete = false)
        {
            string page = browser.Get(siteUrl + listUrl + "/NewForm.aspx");
            string[] fields = { Main + "ff_Title$ctl00$TextField", title, Main + "ff_Due$DropDown", period, Main + "ff_Due$ctl00$DateTimeField$DateTimeFieldDate", date, Main + "SaveButton", "Save" };
            // The completion checkbox is only posted when requested; otherwise it is left out of
            // the form.
            return browser.Submit(page, complete ? SiteSession.Append(fields, Main + "ff_Due$ctl06", "on") : fields);
        }

        private static string Day(DateTime date)
        {
            // The "d" pattern under en-US gives M/d/yyyy without padding, for example 1/5/2020.
            return date.ToString("d", English);
        }

        [Fact]
        public void TheColumnPageSavesTheSettingsAndShowsThemAgain()
        {
            string list = _site.CreateList("Calls");
            // The status image is left unchecked and the other two options are moved off their
            // defaults, so each check below proves a saved value.
            string page = AddColumn(_site.Browser, _site.Host.SiteUrl, list, Settings + "chkShowStatusImage", null, Settings + "rblDescriptionMode", "2", Settings + "chkShowCompleteOption", "on");
            Assert.Contains(">Due</a></td><td>Follow-up</td>", page);

            page = _site.Get("_layouts/FldEdit.aspx?List=" + list + "&Field=Due");
            Assert.DoesNotMatch("name=\"[^\"]*chkShowStatusImage\" checked", page);
            Assert.Matches("name=\"[^\"]*chkShowCompleteOption\" checked", page);
            Assert.Contains("rblDescriptionMode\" value=\"2\" checked", page);
        }

        [Fact]
        public void TheItemFormSetsAPeriodADateOrCompletionAndTheListViewShowsTheFlags()
        {
            string list = _site.CreateList("Actions");
            AddColumn(_site.Browser, _site.Host.SiteUrl, list, Settings + "chkShowStatusImage", "on", Settings + "rblDescriptionMode", "3", Settings + "chkShowCompleteOption", "on");
            string url = _site.Host.SiteUrl;
            AddItem(_site.Browser, url, "Lists/Actions", "Call back", "2");
            AddItem(_site.Browser, url, "Lists/Actions", "Send offer", "5");
            // Period 6 is the custom period (its edit form shows "Custom"), and it takes the
            // posted date.
            AddItem(_site.Browser, url, "Lists/Actions", "Renew", "6", "1/5/2020");
            // Period 3 with the completion mark. Its caption date is tomorrow, and the filter test
            // shows period 3 as "Tomorrow".
            AddItem(_site.Browser, url, "Lists/Actions", "Order", "3", "", true);
            string view = AddItem(_site.Browser, url, "Lists/Actions", "Someday", "0");

            DateTime today = DateTime.Today;
            string flags = "/_layouts/images/CysaRix.SiteColumns/FollowUpFlags/";
            // Period 2 gives today's flag and caption.
            Assert.Contains("<img src='" + flags + "today.png' alt='' title='Today (" + Day(today) + ")'/>&nbsp;&nbsp;<span title='Today (" + Day(today) + ")'>Today (" + Day(today) + ")</span>", view);
            // "Next week" resolves to today + 13 − weekday (Sunday = 0). From a Wednesday (3) that
            // is 10 days later, the Saturday of the following week.
            Assert.Contains("<span title='Next week (" + Day(today.AddDays(13 - (int)today.DayOfWeek)) + ")'>Next week (", view);
            // A custom date already past is shown as overdue with the expired flag and red text.
            Assert.Contains("<img src='" + flags + "expired.png' alt='' title='Overdue (1/5/2020)'/>&nbsp;&nbsp;<span style='color: red' title='Overdue (1/5/2020)'>Overdue (1/5/2020)</span>", view);
            Assert.Contains("<img src='" + flags + "complete.png' alt='' title='Completed (" + Day(today.AddDays(1)) + ")'/>", view);
            Assert.Contains("<img src='" + flags + "clear.png' alt='' title='None'/>&nbsp;&nbsp;<span title='None'>None</span>", view);

            string form = _site.Get("Lists/Actions/EditForm.aspx?ID=3");
            Assert.Contains("<option selected=\"selected\" value=\"6\">Custom</option>", form);
            // The form's date box pads to 01/05/2020, while the view shows 1/5/2020.
            Assert.Contains("value=\"01/05/2020\"", form);
            Assert.Contains("src=\"" + flags + "custom.png\"", form);
            Assert.Contains("<option selected=\"selected\" value=\"2\">Today</option>", _site.Get("Lists/Actions/EditForm.aspx?ID=1"));
        }

        [Fact]
        public void TheFilterPageWritesTheFilterTextOfEachItemAndAnswersTheView()
        {
            // A unique file per run keeps parallel or earlier runs from sharing stored data.
            string dataFile = Path.Combine(Path.GetTempPath(), "cysarix-followup-" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                Browser browser = new Browser();
                string list;
                // Both hosts reuse the same ports, so the second host has the same site URL and
                // the browser's sign-in still applies.
                int contentPort = HostProcess.FreePort(), adminPort = HostProcess.FreePort();
                using (HostProcess host = new HostProcess(dataFile, contentPort, adminPort))
                {
                    browser.SignInAs(host.SiteUrl, "CYSARIX\\ada");
                    string page = browser.Submit(browser.Get(host.SiteUrl + "_layouts/create.aspx"), Main + "ListTitle", "Leads", Main + "Template", "GenericList", Main + "CreateButton", "Create");
                    list = Regex.Match(page, "listedit.aspx\\?List=([^\"&]+)").Groups[1].Value;
                    AddColumn(browser, host.SiteUrl, list, Settings + "rblDescriptionMode", "1", Settings + "chkShowCompleteOption", "on");
                    AddItem(browser, host.SiteUrl, "Lists/Leads", "First", "3");
                    AddItem(browser, host.SiteUrl, "Lists/Leads", "Second", "6", "3/2/2031");
                    AddItem(browser, host.SiteUrl, "Lists/Leads", "Third", "2", "", true);
                }
                // On SharePoint 2010 the column adds no "_Filter" column; one made under SharePoint 2007 has it.
                XmlDocument farm = new XmlDocument();
                // Read after the first host is disposed, when the list and items it created are in
                // the file.
                farm.Load(dataFile);
                // Links the column to a new hidden text column through `RelatedField`, the way an
                // older column stores its filter text.
                XmlElement due = (XmlElement)farm.SelectSingleNode("//List[@Title='Leads']/Fields/Field[@Name='Due']");
                due.SetAttribute("RelatedField", "Due_Filter");
                XmlElement filter = (XmlElement)due.ParentNode.AppendChild(farm.CreateElement("Field"));
                foreach (string[] attribute in new[] { new[] { "ID", Guid.NewGuid().ToString("B") }, new[] { "Type", "Text" }, new[] { "Name", "Due_Filter" }, new[] { "StaticName", "Due_Filter" }, new[] { "DisplayName", "Due_Filter" }, new[] { "Hidden", "TRUE" } })
                {
                    filter.SetAttribute(attribute[0], attribute[1]);
                }
                // Saved before the second host starts, so that host loads the extra column.
                farm.Save(dataFile);

                using (HostProcess host = new HostProcess(dataFile, contentPort, adminPort))
                {
                    string view = ((XmlElement)farm.SelectSingleNode("//List[@Title='Leads']/Views/View")).GetAttribute("Id");
                    // The filter page is addressed by the related column's name, the list id taken
                    // from the create page, and the list's first view.
                    string page = browser.Get(host.SiteUrl + "_layouts/CysaRix.SiteColumns/FilterFollowUp.aspx?FieldInternalName=Due_Filter&ListId=" + list + "&ViewId=" + view);
                    Assert.Contains("<th class=\"ms-vh2\">Due_Filter</th></tr><tr iid=\"1\"><td class=\"ms-vb2\">Tomorrow</td></tr></table>", page);
                }
                // Reloaded after the second host is disposed, so the filter texts that the page
                // wrote are in the file.
                farm.Load(dataFile);
                string[] texts = new string[3];
                for (int i = 0; i < 3; i++)
                {
                    texts[i] = farm.SelectSingleNode("//List[@Title='Leads']/Items/Item[@Id='" + (i + 1) + "']/Value[@Name='Due_Filter']").InnerText;
                }
                // Period 3 writes "Tomorrow", the custom period writes its date, and a completed
                // item writes "Completed".
                Assert.Equal(new[] { "Tomorrow", "3/2/2031", "Completed" }, texts);
            }
            finally
            {
                // Runs even when an assertion fails, so the temporary file never remains.
                File.Delete(dataFile);
            }
        }

        [Fact]
        public void ADateColumnIsConvertedToAFollowUpColumnAndBackWithItsCompletionMarksCleared()
        {
            string list = _site.CreateList("Contracts");
            string page = _site.Get("_layouts/FldNew.aspx?List=" + list + "&FieldType=DateTime");
            _site.Browser.Submit(page, Main + "FieldTitle", "Due", Main + "FieldType", "DateTime", Main + "OkButton", "OK");
            // The item's date includes a time of 10:30, which the round trip below does not keep.
            _site.AddItem("Lists/Contracts", Main + "ff_Title$ctl00$TextField", "Lease", Main + "ff_Due$ctl00$DateTimeField$DateTimeFieldDate", "12/20/2030", Main + "ff_Due$ctl00$DateTimeField$DateTimeFieldTime", "10:30");

            page = _site.Get("_layouts/FldNew.aspx?List=" + list + "&FieldType=CysaRix.FollowUp");
            Assert.Contains("value=\"Convert to Follow-up\"", page);
            // Chooses the existing "Due" column as the source and posts the convert button.
            page = _site.Browser.Submit(page, Convert + "ctl03", "Due", Convert + "BtnConvert", "Convert");
            Assert.Contains("FldEditEx.aspx", _site.Browser.Url.ToString());
            // After conversion the column's edit page opens with the completion option checked.
            Assert.Matches("name=\"[^\"]*chkShowCompleteOption\" checked", page);
            Assert.Contains(">Due</a></td><td>Follow-up</td>", _site.Get("_layouts/listedit.aspx?List=" + list));

            page = _site.Get("Lists/Contracts/EditForm.aspx?ID=1");
            Assert.Contains("value=\"12/20/2030\"", page);
            // Custom period with the same date and the completion mark set.
            page = _site.Browser.Submit(page, Main + "ff_Title$ctl00$TextField", "Lease", Main + "ff_Due$DropDown", "6", Main + "ff_Due$ctl00$DateTimeField$DateTimeFieldDate", "12/20/2030", Main + "ff_Due$ctl06", "on", Main + "SaveButton", "Save");
            Assert.Contains("FollowUpFlags/complete.png' alt='' title='Completed (12/20/2030)'", page);

            page = _site.Get("_layouts/FldEdit.aspx?List=" + list + "&Field=Due");
            Assert.Contains("value=\"Convert to Date and Time\"", page);
            // The follow-up column's edit page offers the reverse conversion without choosing a
            // column.
            page = _site.Browser.Submit(page, Convert + "BtnConvert", "Convert");
            Assert.Contains(">Due</a></td><td>DateTime</td>", page);
            // The stored value comes back as the date at midnight, so the earlier 10:30 is gone.
            Assert.Contains("<td class=\"ms-vb2\">12/20/2030 12:00 AM</td>", _site.Get("Lists/Contracts/AllItems.aspx"));

            page = _site.Get("_layouts/FldNew.aspx?List=" + list + "&FieldType=CysaRix.FollowUp");
            _site.Browser.Submit(page, Convert + "ctl03", "Due", Convert + "BtnConvert", "Convert");
            // Converting once more shows the date as a plain custom date, with no completed flag,
            // so the completion mark was cleared by the round trip.
            Assert.Contains("FollowUpFlags/custom.png' alt='' title='12/20/2030'/>&nbsp;&nbsp;<span title='12/20/2030'>12/20/2030</span>", _site.Get("Lists/Contracts/AllItems.aspx"));
        }
    }
}
