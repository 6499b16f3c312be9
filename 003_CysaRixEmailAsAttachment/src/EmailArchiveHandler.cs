/*
 * Sends a zip download built from SharePoint files whose paths arrive pipe-separated in the
 * request's files value. Each path is resolved against the current site, and its content is copied
 * into its own entry written straight to the response.
 */
using System;
using System.Web;

using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Checksum;
using Microsoft.SharePoint;

namespace CysaRix.EmailAsAttachment {
    public class EmailArchiveHandler : IHttpHandler {
        public void ProcessRequest(HttpContext context) {
            HttpRequest request = context.Request;
            HttpResponse response = context.Response;

            string files = request["files"];
            // For example, "a.eml||b.eml" splits into three parts, and the empty middle part is
            // skipped in the loop.
            string[] file = files.Split('|');

            response.ContentType = "application/zip";
            response.AppendHeader("Content-Disposition", "attachment; filename=attachment.zip");

            using (ZipOutputStream zos = new ZipOutputStream(response.OutputStream)) {
                Crc32 crc = new Crc32();

                SPWeb web = SPContext.Current.Web;

                foreach (string f in file) {
                    if (string.IsNullOrEmpty(f)) continue;
                    SPFile spf = web.GetFile(f);

                    // Each entry takes only the file's name, not its folder, and is stamped with
                    // the current server time.
                    ZipEntry ze = new ZipEntry(spf.Name);
                    ze.DateTime = DateTime.Now;
                    ze.Size = spf.Length;

                    zos.PutNextEntry(ze);

                    CysaRix.SharePoint.Common.Utility.CopyStream(spf.OpenBinaryStream(), zos, 4096);
                }

                // Finish writes the archive's closing directory after the last entry.
                zos.Finish();
                zos.Flush();

                zos.Close();
            }

            response.End();
        }

        public bool IsReusable {
            get { return false; }
        }

    }
}
