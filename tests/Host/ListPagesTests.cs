/*
 * Drives list pages as the administrator through one Browser. The first test creates a list, adds
 * a required Choice column, saves an item with an attachment, then edits and deletes it. It also
 * uploads a document to a new library. The second test checks that the postback sent when the
 * column type changes keeps the values entered before it. Each test starts its own host on fresh
 * ports with the instance's data file, which Dispose deletes.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using CysaRix.Tests.Helpers;
using Xunit;

namespace CysaRix.Tests.Host
{
    public class ListPagesTests : IDisposable
    {
        /// <summary>
        /// The prefix ASP.NET gives controls in the main placeholder; every form name here is this
        /// prefix plus the control's id.
        /// </summary>
        private const string Main = "ctl00$PlaceHolderMain$";
        private readonly string _dataFile = Path.Combine(Path.GetTempPath(), "cysarix-lists-" + Guid.NewGuid().ToString("N") + ".xml");

        public void Dispose()
        {
            File.Delete(_dataFile);
        }

        [Fact]
        public void AdministratorCreatesAListWithAColumnAndAddsEditsViewsAndDeletesItems()
        {
            using (HostProcess host = new HostProcess(_dataFile, HostProcess.FreePort(), HostProcess.FreePort()))
            {
                Browser browser = new Browser();
                // The cookie skips the sign-in form; later requests go through the same Browser
                // and carry it.
                browser.SignInAs(host.SiteUrl, "CYSARIX\\ada");
                string page = browser.Get(host.SiteUrl + "_layouts/create.aspx");
                page = browser.Submit(page, Main + "ListTitle", "Tasks", Main + "Template", "GenericList", Main + "CreateButton", "Create");
                Assert.EndsWith("/Lists/Tasks/AllItems.aspx", browser.Url.AbsolutePath);

                // Takes the list settings link from the new list's page. The href is HTML-decoded
                // because &amp; stands for & in the markup.
                string settings = WebUtilityDecode(Regex.Match(page, "href=\"(/_layouts/listedit.aspx\\?List=[^\"]+)\"").Groups[1].Value);
                // Swapping the page name keeps the List query, which opens the new-column page for
                // this list.
                page = browser.Get(host.SiteUrl.TrimEnd('/') + settings.Replace("listedit.aspx", "FldNew.aspx"));
                // The first post only switches the type to Choice, so the returned page carries
                // the choice settings the next post fills in.
                page = browser.Submit(page, Main + "FieldType", "Choice");
                // Choices are separated by a newline, and "on" stands for the checked Required
                // box.
                page = browser.Submit(page, Main + "FieldTitle", "Status", Main + "FieldType", "Choice", Main + "Choices", "Open\nDone", Main + "FieldRequired", "on", Main + "OkButton", "OK");
                // Expects the column row to show its name, type Choice and Required Yes.
                Assert.Contains(">Status</a></td><td>Choice</td><td>Yes", page);

                page = browser.Get(host.SiteUrl + "Lists/Tasks/NewForm.aspx");
                // The title is left out, so the required-field message comes back on the form page
                // itself, which the next post submits again.
                page = browser.Submit(page, Main + "ff_Status$ctl00$DropDownChoice", "Open", Main + "SaveButton", "Save");
                Assert.Contains("You must specify a value for this required field.", page);
                page = browser.Upload(page, Main + "Attachment", "notes.txt", Encoding.UTF8.GetBytes("first draft"),
                    Main + "ff_Title$ctl00$TextField", "Write report", Main + "ff_Status$ctl00$DropDownChoice", "Open", Main + "SaveButton", "Save");
                // The saved item gets ID 1, with Ada Admin in one column and the choice Open in
                // another.
                Assert.Matches("DispForm.aspx\\?ID=1\">Write report</a></td>.*<td class=\"ms-vb2\">Ada Admin</td><td class=\"ms-vb2\">Open</td>", page);

                page = browser.Get(host.SiteUrl + "Lists/Tasks/EditForm.aspx?ID=1");
                page = browser.Submit(page, Main + "ff_Title$ctl00$TextField", "Write the report", Main + "ff_Status$ctl00$DropDownChoice", "Done", Main + "SaveButton", "Save");
                page = browser.Get(host.SiteUrl + "Lists/Tasks/DispForm.aspx?ID=1");
                Assert.Contains("Write the report", page);
                Assert.Contains("Done", page);
                Assert.Equal("first draft", browser.Get(host.SiteUrl + "Lists/Tasks/Attachments/1/notes.txt"));

                page = browser.Get(host.SiteUrl + "Lists/Tasks/EditForm.aspx?ID=1");
                // Deleting from the edit form returns a page without the item's title.
                page = browser.Submit(page, Main + "DeleteButton", "Delete Item");
                Assert.DoesNotContain("Write the report", page);

                page = browser.Get(host.SiteUrl + "_layouts/create.aspx");
                page = browser.Submit(page, Main + "ListTitle", "Shared Documents", Main + "Template", "DocumentLibrary", Main + "CreateButton", "Create");
                // The space in the library name is escaped as %20 here, while the page shows the
                // link with a literal space.
                page = browser.Get(host.SiteUrl + "Shared%20Documents/Forms/Upload.aspx");
                page = browser.Upload(page, Main + "Document", "report.txt", Encoding.UTF8.GetBytes("figures"), Main + "SaveButton", "Save");
                Assert.Contains("<a href=\"/Shared Documents/report.txt\">report.txt</a>", page);
                Assert.Equal("figures", browser.Get(host.SiteUrl + "Shared%20Documents/report.txt"));
            }
        }

        [Fact]
        public void ChoosingTheColumnTypeKeepsWhatWasSetBefore()
        {
            using (HostProcess host = new HostProcess(_dataFile, HostProcess.FreePort(), HostProcess.FreePort()))
            {
                Browser browser = new Browser();
                browser.SignInAs(host.SiteUrl, "CYSARIX\\ada");
                string page = browser.Submit(browser.Get(host.SiteUrl + "_layouts/create.aspx"), Main + "ListTitle", "Notes", Main + "Template", "GenericList", Main + "CreateButton", "Create");
                page = browser.Get(host.SiteUrl.TrimEnd('/') + WebUtilityDecode(Regex.Match(page, "href=\"(/_layouts/)listedit(.aspx\\?List=[^\"]+)\"").Result("$1FldNew$2")));
                // The null value drops the default-view box, and the type change comes last as the
                // postback being tested.
                page = browser.Submit(page, Main + "FieldTitle", "Size", Main + "FieldDescription", "How big", Main + "FieldRequired", "on",
                    Main + "OptionalSettings$onetidIOAddToDefView", null, Main + "FieldType", "Number");
                // After the postback the description is kept, Required stays checked and the
                // default-view box stays unchecked.
                Assert.Contains("How big</textarea>", page);
                Assert.Matches("FieldRequired\" type=\"checkbox\" [^>]*checked", page);
                Assert.DoesNotMatch("onetidIOAddToDefView\" type=\"checkbox\" [^>]*checked", page);
            }
        }

        /// <summary>
        /// Decodes HTML entities in hrefs taken from the page, such as &amp;amp; in query strings.
        /// </summary>
        private static string WebUtilityDecode(string text)
        {
            return System.Net.WebUtility.HtmlDecode(text);
        }
    }
}
