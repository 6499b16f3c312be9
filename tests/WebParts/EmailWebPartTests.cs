/*
 * Exercises the send-mail web part from end to end: a page is added, the form is opened and posted
 * through the fixture's helpers, and each test compares the messages added to the site outbox
 * since a count taken before the send. Recipients given as accounts, groups, lists and plain
 * addresses are resolved to addresses. The rich-text body is taken through the page's own editor
 * script run outside a browser, and attachments come both from a library file picked in the dialog
 * and from an upload. Tool pane settings are saved, read back and shown to shape the form, the
 * headers and a copy kept in a list. Missing or unknown input is refused with no mail sent.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CysaRix.Tests.Helpers;
using Xunit;

namespace CysaRix.Tests.WebParts
{
    /// <summary>016's Send Email web part on a web part page: its form, attachments, tool pane and refusals.</summary>
    public class EmailWebPartTests : IClassFixture<EmailSite>
    {
        private const string Main = EmailSite.Main;
        private const string ToolPart = EmailSite.ToolPart;
        /// <summary>
        /// Shared by every test in the class, so lists and pages created by one test stay in place
        /// for the others.
        /// </summary>
        private readonly EmailSite _site;

        public EmailWebPartTests(EmailSite site)
        {
            _site = site;
        }

        [Fact]
        public void ThePreviewOpensTheFormWhoseMailGoesToTheResolvedRecipients()
        {
            string url = _site.AddWebPartPage("Compose");
            // Before composing, the page shows only the web part's image.
            Assert.Contains("src=\"../_layouts/images/Cysarix.WebParts/Email/SendEmail.png\"", EmailSite.Body(_site.Get(url)));
            string form = _site.Compose(url);
            Assert.Contains(">To:</td>", form);
            // Skip(before).Single() then requires that exactly one new message was sent.
            int before = _site.Mail.Length;
            // The arguments are To, Cc, Subject and Body, and the body holds a site-relative link.
            string page = _site.Send(form, "CYSARIX\\ada; CysaRix Visitors; Sales; someone@example.org", "bob.member@cysarix.test", "Quarterly figures", "<p>See <a href=\"/default.aspx\">home</a></p>");

            Assert.Contains("E-mail sent!", EmailSite.Body(page));
            string mail = _site.Mail.Skip(before).Single();
            // Each To entry becomes one address in the order given: an account, a group's member,
            // a list, which is not expanded in this class's fixture, and an external address kept
            // as typed.
            Assert.Contains("To: ada.admin@cysarix.test, vera.visitor@cysarix.test, sales@cysarix.test, someone@example.org", mail);
            Assert.Contains("Cc: bob.member@cysarix.test", mail);
            Assert.Contains("Subject: Quarterly figures", mail);
            // The relative link arrives rewritten against the site URL, wrapped in a body element
            // that carries the web part's class.
            Assert.Contains("<body class=\"ms-WPBody\"><p>See <a href=\"" + _site.Host.SiteUrl + "default.aspx\">home</a></p></body>", mail);
        }

        [Fact]
        public void TheBodyTypedInTheEditorIsCopiedIntoTheFormOnSendAndArrivesInTheMail()
        {
            string form = _site.Compose(_site.AddWebPartPage("Typed"));
            // As the browser does on submit: the page's statement runs on the editor script it links (node runs it), the region holding what was typed.
            Match region = Regex.Match(form, "<div id=\"([^\"]+)\"[^>]* contentEditable=\"true\" InputFieldId=\"([^\"]+)\"");
            // The editor script's path is taken from the form's script tag, and the download's out
            // value is discarded.
            string script = Encoding.UTF8.GetString(_site.Browser.Download(_site.Host.SiteUrl + Regex.Match(form, "<script src=\"/([^\"]+/SP\\.UI\\.Rte\\.js)\"").Groups[1].Value, out _));
            // The stubs give the script only what the transfer call reads: the editor's innerHTML,
            // its input-field attribute and an input object whose value it sets, while any other
            // id returns null. The page's own transfer statement then runs, and the logged
            // input.value becomes the body.
            string body = PageScripts.Run("var input = {}, editor = { innerHTML: '<p>Typed <b>here</b></p>', getAttribute: function () { return '" + region.Groups[2].Value + "'; } };"
                + "var document = { getElementById: function (id) { return id == '" + region.Groups[1].Value + "' ? editor : id == '" + region.Groups[2].Value + "' ? input : null; } };",
                script, Regex.Match(form, "RTE\\.RichTextEditor\\.transferContentsToInputField\\('[^']+'\\);").Value + "console.log(input.value);");
            int before = _site.Mail.Length;
            _site.Send(form, "CYSARIX\\bob", "", "Typed", body);
            // The mail body equals the HTML the editor held.
            Assert.Contains("<body class=\"ms-WPBody\"><p>Typed <b>here</b></p></body>", _site.Mail.Skip(before).Single());
        }

        [Fact]
        public void FilesPickedInTheDialogAndUploadedFromTheComputerArriveAttached()
        {
            // Creates a library and uploads a text file, which the dialog below must list.
            _site.Browser.Submit(_site.Get("_layouts/create.aspx"), Main + "ListTitle", "Reports", Main + "Template", "DocumentLibrary", Main + "CreateButton", "Create");
            _site.Browser.Upload(_site.Get("Reports/Forms/Upload.aspx"), Main + "Document", "q3.txt", Encoding.UTF8.GetBytes("third quarter"), Main + "SaveButton", "Save");
            string url = _site.AddWebPartPage("Attach");
            // Enables the Cc box and both attachment sources, so the composed form renders the
            // picker and the upload fields.
            _site.ApplyToolPane(_site.OpenToolPane(url), ToolPart + "listAllowSendTo$0", "0", ToolPart + "listAllowSendTo$3", "3", ToolPart + "listEmailSender", "0",
                ToolPart + "EmailToEditor$CheckEmailBoxAllowEditing", "on", ToolPart + "listDefaultView", "0", ToolPart + "checkShowCc", "on", ToolPart + "CheckAttachFromSharePoint", "on", ToolPart + "CheckAttachFromComputer", "on");

            // The picker dialog: the web's libraries, a library's files when expanded; OK hands the checked ones back.
            string dialog = _site.Get("_layouts/CysaRix.WebParts/Emailing/FilePicker.aspx?srvCntrl=picker&siteID=&rootDoc=&chsdDocs=&mltVal=true&alwChs=8&fltr=15&dlgType=0");
            // The dialog is decoded before matching, and group 1 is the tree node position written
            // just before the library's link.
            string position = Regex.Match(SiteSession.Decode(dialog), "'(0_\\d+)','SPList:[^']*'[^>]*>Reports</a>").Groups[1].Value;
            // Posting the tree's event with that position expands the library, which brings its
            // files into the response.
            dialog = _site.Browser.Submit(dialog, "__EVENTTARGET", Main.Replace("PlaceHolderMain", "PlaceHolderDialogBodySection") + "browseTreeView", "__EVENTARGUMENT", "ec|" + position);
            Assert.Contains(">q3.txt</a>", dialog);
            // Checks the first file checkbox and presses OK, so the returned page hands back the
            // chosen file.
            dialog = _site.Browser.Submit(dialog, Regex.Match(dialog, "<input name=\"([^\"]+)\" type=\"checkbox\"").Groups[1].Value, "on", "ctl00$OkButton", "OK");
            // Group 1 is the DocItem's last argument, the value the form's picker field is given.
            Match picked = Regex.Match(dialog, "new DocItem\\(\"[^\"]*\", \"/Reports/q3.txt\", \"q3.txt\", \"([^\"]+)\"\\)");
            Assert.True(picked.Success, dialog);

            string form = _site.Compose(url);
            string picker = EmailSite.Name(form, "$Attachments_Picker");
            // The upload field names share the picker's prefix, differing only in their suffix.
            string uploader = picker.Replace("_Picker", "_Upload");
            int before = _site.Mail.Length;
            // The first hidden span field is the To box, which receives the recipient.
            string[] boxes = Regex.Matches(form, "name=\"([^\"]+\\$hiddenSpanData)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
            // One upload in slot 0 with the count set to 1, the picked item's value followed by a
            // bar in the picker, a recipient, a subject and the send button are all posted in one
            // multipart request.
            string page = _site.Browser.Upload(form, uploader + "_upload0", "notes.txt", Encoding.UTF8.GetBytes("meeting notes"),
                picker, picked.Groups[1].Value + "|", uploader + "_UploadCount", "1", boxes[0], "bob.member@cysarix.test",
                Regex.Match(form, "name=\"([^\"]+)\" class=\"ab-emailinput\"").Groups[1].Value, "Files", EmailSite.Name(form, "$btnSendEmail"), "Send");

            // On failure, the assertion message shows the form's error text.
            Assert.True(page.Contains("E-mail sent!"), Regex.Match(page, "ab-emailerror\">[^<]*").Value);
            string mail = _site.Mail.Skip(before).Single();
            // Each attachment's name must be followed by its content in base64.
            Assert.Matches("name=q3.txt[\\s\\S]*" + Convert.ToBase64String(Encoding.UTF8.GetBytes("third quarter")), mail);
            Assert.Matches("name=notes.txt[\\s\\S]*" + Convert.ToBase64String(Encoding.UTF8.GetBytes("meeting notes")), mail);
        }

        [Fact]
        public void TheToolPaneKeepsItsSettingsWhichTheFormAndTheMailFollowAndTheStoreKeepsACopy()
        {
            string list = _site.CreateList("Sent Mail");
            // Adds a multi-line Body column and a text Recipients column for the store to map
            // onto.
            _site.Browser.Submit(_site.Get("_layouts/FldNew.aspx?List=" + list + "&FieldType=Note"), Main + "FieldTitle", "Body", Main + "FieldType", "Note", Main + "OkButton", "OK");
            _site.Browser.Submit(_site.Get("_layouts/FldNew.aspx?List=" + list + "&FieldType=Text"), Main + "FieldTitle", "Recipients", Main + "FieldType", "Text", Main + "OkButton", "OK");
            string url = _site.AddWebPartPage("Tuned");

            // The e-mail store: the web, then the list (each choice posts back), then its columns.
            string pane = _site.OpenToolPane(url);
            // The store's select lists are found by their generated names in page order: index 0
            // is the web, 1 the list, and 3, 6 and 7 the columns mapped below.
            string[] store = Regex.Matches(pane, "<select name=\"(" + Regex.Escape(ToolPart) + "ctl\\d+)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
            string web = Regex.Match(pane, "<option (?:selected=\"selected\" )?value=\"([^\"]+)\">CysaRix</option>").Groups[1].Value;
            // Naming the select in __EVENTTARGET makes the choice post back, and only then does
            // the next select get filled.
            pane = _site.Browser.Submit(pane, ToolPart + "checkEnablEmailStore", "on", store[0], web, "__EVENTTARGET", store[0]);
            string listId = Regex.Match(pane, "<option value=\"([^\"]+)\">Sent Mail</option>").Groups[1].Value;
            pane = _site.Browser.Submit(pane, ToolPart + "checkEnablEmailStore", "on", store[0], web, store[1], listId, "__EVENTTARGET", store[1]);
            // Applies every setting in one post: the store mapping, the allowed senders and their
            // group, the To, Cc and Bcc defaults, the subject, the body, the From and Reply-To
            // addresses, the default view and the sent message.
            _site.ApplyToolPane(pane, ToolPart + "checkEnablEmailStore", "on", store[0], web, store[1], listId, store[3], "Recipients", store[6], "Title", store[7], "Body",
                ToolPart + "listAllowSendTo$0", "0", ToolPart + "listAllowSendTo$1", null, ToolPart + "listAllowSendTo$2", null, ToolPart + "listAllowSendTo$3", "3", ToolPart + "listEmailSender", "1", ToolPart + "PickerEmailSender$hiddenSpanData", "CysaRix Members",
                ToolPart + "EmailToEditor$EmailPickerBox$hiddenSpanData", "CYSARIX\\bob", ToolPart + "EmailToEditor$CheckEmailBoxAllowEditing", "on",
                ToolPart + "checkShowCc", "on", ToolPart + "EmailCcEditor$EmailPickerBox$hiddenSpanData", "CYSARIX\\ada", ToolPart + "EmailCcEditor$CheckEmailBoxAllowEditing", "on",
                ToolPart + "checkShowBcc", "on", ToolPart + "EmailBccEditor$EmailPickerBox$hiddenSpanData", "CYSARIX\\vera",
                ToolPart + "TxtEmailSubject", "Weekly report", "EmailToolPartHtmlProperty", "<p>Dear all</p>",
                ToolPart + "listEmailFrom", "1", ToolPart + "TxtEmailFrom", "reports@cysarix.test", ToolPart + "listEmailReplyTo", "1", ToolPart + "TxtEmailReplyto", "replies@cysarix.test",
                ToolPart + "listDefaultView", "1", ToolPart + "TxtMsgEmailSent", "Thanks!");

            pane = _site.OpenToolPane(url);
            // Reopening the pane shows that each saved choice is kept.
            Assert.Contains("listAllowSendTo$0\" checked=\"checked\"", pane);
            Assert.DoesNotContain("listAllowSendTo$2\" checked=\"checked\"", pane);
            Assert.Contains("listEmailSender\" value=\"1\" checked=\"checked\"", pane);
            Assert.Equal("CysaRix Members", EmailSite.Value(pane, "PickerEmailSender$hiddenSpanData"));
            // Accounts saved by login are shown by their display names.
            Assert.Equal("Bob Member", EmailSite.Value(pane, "EmailToEditor$EmailPickerBox$hiddenSpanData"));
            Assert.Equal("Vera Visitor", EmailSite.Value(pane, "EmailBccEditor$EmailPickerBox$hiddenSpanData"));
            Assert.Equal("Weekly report", EmailSite.Value(pane, "$TxtEmailSubject"));
            Assert.Equal("reports@cysarix.test", EmailSite.Value(pane, "$TxtEmailFrom"));
            Assert.Equal("replies@cysarix.test", EmailSite.Value(pane, "$TxtEmailReplyto"));
            Assert.Contains("listDefaultView\" value=\"1\" checked=\"checked\"", pane);
            Assert.Contains("selected=\"selected\" value=\"" + listId + "\">Sent Mail", pane);

            // The form opens at once, filled in (the Bcc box, not editable, read-only); users and addresses are accepted, no groups.
            string form = _site.Get(url);
            // The To box comes first in the form, and it is prefilled from the tool pane.
            Assert.Equal("Bob Member", EmailSite.Value(form, "ctl21$hiddenSpanData"));
            Assert.Contains("value=\"Vera Visitor\" readonly=\"readonly\" />", form);
            Assert.Contains("Dear all", form);
            Assert.Contains("No exact match was found for CysaRix Visitors.", _site.Send(form, "CysaRix Visitors", "", "Weekly report", "<p>Dear all</p>"));
            int before = _site.Mail.Length;
            Assert.Contains("Thanks!", _site.Send(_site.Get(url), "CYSARIX\\bob", "CYSARIX\\ada", "Weekly report", "<p>Dear all</p>"));
            string mail = _site.Mail.Skip(before).Single();
            Assert.Contains("From: reports@cysarix.test", mail);
            Assert.Contains("Reply-To: replies@cysarix.test", mail);
            // X-RcptTo lists To, Cc and then the Bcc set in the tool pane, although the Bcc never
            // appears in the sent form.
            Assert.Contains("X-RcptTo: bob.member@cysarix.test, ada.admin@cysarix.test, vera.visitor@cysarix.test", mail);
            // The stored copy has the subject as the title link, the body HTML-encoded in the Body
            // column and the To address in Recipients.
            Assert.Matches("DispForm.aspx\\?ID=1\">Weekly report</a></td><td class=\"ms-vb2\">[^<]*</td><td class=\"ms-vb2\">[^<]*</td><td class=\"ms-vb2\">[^<]*&lt;p&gt;Dear all&lt;/p&gt;[^<]*</td><td class=\"ms-vb2\">bob.member@cysarix.test</td>",
                _site.Get("Lists/Sent Mail/AllItems.aspx"));

            // Only the allowed senders get the form: a visitor sees the disabled image.
            Assert.Contains("SendEmail_disabled.png", EmailSite.Body(_site.As("CYSARIX\\vera").Get(_site.Host.SiteUrl + url)));
            Assert.Contains("ctl21$hiddenSpanData", EmailSite.Body(_site.As("CYSARIX\\bob").Get(_site.Host.SiteUrl + url)));
        }
        [Fact]
        public void AMissingRecipientOrAnUnknownEntryIsRefusedWithItsMessage()
        {
            string url = _site.AddWebPartPage("Refused");
            int before = _site.Mail.Length;
            // Each refused send returns the form, which is reused for the next attempt.
            string page = _site.Send(_site.Compose(url), "", "", "Nothing", "<p>Nobody</p>");
            Assert.Contains("Cause: Please specify at least one recipient in the To or Cc box.", EmailSite.Body(page));
            page = _site.Send(page, "bob@@cysarix", "", "Nothing", "<p>Nobody</p>");
            Assert.Contains("Cause: Cannot recognize some of the entries in the To box.", EmailSite.Body(page));
            Assert.Contains("No exact match was found for bob@@cysarix.", page);
            page = _site.Send(page, "CYSARIX\\bob", "", "", "<p>Nobody</p>");
            Assert.Contains("Cause: Please specify a subject.", EmailSite.Body(page));
            // None of the three attempts added mail to the outbox.
            Assert.Equal(before, _site.Mail.Length);
        }
    }
}
