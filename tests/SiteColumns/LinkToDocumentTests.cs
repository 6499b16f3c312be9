/*
 * Tests the Link to document column through a live site session: its column settings, its item
 * forms, the browse dialog, the link handler and the tooltip proxy. CreateLists sets up a document
 * library of small text files and a list that holds the column, and Pick drives the dialog's tree
 * to get the serialized values of the library's files. The tests then post those values as item
 * field values and check the links, titles and icons rendered back. The link handler is shown to
 * follow a renamed file, and the proxy is shown to return breadcrumb paths.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CysaRix.Tests.Helpers;
using Xunit;

namespace CysaRix.Tests.SiteColumns
{
    /// <summary>014's Link to document column: its settings, item forms and browse dialog, the flexible link handler and the tooltip service.</summary>
    public class LinkToDocumentTests : IClassFixture<SiteSession>
    {
        private const string Main = SiteSession.Main;
        /// <summary>
        /// Every link option control shares this prefix in the column editor form.
        /// </summary>
        private const string Editor = Main + "FieldEditor$SectionLinkSettings$FormLinkOptions$";
        /// <summary>
        /// Path of the link handler, used both to find links in views and to call it directly.
        /// </summary>
        private const string Handler = "_layouts/CysaRix.SiteColumns/LinkToDocument/FlexibleLinkHandler.ashx";
        private readonly SiteSession _site;

        public LinkToDocumentTests(SiteSession site)
        {
            _site = site;
        }

        /// <summary>A library with these text files; a list with a Link to document column (multiple values, titles editable); gives the list's id.</summary>
        private string CreateLists(string library, string list, params string[] files)
        {
            // The library is created through the create page with the DocumentLibrary template, so
            // its files can be uploaded and then browsed.
            _site.Browser.Submit(_site.Get("_layouts/create.aspx"), Main + "ListTitle", library, Main + "Template", "DocumentLibrary", Main + "CreateButton", "Create");
            foreach (string file in files)
            {
                // Each file's body is "content of " followed by its name, which lets the handler
                // test recognise the file after it is renamed.
                _site.Browser.Upload(_site.Get(library + "/Forms/Upload.aspx"), Main + "Document", file, Encoding.UTF8.GetBytes("content of " + file), Main + "SaveButton", "Save");
            }
            string id = _site.CreateList(list);
            // Multiple values, display icon and editable titles are switched on, so items can hold
            // several documents with their own titles.
            _site.Browser.Submit(_site.Get("_layouts/FldNew.aspx?List=" + id + "&FieldType=CysaRix.LinkToDocument"), Main + "FieldTitle", "Docs", Main + "FieldType", "CysaRix.LinkToDocument",
                Editor + "CheckAllowMultiValues", "on", Editor + "CheckDisplayIcon", "on", Editor + "CheckAllowEditTitle", "on", Editor + "AllowSelect", "RadioFoldersAndFiles", Main + "OkButton", "OK");
            return id;
        }

        /// <summary>Picks the library's files in the browse dialog (expanding the library as the tree's script does, by its callback); gives their serialized values.</summary>
        private string[] Pick(string library)
        {
            // The dialog opens with empty site, root and chosen-document values, so its tree
            // starts at the top.
            string dialog = _site.Get("_layouts/CysaRix.SiteColumns/LinkToDocument/LinkEditor.aspx?srvCntrl=picker&siteID=&rootDoc=&chsdDocs=&mltVal=true&alwChs=14&fltr=15&dlgType=1");
            // The tree's node arguments are read from the decoded page: the node position (like
            // "0_3") and the value of the list whose link text is the library's name.
            Match node = Regex.Match(SiteSession.Decode(dialog), "'(0_\\d+)','(SPList:[^']*)'[^>]*>" + library + "</a>");
            string position = node.Groups[1].Value;
            // Expanding the node through the tree's callback returns its children, and each child
            // checkbox name carries the node position.
            string children = _site.Browser.Submit(dialog, "__CALLBACKID", "ctl00$PlaceHolderDialogBodySection$browsTreeView", "__CALLBACKPARAM", position + "|" + node.Groups[2].Value + "|||");
            string[] boxes = Array.ConvertAll(Regex.Matches(children, "<input name=\"([^\"]+_cs_" + position + "_\\d+)\" type=\"checkbox\"").Cast<Match>().ToArray(), m => m.Groups[1].Value);
            // Alternating checkbox name and "on" pairs, so every file under the node is ticked.
            string[] fields = new string[boxes.Length * 2];
            for (int i = 0; i < boxes.Length; i++)
            {
                fields[2 * i] = boxes[i];
                fields[2 * i + 1] = "on";
            }
            // The populated-states value marks the node as already expanded, so the ticked child
            // boxes are accepted on submit.
            dialog = _site.Browser.Submit(dialog, SiteSession.Append(fields, "ctl00_PlaceHolderDialogBodySection_browsTreeView_PopulatedStates", "|" + position + "|", "ctl00$OkButton", "OK"));
            // The fourth argument of each DocItem in the answer is the serialized value the item
            // form expects.
            return Array.ConvertAll(Regex.Matches(dialog, "new DocItem\\(\"[^\"]*\", \"[^\"]*\", \"[^\"]*\", \"([^\"]+)\"\\)").Cast<Match>().ToArray(), m => m.Groups[1].Value);
        }

        [Fact]
        public void TheColumnPageSavesTheLinkSettingsAndShowsThemAgain()
        {
            string list = _site.CreateList("Preferences");
            string page = _site.Get("_layouts/FldNew.aspx?List=" + list + "&FieldType=CysaRix.LinkToDocument");
            // The root document is built from the SPWeb id found in the page plus "|"; edit title
            // is sent as null, and the asserts below expect it unticked.
            page = _site.Browser.Submit(page, Main + "FieldTitle", "Docs", Main + "FieldType", "CysaRix.LinkToDocument", Editor + "CheckDisplayIcon", "on", Editor + "CheckAllowEditTitle", null,
                Editor + "AllowSelect", "RadioFilesOnly", Editor + "UrlPickerRootDoc", Regex.Match(page, "rootDoc:'(SPWeb:[0-9a-f-]{36})'").Groups[1].Value + "|", Main + "OkButton", "OK");
            Assert.Contains(">Docs</a></td><td>Link to document", page);

            page = _site.Get("_layouts/FldEdit.aspx?List=" + list + "&Field=Docs");
            Assert.DoesNotContain("CheckAllowMultiValues\" checked", page);
            Assert.Contains("CheckDisplayIcon\" checked=\"checked\"", page);
            Assert.DoesNotContain("CheckAllowEditTitle\" checked", page);
            Assert.Contains("value=\"RadioFilesOnly\" checked=\"checked\"", page);

            // A second save turns on the multi-value and edit-title options and switches to
            // folders and files, to show the settings change and not just hold their first values.
            _site.Browser.Submit(page, Editor + "CheckAllowMultiValues", "on", Editor + "CheckAllowEditTitle", "on", Editor + "AllowSelect", "RadioFoldersAndFiles", Main + "OkButton", "OK");
            page = _site.Get("_layouts/FldEdit.aspx?List=" + list + "&Field=Docs");
            Assert.Contains("CheckAllowMultiValues\" checked=\"checked\"", page);
            Assert.Contains("value=\"RadioFoldersAndFiles\" checked=\"checked\"", page);
        }

        [Fact]
        public void DocumentsPickedInTheDialogAreSavedWithTheirTitlesAndShownAsLinks()
        {
            CreateLists("Reports", "Reading", "q1.txt", "q2.txt");
            string[] picked = Pick("Reports");
            Assert.Equal(2, picked.Length);
            string form = _site.Get("Lists/Reading/NewForm.aspx");
            Assert.Contains("new DocumentPicker(", form);
            // The values are separated by "|", and "?Title:" after a value sets that document's
            // title, so the first document shows "First quarter" and the second keeps its file
            // name.
            string page = _site.AddItem("Lists/Reading", Main + "ff_Title$ctl00$TextField", "Quarter", Main + "ff_Docs$ctl00", picked[0] + "?Title:First quarter|" + picked[1] + "|");

            // In views each link goes through the handler, and text files get the text icon.
            Assert.Matches("FlexibleLinkHandler.ashx\\?id=[^\"]+\"[^>]*>\\s*<img [^>]*src=\"/_layouts/images/ictxt.gif\" />&#160;First quarter</a>", page);
            Assert.Matches("FlexibleLinkHandler.ashx\\?id=[^\"]+\"[^>]*>\\s*<img [^>]*/>&#160;q2.txt</a>", page);
            string display = _site.Get("Lists/Reading/DispForm.aspx?ID=1");
            // The display form links straight to the document paths.
            Assert.Matches("<a href=\"/Reports/q1.txt\"[^>]*>\\s*<img [^>]*/>&#160;First quarter</a>", display);
            Assert.Matches("<a href=\"/Reports/q2.txt\"[^>]*>\\s*<img [^>]*/>&#160;q2.txt</a>", display);
            // The edit form seeds the picker with the saved documents, including the custom title.
            Assert.Contains("selectedDocs:[new DocItem(\"/_layouts/images/ictxt.gif\", \"/Reports/q1.txt\", \"First quarter\"", _site.Get("Lists/Reading/EditForm.aspx?ID=1"));
        }

        [Fact]
        public void TheDialogOpenedWithAnItemsDocumentsShowsThemTicked()
        {
            CreateLists("Handbooks", "Onboarding", "intro.txt", "rules.txt");
            string[] picked = Pick("Handbooks");
            // Passing both values as chosen documents must open the dialog with exactly those two
            // boxes already ticked.
            string dialog = _site.Get("_layouts/CysaRix.SiteColumns/LinkToDocument/LinkEditor.aspx?srvCntrl=picker&siteID=&rootDoc=&chsdDocs=" + Uri.EscapeDataString(picked[0] + "|" + picked[1] + "|") + "&mltVal=true&alwChs=14&fltr=15&dlgType=1");
            Assert.Equal(2, Regex.Matches(dialog, "<input name=\"[^\"]+_cs_[\\d_]+\" type=\"checkbox\" checked=\"checked\"").Count);
        }

        [Fact]
        public void AMovedDocumentStillOpensADeletedOneShowsTheErrorIconAndAForeignAddressIsNotFollowed()
        {
            CreateLists("Archive", "Pointers", "plan.txt");
            _site.AddItem("Lists/Pointers", Main + "ff_Title$ctl00$TextField", "Plan", Main + "ff_Docs$ctl00", Pick("Archive")[0] + "|");
            // The handler link is taken from the list view and decoded, so it can be requested
            // again after the file changes.
            string link = SiteSession.Decode(Regex.Match(_site.Get("Lists/Pointers/AllItems.aspx"), "href=\"/(" + Regex.Escape(Handler) + "[^\"]+)\"").Groups[1].Value);

            // The file is renamed in its library; the handler must still serve its content and end
            // up at the new address.
            _site.Browser.Submit(_site.Get("Archive/Forms/EditForm.aspx?ID=1"), Main + "ff_FileLeafRef$ctl00$TextField", "plan-2027.txt", Main + "SaveButton", "Save");
            Assert.Equal("content of plan.txt", _site.Get(link));
            Assert.Equal("/Archive/plan-2027.txt", Uri.UnescapeDataString(_site.Browser.Url.AbsolutePath));

            // After the file is deleted, the display form keeps the stored link and adds the
            // file-not-found icon.
            _site.Browser.Submit(_site.Get("Archive/Forms/EditForm.aspx?ID=1"), Main + "DeleteButton", "Delete Item");
            Assert.Matches("<a href=\"/Archive/plan.txt\"[^>]*>\\s*<img [^>]*/>&#160;plan.txt</a>\\s*</td><td><img align=\"absMiddle\" src=\"/_layouts/images/CysaRix.SiteColumns/LinkToDocument/error.png\" title=\"File not found\">",
                _site.Get("Lists/Pointers/DispForm.aspx?ID=1"));

            string id = Regex.Match(link, "id=([^&]+)").Groups[1].Value;
            // The same id with an original address on another host must not be followed: the
            // request fails with NotFound.
            InvalidOperationException refused = Assert.Throws<InvalidOperationException>(() => _site.Get(Handler + "?id=" + id + "&originalUrl=" + Uri.EscapeDataString("http://elsewhere.example/plan.txt")));
            Assert.Contains("NotFound", refused.Message);
        }

        [Fact]
        public void TheTooltipServiceAnswersTheLinksPath()
        {
            CreateLists("Minutes", "Notes", "june.txt");
            string file = Pick("Minutes")[0];
            // The proxy takes a picked file's value as ItemId and answers "s" followed by the
            // breadcrumb from the site root down to the file.
            string answer = _site.Browser.Send(_site.Host.SiteUrl + "_layouts/CysaRix.SiteColumns/LinkToDocument/Proxy.aspx", Encoding.UTF8.GetBytes("ItemId=" + Uri.EscapeDataString(file)), "application/x-www-form-urlencoded");
            Assert.StartsWith("s<nobr><a href=\"/\">CysaRix</a>&#160;&gt;</nobr> <nobr><a href=\"/Minutes\">Minutes</a>&#160;&gt;</nobr> <nobr><a href=\"/Minutes/june.txt\">june.txt</a></nobr>", answer);

            // A web's value is picked from the dialog by its "Team Site" link, so the proxy can be
            // checked for a site as well as a file.
            string web = Regex.Match(SiteSession.Decode(_site.Get("_layouts/CysaRix.SiteColumns/LinkToDocument/LinkEditor.aspx?srvCntrl=picker&mltVal=true&dlgType=1")), "'(SPWeb:[^']+)'[^>]*>Team Site</a>").Groups[1].Value;
            answer = _site.Browser.Send(_site.Host.SiteUrl + "_layouts/CysaRix.SiteColumns/LinkToDocument/Proxy.aspx", Encoding.UTF8.GetBytes("ItemId=" + Uri.EscapeDataString(web)), "application/x-www-form-urlencoded");
            Assert.StartsWith("s<nobr><a href=\"/\">CysaRix</a>&#160;&gt;</nobr> <nobr><a href=\"/team\">Team Site</a></nobr>", answer);
        }
    }
}
