/*
 * Makes and finds resized copies of images uploaded through an ImageUploadField. The string-based
 * EnsureThumbnail finds the list and field, fetches the uploaded file and, when the field's size
 * type isn't AutoSize, reads it into an IUImage and passes it to the second EnsureThumbnail. That
 * overload sizes the thumbnail with GetThumbnailDimensions, picks a per-size subfolder through
 * GetThumbnailFolder, and either reuses a file of the same name there or writes the resized image
 * into it. OpenFile is a separate helper that opens an uploaded file's stream.
 */
#region using

using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

using CysaRix.SharePoint.Common;


#endregion

namespace CysaRix.SiteColumns
{
    internal class ImageResizer
    {
        /// <summary>
        /// Returns the thumbnail file when one is found or made, otherwise the uploaded file as
        /// fetched, or null when the field isn't an ImageUploadField or its size type is AutoSize.
        /// </summary>
        public static SPFile EnsureThumbnail(string urlOrig, SPWeb web, string fieldName)
        {
            SPList list = web.GetList(urlOrig);

            SPFile file = null;

            TryCatch.RunCode run = null;

            SPField f = Utility.GetFieldByInternalName(list.Fields, fieldName);
            ImageUploadField imageUpload = f as ImageUploadField;
            if (imageUpload != null)
            {
                if (imageUpload.ImageSizeType != ImageSizeType.AutoSize)
                {
                    file = ImageUploadEnabler.GetUploadedFile(list, urlOrig);
                    if (run == null)
                    {
                        // The delegate captures file and reassigns it, so the value returned below
                        // is whatever file held after the delegate ran.
                        run = delegate
                        {
                            using (Stream st = file.OpenBinaryStream())
                            {
                                using (IUImage iuImage = IUImage.FromStream(st))
                                {
                                    SPFile file2 = EnsureThumbnail(iuImage, file, imageUpload, web);
                                    if (file2 != null)
                                    {
                                        file = file2;
                                    }
                                }
                            }
                        };
                    }

                    TryCatch.RunWithoutException(run);
                }
            }
            return file;
        }

        public static Stream OpenFile(SPList list, string url)
        {
            Stream result = null;
            SPFile file = ImageUploadEnabler.GetUploadedFile(list, url);
            if (file != null)
            {
                result = file.OpenBinaryStream();
            }
            return result;
        }

        /// <summary>
        /// Returns null when the computed size has neither a positive width nor a positive height,
        /// so no folder or file is touched in that case.
        /// </summary>
        public static SPFile EnsureThumbnail(IUImage imageOrig, SPFile fileOrig, ImageUploadField imageUpload, SPWeb web)
        {
            SPFile result = null;

            Size maxSize = imageUpload.GetThumbnailRestriction();
            Size thumbSize = GetThumbnailDimensions(imageOrig.Size, maxSize);

            if (0 < thumbSize.Width ||0 < thumbSize.Height)
            {
                SPFolder folderParent = fileOrig.ParentFolder;
                // enable allow unsafe update
                folderParent.ParentWeb.AllowUnsafeUpdates = true;
                // The folder name carries the size, so thumbnails of different sizes for one image
                // sit in separate folders under the same file name.
                SPFolder folderThumb = ImageResizer.GetThumbnailFolder(folderParent, thumbSize, true);

                string urlThumb = Utility.Url.EnsureEndsWithPathSeparator(folderThumb.ServerRelativeUrl) + fileOrig.Name;

                SPFile fileThumb = null;
                // A lookup that throws is treated the same as a missing thumbnail, so the image is
                // resized and uploaded.
                try
                {
                    fileThumb = web.GetFileOrFolderObject(urlThumb) as SPFile;
                }
                catch
                {
                }
                if (fileThumb == null)
                {
                    // The resize is applied to imageOrig itself, and ToStream then writes out that
                    // resized image.
                    imageOrig.ResizeImage(thumbSize, true);
                    using (Stream sr = imageOrig.ToStream())
                    {
                        // Overwrite is passed as true.
                        fileThumb = folderThumb.Files.Add(fileOrig.Name, sr, true);
                    }
                }
                result = fileThumb;
            }
            return result;
        }

        public static SPFolder GetThumbnailFolder(SPFolder folderPar, Size size, bool ensureToCreate)
        {
            // A 200x150 size gives "t_200_150"; a zero or negative side is written as 0.
            string fname = string.Format("t_{0}_{1}", 0 < size.Width ? size.Width : 0, 0 < size.Height ? size.Height : 0);
            SPFolder folder = ImageUploadEnabler.GetSubFolder(folderPar, fname, ensureToCreate);
            return folder;
        }

        /// <summary>
        /// Scales to fit within maxSize, keeping the aspect ratio; a side of maxSize that is zero
        /// or less puts no limit on that side. Example: 800x600 with max 200x0 gives 200 wide,
        /// 600*200/800 = 150 high, and the height step is skipped, so 200x150. With max 0x300 the
        /// height step gives 800*300/600 = 400 by 300.
        /// </summary>
        public static Size GetThumbnailDimensions(Size imageSize, Size maxSize)
        {
            float resultX = imageSize.Width;
            float resultY = imageSize.Height;

            if (0 < maxSize.Width && maxSize.Width < resultX)
            {
                resultX = (float)maxSize.Width;
                // Both operands are ints, so this division truncates before Size.Ceiling is
                // applied.
                resultY = imageSize.Height * maxSize.Width / imageSize.Width;
            }
            // Runs on the already width-limited height, so when both limits apply, the height
            // limit decides the final size.
            if (0 < maxSize.Height && maxSize.Height < resultY)
            {
                resultX = imageSize.Width * maxSize.Height / imageSize.Height;
                resultY = (float)maxSize.Height;
            }

            Size result = Size.Ceiling(new SizeF(resultX, resultY));

            return result;
        }

    }
}
