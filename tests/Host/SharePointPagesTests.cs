/*
 * Tests the host's own list pages in the way the parts' jobs use them, all against one site
 * session that xUnit shares across the class through IClassFixture. Lists made in one test remain
 * for the others, so each test uses its own titles. The helpers build a list with a text column
 * Land, and step the new-column page through __EVENTTARGET postbacks to a cross-site lookup before
 * saving it. The tests cover the column page's checks and default-view box, create refusing a
 * blank name, Source redirects, a filtered view narrowing lookup choices, and a new folder in a
 * library.
 */
using System.Text.RegularExpressions;
using CysaRix.Tests.Helpers;
using Xunit;

namespace CysaRix.Tests.Host
{
    /// <summary>SharePoint's own pages as the parts' jobs use them: the column page, create, the forms' Source, new views and folders.</summary>
    public class SharePointPagesTests : IClassFixture<SiteSession>
    {
        private const string Main = SiteSession.Main;
        /// <summary>
        /// Prefix of the lookup editor's controls, nested inside the field editor.
        /// </summary>
        private const string Editor = Main + "FieldEditor$ifsLookupColumnSettings$";
        /// <summary>
        /// The validation text the pages show for a blank required field.
        /// </summary>
        private const string Required = "You must specify a value for this required field.";
        private readonly SiteSession _site;

        public SharePointPagesTests(SiteSession site)
        {
            _site = site;
        }

        /// <summary>A list with a text column Land and these items (title, land); gives its id.</summary>
        private string LandList(string title, params string[] items)
        {
            string list = _site.CreateList(title);
            // FieldType=Text in the query selects a text column, so only the name and OK need
            // posting.
            _site.Browser.Submit(_site.Get("_layouts/FldNew.aspx?List=" + list + "&FieldType=Text"), Main + "FieldTitle", "Land", Main + "OkButton", "OK");
            // Items are read as title/land pairs, so the array needs an even length.
            for (int i = 0; i < items.Length; i += 2)
            {
                _site.AddItem("Lists/" + title, Main + "ff_Title$ctl00$TextField", items[i], Main + "ff_Land$ctl00$TextField", items[i + 1]);
            }
            return list;
        }

        /// <summary>The column page of a new cross-site lookup named as given, the type chosen after the name, then the list.</summary>
        private string LookupPage(string list, string title, string target)
        {
            // Naming FieldType in __EVENTTARGET makes this a postback for the type change rather
            // than a button click; the title is sent with it and must survive.
            string page = _site.Browser.Submit(_site.Get("_layouts/FldNew.aspx?List=" + list), Main + "FieldTitle", title,
                Main + "FieldType", "CysaRix.CrossSiteLookup", "__EVENTTARGET", Main + "FieldType");
            // A second postback chooses the target list; its id is sent wrapped in braces as the
            // dropdown's value.
            return _site.Browser.Submit(page, Editor + "ifcGetInformationInThisList$DropDownList", "{" + target + "}",
                "__EVENTTARGET", Editor + "ifcGetInformationInThisList$DropDownList");
        }

        private string SaveLookup(string page, params string[] settings)
        {
            // __EVENTTARGET is cleared so the post counts as the OK click. The display column
            // Title and database mode 0 are always added to the caller's settings.
            return _site.Browser.Submit(page, SiteSession.Append(settings, "__EVENTTARGET", string.Empty, Editor + "ifcDisplayColumn$DropDownField", "Title",
                Main + "FieldEditor$ifsCompatibilityMode$FormDatabaseMode$listDatabaseMode", "0", Main + "OkButton", "OK"));
        }

        private static string Target(string list)
        {
            // Strips escaped braces in either case, so "%7Babc%7D" becomes "abc". LookupPage then
            // adds literal braces back.
            return Regex.Replace(list, "%7b|%7d", string.Empty, RegexOptions.IgnoreCase);
        }

        [Fact]
        public void TheColumnPageKeepsTheNameRefusesNoneAndAddsToTheDefaultViewAsItsBoxSays()
        {
            string quays = LandList("Quays");
            string list = _site.CreateList("Harbours");
            string page = LookupPage(list, "Quay", Target(quays));
            // The name typed before both postbacks is still in the title box.
            Assert.Contains("value=\"Quay\" name=\"" + Main + "FieldTitle\"", page);
            // Finds the dependent-field checkbox whose value is Land; its indexed name is
            // generated by the page, so it is read rather than built.
            string land = Regex.Match(page, "name=\"([^\"]*CbxlDependentLookupFields\\$\\d+)\" value=\"Land\"").Groups[1].Value;
            // A title of a single space counts as blank and is refused.
            Assert.Contains(Required, SaveLookup(page, Main + "FieldTitle", " ", land, "Land"));
            SaveLookup(page, Main + "FieldTitle", "Quay", land, "Land");
            // The null drops the add-to-default-view box, so Berth is created but left out of the
            // default view.
            _site.Browser.Submit(_site.Get("_layouts/FldNew.aspx?List=" + list), Main + "FieldTitle", "Berth", Main + "OptionalSettings$onetidIOAddToDefView", null, Main + "OkButton", "OK");
            Assert.Contains(">Berth</a></td><td>Text</td>", _site.Get("_layouts/listedit.aspx?List=" + list));
            page = _site.Get("Lists/Harbours/AllItems.aspx");
            Assert.Contains("<th class=\"ms-vh2\">Quay</th>", page);
            // The dependent column's header, two trailing spaces included, as the page renders it.
            Assert.Contains("<th class=\"ms-vh2\">Quay:Land  </th>", page);
            Assert.DoesNotContain(">Berth</th>", page);
        }

        [Fact]
        public void CreateRefusesAListWithoutAName()
        {
            string page = _site.Browser.Submit(_site.Get("_layouts/create.aspx"), Main + "ListTitle", " ", Main + "Template", "GenericList", Main + "CreateButton", "Create");
            Assert.Contains(Required, page);
            // The home page must show no list made under a fallback name.
            Assert.DoesNotContain("/Lists/List/", _site.Get("default.aspx"));
        }

        [Fact]
        public void ItemFormsGoBackToTheirSourceAfterSaveOrCancel()
        {
            _site.CreateList("Errands");
            // Source carries an escaped absolute URL to the home page.
            string source = "?Source=" + System.Uri.EscapeDataString(_site.Host.SiteUrl + "default.aspx");
            _site.Browser.Submit(_site.Get("Lists/Errands/NewForm.aspx" + source), Main + "ff_Title$ctl00$TextField", "Post", Main + "SaveButton", "Save");
            Assert.Equal("/default.aspx", _site.Browser.Url.AbsolutePath);
            // Cancel also returns to Source; ID=1 is the item saved just above.
            _site.Browser.Submit(_site.Get("Lists/Errands/EditForm.aspx" + source + "&ID=1"), Main + "CancelButton", "Close");
            Assert.Equal("/default.aspx", _site.Browser.Url.AbsolutePath);
        }

        [Fact]
        public void ANewViewNarrowsALookupsChoicesAndANewFolderIsMadeInALibrary()
        {
            string docks = LandList("Docks", "North dock", "North", "South dock", "South");
            string settings = _site.Get("_layouts/listedit.aspx?List=" + docks);
            // Opens the "Create view" link from the list's settings page; the href is HTML-decoded
            // before use.
            string page = _site.Browser.Get(_site.Host.SiteUrl.TrimEnd('/') + SiteSession.Decode(Regex.Match(settings, "href=\"([^\"]+)\">Create view<").Groups[1].Value));
            page = _site.Browser.Submit(page, Main + "ViewName", "Northern", Main + "FilterField", "Land", Main + "FilterValue", "North", Main + "OkButton", "OK");
            // A new view gets its own page, named after the view.
            Assert.Equal("/Lists/Docks/Northern.aspx", _site.Browser.Url.AbsolutePath);
            Assert.DoesNotContain("South dock", page);

            string list = _site.CreateList("Ships");
            page = LookupPage(list, "Dock", Target(docks));
            // Checking the filter-by-view box with a postback makes the page offer the list's
            // views; the name is sent again to keep it.
            page = _site.Browser.Submit(page, Main + "FieldTitle", "Dock", Editor + "ifcDisplayColumn$CheckUseFilterByView", "on", "__EVENTTARGET", Editor + "ifcDisplayColumn$CheckUseFilterByView");
            // Reads the value behind the option labelled Northern, which the save below posts.
            string view = Regex.Match(page, "<option value=\"([^\"]+)\">Northern</option>").Groups[1].Value;
            SaveLookup(page, Main + "FieldTitle", "Dock", Editor + "ifcDisplayColumn$DropDownView", view);
            // Keeps only the Dock dropdown, lazily up to its closing tag, so other parts of the
            // form cannot match.
            page = Regex.Match(_site.Get("Lists/Ships/NewForm.aspx"), "ff_Dock_Lookup\">.*?</select>", RegexOptions.Singleline).Value;
            Assert.Contains("North dock", page);
            Assert.DoesNotContain("South dock", page);

            _site.Browser.Submit(_site.Get("_layouts/create.aspx"), Main + "ListTitle", "Papers", Main + "Template", "DocumentLibrary", Main + "CreateButton", "Create");
            // Follows the library's "New Folder" link from its all-items page.
            page = _site.Browser.Get(_site.Host.SiteUrl.TrimEnd('/') + SiteSession.Decode(Regex.Match(_site.Get("Papers/Forms/AllItems.aspx"), "href=\"([^\"]+)\">New Folder<").Groups[1].Value));
            page = _site.Browser.Submit(page, Main + "FolderName", "Minutes", Main + "OkButton", "Save");
            // The folder is listed with a link whose RootFolder is the escaped folder path.
            Assert.Contains("RootFolder=%2fPapers%2fMinutes\">Minutes</a>", page);
        }
    }
}
