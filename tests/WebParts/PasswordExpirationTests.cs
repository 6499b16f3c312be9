/*
 * Runs the password-expiry settings page, web part, tool pane and weekly job against one shared
 * site fixture. Settings are saved through the fixture's helper: a password the directory rejects
 * keeps the browser on the settings page, while a valid one returns it to site settings. The web
 * part is tuned with a period, a redirect choice, a URL and a message template. It warns or
 * redirects only the account whose password falls within the period, and the job mails that
 * account with the saved sender and Bcc. Deactivating the feature removes the job, and activating
 * it restores the job.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using CysaRix.Tests.Helpers;
using Xunit;

namespace CysaRix.Tests.WebParts
{
    /// <summary>017's settings page, web part, tool pane and alert job, in the host.</summary>
    public class PasswordExpirationTests : IClassFixture<PasswordSite>
    {
        /// <summary>
        /// Shared across the class, so the settings saved by one test remain for the others.
        /// </summary>
        private readonly PasswordSite _site;

        public PasswordExpirationTests(PasswordSite site)
        {
            _site = site;
        }

        [Fact]
        public void SettingsAreCheckedAgainstTheDirectorySavedAndShownAgain()
        {
            string page = _site.SaveSettings("wrong");
            Assert.Contains("The admin account specificed is not valid", page);
            Assert.EndsWith(PasswordSite.Settings, _site.Browser.Url.AbsolutePath);

            _site.SaveSettings("Adm1n!2026");
            Assert.Equal("/_layouts/settings.aspx", _site.Browser.Url.AbsolutePath);
            page = _site.Get(PasswordSite.Settings);
            Assert.Equal("CYSARIX", PasswordSite.Value(page, "$TxtDomain"));
            Assert.Equal("CYSARIX\\ada", PasswordSite.Value(page, "$txtAdminName"));
            // The stored password is shown only as a mask, never as its value.
            Assert.Equal("********", PasswordSite.Value(page, "$txtAdminPassword"));
            Assert.Equal("14", PasswordSite.Value(page, "$txtGracePeriod"));
            Assert.Equal("$USERNAME$, $DAYSLEFT$ day(s) left", PasswordSite.Value(page, "$txtEmailSubject"));
            // The body template is shown HTML-encoded inside its text area.
            Assert.Contains("&lt;p&gt;$USERLOGIN$: your password expires on $EXPIRATIONDATE$.&lt;/p&gt;</textarea>", page);
            Assert.Equal("it@cysarix.test", PasswordSite.Value(page, "$txtEmailFrom"));
            Assert.Equal("audit@cysarix.test", PasswordSite.Value(page, "$txtEmailBcc"));
            Assert.Contains("Supported template tokens: $DAYSLEFT$, $EXPIRATIONDATE$, $TODAY$, $USERLOGIN$, $USERNAME$", page);
        }

        [Fact]
        public void AUserWhosePasswordExpiresWithinThePeriodIsWarnedOrRedirected()
        {
            _site.SaveSettings("Adm1n!2026");
            string url = _site.AddWebPartPage("Warned");
            // The arguments are the period in days, whether to redirect, the change-password URL
            // and the message template.
            _site.ApplyToolPane(url, "14", false, "/default.aspx", "$USERNAME$ ($USERLOGIN$): $DAYSLEFT$ day(s) left, until $EXPIRATIONDATE$.");

            string expires = DateTime.UtcNow.AddDays(5).AddHours(12).ToString("M/d/yyyy", CultureInfo.InvariantCulture);
            // Only the member account is within the 14-day period: the tokens become its display
            // name, its login without domain, 5 days and the date, and the date string is followed
            // by more text.
            Assert.StartsWith("Bob Member (bob): 5 day(s) left, until " + expires + " ", PasswordSite.Body(_site.As("CYSARIX\\bob").Get(_site.Host.SiteUrl + url)));
            Assert.Equal(string.Empty, PasswordSite.Body(_site.As("CYSARIX\\vera").Get(_site.Host.SiteUrl + url)));
            Assert.Equal(string.Empty, PasswordSite.Body(_site.Get(url)));

            // Switching to redirect sends the warned account to the URL instead of showing the
            // message.
            _site.ApplyToolPane(url, "14", true, "/default.aspx", "Change it");
            Browser bob = _site.As("CYSARIX\\bob");
            bob.Get(_site.Host.SiteUrl + url);
            Assert.Equal("/default.aspx", bob.Url.AbsolutePath);
            // With noredirect=1 the page stays put and the web part renders nothing.
            Assert.Equal(string.Empty, PasswordSite.Body(bob.Get(_site.Host.SiteUrl + url + "?noredirect=1")));
            Assert.EndsWith(url, bob.Url.AbsolutePath);
            Browser vera = _site.As("CYSARIX\\vera");
            vera.Get(_site.Host.SiteUrl + url);
            Assert.EndsWith(url, vera.Url.AbsolutePath);
        }

        [Fact]
        public void TheToolPaneAppliesItsValuesAndKeepsThem()
        {
            string url = _site.AddWebPartPage("Tuned");
            string page = _site.ApplyToolPane(url, "two weeks", true, "/elsewhere.aspx", "Soon");
            // A period that is not a number is refused, and nothing is saved.
            Assert.Contains("Something wrong with parameters. Please check and try again", page);

            _site.ApplyToolPane(url, "21", true, "/elsewhere.aspx", "Soon: $DAYSLEFT$");
            page = _site.OpenToolPane(url);
            Assert.Equal("21", PasswordSite.Value(page, "$txtGracePeriod"));
            Assert.Contains("value=\"radioRedirect\" checked=\"checked\"", page);
            Assert.Equal("/elsewhere.aspx", PasswordSite.Value(page, "$txtChangePasswordURL"));
            // The text area holds the message as typed (a browser drops only the first line break), so each Apply posts it back unchanged.
            Assert.Matches("txtWarningMessage\"[^>]*>\r?\nSoon: \\$DAYSLEFT\\$</textarea>", page);
            Assert.Contains("Display a message to user when warning period reached. Supported template tokens: $DAYSLEFT$, $EXPIRATIONDATE$", page);

            _site.ApplyToolPane(url, "21", false, "/elsewhere.aspx", "Soon: $DAYSLEFT$");
            Assert.Contains("value=\"radioShowWarningMessage\" checked=\"checked\"", _site.OpenToolPane(url));
        }

        [Fact]
        public void TheFeatureInstallsTheWeeklyJobWhoseRunMailsTheUsersWithinThePeriodOnce()
        {
            _site.SaveSettings("Adm1n!2026");
            // JobRow picks the job's row from the job definitions page, and the saved schedule
            // shows there as weekly.
            Assert.Contains("<td>weekly at sun 12:00:00</td>", PasswordSite.JobRow(_site.Browser.Get(_site.Host.AdminUrl + "_admin/ServiceJobDefinitions.aspx")));
            int before = _site.Mail.Length;
            _site.RunJob();
            string[] mail = _site.Mail.Skip(before).ToArray();
            Assert.Single(mail);
            Assert.Contains("To: bob.member@cysarix.test", mail[0]);
            // X-RcptTo adds the saved Bcc address after the recipient.
            Assert.Contains("X-RcptTo: bob.member@cysarix.test, audit@cysarix.test", mail[0]);
            Assert.Contains("From: it@cysarix.test", mail[0]);
            Assert.Contains("Subject: Bob Member, 5 day(s) left", mail[0]);
            Assert.Contains("<p>bob: your password expires on " + DateTime.UtcNow.AddDays(5).AddHours(12).ToString("M/d/yyyy", CultureInfo.InvariantCulture) + " ", mail[0]);
            _site.RunJob();
            // A second run mails the same user again, so each run sends once, adding two messages
            // in all.
            Assert.Equal(before + 2, _site.Mail.Length);

            string features = _site.Browser.Get(_site.Host.AdminUrl + "_admin/ManageFeatures.aspx?Scope=WebApplication");
            // Finds the name of the feature row's Deactivate button, which is reused to activate
            // the feature again.
            string toggle = Regex.Match(features, "<tr><td>CysaRix Password Expiration Alert</td>.*?name=\"([^\"]+)\" value=\"Deactivate\"").Groups[1].Value;
            features = _site.Browser.Submit(features, toggle, "Deactivate");
            Assert.Contains(toggle + "\" value=\"Activate\"", features);
            // Deactivating the feature removes the job, so no row is found.
            Assert.Equal(string.Empty, PasswordSite.JobRow(_site.Browser.Get(_site.Host.AdminUrl + "_admin/ServiceJobDefinitions.aspx")));
            _site.Browser.Submit(_site.Browser.Get(_site.Host.AdminUrl + "_admin/ManageFeatures.aspx?Scope=WebApplication"), toggle, "Activate");
            Assert.Contains("<td>weekly at sun 12:00:00</td>", PasswordSite.JobRow(_site.Browser.Get(_site.Host.AdminUrl + "_admin/ServiceJobDefinitions.aspx")));
        }
    }
}
