/*
 * Drives the e-mail attachment feature's pages end to end through one SiteSession shared by the
 * whole class, so each test works on a library with its own title. The helpers create libraries
 * and upload files through the site's own forms, and post the settings form with the action on or
 * off and chosen display options. The tests check that the settings are stored as XML on the list,
 * that the view page registers the enabled library, and that the item menu scripts run in order in
 * a script host. They also check the proxy page's JSON answer and the ZIP handler's archive.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using CysaRix.Tests.Helpers;
using Xunit;

namespace CysaRix.Tests.EmailAsAttachment
{
    public class EmailAsAttachmentTests : IClassFixture<SiteSession>
    {
        private const string Main = SiteSession.Main;
        private const string Pages = "_layouts/CysaRix.EmailAsAttachment/";
        private readonly SiteSession _site;

        public EmailAsAttachmentTests(SiteSession site)
        {
            _site = site;
        }

        /// <summary>Creates a document library with these files; gives its id as the pages pass it (List=).</summary>
        internal static string CreateLibrary(SiteSession site, string title, params string[] files)
        {
            // The create form answers with a page that links to listedit.aspx for the new list;
            // that link is where the id comes from.
            string page = site.Browser.Submit(site.Get("_layouts/create.aspx"), Main + "ListTitle", title, Main + "Template", "DocumentLibrary", Main + "CreateButton", "Create");
            foreach (string file in files)
            {
                // Each file holds "content of " plus its name, which the ZIP test reads back.
                site.Browser.Upload(site.Get(title + "/Forms/Upload.aspx"), Main + "Document", file, Encoding.UTF8.GetBytes("content of " + file), Main + "SaveButton", "Save");
            }
            // The id comes back URL-escaped, as it appears in the link, so callers unescape it
            // when they need the plain GUID.
            return Regex.Match(page, "listedit.aspx\\?List=([^\"&]+)").Groups[1].Value;
        }

        /// <summary>Posts the settings page with the action enabled or not, and each display option (radio group, value).</summary>
        internal static string SaveSettings(SiteSession site, string list, bool enabled, params string[] options)
        {
            string section = Main + "SectionSendEmailAction$";
            // Pairs of form name and value, with every display option set to its "yes" value
            // unless an option below overrides it.
            string[] fields =
            {
                Main + "SectionEnableEmail$FormEnableEmail$Enabled", enabled ? "EnabledTrue" : "EnabledFalse",
                section + "FormShowOnItemEdit$EditItem", "EditItemEnabledTrue",
                section + "FormShowOnListViewRibbon$ListViewRibbon", "RadioListViewRibbonYes",
                section + "FormShowZipOnItemEdit$EditItemZip", "EditItemZipEnabledTrue",
                section + "FormShowZipOnListViewRibbon$ZipListViewRibbon", "RadioZipListViewRibbonYes",
                section + "FormShowZipDownloadOnItemEdit$ZipDownloadOnItemEdit", "RadioZipDownloadOnItemEditYes",
                section + "FormShowZipDownloadOnListViewRibbon$ZipDownloadOnListViewRibbon", "RadioZipDownloadOnListViewRibbonYes",
                Main + "BtnSave", "OK"
            };
            for (int i = 0; i < options.Length; i += 2)
            {
                // The "$" before the group name matters: "ListViewRibbon" then matches only its
                // own field and not the one ending in "ZipListViewRibbon".
                int at = Array.FindIndex(fields, f => f.EndsWith("$" + options[i], StringComparison.Ordinal));
                // The option's value replaces the entry right after the matched name.
                fields[at + 1] = options[i + 1];
            }
            return site.Browser.Submit(site.Get(Pages + "EmailSettings.aspx?List=" + list), fields);
        }

        private static string Checked(string page)
        {
            // Returns the values of checked inputs in page order, space-separated, so one string
            // captures the state of every radio group.
            return string.Join(" ", Regex.Matches(page, "value=\"(\\w+)\" checked").Cast<Match>().Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void TheSettingsPageSavesTheOptionsInTheLibraryShowsThemAgainAndCancelLeavesThem()
        {
            string list = CreateLibrary(_site, "Contracts");
            // The settings page is reached through the link on the list's settings page, which
            // shows that the link is there.
            string link = Regex.Match(_site.Get("_layouts/listedit.aspx?List=" + list), "href=\"([^\"]*EmailSettings.aspx[^\"]*)\"").Groups[1].Value;
            // The link begins with "/", so the site URL's trailing slash is removed to avoid
            // doubling it.
            string page = _site.Browser.Get(_site.Host.SiteUrl.TrimEnd('/') + link);
            Assert.Contains("Email Attach Settings: <a href=\"/Contracts/Forms/AllItems.aspx\">Contracts</a>", page);
            // A new library starts with the action off and item editing on; only that prefix is
            // checked.
            Assert.StartsWith("EnabledFalse EditItemEnabledTrue", Checked(page));

            page = SaveSettings(_site, list, true, "ZipListViewRibbon", "RadioZipListViewRibbonNo", "ZipDownloadOnItemEdit", "RadioZipDownloadOnItemEditNo");
            // A successful save returns to the list settings page.
            Assert.Equal("/_layouts/listedit.aspx", _site.Browser.Url.AbsolutePath);
            string saved = "EnabledTrue EditItemEnabledTrue RadioListViewRibbonYes EditItemZipEnabledTrue RadioZipListViewRibbonNo RadioZipDownloadOnItemEditNo RadioZipDownloadOnListViewRibbonYes";
            page = _site.Get(Pages + "EmailSettings.aspx?List=" + list);
            Assert.Equal(saved, Checked(page));

            // The data file stores list ids as plain GUIDs, so the escaped id is unescaped and
            // reformatted to match.
            Guid id = new Guid(Uri.UnescapeDataString(list));
            XElement property = XDocument.Load(_site.DataFile).Descendants("List").Single(l => (string)l.Attribute("Id") == id.ToString())
                .Descendants("Property").Single(p => (string)p.Attribute("Name") == "vti_emailattachmentsettings");
            // The property's text is itself an XML document holding one element per option.
            XElement settings = XElement.Parse(property.Value);
            Assert.Equal("true", (string)settings.Element("Enabled"));
            Assert.Equal("false", (string)settings.Element("ShowZipOnListViewRibbon"));

            // Enabled is changed on the form, but Cancel must leave the saved values alone.
            _site.Browser.Submit(page, Main + "SectionEnableEmail$FormEnableEmail$Enabled", "EnabledFalse", Main + "BtnCancel", "Cancel");
            Assert.Equal("/_layouts/listedit.aspx", _site.Browser.Url.AbsolutePath);
            Assert.Equal(saved, Checked(_site.Get(Pages + "EmailSettings.aspx?List=" + list)));
        }

        [Fact]
        public void TheSiteActionRegistersTheEnabledLibraryOnItsViewAndNotADisabledOne()
        {
            // Ids are uppercased because the view scripts write them that way.
            string on = Uri.UnescapeDataString(CreateLibrary(_site, "Offers")).ToUpperInvariant();
            string off = Uri.UnescapeDataString(CreateLibrary(_site, "Drafts")).ToUpperInvariant();
            SaveSettings(_site, on, true, "ZipListViewRibbon", "RadioZipListViewRibbonNo");
            SaveSettings(_site, off, false);

            string view = _site.Get("Offers/Forms/AllItems.aspx");
            // Enabled list ids are written between pipes, so "|ID|" matches exactly one whole
            // entry.
            Assert.Contains("window.EmailAsAttachment_SendEmailLists = \"|" + on + "|\";", view);
            Assert.Contains("window.EmailAsAttachmentZipDownload_ListView_Ribbon = \"|" + on + "|1|\";", view);
            // ZIP on the ribbon was turned off, so neither its variable nor its button appears.
            Assert.DoesNotContain("window.EmailAsAttachmentZip_ListView_Ribbon", view);
            Assert.Contains("/_layouts/CysaRix.EmailAsAttachment/emailattachaction.js", view);
            Assert.Contains("id=\"CysaRix.EmailAsAttachment.Ribbon.Documents.SendEmail.Button\"", view);
            Assert.DoesNotContain("id=\"CysaRix.EmailAsAttachment.Ribbon.Documents.SendEmailZip.Button\"", view);
            Assert.Contains("Expiration : ''", view);
            Assert.Contains("listName: \"" + on + "\"", view);

            view = _site.Get("Drafts/Forms/AllItems.aspx");
            // A library with the action off gets no variables or ribbon entries at all.
            Assert.DoesNotContain("window.EmailAsAttachment", view);
            Assert.DoesNotContain("CysaRix.EmailAsAttachment.Ribbon", view);
        }

        [Fact]
        public void TheItemMenuOffersTheseActionsBesideTheEmailWebPartsSendEmail()
        {
            string list = CreateLibrary(_site, "Letters", "memo.txt");
            SaveSettings(_site, list, true);
            // This also switches on the e-mail web part's own setting for the list, so its Send
            // Email entry joins the menu.
            _site.Browser.Submit(_site.Get("_layouts/CysaRix.WebParts/Emailing/ListEmailSettings.aspx?List=" + list), Main + "SectionEnableEmail$FormenableEmail$Enabled", "EnabledTrue",
                Main + "SectionSendEmailAction$FormShowOnItemEdit$EditItem", "EditItemEnabledTrue", Main + "BtnSave", "OK");

            // The view's list context, its lists and both parts' item menu scripts, each run as the browser runs the page's scripts, in the page's order; then the item's menu opens.
            string view = _site.Get("Letters/Forms/AllItems.aspx");
            // Picks up the ctx1 context assignment, every *_SendEmailLists line, and the two menu
            // scripts' URLs. A matched URL is swapped for the script's text, and the page order is
            // kept.
            string[] scripts = Regex.Matches(view, "g_ctxDict\\[\"ctx1\"\\] = [^<]*|window\\.\\w+_SendEmailLists = \"[^\"]*\";|src=\"/(_layouts/CysaRix\\.[^\"]*/(emailasattachment|sendemail)\\.js)\"").Cast<Match>()
                .Select(m => m.Groups[1].Success ? _site.Get(m.Groups[1].Value) : m.Value).ToArray();
            // The prelude defines the globals the scripts expect, with CAMOpt recording each menu
            // label. The final script opens the item's menu and prints the labels joined with "|".
            Assert.Equal("Send Email|Send as Attachment|Send as ZIP|Download as ZIP", PageScripts.Run(new[] { "var location = {}, g_ctxDict = {}, CAMOpt = (m, text) => m.options.push(text);" }
                .Concat(scripts).Concat(new[] { "const m = { options: [] }; Custom_AddDocLibMenuItems(m, g_ctxDict.ctx1); console.log(m.options.join('|'));" }).ToArray()));
        }

        [Fact]
        public void TheProxyPageAnswersTheFilesOfTheSelectedItemsOrAnError()
        {
            string list = Uri.UnescapeDataString(CreateLibrary(_site, "Reports", "q1.txt", "q2.txt", "q3.txt"));
            // Items get ids in upload order, so "1,3" picks q1 and q3 and skips q2.
            string answer = _site.Browser.Post(_site.Host.SiteUrl + Pages + "EmailProxyPage.aspx", "ListId", list, "ItemID", "1,3");
            // A leading "s" marks success, and a JSON array of URL and name for each chosen file
            // follows it.
            Assert.Equal("s[{\"URL\":\"" + _site.Host.SiteUrl + "Reports/q1.txt\",\"Name\":\"q1.txt\"},{\"URL\":\"" + _site.Host.SiteUrl + "Reports/q3.txt\",\"Name\":\"q3.txt\"}]", answer);

            answer = _site.Browser.Post(_site.Host.SiteUrl + Pages + "EmailProxyPage.aspx", "ListId", Guid.NewGuid().ToString("B"), "ItemID", "1");
            // A leading "e" marks an error, and the message follows it.
            Assert.Equal("eList does not exist.", answer);
        }

        [Fact]
        public void TheZipHandlerAnswersOneArchiveHoldingEachFile()
        {
            CreateLibrary(_site, "Minutes", "monday.txt", "friday.txt");
            // The file URLs are joined with "|" and then escaped as a single query value.
            string files = _site.Host.SiteUrl + "Minutes/monday.txt|" + _site.Host.SiteUrl + "Minutes/friday.txt";
            WebHeaderCollection headers;
            byte[] zip = _site.Browser.Download(_site.Host.SiteUrl + Pages + "EmailArchiveHandler.ashx?files=" + Uri.EscapeDataString(files), out headers);
            Assert.Equal("application/zip", headers[HttpResponseHeader.ContentType]);
            Assert.Equal("attachment; filename=attachment.zip", headers["Content-Disposition"]);
            using (ZipArchive archive = new ZipArchive(new MemoryStream(zip)))
            {
                // Entries keep the order of the request and carry only the file names, not their
                // paths.
                Assert.Equal(new[] { "monday.txt", "friday.txt" }, archive.Entries.Select(e => e.FullName).ToArray());
                using (StreamReader reader = new StreamReader(archive.GetEntry("friday.txt").Open()))
                {
                    Assert.Equal("content of friday.txt", reader.ReadToEnd());
                }
            }
        }
    }
}
