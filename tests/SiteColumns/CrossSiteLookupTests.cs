/*
 * Tests a cross-site lookup column whose source list lives in the team web. TeamList builds a
 * source list there with a text column, Land. ChooseList walks the new-column page through two
 * postbacks, web then list, and returns the choices made so far in chosen. Save resubmits those
 * choices plus the display column and OK, so chosen must come from the page being saved. The tests
 * then pick items through a drop-down, the multiple selector and the picker dialog, add items
 * online, and follow the links rendered into the other web.
 */
using System.Text.RegularExpressions;
using CysaRix.Tests.Helpers;
using Xunit;

namespace CysaRix.Tests.SiteColumns
{
    public class CrossSiteLookupTests : IClassFixture<SiteSession>
    {
        private const string Main = SiteSession.Main;
        private const string Editor = Main + "FieldEditor$ifsLookupColumnSettings$";
        private const string Type = "CysaRix.CrossSiteLookup";
        private readonly SiteSession _site;

        public CrossSiteLookupTests(SiteSession site)
        {
            _site = site;
        }

        /// <summary>A list of the team web with a text column Land and these items (title, land).</summary>
        private void TeamList(string title, params string[] items)
        {
            // Creates the list in the team web from the GenericList template.
            string page = _site.Browser.Submit(_site.Get("team/_layouts/create.aspx"), Main + "ListTitle", title, Main + "Template", "GenericList", Main + "CreateButton", "Create");
            // The list id is taken from the listedit link in the page returned by the create form.
            string list = Regex.Match(page, "listedit.aspx\\?List=([^\"&]+)").Groups[1].Value;
            _site.Browser.Submit(_site.Get("team/_layouts/FldNew.aspx?List=" + list + "&FieldType=Text"), Main + "FieldTitle", "Land", Main + "FieldType", "Text", Main + "OkButton", "OK");
            // Items come in title/land pairs, so an odd count makes items[i + 1] throw.
            for (int i = 0; i < items.Length; i += 2)
            {
                _site.AddItem("team/Lists/" + title, Main + "ff_Title$ctl00$TextField", items[i], Main + "ff_Land$ctl00$TextField", items[i + 1]);
            }
        }

        /// <summary>The column page of a new cross-site lookup with a list of the team web chosen (the web, then the list, each with a postback).</summary>
        private string ChooseList(string list, string title, string target, out string[] chosen)
        {
            string page = _site.Get("_layouts/FldNew.aspx?List=" + list + "&FieldType=" + Type);
            // Reads the value of the web option labelled Team Site.
            string team = Regex.Match(page, "<option value=\"([^\"]+)\">Team Site</option>").Groups[1].Value;
            chosen = new[] { Main + "FieldTitle", title, Main + "FieldType", Type, Editor + "ifcGetInformationInThisSite$DropDownWeb", team };
            // Setting __EVENTTARGET to the drop-down's name makes this post a postback for that
            // control rather than a save.
            page = _site.Browser.Submit(page, SiteSession.Append(chosen, "__EVENTTARGET", Editor + "ifcGetInformationInThisSite$DropDownWeb"));
            // The optional selected attribute lets the match work whether or not the list comes
            // back preselected.
            string targetId = Regex.Match(page, "<option (?:selected=\"selected\" )?value=\"([^\"]+)\">" + target + "</option>").Groups[1].Value;
            // The list choice is added to chosen, and the caller gets it back, so that every later
            // post repeats the web and the list.
            chosen = SiteSession.Append(chosen, Editor + "ifcGetInformationInThisList$DropDownList", targetId);
            return _site.Browser.Submit(page, SiteSession.Append(chosen, "__EVENTTARGET", Editor + "ifcGetInformationInThisList$DropDownList"));
        }

        /// <summary>Adds a cross-site lookup into a list of the team web, showing its title, with these settings.</summary>
        private string AddColumn(string list, string title, string target, params string[] settings)
        {
            string[] chosen;
            return Save(ChooseList(list, title, target, out chosen), chosen, settings);
        }

        private string Save(string page, string[] chosen, params string[] settings)
        {
            // The caller's settings sit between chosen and these fixed pairs. __EVENTTARGET is
            // emptied so the post counts as the OK button, with Title as the display column and
            // mode 0.
            return _site.Browser.Submit(page, SiteSession.Append(SiteSession.Append(chosen, settings), "__EVENTTARGET", string.Empty, Editor + "ifcDisplayColumn$DropDownField", "Title",
                Main + "FieldEditor$ifsCompatibilityMode$FormDatabaseMode$listDatabaseMode", "0", Main + "OkButton", "OK"));
        }

        [Fact]
        public void ColumnsLookIntoAListOfAnotherWebWithViewFilterPickerColumnsSingleOrMultiple()
        {
            TeamList("Depots");
            string list = _site.CreateList("Deliveries");
            string[] chosen;
            string page = ChooseList(list, "Depot", "Depots", out chosen);
            // No unfilled format placeholder such as {0} and no literal Non Empty String text may
            // appear on the page.
            Assert.DoesNotMatch("\\{\\d\\}|Non Empty String", page);
            // The All Items view id is read from the page that the list postback returned.
            string view = Regex.Match(page, "<option (?:selected=\"selected\" )?value=\"([^\"]+)\">All Items</option>").Groups[1].Value;
            string[] settings = { Editor + "ifcDisplayColumn$CheckUseFilterByView", "on", Editor + "ifcDisplayColumn$DropDownView", view,
                Editor + "ifcDisplayColumn$CheckUsePickerDialog", "on", Editor + "ifcDisplayColumn$PickerShowFieldsPicker", "Land|tLand" };
            // The columns chosen for the picker stay over a post back (here one refused for want of a name).
            Assert.Contains("name=\"" + Editor + "ifcDisplayColumn$PickerShowFieldsPicker\" value=\"Land|tLand\"", Save(page, SiteSession.Append(chosen, Main + "FieldTitle", string.Empty), settings));
            Save(page, chosen, settings);
            // The second column, Depots, allows multiple values.
            page = AddColumn(list, "Depots", "Depots", Editor + "ifcDisplayColumn$CheckAllowMultiValue", "on");
            Assert.Contains(">Depot</a></td><td>Cross-site lookup</td>", page);
            Assert.Contains(">Depots</a></td><td>Cross-site lookup (multiple values)</td>", page);

            page = _site.Get("_layouts/FldEdit.aspx?List=" + list + "&Field=Depot");
            Assert.Contains("_LabelWeb\">Team Site</span>", page);
            Assert.Contains("_LabelList\">Depots</span>", page);
            Assert.DoesNotMatch("\\{\\d\\}|Non Empty String", page);
            Assert.Contains("CheckUseFilterByView\" type=\"checkbox\" name=\"" + Editor + "ifcDisplayColumn$CheckUseFilterByView\" checked=\"checked\"", page);
            // The initial hidden value is expected with a trailing space after the Land pair.
            Assert.Contains("name=\"" + Editor + "ifcDisplayColumn$PickerShowFieldsPicker$initial\" value=\"Land|tLand \"", page);
        }

        [Fact]
        public void AnItemOfTheOtherWebIsPickedInADropDownTheMultipleSelectorOrThePickerDialogAndShownAsALink()
        {
            TeamList("Wharves", "North quay", "North", "South quay", "South");
            string list = _site.CreateList("Moorings");
            AddColumn(list, "Wharf", "Wharves");
            AddColumn(list, "Wharves", "Wharves", Editor + "ifcDisplayColumn$CheckAllowMultiValue", "on");
            AddColumn(list, "Found", "Wharves", Editor + "ifcDisplayColumn$CheckUsePickerDialog", "on", Editor + "ifcDisplayColumn$PickerShowFieldsPicker", "Land|tLand");

            // The browse call on the new form carries the editor id and the encoded dialog
            // address. The dialog is fetched at that address with EntityEditor appended.
            Match browse = Regex.Match(_site.Get("Lists/Moorings/NewForm.aspx"), "EntityEditorBrowse\\('([^']*)', '([^']*)'\\)");
            string picker = _site.Browser.Get(_site.Host.SiteUrl.TrimEnd('/') + SiteSession.Decode(browse.Groups[2].Value) + "&EntityEditor=" + browse.Groups[1].Value);
            string query = Main + "PickerDialog$queryControl$";
            // Searching for sou in Land finds South, so only item 2, South quay, is returned.
            string found = _site.Browser.Submit(picker, query + "queryTextBox", "sou", query + "dropDownList", "Land", query + "queryButton", "Search");
            Assert.Contains("data-key=\"2\" data-text=\"South quay\"", found);
            Assert.DoesNotContain("North quay", found);

            // Wharf posts item id 1. The multiple selector posts id|ttext pairs joined by |t, here
            // items 1 and 2. The picker field posts only the text South quay.
            string page = _site.AddItem("Lists/Moorings", Main + "ff_Title$ctl00$TextField", "Berth", Main + "ff_Wharf$Lookup", "1",
                Main + "ff_Wharves$ctl00$MultiLookupPicker", "1|tNorth quay|t2|tSouth quay", Main + "ff_Found$LookupWithPickerFld$hiddenSpanData", "South quay");
            // Each value links to the item form in the team web, where PageType=4 and ID is the
            // looked-up item. The picker's text resolves to ID=2.
            Assert.Matches("DispForm.aspx\\?ID=1\">Berth</a>.*<a href=\"/team/_layouts/listform.aspx\\?PageType=4&amp;ListId=[^\"]+&amp;ID=1&amp;RootFolder=\\*\">North quay</a></td>"
                + "<td class=\"ms-vb2\">.*North quay</a>; .*South quay</a></td><td class=\"ms-vb2\">.*ID=2&amp;RootFolder=\\*\">South quay</a>", page);
            Assert.Contains("ID=1&amp;RootFolder=*\">North quay</a>", _site.Get("Lists/Moorings/DispForm.aspx?ID=1"));
        }

        [Fact]
        public void ThePickerShowsTheItemsTitleAndKeepsEachItemPickedWhenSavedUnchanged()
        {
            // Both items have the same title, so only the keys can tell them apart.
            TeamList("Locks", "Twin lock", "East", "Twin lock", "West");
            string list = _site.CreateList("Passages");
            AddColumn(list, "Lock", "Locks", Editor + "ifcDisplayColumn$CheckUsePickerDialog", "on", Editor + "ifcDisplayColumn$CheckAllowMultiValue", "on");
            // As the dialog hands over the rows picked (the second, then the first): their texts in the box, their keys beside.
            _site.AddItem("Lists/Passages", Main + "ff_Title$ctl00$TextField", "Barge", Main + "ff_Lock$LookupWithPickerFld$hiddenSpanData", "Twin lock; Twin lock",
                Main + "ff_Lock$LookupWithPickerFld$hiddenEntityKeys", "Twin%20lock=2&Twin%20lock=1");
            string page = _site.Get("Lists/Passages/EditForm.aspx?ID=1");
            Assert.Contains("hiddenSpanData\" value=\"Twin lock; Twin lock\"", page);
            // The form is resaved with the text alone and no keys. The display must still show
            // item 2 before item 1.
            _site.Browser.Submit(page, Main + "ff_Lock$LookupWithPickerFld$hiddenSpanData", "Twin lock; Twin lock", Main + "SaveButton", "Save");
            Assert.Matches("ID=2&amp;RootFolder=\\*\">Twin lock</a>.*ID=1&amp;RootFolder=\\*\">Twin lock</a>", _site.Get("Lists/Passages/DispForm.aspx?ID=1"));
        }

        [Fact]
        public void TheEditLinkOfADropDownIsRegisteredOnTheSelectAndOpensTheItemsEditForm()
        {
            TeamList("Yards", "West yard", "West");
            AddColumn(_site.CreateList("Repairs"), "Yard", "Yards", Editor + "ifcItemsEditing$listItemsEditing", "1");
            string form = _site.Get("Lists/Repairs/NewForm.aspx");
            // Captures the control id passed to the registration and the edit form address.
            Match edit = Regex.Match(form, "Lookup_RegisterItemEditMode\\('([^']+)','([^']+)', true\\)");
            // editlookup.js finds the control by its id: the select's only one (its outer element has the field control's).
            Assert.Matches("<span id=\"[^\"]+_ff_Yard\"><select name=\"[^\"]+\" id=\"" + edit.Groups[1].Value + "\" onchange=\"Lookup_UpdateEditLink\\(this\\);\">", form);
            // The edit form address, opened for item 1, shows that item.
            Assert.Contains("value=\"West yard\"", _site.Get(edit.Groups[2].Value.TrimStart('/') + "?ID=1"));
        }

        [Fact]
        public void TypedTextIsAddedOnlineAndSelectedAndTheCustomModeOffersTheNewFormLink()
        {
            TeamList("Docks", "Old dock", "North");
            TeamList("Slips");
            string list = _site.CreateList("Berths");
            // Dock adds typed text online with its own button label. Other uses the custom mode
            // with a link label.
            AddColumn(list, "Dock", "Docks", Editor + "ifcItemsAdding$ItemsAdding", "RadioOnlineAdding", Editor + "ifcItemsAdding$TextAddNewButtonText", "Add dock");
            AddColumn(list, "Other", "Slips", Editor + "ifcItemsAdding$ItemsAdding", "RadioCustomAdding", Editor + "ifcItemsAdding$TextAddNewLinkText", "New slip");

            // Old dock is item 1 in Docks, so the added Dry dock becomes item 2 and is selected.
            string page = _site.Browser.Submit(_site.Get("Lists/Berths/NewForm.aspx"), Main + "ff_Dock$txtAddNew", "Dry dock", Main + "ff_Dock$btnAddNew", "Add dock");
            Assert.Contains("selected=\"selected\" value=\"2\">Dry dock</option>", page);
            // The decoded link opens the Slips new form in a pop-up. On result 1, it posts back
            // with NewItemAdded.
            Assert.Contains("OpenPopUpPageWithTitle( '\\u002Fteam\\u002FLists\\u002FSlips\\u002FNewForm.aspx', function(result, arg){if(result == 1){__doPostBack('"
                + Main + "ff_Other','NewItemAdded')}} );return false;\">New slip</a>", SiteSession.Decode(page));

            // A second browser with its own sign-in saves Slipway through the dialog form
            // (IsDlg=1), as the pop-up would.
            Browser frame = new Browser();
            frame.SignInAs(_site.Host.SiteUrl, "CYSARIX\\ada");
            frame.Submit(frame.Get(_site.Host.SiteUrl + "team/Lists/Slips/NewForm.aspx?IsDlg=1"), Main + "ff_Title$ctl00$TextField", "Slipway", Main + "SaveButton", "Save");
            // Sends the postback that the pop-up's callback fires. The lookup still posts 0, yet
            // the new item, id 1, comes back selected.
            page = _site.Browser.Submit(page, Main + "ff_Other$Lookup", "0", "__EVENTTARGET", Main + "ff_Other", "__EVENTARGUMENT", "NewItemAdded");
            // Singleline lets .*? span lines inside the Other select, so the check sees only that
            // control's options.
            Assert.Contains("selected=\"selected\" value=\"1\">Slipway</option>", Regex.Match(page, "ff_Other_Lookup\">.*?</select>", RegexOptions.Singleline).Value);
            Assert.Contains("Dry dock", _site.Get("team/Lists/Docks/AllItems.aspx"));
        }

        [Fact]
        public void DependentColumnsShowMoreColumnsOfTheLookedUpItemAndGoWithTheLookup()
        {
            TeamList("Piers", "East pier", "East");
            string list = _site.CreateList("Landings");
            string[] chosen;
            string page = ChooseList(list, "Pier", "Piers", out chosen);
            // Finds the dependent-field checkbox whose value is Land and posts it as one more
            // setting pair.
            string land = Regex.Match(page, "name=\"([^\"]*CbxlDependentLookupFields\\$\\d+)\" value=\"Land\"").Groups[1].Value;
            page = Save(page, chosen, land, "Land");
            // The dependent column is named Pier:Land and listed with the Lookup type.
            Assert.Contains(">Pier:Land  </a></td><td>Lookup</td>", page);
            _site.AddItem("Lists/Landings", Main + "ff_Title$ctl00$TextField", "Ferry", Main + "ff_Pier$Lookup", "1");
            Assert.Contains("ID=1&amp;RootFolder=*\">East</a>", _site.Get("Lists/Landings/DispForm.aspx?ID=1"));

            // Posting back the delete control removes Pier together with its dependent column.
            page = _site.Browser.Submit(_site.Get("_layouts/FldEdit.aspx?List=" + list + "&Field=Pier"), "__EVENTTARGET", Main + "onetidDeleteItem");
            Assert.DoesNotContain(">Pier", page);
            _site.Browser.Submit(_site.Get("_layouts/FldNew.aspx?List=" + list + "&FieldType=Text"), Main + "FieldTitle", "Pier", Main + "FieldType", "Text", Main + "OkButton", "OK");
            // A new text column reusing the name Pier shows no East, so no dependent value was
            // left behind.
            Assert.DoesNotContain("East", _site.Get("Lists/Landings/DispForm.aspx?ID=1"));
        }
    }
}
