/*
 * Tests the list e-mail feature over HTTP through an EmailSite fixture that also captures sent
 * mail. CreateList builds a list with a user column and a text address column. SaveSettings fills
 * the list's e-mail settings page with fixed recipients, subject, body, attachment and sender
 * values, plus any fields the caller adds. AddItem creates items with an uploaded attachment, and
 * Send submits a send page. The tests then read the settings back, send mail, inspect the captured
 * message, and check where the send actions appear and for which accounts.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CysaRix.Tests.Helpers;
using Xunit;

namespace CysaRix.Tests.WebParts
{
    /// <summary>016's list e-mail: the list's settings page, the send page of its items, the display form's button and the list view's action.</summary>
    public class EmailListTests : IClassFixture<EmailSite>
    {
        private const string Main = EmailSite.Main;
        /// <summary>
        /// Prefix of the settings page's sections; each setting's name is Section plus its section
        /// and control names.
        /// </summary>
        private const string Section = Main + "Section";
        private readonly EmailSite _site;

        public EmailListTests(EmailSite site)
        {
            _site = site;
        }

        /// <summary>A list with a user column Owner and an address column Contact; gives its id.</summary>
        private string CreateList(string title)
        {
            string list = _site.CreateList(title);
            // Owner is a user column that the settings use as a recipient column, and Contact is a
            // text column used as an address column.
            _site.Browser.Submit(_site.Get("_layouts/FldNew.aspx?List=" + list + "&FieldType=User"), Main + "FieldTitle", "Owner", Main + "FieldType", "User", Main + "OkButton", "OK");
            _site.Browser.Submit(_site.Get("_layouts/FldNew.aspx?List=" + list + "&FieldType=Text"), Main + "FieldTitle", "Contact", Main + "FieldType", "Text", Main + "OkButton", "OK");
            return list;
        }

        /// <summary>Opens the list's e-mail settings from its list settings page and saves them: the send action on, the tests' recipients and texts, then these values.</summary>
        private string SaveSettings(string list, params string[] fields)
        {
            string settings = _site.Get("_layouts/listedit.aspx?List=" + list);
            // The settings link is taken from the list settings page and its HTML-encoded href is
            // decoded, so the page is reached the way a user would reach it.
            string url = SiteSession.Decode(Regex.Match(settings, "<a href=\"([^\"]*ListEmailSettings.aspx[^\"]*)\"[^>]*>E-mail settings</a>").Groups[1].Value);
            // The href is root-relative, so its leading slash is dropped before it is joined to
            // the site URL.
            string page = _site.Browser.Get(_site.Host.SiteUrl + url.TrimStart('/'));
            // The body editor's control name is read from the page instead of being written into
            // the test.
            string body = Regex.Match(page, "name=\"([^\"]+TxtBodycontent)\"").Groups[1].Value;
            // The fixed fields come first and the caller's fields are appended. Tests that pass a
            // key already set here, such as the display form action, expect the appended value to
            // take effect.
            return _site.Browser.Submit(page, SiteSession.Append(new[] { Section + "EnableEmail$FormenableEmail$Enabled", "EnabledTrue",
                Section + "SendEmailAction$FormShowOnItemDispForm$DispForm", "DispFormEnabledTrue", Section + "SendEmailAction$FormShowOnItemEdit$EditItem", "EditItemEnabledTrue",
                Section + "SendEmailAction$FormShowOnListViewRibbon$ListViewRibbon", "RadioListViewRibbonYes", Section + "SendEmailAction$FormShowOnListViewRibbon$CheckMultipleSelection", "on",
                Section + "EmailRecipients$FormEmailTo$EmailToEditor$EmailPickerBox$hiddenSpanData", "CYSARIX\\ada",
                Section + "EmailRecipients$FormEmailTo$EmailToEditor$CheckEmailBoxAllowEditing", "on",
                Section + "EmailRecipients$FormEmailTo$ListSentTo$2", "Owner", Section + "EmailRecipients$FormEmailTo$ListSentToAddresss", "Contact",
                Section + "EmailRecipients$FormEmailCc$CheckEmailCc", "on", Section + "EmailRecipients$FormEmailCc$EmailCCEditor$EmailPickerBox$hiddenSpanData", "Sales",
                Section + "EmailContent$FormEmailSubject$TxtSubject", "[Title] is due", Section + "EmailContent$FormEmailSubject$CheckEmailSubjectAllowEditing", "on",
                Section + "EmailContent$FormEmailAttachments$CheckAttachCurrentItem", "on", body, "<p>[Title] for [USER.Title]</p>",
                Section + "EmailFrom$FormEmailFrom$listEmailFrom", "1", Section + "EmailFrom$FormEmailFrom$TxtEmailFrom", "tasks@cysarix.test",
                Section + "EmailFrom$FormEmailReplyTo$listReplyTo", "1", Section + "EmailFrom$FormEmailReplyTo$TxtReplyTo", "office@cysarix.test", Main + "BtnSave", "OK" }, fields));
        }

        private void AddItem(string listTitle, string title, string owner, string contact)
        {
            // Each item gets an attachment named after its title, so the send checks can look for
            // that file in the mail.
            _site.Browser.Upload(_site.Get("Lists/" + listTitle + "/NewForm.aspx"), Main + "Attachment", title + ".txt", Encoding.UTF8.GetBytes("notes on " + title),
                Main + "ff_Title$ctl00$TextField", title, Main + "ff_Owner$ctl00$TextField", owner, Main + "ff_Contact$ctl00$TextField", contact, Main + "SaveButton", "Save");
        }

        /// <summary>Clicks Send on a send page (or its ribbon tab's Send: the postback of event target OnSendEmailClick), posting the recipients the page shows.</summary>
        private string Send(string page, bool tab = false)
        {
            // Collects every people-picker hidden field with its current HTML-decoded value as
            // name and value pairs, so the send posts the recipients exactly as the page shows
            // them.
            string[] boxes = Regex.Matches(page, "name=\"([^\"]+\\$hiddenSpanData)\"[^>]*value=\"([^\"]*)\"").Cast<Match>()
                .SelectMany(m => new[] { m.Groups[1].Value, SiteSession.Decode(m.Groups[2].Value) }).ToArray();
            // With tab set, the send goes as a postback with event target OnSendEmailClick, as the
            // ribbon tab's button does; otherwise the page's Send button is pressed.
            return _site.Browser.Submit(page, tab ? SiteSession.Append(boxes, "__EVENTTARGET", "OnSendEmailClick") : SiteSession.Append(boxes, Main + "BtnSend", "Send"));
        }

        [Fact]
        public void TheListSettingsAreSavedInTheListAndShownAgain()
        {
            string list = CreateList("Orders");
            SaveSettings(list);
            // Saving must return the browser to the list settings page.
            Assert.Equal("/_layouts/listedit.aspx", _site.Browser.Url.AbsolutePath);

            string page = _site.Get("_layouts/CysaRix.WebParts/Emailing/ListEmailSettings.aspx?List=" + list);
            Assert.Contains("value=\"EnabledTrue\" checked=\"checked\"", page);
            Assert.Contains("value=\"DispFormEnabledTrue\" checked=\"checked\"", page);
            Assert.Contains("value=\"RadioListViewRibbonYes\" checked=\"checked\"", page);
            // A stored account comes back as its display name, while a group name comes back
            // unchanged.
            Assert.Equal("Ada Admin", EmailSite.Value(page, "EmailToEditor$EmailPickerBox$hiddenSpanData"));
            Assert.Equal("Sales", EmailSite.Value(page, "EmailCCEditor$EmailPickerBox$hiddenSpanData"));
            Assert.Matches("ListSentTo\\$2\" checked=\"checked\" value=\"Owner\"", page);
            Assert.Contains("selected=\"selected\" value=\"Contact\"", page);
            Assert.Equal("[Title] is due", EmailSite.Value(page, "$TxtSubject"));
            Assert.Contains("<p>[Title] for [USER.Title]</p></div>", page);
            Assert.Contains("CheckAttachCurrentItem\" checked=\"checked\"", page);
            Assert.Equal("tasks@cysarix.test", EmailSite.Value(page, "$TxtEmailFrom"));
            Assert.Equal("office@cysarix.test", EmailSite.Value(page, "$TxtReplyTo"));
            // The settings page offers placeholders, such as the address column and the current
            // user's e-mail field.
            Assert.Contains("[Contact]", page);
            Assert.Contains("[USER.EMail]", page);
        }

        [Fact]
        public void TheSendPageFillsTheMailFromTheItemsAndReturnsToTheList()
        {
            string list = CreateList("Tasks");
            SaveSettings(list);
            AddItem("Tasks", "Report", "CYSARIX\\bob", "contact@example.org");
            AddItem("Tasks", "Plan", "CYSARIX\\vera", "");

            string page = _site.Get("_layouts/CysaRix.WebParts/Emailing/SendEmailV4.aspx?List=" + list + "&ID=1&Source=%2FLists%2FTasks%2FAllItems.aspx");
            // To joins the fixed recipient, the Owner column's user and the Contact address, in
            // that order.
            Assert.Equal("Ada Admin; Bob Member; contact@example.org", EmailSite.Value(page, "ctl21$hiddenSpanData"));
            Assert.Equal("Report is due", EmailSite.Value(page, "$ctl24"));
            Assert.Contains(">Report.txt</a>", page);
            // Mail holds the captured messages, so only those after this count belong to this
            // send.
            int before = _site.Mail.Length;
            Send(page);
            Assert.Equal("/Lists/Tasks/AllItems.aspx", _site.Browser.Url.AbsolutePath);
            string mail = _site.Mail.Skip(before).Single();
            Assert.Contains("From: tasks@cysarix.test", mail);
            Assert.Contains("Reply-To: office@cysarix.test", mail);
            Assert.Contains("To: ada.admin@cysarix.test, bob.member@cysarix.test, contact@example.org", mail);
            Assert.Contains("Cc: sales@cysarix.test", mail);
            Assert.Contains("Subject: Report is due", mail);
            Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("notes on Report")), mail);
            // The HTML body is the base64 part after the utf-8 charset header; once decoded, it
            // must show [Title] and [USER.Title] replaced.
            Assert.Contains("Report for Ada Admin", Encoding.UTF8.GetString(Convert.FromBase64String(Regex.Match(mail, "charset=utf-8\\s+content-transfer-encoding: base64\\s+([A-Za-z0-9+/=\\s]+?)\\s+--", RegexOptions.IgnoreCase).Groups[1].Value)));

            // Several selected items (Enterprise, as during the trial): their values joined, each one's attachment.
            page = _site.Get("_layouts/CysaRix.WebParts/Emailing/SendEmailV4.aspx?List=" + list + "&selectedItems=1|2&Source=%2FLists%2FTasks%2FAllItems.aspx");
            // Both items' values are joined: the To list gains the second owner, the empty Contact
            // adds nothing, and the subject joins both titles as "Report, Plan is due".
            Assert.Equal("Ada Admin; Bob Member; contact@example.org; Vera Visitor", EmailSite.Value(page, "ctl21$hiddenSpanData"));
            Assert.Equal("Report, Plan is due", EmailSite.Value(page, "$ctl24"));
            Send(page);
            // Skipping before + 1 passes over the first send's message.
            mail = _site.Mail.Skip(before + 1).Single();
            Assert.Contains("vera.visitor@cysarix.test", mail);
            Assert.Contains("filename=Plan.txt", mail);
        }

        [Fact]
        public void TheListViewsRibbonButtonOpensTheSendPageWhoseTabSendsOrCancels()
        {
            string list = CreateList("Calls");
            SaveSettings(list);
            AddItem("Calls", "Visit", "CYSARIX\\bob", "");
            // The list view's ribbon button enables itself from the current selection and sends
            // the selected items.
            Assert.Contains("id=\"CysaRix.Emailing.Ribbon.ListItems.SendEmail.Button\" data-enabled=\"SendEmail_CanSendSelectedItems(SP.ListOperation.Selection.getSelectedList());\" onclick=\"SendEmail_SendSelectedItems(", _site.Get("Lists/Calls/AllItems.aspx"));

            string page = _site.Get("_layouts/CysaRix.WebParts/Emailing/SendEmailV4.aspx?List=" + list + "&ID=1&Source=%2FLists%2FCalls%2FAllItems.aspx");
            // The send page carries an E-mail tab. Its Send button posts back OnSendEmailClick,
            // the same path Send takes with tab set, and its Cancel button goes to the redirect
            // URL.
            Assert.Contains("<span class=\"ms-cui-tt\">E-mail</span> <button type=\"button\" class=\"ms-cui-ctl\" id=\"CysaRix.Emailing.Ribbon.EmailTab.Send.Button\" data-enabled=\"window.SendEmail_HasPermissisons == true;\" onclick=\"__doPostBack(&#39;OnSendEmailClick&#39;, &#39;&#39;);\">Send</button>", page);
            Assert.Contains("onclick=\"window.location.href = window.SendEmail_RedirectUrl;\">Cancel</button>", page);
            int before = _site.Mail.Length;
            Send(page, true);
            Assert.Equal("/Lists/Calls/AllItems.aspx", _site.Browser.Url.AbsolutePath);
            Assert.Contains("Subject: Visit is due", _site.Mail.Skip(before).Single());
        }

        [Fact]
        public void TheDisplayFormButtonAndTheListViewActionShowWhereTheSettingsAllowForTheAllowedSenders()
        {
            string list = CreateList("Issues");
            AddItem("Issues", "Leak", "CYSARIX\\bob", "");
            // Before any settings are saved, neither the display-form link nor the list view
            // script appears.
            Assert.DoesNotContain("SendEmailV4.aspx", _site.Get("Lists/Issues/DispForm.aspx?ID=1"));
            Assert.DoesNotContain("SendEmail_SendEmailLists", _site.Get("Lists/Issues/AllItems.aspx"));

            // Sender mode 1 with a group limits which accounts see the send actions.
            SaveSettings(list, Section + "EmailPermissions$FormEmailPermissions$listEmailSender", "1",
                Section + "EmailPermissions$FormEmailPermissions$EmailPickerPermissions$hiddenSpanData", "CysaRix Members");
            string form = _site.As("CYSARIX\\bob").Get(_site.Host.SiteUrl + "Lists/Issues/DispForm.aspx?ID=1");
            Assert.Matches("<a class=\"ms-toolbar\" href=\"/_layouts/CysaRix.WebParts/Emailing/SendEmailV4.aspx\\?List=[^\"]+&amp;ID=1&amp;Source=[^\"]+\"><img [^>]*/> Send Email</a>", form);
            string view = _site.As("CYSARIX\\bob").Get(_site.Host.SiteUrl + "Lists/Issues/AllItems.aspx");
            // The list id appears upper-cased and in braces in the view's scripts.
            string id = "{" + Uri.UnescapeDataString(list).Trim('{', '}').ToUpperInvariant() + "}";
            Assert.Contains("window.SendEmail_SendEmailLists = \"|" + id + "|\";", view);
            // The ribbon flag carries the id followed by 1, matching the ribbon option that
            // SaveSettings turns on.
            Assert.Contains("window.SendEmail_ListView_Ribbon = \"|" + id + "|1|\";", view);
            Assert.Contains("/_layouts/CysaRix.WebParts/Emailing/Scripts/sendemail.js", view);

            // Vera is no member: neither shows for her.
            Assert.DoesNotContain("SendEmailV4.aspx", _site.As("CYSARIX\\vera").Get(_site.Host.SiteUrl + "Lists/Issues/DispForm.aspx?ID=1"));
            Assert.DoesNotContain("SendEmail_SendEmailLists", _site.As("CYSARIX\\vera").Get(_site.Host.SiteUrl + "Lists/Issues/AllItems.aspx"));

            // Turning off the display form, edit and ribbon options hides both actions again, even
            // for the fixture's default user.
            SaveSettings(list, Section + "SendEmailAction$FormShowOnItemDispForm$DispForm", "DispFormEnabledFalse", Section + "SendEmailAction$FormShowOnItemEdit$EditItem", "EditItemEnabledFalse",
                Section + "SendEmailAction$FormShowOnListViewRibbon$ListViewRibbon", "RadioListViewRibbonNo");
            Assert.DoesNotContain("SendEmailV4.aspx", _site.Get("Lists/Issues/DispForm.aspx?ID=1"));
            Assert.DoesNotContain("SendEmail_SendEmailLists", _site.Get("Lists/Issues/AllItems.aspx"));
        }
    }
}
