using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using CysaRix.Tests.Helpers;

namespace CysaRix.Tests.WebParts
{
    /// <summary>A host with Ada Admin's browser on it and the steps of 016's pages; the mail its SMTP server received.</summary>
    public sealed class EmailSite : IDisposable
    {
        public const string Main = SiteSession.Main;
        public const string ToolPart = Main + "ToolPane$ToolPart0$";

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "cysarix-mail-" + Guid.NewGuid().ToString("N"));

        public EmailSite()
        {
            Directory.CreateDirectory(_folder);
            DataFile = Path.Combine(_folder, "farm.xml");
            Host = new HostProcess(DataFile, HostProcess.FreePort(), HostProcess.FreePort());
            Browser = As("CYSARIX\\ada");
        }

        public string DataFile { get; private set; }

        public HostProcess Host { get; private set; }

        public Browser Browser { get; private set; }

        /// <summary>The messages the farm's mail server has received so far, oldest first.</summary>
        public string[] Mail
        {
            get
            {
                DirectoryInfo folder = new DirectoryInfo(Path.Combine(DataFile + ".mail", "new"));
                return folder.Exists ? folder.GetFiles().OrderBy(f => f.LastWriteTimeUtc).ThenBy(f => f.Name).Select(f => File.ReadAllText(f.FullName)).ToArray() : new string[0];
            }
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

        /// <summary>Stops the host, changes its farm's data file as given and starts it again on the same addresses.</summary>
        public void Restart(Action<XDocument> change)
        {
            Host.Dispose();
            XDocument farm = XDocument.Load(DataFile);
            change(farm);
            farm.Save(DataFile);
            Host = new HostProcess(DataFile, new Uri(Host.SiteUrl).Port, new Uri(Host.AdminUrl).Port);
        }

        /// <summary>Creates a custom list; gives its id as the pages pass it (List=).</summary>
        public string CreateList(string title)
        {
            string page = Browser.Submit(Get("_layouts/create.aspx"), Main + "ListTitle", title, Main + "Template", "GenericList", Main + "CreateButton", "Create");
            return Regex.Match(page, "listedit.aspx\\?List=([^\"&]+)").Groups[1].Value;
        }

        /// <summary>Makes a web part page with the Send Email web part from the gallery; gives its URL.</summary>
        public string AddWebPartPage(string name)
        {
            string page = Browser.Submit(Get("_layouts/spcf.aspx"), Main + "PageName", name, Main + "CreateButton", "Create");
            Browser.Submit(page, Main + "Gallery", "EmailWebPart.webpart", Main + "Zone", "Left", Main + "AddButton", "Add");
            return "SitePages/" + name + ".aspx";
        }

        /// <summary>Clicks the part's preview image; gives the compose form.</summary>
        public string Compose(string pageUrl)
        {
            string page = Get(pageUrl);
            string image = Name(page, "$BtnNewEmail");
            return Browser.Submit(page, image + ".x", "8", image + ".y", "8");
        }

        /// <summary>Fills the compose form (To, Cc, subject, body; more name/value pairs) and clicks Send.</summary>
        public string Send(string form, string to, string cc, string subject, string body, params string[] more)
        {
            string[] boxes = Regex.Matches(form, "name=\"([^\"]+\\$hiddenSpanData)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
            return Browser.Submit(form, SiteSession.Append(more, boxes[0], to, boxes[1], cc,
                Regex.Match(form, "name=\"([^\"]+)\" class=\"ab-emailinput\"").Groups[1].Value, subject,
                Regex.Match(form, "name=\"([^\"]+content)\"").Groups[1].Value, body, Name(form, "$btnSendEmail"), "Send"));
        }

        /// <summary>Opens the tool pane of the page's (first) web part.</summary>
        public string OpenToolPane(string pageUrl)
        {
            string page = Get(pageUrl + "?DisplayMode=Design");
            return Browser.Get(Host.SiteUrl + WebUtility.HtmlDecode(Regex.Match(page, "href=\"/([^\"]*DisplayMode=Edit[^\"]*)\"").Groups[1].Value));
        }

        /// <summary>Clicks Apply in the tool pane with these tool part values.</summary>
        public string ApplyToolPane(string toolPane, params string[] fields)
        {
            return Browser.Submit(toolPane, SiteSession.Append(fields, Main + "ToolPane$ToolPart1$Title", "Send Email",
                Main + "ToolPane$ToolPart1$Chrome", "Default", Main + "ToolPane$ApplyButton", "Apply"));
        }

        /// <summary>The full name of the page's input whose name ends so.</summary>
        public static string Name(string page, string nameEnd)
        {
            return Regex.Match(page, "name=\"([^\"]*" + Regex.Escape(nameEnd) + ")\"").Groups[1].Value;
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
            return Regex.Match(page, "<div class=\"ms-WPBody\"[^>]*>(.*?)</div></div></div>", RegexOptions.Singleline).Groups[1].Value;
        }

        public void Dispose()
        {
            Host.Dispose();
            Directory.Delete(_folder, true);
        }
    }
}
