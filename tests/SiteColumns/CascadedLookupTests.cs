/*
 * Creates cascaded lookup columns through the site's column pages and then drives the list forms
 * that use them, all in one shared SiteSession. Helpers build the lists: LandList makes a list
 * with a text column Land and its items, and FormList makes a list with a choice column Land.
 * AddCascaded picks the looked-up list with one postback and then posts the display, parent and
 * filter columns. On the item forms, Refresh posts back to one lookup's update panel as its script
 * does, and Choices reads that panel's HTML so the options the parent value allows can be checked.
 * Lists are given different titles in each test because the session is shared.
 */
using System;
using System.Text.RegularExpressions;
using CysaRix.Tests.Helpers;
using Xunit;

namespace CysaRix.Tests.SiteColumns
{
    public class CascadedLookupTests : IClassFixture<SiteSession>
    {
        /// <summary>
        /// Prefix of the form field names on the site's pages.
        /// </summary>
        private const string Main = SiteSession.Main;
        /// <summary>
        /// Prefix of the controls in the cascaded lookup's settings section of the column page.
        /// </summary>
        private const string Editor = Main + "FieldEditor$ifsLookupColumnSettings$";
        private const string Type = "CysaRix.CascadedLookup";
        private readonly SiteSession _site;

        public CascadedLookupTests(SiteSession site)
        {
            _site = site;
        }

        private static string Braced(string list)
        {
            // Unescapes a list id taken from a URL and wraps it in exactly one pair of braces, so
            // both "%7Bx%7D" and "x" become "{x}", which is the form the list dropdowns expect.
            return "{" + Uri.UnescapeDataString(list).Trim('{', '}') + "}";
        }

        private void AddColumn(string list, string title, string type, params string[] settings)
        {
            string page = _site.Get("_layouts/FldNew.aspx?List=" + list + "&FieldType=" + type);
            // The settings are posted together with the title, the type and the OK button in one
            // submit.
            _site.Browser.Submit(page, SiteSession.Append(settings, Main + "FieldTitle", title, Main + "FieldType", type, Main + "OkButton", "OK"));
        }

        /// <summary>Adds a cascaded lookup on the column page: the list looked up (chosen with a postback), then the settings.</summary>
        private string AddCascaded(string list, string title, string target, string parent, string filter, params string[] settings)
        {
            string page = _site.Get("_layouts/FldNew.aspx?List=" + list + "&FieldType=" + Type);
            string[] common = { Main + "FieldTitle", title, Main + "FieldType", Type, Editor + "ifcGetInformationInThisList$DropDownList", Braced(target) };
            // The first submit names the list dropdown as the event target, so the page reloads
            // with that list's columns available.
            page = _site.Browser.Submit(page, SiteSession.Append(common, "__EVENTTARGET", Editor + "ifcGetInformationInThisList$DropDownList"));
            // The second submit clears the event target, so it is a plain OK that saves the column
            // with Title as the display column and the given parent and filter columns.
            return _site.Browser.Submit(page, SiteSession.Append(SiteSession.Append(common, settings), "__EVENTTARGET", string.Empty,
                Editor + "ifcDispayColumn$DropDownField", "Title", Editor + "ifcParentColumn$DropDownParentLookupColumn", parent,
                Editor + "ifcFilterColumn$DropDownCascadedFilterColumn", filter, Main + "FieldEditor$ifsCompatibilityMode$FormDatabaseMode$listDatabaseMode", "0", Main + "OkButton", "OK"));
        }

        /// <summary>A list with a text column Land and these items (title, land).</summary>
        private string LandList(string web, string title, params string[] items)
        {
            // web is "" for the root web or a subsite path such as "team/", and is put in front of
            // every URL.
            string page = _site.Browser.Submit(_site.Get(web + "_layouts/create.aspx"), Main + "ListTitle", title, Main + "Template", "GenericList", Main + "CreateButton", "Create");
            // The list id is read from the list-settings link on the page after creation, and
            // Braced unescapes it before use.
            string list = Regex.Match(page, "listedit.aspx\\?List=([^\"&]+)").Groups[1].Value;
            string field = _site.Get(web + "_layouts/FldNew.aspx?List=" + list + "&FieldType=Text");
            _site.Browser.Submit(field, Main + "FieldTitle", "Land", Main + "FieldType", "Text", Main + "OkButton", "OK");
            // Items come in pairs of title and land, so "Hills", "North", "Lakes", "North" adds
            // two items.
            for (int i = 0; i < items.Length; i += 2)
            {
                _site.AddItem(web + "Lists/" + title, Main + "ff_Title$ctl00$TextField", items[i], Main + "ff_Land$ctl00$TextField", items[i + 1]);
            }
            return list;
        }

        /// <summary>A list with a choice column Land (North, South).</summary>
        private string FormList(string title)
        {
            string list = _site.CreateList(title);
            // Choices are separated by a newline, giving North and South.
            AddColumn(list, "Land", "Choice", Main + "Choices", "North\nSouth");
            return list;
        }

        /// <summary>Posts the form back to a lookup's update panel content, as its script does when the parent changes.</summary>
        private string Refresh(string page, string column, params string[] fields)
        {
            // The fields come first, and the event target is the lookup's content panel, so only
            // that lookup is rebuilt from the values posted.
            return _site.Browser.Submit(page, SiteSession.Append(fields, "__EVENTTARGET", Main + "ff_" + column + "$_Content", "__EVENTARGUMENT", string.Empty));
        }

        private static string Choices(string page, string column)
        {
            // The panel's id has "__Content" where the form name has "$_Content"; Singleline lets
            // the lazy match span lines and stop at the first closing div.
            return Regex.Match(page, "ff_" + column + "__Content\">(.*?)</div>", RegexOptions.Singleline).Groups[1].Value;
        }

        [Fact]
        public void ColumnsAreAddedIntoThisOrAnotherWebWithParentAndFilterColumnsSingleOrMultiple()
        {
            string towns = LandList(string.Empty, "Towns");
            LandList("team/", "Shops");
            string visits = FormList("Visits");
            // A single-value lookup in the same web, filtered by Land against this list's own
            // Land.
            AddCascaded(visits, "Town", towns, "Land", "Land");

            string page = _site.Get("_layouts/FldNew.aspx?List=" + visits + "&FieldType=" + Type);
            // The subsite's value is read from its option in the web dropdown, since the value
            // itself is not known in advance.
            string team = Regex.Match(page, "<option value=\"([^\"]+)\">Team Site</option>").Groups[1].Value;
            string[] common = { Main + "FieldTitle", "Shops", Main + "FieldType", Type, Editor + "ifcGetInformationInThisSite$DropDownWeb", team };
            // Choosing the web posts back first so that the list dropdown fills with that web's
            // lists, then the list is chosen with a second postback.
            page = _site.Browser.Submit(page, SiteSession.Append(common, "__EVENTTARGET", Editor + "ifcGetInformationInThisSite$DropDownWeb"));
            string shops = Regex.Match(page, "value=\"([^\"]+)\">Shops</option>").Groups[1].Value;
            common = SiteSession.Append(common, Editor + "ifcGetInformationInThisList$DropDownList", shops);
            page = _site.Browser.Submit(page, SiteSession.Append(common, "__EVENTTARGET", Editor + "ifcGetInformationInThisList$DropDownList"));
            Assert.Matches("selected=\"selected\" value=\"[^\"]+\">Shops</option>", page);
            // This time the multiple-values box is on, and the column listing then shows the
            // multiple-values type.
            page = _site.Browser.Submit(page, SiteSession.Append(common, "__EVENTTARGET", string.Empty, Editor + "ifcDispayColumn$DropDownField", "Title",
                Editor + "ifcDispayColumn$CheckAllowMultiValue", "on", Editor + "ifcParentColumn$DropDownParentLookupColumn", "Land",
                Editor + "ifcFilterColumn$DropDownCascadedFilterColumn", "Land", Main + "FieldEditor$ifsCompatibilityMode$FormDatabaseMode$listDatabaseMode", "0", Main + "OkButton", "OK"));
            Assert.Contains(">Town</a></td><td>Cascaded lookup</td>", page);
            Assert.Contains(">Shops</a></td><td>Cascaded lookup (multiple values)</td>", page);

            page = _site.Get("_layouts/FldEdit.aspx?List=" + visits + "&Field=Shops");
            Assert.Contains("_LabelWeb\">Team Site</span>", page);
            Assert.Contains("_LabelList\">Shops</span>", page);
            // Whitespace is collapsed so the pattern can reach from the dropdown's name to its
            // selected option across lines, which . does not cross by default.
            Assert.Matches("DropDownParentLookupColumn\".*?selected=\"selected\" value=\"Land\"", Regex.Replace(page, "\\s+", " "));
            Assert.Matches("DropDownCascadedFilterColumn\".*?selected=\"selected\" value=\"Land\"", Regex.Replace(page, "\\s+", " "));
        }

        [Fact]
        public void ChoosingTheParentNarrowsTheChoicesInTurnAndTheLookupIsSavedAndShownAsALink()
        {
            // Hills and Lakes lie North and Coast lies South, so choosing North must leave Coast
            // out.
            string regions = LandList(string.Empty, "Regions", "Hills", "North", "Lakes", "North", "Coast", "South");
            string quarters = _site.CreateList("Quarters");
            AddColumn(quarters, "Region", "Lookup", Main + "LookupList", Braced(regions), Main + "LookupField", "Title");
            // Uphill looks up region 1 (Hills) and Shore looks up region 2 (Lakes), so region 1
            // must leave Shore out.
            _site.AddItem("Lists/Quarters", Main + "ff_Title$ctl00$TextField", "Uphill", Main + "ff_Region$Lookup", "1");
            _site.AddItem("Lists/Quarters", Main + "ff_Title$ctl00$TextField", "Shore", Main + "ff_Region$Lookup", "2");
            string trips = FormList("Trips");
            AddCascaded(trips, "Region", regions, "Land", "Land");
            // The second lookup cascades from the first, using the Region lookup as both parent
            // and filter.
            AddCascaded(trips, "Quarter", quarters, "Region", "Region");

            string title = Main + "ff_Title$ctl00$TextField", land = Main + "ff_Land$ctl00$DropDownChoice";
            string page = _site.Get("Lists/Trips/NewForm.aspx");
            Assert.Contains("$create(CysaRix.SiteColumns.CascadedLookup, {\"name\":\"" + Main + "ff_Quarter$_Content\"", page);
            page = Refresh(page, "Region", title, "Trip", land, "North");
            Assert.Contains(">Hills</option>", Choices(page, "Region"));
            Assert.DoesNotContain("Coast", Choices(page, "Region"));
            // Region 1 is posted as the parent value, so only quarters whose Region is item 1
            // remain.
            page = Refresh(page, "Quarter", title, "Trip", land, "North", Main + "ff_Region$Lookup", "1");
            Assert.Contains("value=\"1\">Uphill</option>", Choices(page, "Quarter"));
            Assert.DoesNotContain("Shore", Choices(page, "Quarter"));

            page = _site.Browser.Submit(page, title, "Trip", land, "North", Main + "ff_Region$Lookup", "1", Main + "ff_Quarter$Lookup", "1", Main + "SaveButton", "Save");
            // The saved item appears in the list view with both lookups as links to their items.
            Assert.Matches("DispForm.aspx\\?ID=1\">Trip</a>.*ID=1&amp;RootFolder=\\*\">Hills</a>.*ID=1&amp;RootFolder=\\*\">Uphill</a>", page);
            Assert.Contains("ID=1&amp;RootFolder=*\">Uphill</a>", _site.Get("Lists/Trips/DispForm.aspx?ID=1"));
        }

        [Fact]
        public void TheAddNewLinkOpensTheNewFormAndTheItemJustAddedIsSelected()
        {
            string harbours = LandList(string.Empty, "Harbours");
            string cruises = FormList("Cruises");
            // The custom adding option shows an add-new link with this text in place of the
            // default.
            AddCascaded(cruises, "Harbour", harbours, "Land", "Land",
                Editor + "ifcItemsAdding$ItemsAdding", "RadioCustomAdding", Editor + "ifcItemsAdding$TextAddNewLinkText", "Another harbour");

            string land = Main + "ff_Land$ctl00$DropDownChoice";
            string form = Refresh(_site.Get("Lists/Cruises/NewForm.aspx"), "Harbour", land, "South");
            // Decoded first so the script can be matched as plain text; the dialog's callback
            // posts back with NewItemAdded only when the dialog returns 1.
            Assert.Contains("OpenPopUpPageWithTitle( '\\u002FLists\\u002FHarbours\\u002FNewForm.aspx', function(result, arg){if(result == 1){__doPostBack('"
                + Main + "ff_Harbour$_Content','NewItemAdded')}} );return false;\">Another harbour</a>", SiteSession.Decode(form));

            // The dialog is a frame of its own.
            Browser frame = new Browser();
            frame.SignInAs(_site.Host.SiteUrl, "CYSARIX\\ada");
            string dialog = frame.Submit(frame.Get(_site.Host.SiteUrl + "Lists/Harbours/NewForm.aspx?IsDlg=1"),
                Main + "ff_Title$ctl00$TextField", "Newport", Main + "ff_Land$ctl00$TextField", "South", Main + "SaveButton", "Save");
            // Saving in dialog mode closes the dialog with result 1, the value the callback above
            // checks.
            Assert.Contains("commonModalDialogClose(1, null)", dialog);
            // Replays the callback's postback, with the NewItemAdded argument and no lookup chosen
            // yet.
            string page = _site.Browser.Submit(form, land, "South", Main + "ff_Harbour$Lookup", "0",
                "__EVENTTARGET", Main + "ff_Harbour$_Content", "__EVENTARGUMENT", "NewItemAdded");
            // Newport is the first item in Harbours and lies South like the posted Land, so it is
            // listed and selected.
            Assert.Contains("selected=\"selected\" value=\"1\">Newport</option>", Choices(page, "Harbour"));
        }

        [Fact]
        public void AColumnIsConvertedToMultipleValuesAndBackKeepingTheValues()
        {
            string ports = LandList(string.Empty, "Ports", "Northport", "North");
            string ships = FormList("Ships");
            AddCascaded(ships, "Port", ports, "Land", "Land");
            string land = Main + "ff_Land$ctl00$DropDownChoice";
            string form = Refresh(_site.Get("Lists/Ships/NewForm.aspx"), "Port", land, "North");
            // The form is refreshed for North first so that Northport, item 1, is one of the
            // choices when the item is saved.
            _site.Browser.Submit(form, Main + "ff_Title$ctl00$TextField", "Ark", land, "North", Main + "ff_Port$Lookup", "1", Main + "SaveButton", "Save");

            string[] settings = { Main + "FieldTitle", "Port", Editor + "ifcDispayColumn$DropDownField", "Title", Editor + "ifcParentColumn$DropDownParentLookupColumn", "Land",
                Editor + "ifcFilterColumn$DropDownCascadedFilterColumn", "Land", Main + "FieldEditor$ifsCompatibilityMode$FormDatabaseMode$listDatabaseMode", "0", Main + "OkButton", "OK" };
            // The same settings are posted with the multiple-values box turned on.
            string page = _site.Browser.Submit(_site.Get("_layouts/FldEdit.aspx?List=" + ships + "&Field=Port"),
                SiteSession.Append(settings, Editor + "ifcDispayColumn$CheckAllowMultiValue", "on"));
            Assert.Contains(">Port</a></td><td>Cascaded lookup (multiple values)</td>", page);
            // The item's existing value still names item 1, Northport, in the multi-value picker.
            Assert.Contains("name=\"" + Main + "ff_Port$MultiLookupPicker$initial\" type=\"hidden\" value=\"1|tNorthport\"", _site.Get("Lists/Ships/EditForm.aspx?ID=1"));

            // Posting the box as null turns multiple values off again, as the column type checked
            // next shows.
            page = _site.Browser.Submit(_site.Get("_layouts/FldEdit.aspx?List=" + ships + "&Field=Port"), SiteSession.Append(settings, Editor + "ifcDispayColumn$CheckAllowMultiValue", null));
            Assert.Contains(">Port</a></td><td>Cascaded lookup</td>", page);
            // After the column goes back to a single value, the item still has Northport selected.
            Assert.Contains("selected=\"selected\" value=\"1\">Northport</option>", Choices(_site.Get("Lists/Ships/EditForm.aspx?ID=1"), "Port"));
        }
    }
}
