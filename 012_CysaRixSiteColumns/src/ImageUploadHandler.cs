/*
 * Serves a thumbnail, as an HTTP handler, for the image named by the ImageUrl query value.
 * ProcessRequest opens the site and web from the image's absolute URL and asks
 * ImageResizer.EnsureThumbnail for the thumbnail file using FieldName. It re-encodes that file and
 * writes it with long-lived public cache headers. If this work fails, it redirects to the image
 * URL, but only when IsSameHostUrl accepts it.
 */
using System;
using System.IO;
using System.Web;
using Microsoft.SharePoint;
using CysaRix.SharePoint.Common;
using static CysaRix.SharePoint.Common.Utility;

namespace CysaRix.SiteColumns
{
    public class ImageUploadHandler : IHttpHandler
    {
        /// <summary>
        /// Serves a thumbnail in its image format with a year-long public cache; on any failure it falls back
        /// to redirecting to the original URL.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            HttpRequest request = context.Request;
            HttpResponse response = context.Response;

            // Looking for image
            string imageUrl = request.QueryString["ImageUrl"];
            // Without ImageUrl the response is simply ended empty.
            if (!string.IsNullOrEmpty(imageUrl))
            {
                TryCatch.Run(delegate
                {
                    string fieldName = request.QueryString["FieldName"];
                    // A missing FieldName writes nothing and does not count as a failure, so no
                    // redirect follows either.
                    if (!string.IsNullOrEmpty(fieldName))
                    {
                        string fullHostUrl = Url.GetAbsoluteUrl(imageUrl);
                        using (SPSite spSite = new SPSite(fullHostUrl))
                        {
                            using (SPWeb spWeb = spSite.OpenWeb())
                            {
                                SPFile file = ImageResizer.EnsureThumbnail(imageUrl, spWeb, fieldName);
                                if (file != null)
                                {
                                    using (Stream stream = file.OpenBinaryStream())
                                    {
                                        response.Clear();
                                        response.BufferOutput = true;
                                        using (IUImage image = IUImage.FromStream(stream))
                                        {
                                            response.ContentType = image.FindEncoder(image.ImageFormat).MimeType;
                                            // The image is decoded and re-encoded in its own
                                            // format rather than copying the stored bytes. The
                                            // MIME type comes from that format's encoder.
                                            byte[] bytesImage = image.ToBytes();
                                            response.BinaryWrite(bytesImage);
                                        }
                                        response.Cache.SetCacheability(HttpCacheability.Public);
                                        // Cached copies are kept apart per ImageUrl, ImageWidth
                                        // and ImageHeight values, even though only ImageUrl and
                                        // FieldName are read here.
                                        response.Cache.VaryByParams["ImageUrl"] = true;
                                        response.Cache.VaryByParams["ImageWidth"] = true;
                                        response.Cache.VaryByParams["ImageHeight"] = true;
                                        response.Cache.SetOmitVaryStar(true);
                                        response.Cache.SetExpires(DateTime.Now.AddDays(365));
                                        response.Cache.SetValidUntilExpires(true);
                                        // Last-Modified is set to the time of serving, not the
                                        // time of the file.
                                        response.Cache.SetLastModified(DateTime.Now);
                                    }
                                }
                            }
                        }
                    }
                }, delegate
                {
                    if (IsSameHostUrl(request, imageUrl))
                    {
                        response.Redirect(imageUrl);
                    }
                });
            }
            response.End();
        }

        /// <summary>
        /// Resolves url against the request URL and accepts it only for http or https on the same
        /// host. For example, "/x/pic.png" resolves onto the request's host and passes, while
        /// "//otherhost/pic.png" or a non-http scheme fails.
        /// </summary>
        private static bool IsSameHostUrl(HttpRequest request, string url)
        {
            Uri target;
            if (!Uri.TryCreate(request.Url, url, out target))
            {
                return false;
            }
            return (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps)
                && string.Equals(target.Host, request.Url.Host, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns false, so the handler instance is not reused across requests.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
