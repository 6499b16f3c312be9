using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace CysaRix.Tests.Helpers
{
    /// <summary>One started host for a test class, and the site administrator's browser on it, with the list pages' steps.</summary>
    public sealed class SiteSession : IDisposable
    {
        public const string Main = "ctl00$PlaceHolderMain$";
        private readonly string _dataFile = Path.Combine(Path.GetTempPath(), "cysarix-site-" + Guid.NewGuid().ToString("N") + ".xml");

        public SiteSession()
        {
            Host = new HostProcess(_dataFile, HostProcess.FreePort(), HostProcess.FreePort());
            Browser = new Browser();
            Browser.SignInAs(Host.SiteUrl, "CYSARIX\\ada");
        }

        public HostProcess Host { get; private set; }

        /// <summary>The farm's data file (its mail server's Maildir is this path + ".mail").</summary>
        public string DataFile { get { return _dataFile; } }

        /// <summary>Stops the host, changes its farm's data file as given and starts it again on the same addresses.</summary>
        public void Restart(Action<XDocument> change)
        {
            Host.Dispose();
            XDocument farm = XDocument.Load(_dataFile);
            change(farm);
            farm.Save(_dataFile);
            Host = new HostProcess(_dataFile, new Uri(Host.SiteUrl).Port, new Uri(Host.AdminUrl).Port);
        }

        public Browser Browser { get; private set; }


        public string Get(string relativeUrl)
        {
            return Browser.Get(Host.SiteUrl + relativeUrl.TrimStart('/'));
        }

        /// <summary>Creates a custom list; gives its id as the pages pass it (List=).</summary>
        public string CreateList(string title)
        {
            string page = Browser.Submit(Get("_layouts/create.aspx"), Main + "ListTitle", title, Main + "Template", "GenericList", Main + "CreateButton", "Create");
            return Regex.Match(page, "listedit.aspx\\?List=([^\"&]+)").Groups[1].Value;
        }

        /// <summary>Adds an item on the list's new form, with these fields (name, value).</summary>
        public string AddItem(string listUrl, params string[] fields)
        {
            return Browser.Submit(Get(listUrl + "/NewForm.aspx"), Append(fields, Main + "SaveButton", "Save"));
        }

        public static string[] Append(string[] fields, params string[] more)
        {
            string[] all = new string[fields.Length + more.Length];
            fields.CopyTo(all, 0);
            more.CopyTo(all, fields.Length);
            return all;
        }

        public static string Decode(string html)
        {
            return WebUtility.HtmlDecode(html);
        }

        public void Dispose()
        {
            Host.Dispose();
            File.Delete(_dataFile);
        }
    }
}
