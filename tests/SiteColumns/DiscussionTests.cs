/*
 * Drives a discussion column entirely through the site's pages: the column settings page, an
 * item's new, edit and display forms, and a list view, by posting form fields and matching the
 * returned HTML. One `SiteSession` fixture is shared by every test in the class, and its browser
 * makes most requests. A second browser, signed in as another account, lets a test tell entries
 * and rights apart by author. Each test creates its own list, so items never carry over between
 * tests. The helpers build the posted control names from the prefix constants: `SaveColumn` saves
 * the column, `AddEntry` appends an entry, `Command` runs an edit or delete postback, and `Save`
 * saves the page that postback returns.
 */
using System.Text.RegularExpressions;
using CysaRix.Tests.Helpers;
using Xunit;

namespace CysaRix.Tests.SiteColumns
{
    /// <summary>
    /// xUnit builds a new instance for every test but one fixture for the class, so the constructor
    /// below runs once per test.
    /// </summary>
    public class DiscussionTests : IClassFixture<SiteSession>
    {
        private const string Main = SiteSession.Main;
        /// <summary>
        /// Control names are nested ids joined by '$', so each prefix picks out one group of
        /// controls inside the column editor.
        /// </summary>
        private const string Settings = Main + "FieldEditor$ifsDiscussionColumnSettings$";
        private const string Signature = Settings + "ifcSignature$";
        private const string Entries = Settings + "ifcEntries$";
        private readonly SiteSession _site;
        /// <summary>
        /// Keeps its own cookies, so its posts count as a second user, distinct from the fixture's
        /// browser.
        /// </summary>
        private readonly Browser _bob = new Browser();

        public DiscussionTests(SiteSession site)
        {
            _site = site;
            // Runs again in every test instance, so each test starts with this browser already
            // signed in.
            _bob.SignInAs(site.Host.SiteUrl, "CYSARIX\\bob");
        }

        /// <summary>Saves the Discussion column "Thread" on the column page (new, or the one there), with its editor's settings (name, value) over the defaults.</summary>
        private string SaveColumn(string list, bool isNew, params string[] settings)
        {
            // A new column starts from the field-type page, while an existing one is reopened by
            // its name "Thread".
            string page = _site.Get(isNew ? "_layouts/FldNew.aspx?List=" + list + "&FieldType=CysaRix.Discussion" : "_layouts/FldEdit.aspx?List=" + list + "&Field=Thread");
            // Flat name/value pairs. A null value leaves that checkbox unchecked, as the first
            // test's assertions show; otherwise these are the values each option is reset to.
            string[] defaults = { Signature + "rblDateMode", "0", Signature + "RadioSignaturePosition", "0", Entries + "RadioChronologicalOrder", "1", Signature + "chkShowUser", null,
                Entries + "CheckCommentEditing$0", null, Entries + "CheckCommentEditing$1", null, Entries + "CheckCommentEditing$2", null };
            // The title, type and OK button go last, so every save (new or edit) targets the
            // column named "Thread".
            return _site.Browser.Submit(page, SiteSession.Append(SiteSession.Append(defaults, settings), Main + "FieldTitle", "Thread", Main + "FieldType", "CysaRix.Discussion", Main + "OkButton", "OK"));
        }

        /// <summary>Adds an entry to the thread of the list's first item on its edit form, as this browser's user.</summary>
        private string AddEntry(Browser browser, string listUrl, string title, string text)
        {
            string page = browser.Get(_site.Host.SiteUrl + listUrl + "/EditForm.aspx?ID=1");
            // The text posted in the thread's text box becomes a new entry. The title is posted
            // again because the form saves it together with the entry.
            return browser.Submit(page, Main + "ff_Title$ctl00$TextField", title, Main + "ff_Thread$ctl00$TextField", text, Main + "SaveButton", "Save");
        }

        /// <summary>Runs a comment command ("command_index": 0 edit, 1 delete) on the edit form of the list's first item; gives the page.</summary>
        private string Command(Browser browser, string listUrl, string command)
        {
            string page = browser.Get(_site.Host.SiteUrl + listUrl + "/EditForm.aspx?ID=1");
            // Fakes a postback from the thread control. The argument is "command_entry", for
            // example "0_1" to edit the entry at index 1. The thread text box is sent empty so the
            // postback appends nothing.
            return browser.Submit(page, "__EVENTTARGET", Main + "ff_Thread", "__EVENTARGUMENT", command, Main + "ff_Thread$ctl00$TextField", "");
        }

        /// <summary>
        /// Posts back the page a command returned, so the entry editor's state travels with the
        /// save.
        /// </summary>
        private string Save(Browser browser, string page, string title, params string[] fields)
        {
            return browser.Submit(page, SiteSession.Append(fields, Main + "ff_Title$ctl00$TextField", title, Main + "SaveButton", "Save"));
        }

        [Fact]
        public void TheColumnPageSavesTheSettingsAndShowsThemAgain()
        {
            string list = _site.CreateList("Decisions");
            // Every option is set away from its default, so the later checks prove each value was
            // saved and not merely defaulted.
            string page = SaveColumn(list, true, Signature + "rblDateMode", "1", Signature + "RadioSignaturePosition", "1",
                Entries + "RadioChronologicalOrder", "0", Entries + "chkShowInListView", "on", Entries + "CheckCommentEditing$1", "2", Entries + "CheckCommentEditing$2", "4");
            Assert.Contains(">Thread</a></td><td>Discussion</td>", page);

            page = _site.Get("_layouts/FldEdit.aspx?List=" + list + "&Field=Thread");
            // The import drop-down only appears when a column is created (see the import test),
            // not on the edit page.
            Assert.DoesNotContain("DDLImportColumn", page);
            Assert.DoesNotMatch("name=\"[^\"]*chkShowUser\" checked", page);
            Assert.Matches("name=\"[^\"]*chkShowInListView\" checked", page);
            foreach (string chosen in new[] { "rblDateMode\" value=\"1\" checked", "RadioSignaturePosition\" value=\"1\" checked", "RadioChronologicalOrder\" value=\"0\" checked",
                "CheckCommentEditing$1\" checked=\"checked\" value=\"2\"", "CheckCommentEditing$2\" checked=\"checked\" value=\"4\"" })
            {
                Assert.Contains(chosen, page);
            }
            // The unchosen first editing checkbox keeps its value but has no checked mark.
            Assert.Contains("CheckCommentEditing$0\" value=\"1\"", page);
        }

        [Fact]
        public void EachEditAppendsASignedEntryAndTheThreadShowsInTheChosenOrder()
        {
            string list = _site.CreateList("Requests");
            // Turns on the user signature and sets date mode and signature position to 1, which
            // puts the signature, with a date, after each entry's text.
            SaveColumn(list, true, Signature + "chkShowUser", "on", Signature + "rblDateMode", "1", Signature + "RadioSignaturePosition", "1");
            _site.AddItem("Lists/Requests", Main + "ff_Title$ctl00$TextField", "Printer", Main + "ff_Thread$ctl00$TextField", "<p>Out of toner</p>");
            // The edit form's text box comes back empty even though the item has an entry, so each
            // save only ever adds a new entry.
            Assert.Equal("", Regex.Match(_bob.Get(_site.Host.SiteUrl + "Lists/Requests/EditForm.aspx?ID=1"), "<textarea[^>]*ff_Thread[^>]*>\\s*([^<]*)<").Groups[1].Value);
            string view = AddEntry(_bob, "Lists/Requests", "Printer", "Ordered a new one");

            // The default order (1) lists the newest entry first. Each entry is followed by its
            // author's profile link and the date in parentheses. The first entry's author link is
            // ID=1 because the fixture's account added it.
            string entries = "<div>Ordered a new one</div><a href='[^']*userdisp.aspx\\?ID=\\d+'>Bob Member</a>&nbsp;&nbsp;\\(\\d+/\\d+/\\d{4}\\)<br/>"
                + "<div><p>Out of toner</p></div><a href='[^']*userdisp.aspx\\?ID=1'>Ada Admin</a>&nbsp;&nbsp;\\(\\d+/\\d+/\\d{4}\\)<br/>";
            Assert.Matches(entries, view);
            Assert.Matches(entries, _site.Get("Lists/Requests/DispForm.aspx?ID=1"));
        }

        [Fact]
        public void AnEntryIsTypedInTheRichTextEditorAndShowsAsTyped()
        {
            string list = _site.CreateList("Memos");
            SaveColumn(list, true);
            string form = _site.Get("Lists/Memos/NewForm.aspx");
            // On submit the page copies the editable region's HTML (two typed lines, a typed "<") into the input it names.
            Match region = Regex.Match(form, "<div id=\"([^\"]+)\"[^>]* contentEditable=\"true\"[^>]* InputFieldId=\"([^\"]+)\"");
            Assert.Contains("RTE.RichTextEditor.transferContentsToInputField('" + region.Groups[1].Value + "');", form);
            string input = Regex.Match(form, "name=\"([^\"]+)\" id=\"" + region.Groups[2].Value + "\"").Groups[1].Value;
            _site.AddItem("Lists/Memos", Main + "ff_Title$ctl00$TextField", "Memo", input, "Two lines<div>a&lt;b</div>");
            // With the default signature position 0, the signature comes before the text and ends
            // in ":</div>". The encoded "<" is stored and shown still encoded.
            Assert.Contains(":</div>Two lines<div>a&lt;b</div><br/>", _site.Get("Lists/Memos/DispForm.aspx?ID=1"));
        }

        [Fact]
        public void AnEntryIsEditedInTheRichTextEditorAndShowsAsTyped()
        {
            string list = _site.CreateList("Notes");
            // Sets the first editing option so the entry's edit command is offered on the form.
            SaveColumn(list, true, Entries + "CheckCommentEditing$0", "1");
            _site.AddItem("Lists/Notes", Main + "ff_Title$ctl00$TextField", "Note", Main + "ff_Thread$ctl00$TextField", "Price a&lt;b");
            // "0_0" opens the only entry for editing.
            string page = Command(_site.Browser, "Lists/Notes", "0_0");
            // The entry shows in an editable region whose HTML (a new line, typed "<", ">" and a typed tag) is copied on submit into the editor it names.
            Match region = Regex.Match(page, "<div id=\"([^\"]+)\"[^>]* contentEditable=\"true\"[^>]* InputFieldId=\"([^\"]+)\"[^>]*>Price a&lt;b</div>");
            Assert.Contains("RTE.RichTextEditor.transferContentsToInputField('" + region.Groups[1].Value + "');", page);
            // The editable region feeds the column's own comment editor input rather than the text
            // box used to add entries.
            Assert.Contains("name=\"" + Main + "ff_Thread$CommentEditor\" id=\"" + region.Groups[2].Value + "\"", page);
            // The encoded tag stays text, and the display check below expects these exact
            // characters back.
            string typed = "Price a&lt;b<div>x&lt;y and 5 &gt; 4 &lt;img src=x onerror=alert(1)&gt;</div>";
            Save(_site.Browser, page, "Note", Main + "ff_Thread$CommentEditor", typed);
            Assert.Contains(":</div>" + typed + "<br/>", _site.Get("Lists/Notes/DispForm.aspx?ID=1"));
        }

        [Fact]
        public void EntriesAreEditedAndDeletedOnlyByWhomTheSettingAllows()
        {
            string list = _site.CreateList("Reviews");
            // Order 0 lists the oldest entry first. Only the third editing option is set, and
            // under it the second user may edit their own entry but not the first one.
            string[] authors = { Signature + "chkShowUser", "on", Entries + "RadioChronologicalOrder", "0", Entries + "CheckCommentEditing$2", "4" };
            SaveColumn(list, true, authors);
            _site.AddItem("Lists/Reviews", Main + "ff_Title$ctl00$TextField", "Draft", Main + "ff_Thread$ctl00$TextField", "Looks good");
            AddEntry(_bob, "Lists/Reviews", "Draft", "Needs a summary");

            string page = _bob.Get(_site.Host.SiteUrl + "Lists/Reviews/EditForm.aspx?ID=1");
            // Command links come HTML-encoded, so the quotes around "field, command" appear as
            // &#39;.
            Assert.Contains("ff_Thread&#39;,&#39;0_1&#39;", page);
            Assert.DoesNotContain("ff_Thread&#39;,&#39;0_0&#39;", page);
            // A delete of the other author's entry (1_0) changes nothing: that entry survives.
            Save(_bob, Command(_bob, "Lists/Reviews", "1_0"), "Draft");
            Assert.Contains("Looks good", _site.Get("Lists/Reviews/DispForm.aspx?ID=1"));

            page = Command(_bob, "Lists/Reviews", "0_1");
            Assert.Matches("<textarea[^>]*ff_Thread\\$CommentEditor[^>]*>\\s*Needs a summary<", page);
            Save(_bob, page, "Draft", Main + "ff_Thread$CommentEditor", "Needs a short summary");
            Assert.Contains(":</div>Needs a short summary<br/>", _site.Get("Lists/Reviews/DispForm.aspx?ID=1"));

            // Under this setting even the fixture's account cannot delete the second user's entry.
            Save(_site.Browser, Command(_site.Browser, "Lists/Reviews", "1_1"), "Draft");
            Assert.Contains("Needs a short summary", _site.Get("Lists/Reviews/DispForm.aspx?ID=1"));
            // Each pass edits the column so that only one of the other options is set, because
            // `SaveColumn` resets the rest to null. The fixture's account then gets the delete
            // link and the second user gets none.
            foreach (string[] allowed in new[] { new[] { "CheckCommentEditing$0", "1" }, new[] { "CheckCommentEditing$1", "2" } })
            {
                SaveColumn(list, false, Signature + "chkShowUser", "on", Entries + "RadioChronologicalOrder", "0", Entries + allowed[0], allowed[1]);
                Assert.Contains("ff_Thread&#39;,&#39;1_1&#39;", _site.Get("Lists/Reviews/EditForm.aspx?ID=1"));
                Assert.DoesNotContain("ff_Thread&#39;,&#39;1_", _bob.Get(_site.Host.SiteUrl + "Lists/Reviews/EditForm.aspx?ID=1"));
            }
            // Now permitted, the delete removes the second user's edited entry.
            Save(_site.Browser, Command(_site.Browser, "Lists/Reviews", "1_1"), "Draft");
            Assert.DoesNotContain("summary", _site.Get("Lists/Reviews/DispForm.aspx?ID=1"));
        }

        [Fact]
        public void AnEntryBeingEditedKeepsItsChangesWhenAnEarlierEntryIsDeleted()
        {
            string list = _site.CreateList("Minutes");
            // Order 0 puts the entries at index 0 ("First point") and index 1 ("Second point").
            SaveColumn(list, true, Entries + "RadioChronologicalOrder", "0", Entries + "CheckCommentEditing$0", "1");
            _site.AddItem("Lists/Minutes", Main + "ff_Title$ctl00$TextField", "Board", Main + "ff_Thread$ctl00$TextField", "First point");
            AddEntry(_site.Browser, "Lists/Minutes", "Board", "Second point");

            // While entry 1 is open with amended text, a delete of entry 0 is posted from the same
            // page. That shifts the remaining entry to index 0, and the open edit has to follow
            // it.
            string page = _site.Browser.Submit(Command(_site.Browser, "Lists/Minutes", "0_1"), "__EVENTTARGET", Main + "ff_Thread", "__EVENTARGUMENT", "1_0",
                Main + "ff_Thread$CommentEditor", "Second point, amended", Main + "ff_Thread$ctl00$TextField", "");
            Save(_site.Browser, page, "Board", Main + "ff_Thread$CommentEditor", "Second point, amended");
            string shown = _site.Get("Lists/Minutes/DispForm.aspx?ID=1");
            Assert.Contains("Second point, amended", shown);
            Assert.DoesNotContain("First point", shown);
        }

        [Fact]
        public void ANewColumnImportsTheVersionsOfAnAppendOnlyColumn()
        {
            string list = _site.CreateList("Incidents");
            // Versioning keeps each save of the append-only note as its own version, which is what
            // the import reads.
            _site.Browser.Submit(_site.Get("_layouts/LstSetng.aspx?List=" + list), Main + "EnableVersioning", "on", Main + "OkButton", "OK");
            string page = _site.Get("_layouts/FldNew.aspx?List=" + list + "&FieldType=Note");
            _site.Browser.Submit(page, Main + "FieldTitle", "Comments", Main + "FieldType", "Note", Main + "AppendOnly", "on", Main + "OkButton", "OK");
            _site.AddItem("Lists/Incidents", Main + "ff_Title$ctl00$TextField", "Outage", Main + "ff_Comments$ctl00$TextField", "Server down");
            page = _bob.Get(_site.Host.SiteUrl + "Lists/Incidents/EditForm.aspx?ID=1");
            // The second user adds a second version, so the imported entries have two different
            // authors.
            _bob.Submit(page, Main + "ff_Title$ctl00$TextField", "Outage", Main + "ff_Comments$ctl00$TextField", "Restarted", Main + "SaveButton", "Save");

            page = _site.Get("_layouts/FldNew.aspx?List=" + list + "&FieldType=CysaRix.Discussion");
            // The new-column page offers the append-only column as an import source.
            Assert.Contains("<option value=\"Comments\">Comments</option>", page);
            // Date mode 2 with the signature before the text gives "author:" with no date, as the
            // pattern below shows.
            SaveColumn(list, true, Signature + "chkShowUser", "on", Signature + "rblDateMode", "2", Entries + "RadioChronologicalOrder", "0",
                Main + "FieldEditor$ifsDiscussionImportData$ifcImport$DDLImportColumn", "Comments");
            // Versions become entries oldest first (order 0), each signed by the account that
            // saved that version.
            string entries = "<div><a [^>]*ID=1'>Ada Admin</a>:</div>Server down<br/><div><a [^>]*>Bob Member</a>:</div>Restarted<br/>";
            Assert.Matches(entries, _site.Get("Lists/Incidents/DispForm.aspx?ID=1"));
            Assert.Matches(entries, _site.Get("Lists/Incidents/AllItems.aspx"));
        }
    }
}
