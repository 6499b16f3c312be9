/*
 * Tests an image upload column through its settings page, the item forms and the files the site
 * serves. An uploaded picture is stored, shrunk if needed, under a folder per upload, with
 * thumbnails made on request at the column's size. Tests check the keep, replace and delete
 * options, removal of the file when an item goes, extension filtering, and icons for files that
 * are not images. `Save` posts an item form, with a multipart upload when a file is given.
 * `PictureUrl` finds the stored picture's link on a display form. `Fetch` requests such files
 * directly and reports their status, content type and decoded image size.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using CysaRix.Tests.Helpers;
using Xunit;

namespace CysaRix.Tests.SiteColumns
{
    public class ImageUploadTests : IClassFixture<SiteSession>
    {
        private const string Main = SiteSession.Main;
        /// <summary>
        /// Prefix of the column editor's settings controls.
        /// </summary>
        private const string Editor = Main + "FieldEditor$ifsImageUploadColumnSettings$";
        /// <summary>
        /// Prefix of the "Photo" field's controls on the item forms.
        /// </summary>
        private const string Photo = Main + "ff_Photo$";
        private readonly SiteSession _site;

        public ImageUploadTests(SiteSession site)
        {
            _site = site;
        }

        /// <summary>A custom list with an Image upload column "Photo" added on the column page with these settings.</summary>
        private string CreateList(string title, params string[] settings)
        {
            string list = _site.CreateList(title);
            string page = _site.Get("_layouts/FldNew.aspx?List=" + list + "&FieldType=CysaRix.ImageUpload");
            _site.Browser.Submit(page, SiteSession.Append(settings, Main + "FieldTitle", "Photo", Main + "FieldType", "CysaRix.ImageUpload", Main + "OkButton", "OK"));
            return list;
        }

        /// <summary>Posts an item form with the picture option (0 keep, 1 delete, 2 upload new), a description and a file.</summary>
        private string Save(string formUrl, string title, string option, string description, string fileName, byte[] content)
        {
            // In the item form, ctl11 carries the picture option and ctl10 the description.
            string[] fields = { Main + "ff_Title$ctl00$TextField", title, Photo + "ctl11", option, Photo + "ctl10", description, Main + "SaveButton", "Save" };
            string page = _site.Get(formUrl);
            // With no file name, the form is posted as plain fields; otherwise the file goes in
            // the "_upload" control with the same fields.
            return fileName == null ? _site.Browser.Submit(page, fields) : _site.Browser.Upload(page, Photo + "_upload", fileName, content, fields);
        }

        /// <summary>
        /// A blank bitmap of the given size, encoded as PNG; the tests only look at its size.
        /// </summary>
        private static byte[] Png(int width, int height)
        {
            using (Bitmap bitmap = new Bitmap(width, height))
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        /// <summary>A file the site serves: its content type and, for an image, its size.</summary>
        private string Fetch(string url, out Size size)
        {
            // URLs taken from pages are HTML-encoded (&amp;) and begin with '/', so they are
            // decoded and joined without a double slash.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_site.Host.SiteUrl.TrimEnd('/') + WebUtility.HtmlDecode(url));
            request.CookieContainer = new CookieContainer();
            // Sent without the shared browser, so the request carries its own user cookie holding
            // the escaped account name.
            request.CookieContainer.Add(new Uri(_site.Host.SiteUrl), new Cookie("CysaRixUser", Uri.EscapeDataString("CYSARIX\\ada")));
            // A redirect comes back as its own status instead of being followed.
            request.AllowAutoRedirect = false;
            size = Size.Empty;
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (MemoryStream content = new MemoryStream())
                {
                    response.GetResponseStream().CopyTo(content);
                    // Only a successful image response is decoded, so the size stays `Size.Empty`
                    // for anything else.
                    if (response.StatusCode == HttpStatusCode.OK && response.ContentType.StartsWith("image/", StringComparison.Ordinal))
                    {
                        content.Position = 0;
                        using (Image image = Image.FromStream(content))
                        {
                            size = image.Size;
                        }
                    }
                    // For example "200 image/png".
                    return (int)response.StatusCode + " " + response.ContentType;
                }
            }
            catch (WebException e) when (e.Response != null)
            {
                return ((int)((HttpWebResponse)e.Response).StatusCode).ToString();
            }
        }

        private static string PictureUrl(string page)
        {
            // The first stored picture link, or an empty string when the form has none.
            return Regex.Match(page, "<a href=\"(/Lists/[^\"]+/UploadImages/[^\"]+)\"").Groups[1].Value;
        }

        [Fact]
        public void ColumnSettingsAreSavedAndShownAgain()
        {
            // Every option is given a non-default value so that each one can be seen on reopening.
            string list = CreateList("Portraits", Editor + "FormFileExtensions$CheckBoxUseFilter", "on", Editor + "FormFileExtensions$CheckBoxList$1", "png",
                Editor + "FormFileExtensions$TextBoxAdditionalExtensions", "tif",
                Editor + "FormImageSize$ctl01$ImageSize", "RadioSpecifySize", Editor + "FormImageSize$ctl01$TextImageWidth", "40", Editor + "FormImageSize$ctl01$TextImageHeight", "30",
                Editor + "FormImageSizeInItemForm$ctl01$ImageSize", "RadioLimitSize", Editor + "FormImageSizeInItemForm$ctl01$TextImageMaxWidth", "100", Editor + "FormImageSizeInItemForm$ctl01$TextImageMaxHeight", "90",
                Editor + "FormResizeImage$ResizeImage", "RadioResizeYes", Editor + "FormResizeImage$TextMaxWidth", "200", Editor + "FormResizeImage$TextMaxHeight", "150",
                Editor + "FormShowAsLink$CheckShowAsLink", "on");
            string page = _site.Get("_layouts/FldEdit.aspx?List=" + list + "&Field=Photo");
            Assert.Matches("name=\"[^\"]+CheckBoxUseFilter\" checked=\"checked\"", page);
            Assert.Matches("checked=\"checked\" value=\"png\"", page);
            // Either attribute order is accepted, since the value may come before or after the
            // name.
            Assert.Matches("TextBoxAdditionalExtensions\"[^>]*value=\"tif\"|value=\"tif\"[^>]*TextBoxAdditionalExtensions\"", page);
            Assert.Matches("FormImageSize\\$ctl01\\$ImageSize\" value=\"RadioSpecifySize\" checked", page);
            Assert.Matches("value=\"40\"[^>]*FormImageSize\\$ctl01\\$TextImageWidth", page);
            Assert.Matches("FormImageSizeInItemForm\\$ctl01\\$ImageSize\" value=\"RadioLimitSize\" checked", page);
            Assert.Matches("value=\"90\"[^>]*FormImageSizeInItemForm\\$ctl01\\$TextImageMaxHeight", page);
            Assert.Matches("ResizeImage\" value=\"RadioResizeYes\" checked", page);
            Assert.Matches("value=\"150\"[^>]*TextMaxHeight", page);
            Assert.Matches("name=\"[^\"]+CheckShowAsLink\" checked=\"checked\"", page);
        }

        [Fact]
        public void AnUploadedPictureIsStoredShrunkWithAThumbnailShownInTheViewAndTheForm()
        {
            // Thumbnails are fixed at 40×30, and stored pictures are shrunk to fit within 200×150.
            CreateList("Photos", Editor + "FormImageSize$ctl01$ImageSize", "RadioSpecifySize", Editor + "FormImageSize$ctl01$TextImageWidth", "40",
                Editor + "FormImageSize$ctl01$TextImageHeight", "30", Editor + "FormResizeImage$ResizeImage", "RadioResizeYes",
                Editor + "FormResizeImage$TextMaxWidth", "200", Editor + "FormResizeImage$TextMaxHeight", "150");
            string view = Save("Lists/Photos/NewForm.aspx", "Red", "2", "A red box", "red.png", Png(400, 200));
            string picture = PictureUrl(_site.Get("Lists/Photos/DispForm.aspx?ID=1"));
            // Each upload gets a folder named with 32 hex digits, and the file keeps its name.
            Assert.Matches("^/Lists/Photos/UploadImages/[0-9a-f]{32}/red.png$", picture);
            Assert.Contains("<img src=\"" + picture + "\" alt=\"A red box\"", _site.Get("Lists/Photos/DispForm.aspx?ID=1"));
            Size size;
            Assert.Equal("200 image/png", Fetch(picture, out size));
            // 400×200 scaled to fit 200×150 becomes 200×100: the width limit halves it, and the
            // height limit is never reached.
            Assert.Equal(new Size(200, 100), size);
            // The thumbnail path holds the size actually produced: 200×100 fitted to width 40
            // gives 40×20.
            Assert.Equal("200 image/png", Fetch(picture.Replace("/red.png", "/t_40_20/red.png"), out size));
            Assert.Equal(new Size(40, 20), size);
            // The view's image goes through the handler, while its style keeps the configured
            // 40×30 box.
            Assert.Contains("<img src=\"/_layouts/CysaRix.SiteColumns/ImageUploadHandler.ashx?ImageUrl=" + picture + "&amp;FieldName=Photo\" border='0' alt=\"A red box\" title=\"A red box\"  style='width:40px;height:30px;'/>", view);
        }

        [Fact]
        public void EditKeepsReplacesOrDeletesThePictureAndDeletingTheItemRemovesIt()
        {
            // A required column refuses an item without a picture, and takes an upload and a kept picture.
            CreateList("Album", Main + "FieldRequired", "on");
            // A required column refuses a save that chose upload but sent no file.
            Assert.Contains("You must specify a value for this required field.", Save("Lists/Album/NewForm.aspx", "None", "2", "", null, null));
            Save("Lists/Album/NewForm.aspx", "One", "2", "first", "one.png", Png(30, 20));
            string first = PictureUrl(_site.Get("Lists/Album/DispForm.aspx?ID=1"));

            Save("Lists/Album/EditForm.aspx?ID=1", "One", "0", "kept", null, null);
            string page = _site.Get("Lists/Album/DispForm.aspx?ID=1");
            Assert.Equal(first, PictureUrl(page));
            Assert.Contains("alt=\"kept\"", page);

            Save("Lists/Album/EditForm.aspx?ID=1", "One", "2", "second", "two.png", Png(10, 10));
            string second = PictureUrl(_site.Get("Lists/Album/DispForm.aspx?ID=1"));
            Size size;
            Assert.EndsWith("/two.png", second);
            // Replacing the picture removes the old file, so its URL now answers 404.
            Assert.Equal("404", Fetch(first, out size));
            Assert.StartsWith("200", Fetch(second, out size));

            // Option 1 deletes the picture; the display form then has no picture link.
            Save("Lists/Album/EditForm.aspx?ID=1", "One", "1", "", null, null);
            Assert.Equal(string.Empty, PictureUrl(_site.Get("Lists/Album/DispForm.aspx?ID=1")));
            Assert.Equal("404", Fetch(second, out size));

            Save("Lists/Album/NewForm.aspx", "Two", "2", "", "three.png", Png(10, 10));
            string third = PictureUrl(_site.Get("Lists/Album/DispForm.aspx?ID=2"));
            // Deleting the item also removes its stored picture.
            _site.Browser.Submit(_site.Get("Lists/Album/EditForm.aspx?ID=2"), Main + "DeleteButton", "Delete");
            Assert.Equal("404", Fetch(third, out size));
        }

        [Fact]
        public void BlockedAndDisallowedFilesAreRefusedAndOtherFilesGetAnIcon()
        {
            // The filter allows only the png and jpg extensions, so gif is refused.
            CreateList("Filtered", Editor + "FormFileExtensions$CheckBoxUseFilter", "on", Editor + "FormFileExtensions$CheckBoxList$1", "png", Editor + "FormFileExtensions$CheckBoxList$3", "jpg");
            string page = Save("Lists/Filtered/NewForm.aspx", "Anim", "2", "", "anim.gif", new byte[] { 71, 73, 70 });
            Assert.Contains("role=\"alert\">The file you uploaded is either empty or has a file extension *.gif that is unacceptable for uploading.", page);
            // The allowed png upload saves, and the view lists the item.
            Assert.Contains(">Red</a>", Save("Lists/Filtered/NewForm.aspx", "Red", "2", "", "red.png", Png(10, 10)));

            CreateList("Open");
            // With no filter, an extension blocked by the site is still refused.
            page = Save("Lists/Open/NewForm.aspx", "Setup", "2", "", "setup.exe", new byte[] { 77, 90 });
            Assert.Contains("role=\"alert\">The file you uploaded has a file extension *.exe that has been blocked by the administrator.", page);
            Save("Lists/Open/NewForm.aspx", "Archive", "2", "", "files.zip", new byte[] { 80, 75, 3, 4 });
            page = Save("Lists/Open/NewForm.aspx", "Text", "2", "", "notes.txt", new byte[] { 65 });
            // Accepted files that are not images are shown with an icon by extension: one from the
            // column's own set for zip, one from the site's set for txt.
            Assert.Contains("<img src=\"/_layouts/images/CysaRix.SiteColumns/ImageUpload/Icons/zip.gif\"", page);
            Assert.Contains("<img src=\"/_layouts/images/lg_ictxt.gif\"", page);
            // The refused upload created no item.
            Assert.DoesNotContain(">Setup<", page);
        }

        [Fact]
        public void TheHandlerAnswersTheThumbnailOfTheColumnSizeInTheImageFormat()
        {
            // Thumbnails are limited to 50×50, keeping the picture's shape.
            CreateList("Thumbs", Editor + "FormImageSize$ctl01$ImageSize", "RadioLimitSize", Editor + "FormImageSize$ctl01$TextImageMaxWidth", "50",
                Editor + "FormImageSize$ctl01$TextImageMaxHeight", "50");
            string view = Save("Lists/Thumbs/NewForm.aspx", "Tall", "2", "", "tall.png", Png(100, 200));
            string handler = Regex.Match(view, "<img src=\"(/_layouts/CysaRix.SiteColumns/ImageUploadHandler.ashx[^\"]+)\"").Groups[1].Value;
            Assert.Contains("<script type=\"text/javascript\" src=\"/_layouts/CysaRix.SiteColumns/imageupload.js\"></script><img src=\"" + handler + "\"", view);
            // The image calls the script's update function on load with the 50×50 limits.
            Assert.Contains("onload=\"ImageUpload_UpdateImage( this, '50','50');\"", view);
            Size size;
            Assert.Equal("200 image/png", Fetch(handler, out size));
            // 100×200 fitted to 50×50 scales by a quarter, giving 25×50.
            Assert.Equal(new Size(25, 50), size);
        }
    }
}
