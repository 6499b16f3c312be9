/*
 * Checks how the hosted site serves files under _layouts. Fixed image paths asked for in mixed
 * case must download, and the generic list form must redirect to the list's display form. Every
 * /_layouts file named by the file-picker dialog, the picker page and a calendar page must also
 * download. Both tests share one CalendarSite fixture, so the lists and libraries they create stay
 * in place for the other test in the class.
 */
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using CysaRix.Tests.Helpers;
using CysaRix.Tests.WebParts;
using Xunit;

namespace CysaRix.Tests.Host
{
    /// <summary>The site's files as IIS serves them: whatever the case asked, and the stock files the pages name.</summary>
    public class SiteFilesTests : IClassFixture<CalendarSite>
    {
        /// <summary>
        /// Prefix of the page's form field names, taken from SiteSession, so each posted field can
        /// be addressed by its full name.
        /// </summary>
        private const string Main = SiteSession.Main;
        private readonly CalendarSite _site;

        public SiteFilesTests(CalendarSite site)
        {
            _site = site;
        }

        /// <summary>Downloads each file under /_layouts the page names (a 404 fails).</summary>
        private void AssertServed(string page)
        {
            // Captures the path after the leading slash, up to a quote or a query string, so
            // href="/_layouts/x.css?v=1" gives "_layouts/x.css". HtmlDecode turns entities such as
            // &amp; back into the characters the server expects.
            foreach (Match file in Regex.Matches(page, "(?:src|href)=\"/(_layouts/[^\"?]+)"))
            {
                _site.Browser.Download(_site.Url(WebUtility.HtmlDecode(file.Groups[1].Value)), out _);
            }
        }

        [Fact]
        public void FilesAreFoundWhateverTheCaseAskedAndTheGenericListFormGoesToTheItemsForm()
        {
            // The three paths differ in the case of "_layouts", "images" and the folder names, so
            // each must be found whatever case was asked.
            foreach (string file in new[] { "_layouts/images/CysaRix.SiteColumns/Category/Delete.gif", "_Layouts/Images/CysaRix.SiteColumns/LinkToDocument/rtelnk.gif", "_layouts/IMAGES/Cysarix.WebParts/Email/SendEmail.png" })
            {
                _site.Browser.Download(_site.Url(file), out _);
            }
            string list = _site.Session.CreateList("Twins");
            _site.Session.AddItem("Lists/Twins", Main + "ff_Title$ctl00$TextField", "First");
            // PageType=4 with the new list's ID and item 1 must end on the list's DispForm.aspx,
            // which is read from the browser's final URL after redirects.
            _site.Get("_layouts/ListForm.aspx?PageType=4&ListId=" + list + "&ID=1");
            Assert.Equal("/Lists/Twins/DispForm.aspx?ID=1", _site.Browser.Url.PathAndQuery);
        }

        [Fact]
        public void TheStockFilesThePagesNameAreServed()
        {
            _site.Post(_site.Get("_layouts/create.aspx"), Main + "ListTitle", "Papers", Main + "Template", "DocumentLibrary", Main + "CreateButton", "Create");
            _site.Browser.Upload(_site.Get("Papers/Forms/Upload.aspx"), Main + "Document", "memo.txt", Encoding.UTF8.GetBytes("memo"), Main + "SaveButton", "Save");
            string dialog = _site.Get("_layouts/CysaRix.WebParts/Emailing/FilePicker.aspx?srvCntrl=picker&siteID=&rootDoc=&chsdDocs=&mltVal=true&alwChs=8&fltr=15&dlgType=0");
            // Reads the tree position of the Papers library node from the decoded dialog. The
            // "ec|" postback uses it to expand that node, so the uploaded memo.txt appears with
            // its text-file icon.
            string position = Regex.Match(WebUtility.HtmlDecode(dialog), "'(0_\\d+)','SPList:[^']*'[^>]*>Papers</a>").Groups[1].Value;
            dialog = _site.Browser.Submit(dialog, "__EVENTTARGET", "ctl00$PlaceHolderDialogBodySection$browseTreeView", "__EVENTARGUMENT", "ec|" + position);
            Assert.Contains("/_layouts/images/ictxt.gif", dialog);
            AssertServed(dialog);
            AssertServed(_site.Get(CalendarSite.Picker));
            AssertServed(_site.Get(_site.AddCalendarPage("Stock")));
        }
    }
}
