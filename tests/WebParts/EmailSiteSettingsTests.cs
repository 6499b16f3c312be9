/*
 * Runs end-to-end checks of the site's e-mail settings page, the list and password settings pages,
 * and the SMTP test page, all against one shared site fixture. The first test saves a custom SMTP
 * server and a directory account through successive postbacks. It then checks that the password
 * stays out of the view state and the data file, and that the web part's mail reaches the local
 * server. The other tests check that a reader is refused on save and that a non-manager is refused
 * on the test page, with nothing stored or sent.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CysaRix.Tests.Helpers;
using Xunit;

namespace CysaRix.Tests.WebParts
{
    /// <summary>016's site e-mail settings (SMTP server, distribution lists) used by the web part, and its SMTP test page.</summary>
    public class EmailSiteSettingsTests : IClassFixture<EmailSite>
    {
        private const string Main = EmailSite.Main;
        /// <summary>
        /// Prefix of the SMTP section's form field names, so each posted name below matches the
        /// page's full control name.
        /// </summary>
        private const string Smtp = Main + "SectionSMTP$FormSMTP$";
        private const string Ad = Main + "SectionAD$";
        /// <summary>
        /// xUnit creates one fixture for the whole class, so settings saved by one test remain in
        /// place for the others.
        /// </summary>
        private readonly EmailSite _site;

        public EmailSiteSettingsTests(EmailSite site)
        {
            _site = site;
        }

        [Fact]
        public void TheSiteSettingsCheckTheDirectoryAccountKeepThePasswordEncryptedAndSendThroughTheirServerToTheListsMembers()
        {
            // A local SMTP listener on a free port; the using block disposes it when the test
            // ends.
            using (SmtpServer server = new SmtpServer(HostProcess.FreePort()))
            {
                string settings = _site.Get("_layouts/settings.aspx");
                // The page is reached through the link on the site settings page, which checks
                // that the link exists and has that text.
                string page = _site.Browser.Get(_site.Host.SiteUrl + Regex.Match(settings, "href=\"/([^\"]*GlobalEmailSettings.aspx)\">E-mail settings</a>").Groups[1].Value);
                page = _site.Browser.Submit(page, Smtp + "Smtp", "RadioSMTPCustom");
                Assert.Equal("127.0.0.1", EmailSite.Value(page, "$TxtSmtp"));
                page = _site.Browser.Submit(page, Smtp + "Smtp", "RadioSMTPCustom", Main + "SectionDL$FormDL$DL", "RadioExpandDL");
                page = _site.Browser.Submit(page, Smtp + "Smtp", "RadioSMTPCustom", Main + "SectionDL$FormDL$DL", "RadioExpandDL", Ad + "FormADUser$ADAccount", "RadioSpecifyAccount");
                // Name/value pairs shared by the failing and the succeeding save; only the
                // password field differs.
                string[] values =
                {
                    Smtp + "Smtp", "RadioSMTPCustom", Smtp + "TxtSmtp", "127.0.0.1", Smtp + "TxtSmtpPort", server.Port.ToString(), Smtp + "TxtSmtpTimeout", "30",
                    Smtp + "SmtpAccount", "RadioSmtpAccountDefault", Main + "SectionDL$FormDL$DL", "RadioExpandDL", Ad + "FormADDomain$TxtDomain", "CYSARIX",
                    Ad + "FormADUser$ADAccount", "RadioSpecifyAccount", Ad + "FormADUser$TxtUserName", "CYSARIX\\ada", Main + "BtnSave", "OK"
                };
                // A wrong password must be rejected with the connection error and leave the page
                // open.
                page = _site.Browser.Submit(page, SiteSession.Append(values, Ad + "FormADUser$TxtPassword", "wrong"));
                Assert.Contains("Failed to connect with the account given.", page);
                // The view state is base64; decoding it as UTF-8 shows the rejected password was
                // not kept in it.
                Assert.DoesNotContain("wrong", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(Regex.Match(page, "id=\"__VIEWSTATE\" value=\"([^\"]*)\"").Groups[1].Value)));
                _site.Browser.Submit(page, SiteSession.Append(values, Ad + "FormADUser$TxtPassword", "Adm1n!2026"));
                // A successful save returns the browser to the site settings page.
                Assert.Equal("/_layouts/settings.aspx", _site.Browser.Url.AbsolutePath);
                string farm = File.ReadAllText(_site.DataFile);
                Assert.Matches("(?i)Name=\"_CysaRix_Emailing_UserPassword\">[^<]+<", farm);
                Assert.DoesNotContain("Adm1n!2026", farm);

                // Reloading the page through its direct path shows that each saved choice and
                // value was kept.
                page = _site.Get("_layouts/CysaRix.WebParts/Emailing/GlobalEmailSettings.aspx");
                Assert.Contains("value=\"RadioSMTPCustom\" checked=\"checked\"", page);
                Assert.Equal(server.Port.ToString(), EmailSite.Value(page, "$TxtSmtpPort"));
                Assert.Equal("30", EmailSite.Value(page, "$TxtSmtpTimeout"));
                Assert.Contains("value=\"RadioExpandDL\" checked=\"checked\"", page);
                Assert.Equal("CYSARIX", EmailSite.Value(page, "$TxtDomain"));
                Assert.Equal("CYSARIX\\ada", EmailSite.Value(page, "$TxtUserName"));

                // The web part sends through the site's server; a distribution list gets its members' addresses.
                int before = _site.Mail.Length;
                string url = _site.AddWebPartPage("Staff");
                // The recipients are a distribution list and one account; the list expands to its
                // members' addresses.
                Assert.Contains("E-mail sent!", _site.Send(_site.Compose(url), "Sales; CYSARIX\\vera", "", "Staff news", "<p>News</p>"));
                // Single also asserts that the local server received exactly one message.
                string mail = server.Messages.Single();
                Assert.Contains("To: bob.member@cysarix.test, vera.visitor@cysarix.test", mail);
                Assert.Contains("Subject: Staff news", mail);
                Assert.Equal(before, _site.Mail.Length);
            }
        }

        [Fact]
        public void AReaderMayOpenButNotSaveTheSiteAndListEmailSettingsOrThePasswordSettings()
        {
            Browser vera = _site.As("CYSARIX\\vera");
            string global = _site.Host.SiteUrl + "_layouts/CysaRix.WebParts/Emailing/GlobalEmailSettings.aspx";
            string list = _site.Host.SiteUrl + "_layouts/CysaRix.WebParts/Emailing/ListEmailSettings.aspx?List=" + _site.CreateList("Notices");
            string password = _site.Host.SiteUrl + PasswordSite.Settings, account = Main + "sectionADAccount$";
            // Runs a save that must throw and returns the exception's message for the assertions
            // below.
            Func<Func<string>, string> refused = save => Assert.Throws<InvalidOperationException>(() => save()).Message;
            // The inner submit first selects the custom server so its fields exist; the outer one
            // tries to save.
            Assert.Contains("Forbidden:\nAccess denied. You do not have permission", refused(() => vera.Submit(vera.Submit(vera.Get(global), Smtp + "Smtp", "RadioSMTPCustom"),
                Smtp + "Smtp", "RadioSMTPCustom", Smtp + "TxtSmtp", "10.9.9.9", Smtp + "TxtSmtpPort", "25", Main + "SectionDL$FormDL$DL", "RadioEnableDL", Main + "BtnSave", "OK")));
            Assert.Contains("Forbidden:\nAccess denied. You do not have permission", refused(() => vera.Submit(vera.Get(list), Main + "SectionEnableEmail$FormenableEmail$Enabled", "EnabledTrue", Main + "BtnSave", "OK")));
            Assert.Contains("Forbidden:\nAccess denied. You do not have permission", refused(() => vera.Submit(vera.Get(password), account + "frmDomain$TxtDomain", "CYSARIX", account + "frmAccountName$txtAdminName", "CYSARIX\\ada",
                account + "frmAccountPassword$txtAdminPassword", "Adm1n!2026", Main + "sectionEmailSettings$frmEmailSubject$txtEmailSubject", "Subject by Vera", Main + "BtnUpdate", "OK")));

            // Read back with the admin browser: none of the refused values may show on any page or
            // in the data file.
            Assert.DoesNotContain("10.9.9.9", _site.Browser.Get(global));
            Assert.DoesNotContain("value=\"EnabledTrue\" checked=\"checked\"", _site.Browser.Get(list));
            Assert.DoesNotContain("Subject by Vera", _site.Browser.Get(password));
            Assert.DoesNotContain("10.9.9.9", File.ReadAllText(_site.DataFile));
        }

        [Fact]
        public void ASiteManagerSendsATestMailThroughTheFarmsServer()
        {
            string page = _site.Get("_layouts/CysaRix/WebParts/Emailing/Test.aspx");
            // The recipient field is prefilled with the signed-in manager's address.
            Assert.Equal("ada.admin@cysarix.test", EmailSite.Value(page, "$TxtEmailTo"));
            page = _site.Browser.Submit(page, Main + "TxtEmailTo", "bob.member@cysarix.test", Main + "TxtEmailFrom", "ada.admin@cysarix.test",
                Main + "TxtEmailSubject", "SMTP check", Main + "TxtEmailBody", "It works.", Main + "Credentials", "RadioDefaultCredentials", Main + "BtnSendEmail", "Send");
            Assert.Contains("The e-mail has been successfully sent.", page);
            Assert.Contains(_site.Mail, m => m.Contains("To: bob.member@cysarix.test") && m.Contains("Subject: SMTP check"));

            // A non-manager is refused when opening the page.
            InvalidOperationException refused = Assert.Throws<InvalidOperationException>(() => _site.As("CYSARIX\\bob").Get(_site.Host.SiteUrl + "_layouts/CysaRix/WebParts/Emailing/Test.aspx"));
            Assert.Contains("Access is denied", refused.Message);
            // A postback of the page's form by him is refused as well, and sends nothing.
            int sent = _site.Mail.Length;
            // A direct post that reuses the manager's view state, without loading the page first,
            // must be refused too.
            refused = Assert.Throws<InvalidOperationException>(() => _site.As("CYSARIX\\bob").Post(_site.Host.SiteUrl + "_layouts/CysaRix/WebParts/Emailing/Test.aspx",
                "__VIEWSTATE", EmailSite.Value(page, "__VIEWSTATE"), Main + "TxtEmailTo", "vera.visitor@cysarix.test", Main + "TxtEmailFrom", "ada.admin@cysarix.test",
                Main + "Credentials", "RadioDefaultCredentials", Main + "BtnSendEmail", "Send"));
            Assert.Contains("Access is denied", refused.Message);
            // An unchanged mailbox count shows the refused post sent nothing.
            Assert.Equal(sent, _site.Mail.Length);
        }
    }
}
