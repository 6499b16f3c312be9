/*
 * Drives the site through a browser session to test the Parent selector column type from end to
 * end. It covers adding the column with its editor options, the forms and links the column
 * produces, the refusal of cyclic parents, the picker dialog's search, and converting a
 * self-lookup column to this type and back. Each test creates its own list on the shared
 * SiteSession fixture. It adds columns through AddColumn and items through the fixture, then
 * asserts on the returned HTML. Every posted key is built from the Main prefix, so it must match
 * the host's control names exactly.
 */
using System.Text.RegularExpressions;
using CysaRix.Tests.Helpers;
using Xunit;

namespace CysaRix.Tests.SiteColumns
{
    public class ParentSelectorTests : IClassFixture<SiteSession>
    {
        private const string Main = SiteSession.Main;
        /// <summary>
        /// Prefix of the lookup settings controls inside the column editor; each editor option that
        /// AddColumn and the tests post is this prefix plus a control name.
        /// </summary>
        private const string Editor = Main + "FieldEditor$ifsLookupColumnSettings$ifcDisplayColumn$";
        private readonly SiteSession _site;

        public ParentSelectorTests(SiteSession site)
        {
            _site = site;
        }

        /// <summary>Adds a Parent selector column on the column page, with its editor's settings.</summary>
        private string AddColumn(string list, string title, params string[] settings)
        {
            // The new-column page is fetched first so that the submit below posts back with that
            // page's own form state.
            string page = _site.Get("_layouts/FldNew.aspx?List=" + list + "&FieldType=CysaRix.ParentSelector");
            // The caller's settings come first, followed by the fixed fields: display column
            // Title, compatibility mode 0 and the OK button. The result is the page the browser
            // lands on after saving, which the tests read as the list settings page listing the
            // columns.
            return _site.Browser.Submit(page, SiteSession.Append(settings, Main + "FieldTitle", title, Main + "FieldType", "CysaRix.ParentSelector",
                Editor + "DropDownField", "Title", Main + "FieldEditor$ifsCompatibilityMode$FormDatabaseMode$listDatabaseMode", "0", Main + "OkButton", "OK"));
        }

        [Fact]
        public void ColumnsAreAddedOnTheColumnPageSingleMultipleAndWithThePicker()
        {
            string list = _site.CreateList("Chapters");
            // Hierarchical integrity is turned on, and the description contains angle brackets so
            // that the form check below can see them encoded.
            AddColumn(list, "Parent", Editor + "CheckHierarchicalIntegrity", "on", Main + "FieldDescription", "The chapter <above>");
            AddColumn(list, "Parents", Editor + "CheckAllowMultiValue", "on");
            string settings = AddColumn(list, "Picked", Editor + "CheckUsePickerDialog", "on");
            // The settings page names the type for each column: the multi-value column gets the
            // "(multiple values)" label, and the picker column gets the plain one.
            Assert.Contains(">Parent</a></td><td>Parent selector</td>", settings);
            Assert.Contains(">Parents</a></td><td>Parent selector (multiple values)</td>", settings);
            Assert.Contains(">Picked</a></td><td>Parent selector</td>", settings);

            string form = _site.Get("Lists/Chapters/NewForm.aspx");
            Assert.Contains("name=\"" + Main + "ff_Parent$Lookup\"", form);
            // The description must appear HTML-encoded beneath the control.
            Assert.Contains("<br/><span class=\"ms-formdescription\">The chapter &lt;above&gt;</span></td>", form);
            Assert.Contains("name=\"" + Main + "ff_Parents$ctl00$MultiLookupPicker\"", form);
            Assert.Contains("EntityEditorBrowse(", form);
            string page = _site.AddItem("Lists/Chapters", Main + "ff_Title$ctl00$TextField", "One");
            // The multi-lookup picker posts the id and text as "1|tOne", which links item Two to
            // item One.
            page = _site.AddItem("Lists/Chapters", Main + "ff_Title$ctl00$TextField", "Two", Main + "ff_Parents$ctl00$MultiLookupPicker", "1|tOne");
            // In the list view, Two's row must show its own link first and then a link to item 1,
            // One.
            Assert.Matches("DispForm.aspx\\?ID=2\">Two</a>.*ID=1&amp;RootFolder=\\*\">One</a>", page);
        }

        [Fact]
        public void AParentIsChosenFromTheSameListShownAsALinkAndACycleIsRefused()
        {
            string list = _site.CreateList("Tree");
            AddColumn(list, "Parent", Editor + "CheckHierarchicalIntegrity", "on");
            _site.AddItem("Lists/Tree", Main + "ff_Title$ctl00$TextField", "Root");
            string page = _site.AddItem("Lists/Tree", Main + "ff_Title$ctl00$TextField", "Child", Main + "ff_Parent$Lookup", "1");
            // Child's parent is rendered as a listform.aspx link of page type 4 that points to
            // item 1 of the same list.
            Assert.Matches("DispForm.aspx\\?ID=2\">Child</a>.*<a href=\"/_layouts/listform.aspx\\?PageType=4&amp;ListId=[^\"]+&amp;ID=1&amp;RootFolder=\\*\">Root</a>", page);
            Assert.Contains("ID=1&amp;RootFolder=*\">Root</a>", _site.Get("Lists/Tree/DispForm.aspx?ID=2"));

            page = _site.Get("Lists/Tree/EditForm.aspx?ID=1");
            // On item 1's edit form the parent choices leave out the item itself but offer its
            // child.
            Assert.DoesNotContain("value=\"1\">Root", page);
            Assert.Contains("value=\"2\">Child", page);
            // Making Child (item 2) the parent of Root would close a loop, so the save is refused
            // and the browser stays on item 1's edit form.
            page = _site.Browser.Submit(page, Main + "ff_Title$ctl00$TextField", "Root", Main + "ff_Parent$Lookup", "2", Main + "SaveButton", "Save");
            Assert.Contains("cannot have cyclic references", page);
            Assert.Contains("/EditForm.aspx?ID=1", _site.Browser.Url.ToString());
        }

        [Fact]
        public void ThePickerDialogFindsItemsByTypedText()
        {
            string list = _site.CreateList("Topics");
            AddColumn(list, "Picked", Editor + "CheckUsePickerDialog", "on");
            foreach (string title in new[] { "Alpha", "Beta", "Gamma" })
            {
                _site.AddItem("Lists/Topics", Main + "ff_Title$ctl00$TextField", title);
            }
            // The picker call carries two quoted arguments: group 1 is the editor's id and group 2
            // is the dialog URL, still HTML-encoded.
            Match browse = Regex.Match(_site.Get("Lists/Topics/NewForm.aspx"), "EntityEditorBrowse\\('([^']*)', '([^']*)'\\)");
            // The dialog is opened at the site root joined with the decoded URL, with the editor
            // id added as the EntityEditor parameter.
            string picker = _site.Browser.Get(_site.Host.SiteUrl.TrimEnd('/') + SiteSession.Decode(browse.Groups[2].Value) + "&EntityEditor=" + browse.Groups[1].Value);
            string query = Main + "PickerDialog$queryControl$";
            // A search for "bet" in the Title column must return only Beta; it was the second item
            // added, so its key is 2.
            string found = _site.Browser.Submit(picker, query + "queryTextBox", "bet", query + "dropDownList", "Title", query + "queryButton", "Search");
            Assert.Contains("data-key=\"2\" data-text=\"Beta\"", found);
            Assert.DoesNotContain("Alpha", found);

            // The picker's hidden span carries only the display text Beta, and the save resolves
            // it to item 2.
            string page = _site.AddItem("Lists/Topics", Main + "ff_Title$ctl00$TextField", "Delta", Main + "ff_Picked$LookupWithPickerFld$hiddenSpanData", "Beta");
            Assert.Contains("ID=2&amp;RootFolder=*\">Beta</a>", page);
        }

        [Fact]
        public void ASelfLookupIsConvertedToAParentSelectorAndBack()
        {
            string list = _site.CreateList("Steps");
            // Turns the URL-escaped list id into an id wrapped in exactly one pair of braces, the
            // form posted as LookupList below.
            string listId = "{" + System.Uri.UnescapeDataString(list).Trim('{', '}') + "}";
            string page = _site.Get("_layouts/FldNew.aspx?List=" + list + "&FieldType=Lookup");
            page = _site.Browser.Submit(page, Main + "FieldTitle", "Up", Main + "FieldType", "Lookup", Main + "LookupList", listId, Main + "LookupField", "Title", Main + "OkButton", "OK");
            Assert.Contains(">Up</a></td><td>Lookup</td>", page);

            page = _site.Get("_layouts/FldNew.aspx?List=" + list + "&FieldType=CysaRix.ParentSelector");
            // On the Parent selector's new-column page, the existing lookup Up is named and
            // Convert is pressed. The browser must end up on FldEditEx.aspx, and the list settings
            // must then show Up with the new type.
            page = _site.Browser.Submit(page, Main + "FieldEditor$ctl02$ctl02$ctl03", "Up", Main + "FieldEditor$ctl02$ctl02$BtnConvert", "Convert");
            Assert.Contains("FldEditEx.aspx", _site.Browser.Url.ToString());
            Assert.Contains(">Up</a></td><td>Parent selector</td>", _site.Get("_layouts/listedit.aspx?List=" + list));

            page = _site.Get("_layouts/FldEdit.aspx?List=" + list + "&Field=Up");
            // Pressing Convert on the column's edit page turns it back into a plain Lookup.
            page = _site.Browser.Submit(page, Main + "FieldEditor$ctl02$ctl02$BtnConvert", "Convert");
            Assert.Contains(">Up</a></td><td>Lookup</td>", page);
        }
    }
}
