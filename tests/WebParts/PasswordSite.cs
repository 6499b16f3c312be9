using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using CysaRix.Tests.Helpers;

namespace CysaRix.Tests.WebParts
{
    /// <summary>
    /// A host on the host's directory with passwords set so that Bob Member's expires in 5 days,
    /// Vera Visitor's in 60 (the domain's maximum age is 90 days; Ada Admin's never expires), and
    /// Ada Admin's browser on it, with the steps of 017's pages.
    /// </summary>
    public sealed class PasswordSite : IDisposable
    {
        public const string Main = SiteSession.Main;
        public const string Settings = "_layouts/CysaRix.WebParts/PasswordExpiration/Settings.aspx";
        public const string ToolPart = Main + "ToolPane$ToolPart0$";
        private const string Account = Main + "sectionADAccount$";
        private const string Email = Main + "sectionEmailSettings$";

        private readonly int _contentPort = HostProcess.FreePort();
        private readonly int _adminPort = HostProcess.FreePort();
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "cysarix-pw-" + Guid.NewGuid().ToString("N"));

        public PasswordSite()
        {
            Directory.CreateDirectory(_folder);
            DataFile = Path.Combine(_folder, "farm.xml");
            string directory = Path.Combine(_folder, "directory.xml");
            XDocument users = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../stubs/Directory/directory.xml"));
            foreach (XElement user in users.Root.Elements("User"))
            {
                // Half a day more than whole days, so days left read 5 and 60 for the whole test run.
                int age = (string)user.Attribute("Account") == "CYSARIX\\bob" ? 85 : 30;
                user.SetAttributeValue("PasswordLastSet", XmlConvert.ToString(DateTime.UtcNow.AddDays(-age).AddHours(12), XmlDateTimeSerializationMode.Utc));
            }
            users.Save(directory);
            DirectoryFile = "DirectoryFile=" + directory;
            Start();
        }

        public string DataFile { get; private set; }

        public string DirectoryFile { get; private set; }

        public HostProcess Host { get; private set; }

        public Browser Browser { get; private set; }

        /// <summary>The messages the farm's mail server has received so far.</summary>
        public string[] Mail
        {
            get
            {
                string folder = Path.Combine(DataFile + ".mail", "new");
                return Directory.Exists(folder) ? Directory.GetFiles(folder).Select(File.ReadAllText).ToArray() : new string[0];
            }
        }

        /// <summary>Starts the host (again) on the farm's data file, Ada Admin signed in.</summary>
        public void Start()
        {
            Host = new HostProcess(DataFile, _contentPort, _adminPort, DirectoryFile);
            Browser = As("CYSARIX\\ada");
        }

        public Browser As(string account)
        {
            Browser browser = new Browser();
            browser.SignInAs(Host.SiteUrl, account);
            browser.SignInAs(Host.AdminUrl, account);
            return browser;
        }

        public string Get(string relativeUrl)
        {
            return Browser.Get(Host.SiteUrl + relativeUrl.TrimStart('/'));
        }

        /// <summary>Submits the settings page with this admin password and the e-mail settings the tests use.</summary>
        public string SaveSettings(string adminPassword)
        {
            return Browser.Submit(Get(Settings), Account + "frmDomain$TxtDomain", "CYSARIX", Account + "frmAccountName$txtAdminName", "CYSARIX\\ada",
                Account + "frmAccountPassword$txtAdminPassword", adminPassword, Email + "frmEmailGracePeriod$txtGracePeriod", "14",
                Email + "frmEmailSubject$txtEmailSubject", "$USERNAME$, $DAYSLEFT$ day(s) left",
                Email + "frmEmailBody$txtEmailBody", "<p>$USERLOGIN$: your password expires on $EXPIRATIONDATE$.</p>",
                Email + "frmEmailFrom$txtEmailFrom", "it@cysarix.test", Email + "frmEmailBcc$txtEmailBcc", "audit@cysarix.test", Main + "BtnUpdate", "OK");
        }

        /// <summary>Makes a web part page with the Password Expiration web part from the gallery; gives its URL.</summary>
        public string AddWebPartPage(string name)
        {
            string page = Browser.Submit(Get("_layouts/spcf.aspx"), Main + "PageName", name, Main + "CreateButton", "Create");
            Browser.Submit(page, Main + "Gallery", "PasswordExpirationWebPart.webpart", Main + "Zone", "Left", Main + "AddButton", "Add");
            return "SitePages/" + name + ".aspx";
        }

        /// <summary>Opens the tool pane of the page's (first) web part.</summary>
        public string OpenToolPane(string pageUrl)
        {
            string page = Get(pageUrl + "?DisplayMode=Design");
            return Browser.Get(Host.SiteUrl + WebUtility.HtmlDecode(Regex.Match(page, "href=\"/([^\"]*DisplayMode=Edit[^\"]*)\"").Groups[1].Value));
        }

        /// <summary>Applies the tool pane's values (grace period, redirect or message, URL, message); gives the page after Apply.</summary>
        public string ApplyToolPane(string pageUrl, string gracePeriod, bool redirect, string url, string message)
        {
            return Browser.Submit(OpenToolPane(pageUrl), ToolPart + "txtGracePeriod", gracePeriod,
                ToolPart + "GracePeriod", redirect ? "radioRedirect" : "radioShowWarningMessage", ToolPart + "txtChangePasswordURL", url,
                ToolPart + "txtWarningMessage", message, Main + "ToolPane$ToolPart1$Title", "Password Expiration",
                Main + "ToolPane$ToolPart1$Chrome", "Default", Main + "ToolPane$ApplyButton", "Apply");
        }

        /// <summary>The value of the page's input whose name ends so.</summary>
        public static string Value(string page, string nameEnd)
        {
            string input = Regex.Match(page, "<input[^>]*name=\"[^\"]*" + Regex.Escape(nameEnd) + "\"[^>]*>").Value;
            return WebUtility.HtmlDecode(Regex.Match(input, "value=\"([^\"]*)\"").Groups[1].Value);
        }

        /// <summary>The web part's body on this page.</summary>
        public static string Body(string page)
        {
            return Regex.Match(page, "<div class=\"ms-WPBody\"[^>]*><div[^>]*>(.*?)</div></div>", RegexOptions.Singleline).Groups[1].Value.Trim();
        }

        /// <summary>Central Administration's row of the alert job (empty when there is none).</summary>
        public static string JobRow(string page)
        {
            return Regex.Match(page, "<tr><td>CysaRix Password Expiration Alert</td>.*?</tr>").Value;
        }

        /// <summary>Clicks Run Now for the alert job and waits until its run is over; gives the job's last run time.</summary>
        public string RunJob()
        {
            string page = Browser.Get(Host.AdminUrl + "_admin/ServiceJobDefinitions.aspx");
            string lastRun = LastRun(page);
            page = Browser.Submit(page, Regex.Match(JobRow(page), "name=\"([^\"]+)\" value=\"Run Now\"").Groups[1].Value, "Run Now");
            for (int i = 0; i < 60 && LastRun(page) == lastRun; i++)
            {
                Thread.Sleep(500);
                page = Browser.Get(Host.AdminUrl + "_admin/ServiceJobDefinitions.aspx");
            }
            return LastRun(page);
        }

        private static string LastRun(string page)
        {
            return Regex.Match(JobRow(page), "(?:</td><td>[^<]*){2}</td><td>([^<]*)").Groups[1].Value;
        }

        public void Dispose()
        {
            Host.Dispose();
            Directory.Delete(_folder, true);
        }
    }
}
