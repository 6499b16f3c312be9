/*
 * Stores, finds and deletes uploaded images for a list, and picks icons for file names. Each image
 * lives in its own subfolder under an UploadImages folder in the list's root. Adding and deleting
 * go through DoAddOrDeleteImage, which checks the current user's add or delete permission and then
 * runs the work elevated. GetUploadedFile does its own view-permission check in the same way.
 * Before storing, an upload can be shrunk to the field's maximum width and height. Deletion works
 * out the subfolder name from the stored URL, so it only finds files whose URL keeps the
 * UploadImages/subfolder/file layout.
 */
using System;
using System.IO;
using System.Web;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;

using System.Security.Permissions;
using CysaRix.SharePoint.Common;
using static CysaRix.SharePoint.Common.Utility;
using System.Drawing;

namespace CysaRix.SiteColumns
{
    internal class ImageUploadEnabler
    {
        /// <summary>
        /// These are lowercase extensions without a dot. IsArchiveFile matches them by exact,
        /// case-sensitive equality, so "ZIP" or ".zip" would not count as archives.
        /// </summary>
        private static string[] c_arrArchiveExtensions = new string[] { "zip", "rar", "7z", "bzip2", "gzip", "tar" };
#pragma warning disable 414
        /// <summary>
        /// Names the folder under the list root that holds one subfolder per uploaded image.
        /// GetUploadSubFolderName also looks for this name in stored URLs.
        /// </summary>
        internal const string UPLOAD_UploadFolderName = "UploadImages";
#pragma warning restore 414

        #region Internal methods: Delete/Add images
        private delegate void HandlerAddOrDeleteImage(SPList list);
        /// <summary>
        /// Removes the image file named by the item's URL value for this field, and then its whole
        /// subfolder, under the current user's DeleteListItems permission. A null item, or a field
        /// value that is not a URL value, does nothing.
        /// </summary>
        internal static void DeletePicture(SPListItem item, ImageUploadField field)
        {
            if (item != null)
            {
                HandlerAddOrDeleteImage handlerAddOrDeleteImage = null;

                SPFieldUrlValue urlValue = item[field.Id] as SPFieldUrlValue;
                if (urlValue != null)
                {
                    DoAddOrDeleteImage(item.ParentList, false, handlerAddOrDeleteImage ?? (handlerAddOrDeleteImage = delegate(SPList _list)
                    {
                        SPFolder folderUpload = GetUploadFolder(_list, GetUploadSubFolderName(urlValue.Url), false);
                        if (folderUpload != null)
                        {
                            SPWeb web = _list.ParentWeb;
                            bool bInitAllowUnsafeUpdates = web.AllowUnsafeUpdates;
                            web.AllowUnsafeUpdates = true;
                            // delete picture
                            SPFile file = null;
                            // A lookup that throws counts as a missing file, and the subfolder
                            // below is deleted either way.
                            try
                            {
                                file = folderUpload.Files[urlValue.Url];
                                if (file != null)
                                {
                                    file.Delete();
                                }
                            }
                            catch (Exception) {/* Do nothing (image file hasn't found) */ }

                            // delete the upload subfolder
                            folderUpload.Delete();

                            web.AllowUnsafeUpdates = bInitAllowUnsafeUpdates;
                        } // if (folderUpload != null)
                    }));
                }
            }
        }

        /// <summary>
        /// Returns the file at url from its upload subfolder. It returns null when the user cannot
        /// view list items, when the subfolder is missing or when the lookup throws. The lookup
        /// runs elevated, but only after the current user's own permission check passes.
        /// </summary>
        public static SPFile GetUploadedFile(SPList list, string url)
        {
            SPFile file = null;
            SPWeb web = list.ParentWeb;
            if (list.DoesUserHavePermissions(SPBasePermissions.ViewListItems))
            {
                SecurityUtility.RunWithElevatedPrivileges(list, delegate(SPList _list)
                {
                    SPFolder folderUpload = GetUploadFolder(_list, GetUploadSubFolderName(url), false);
                    if (folderUpload != null)
                    {
                        try
                        {
                            file = folderUpload.Files[url];
                        }
                        catch (Exception) { }
                    }
                });
            }
            return file;
        }

        /// <summary>
        /// Stores the posted file under UploadImages/subFolderName, creating both folders as needed
        /// and overwriting a file of the same name. Returns null when file is null or when the user
        /// lacks AddListItems.
        /// </summary>
        internal static SPFile UploadNewImage(SPList list, string subFolderName, HttpPostedFile file, ImageUploadField field)
        {
            HandlerAddOrDeleteImage handlerAddOrDeleteImage = null;

            SPFile spFile = null;
            if (file != null)
            {
                DoAddOrDeleteImage(list, true, handlerAddOrDeleteImage ?? (handlerAddOrDeleteImage = delegate(SPList _list)
                {
                    // - resetting stream to zero position before each using
                    // - check if resizing is needed
                    int length = file.ContentLength;
                    Stream stream = file.InputStream;
                    // The stream is rewound before the resize attempt and again before the plain
                    // read, since reading the image moves its position.
                    stream.Seek(0, SeekOrigin.Begin);
                    byte[] bytesPostedFile = ResizeLargeImagesIfNeeded(stream, field);
                    if (bytesPostedFile == null)
                    {
                        // - resize is not required, use original file stream

                        // - reading from stream
                        byte[] buffer = new byte[length];
                        stream.Seek(0, SeekOrigin.Begin);
                        // The original bytes are used only when a single Read returns all
                        // ContentLength bytes.
                        if (stream.Read(buffer, 0, length) == length)
                        {
                            // - use the buffer if the whole stream was read
                            bytesPostedFile = buffer;
                        }
                    }

                    SPFolder folderUpload = GetUploadFolder(_list, subFolderName, true);
                    string strFileName = Url.GetFileNameFromURL(file.FileName);

                    // uploading file to doc library
                    spFile = folderUpload.Files.Add(strFileName, bytesPostedFile, true);
                }));
            }
            return spFile;
        }

        /// <summary>
        /// Returns re-encoded bytes only when the field sets a positive MaxWidth or MaxHeight and
        /// the size from ImageResizer.GetThumbnailDimensions is smaller than the image in at least
        /// one dimension. Otherwise, or when the work inside TryCatch.RunWithoutException does not
        /// finish, it returns null and the caller keeps the original bytes. For example, MaxWidth
        /// 800 with MaxHeight 0 still enters the check.
        /// </summary>
        private static byte[] ResizeLargeImagesIfNeeded(Stream stream, ImageUploadField field)
        {
            byte[] bytesImage = null;

            Size maxSize = new Size(field.MaxWidth, field.MaxHeight);
            if( 0 < maxSize.Width || 0 < maxSize.Height)
            {
                TryCatch.RunWithoutException(delegate
                {
                    using(IUImage image = IUImage.FromStream( stream ))
                    {
                        Size sizeOutput = ImageResizer.GetThumbnailDimensions( image.Size, maxSize );
                        if (sizeOutput.Width < image.Size.Width || sizeOutput.Height < image.Size.Height)
                        {
                            image.ResizeImage( sizeOutput, false );
                            bytesImage = image.ToBytes();
                        }
                    }
                });
            }
            return bytesImage;
        }

        /// <summary>
        /// Searches a subfolder with a list (document library) supplied. If there is no such subfolder it will be created.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="ensureToCreate">If set to true and there is no upload folder within the list supplied, it will be created.</param>
        /// <returns>Returns a reference to upload folder. Creates it if necessary and requested.</returns>
        internal static SPFolder GetUploadRootFolder(SPList list, bool ensureToCreate)
        {
            SPFolder uploadFolder = GetSubFolder(list.RootFolder, UPLOAD_UploadFolderName, ensureToCreate);
            return uploadFolder;
        }

        #region Protected methods: Working with folders and subfolders
        /// <summary>
        /// Checks AddListItems when add is true and DeleteListItems otherwise, against the current
        /// user. It then runs secureCode elevated with the list it is given. Without the permission
        /// it does nothing and reports nothing.
        /// </summary>
        private static void DoAddOrDeleteImage(SPList list, bool add, HandlerAddOrDeleteImage secureCode)
        {
            SPWeb web = list.ParentWeb;
            SPUser user = web.CurrentUser;

            SPBasePermissions permissionRequired = (add ? SPBasePermissions.AddListItems : SPBasePermissions.DeleteListItems);
            if (list.DoesUserHavePermissions(permissionRequired))
            {
                SecurityUtility.RunWithElevatedPrivileges(list, delegate(SPList _list)
                {
                    secureCode(_list);
                });
            } // if (list.DoesUserHavePermissions(permissionRequired))
        }

        /// <summary>
        /// Walks two levels, UploadImages and then subFolderName. Returns null if either is missing
        /// and ensureToCreate is false.
        /// </summary>
        private static SPFolder GetUploadFolder(SPList list, string subFolderName, bool ensureToCreate)
        {
            SPFolder folder = null;
            SPFolder uploadFolder = GetUploadRootFolder(list, ensureToCreate);
            if (uploadFolder != null)
            {
                folder = GetSubFolder(uploadFolder, subFolderName, ensureToCreate);
            }
            return folder;
        }

        /// <summary>
        /// Any exception from the lookup is treated as not found. A new subfolder is added only
        /// when ensureToCreate is true; otherwise null is returned.
        /// </summary>
        internal static SPFolder GetSubFolder(SPFolder folderParent, string folderName, bool ensureToCreate)
        {
            SPFolder folder = null;
            // Searching for a subfolder
            try
            {
                folder = folderParent.SubFolders[folderName];
            }
            catch (Exception) { /* do nothing if an exception occurred (subfolder was not found) */ }

            if (folder == null)                
            {
                if (ensureToCreate)
                { // folder doesn't exist. We should create a new one.
                    folder = folderParent.SubFolders.Add(folderName);
                }

            }
            return folder;
        }

        /// <summary>
        /// Takes the second-to-last path segment when the third-to-last is UploadImages in any
        /// letter case, and null otherwise. For example, "/sites/a/Lib/UploadImages/k1/pic.png"
        /// splits into seven parts, part four is UploadImages, and so "k1" is returned.
        /// "UploadImages/k1/pic.png" has only three parts and gives null.
        /// </summary>
        private static string GetUploadSubFolderName(string url)
        {
            string subFolderName = null;
            if (!string.IsNullOrEmpty(url))
            {
                char[] splitChars = new char[] { '\\', '/' };
                string[] arrInfo = url.Split(splitChars);
                if (3 < arrInfo.Length
                    && UPLOAD_UploadFolderName.Equals(arrInfo[arrInfo.Length - 3], StringComparison.InvariantCultureIgnoreCase))
                {  // this is our image, we can delete it
                    subFolderName = arrInfo[arrInfo.Length - 2];
                }
            }
            return subFolderName;
        }
        #endregion  // Protected methods: Working with folders and subfolders
        #endregion  // Internal methods: Delete/Add images


        #region Protected properties
        /// <summary>
        /// Archive names get a fixed zip icon path. Any other name is mapped by SPUtility.MapToIcon
        /// for the given size.
        /// </summary>
        internal static string GetIconFileName(SPWeb web, string strFileName, IconSize size)
        {
            string strIconFileName = "";
            if (IsArchiveFile(strFileName))
            {
                strIconFileName = "CysaRix.SiteColumns/ImageUpload/Icons/zip.gif";
            }
            else
            { //  icon size is one of the IconSize values
                strIconFileName = SPUtility.MapToIcon(web, strFileName, "", size);
            }
            //
            return strIconFileName;
        }

        private static bool IsArchiveFile(string strFileName)
        {
            string extension = CysaRix.SiteColumns.ImageUploadField.GetFileExtension(strFileName);
            return !(-1 == Array.IndexOf(c_arrArchiveExtensions, extension));
        }
        #endregion  // Protected properties
    }
}
