/*
 * Handles SharePoint item events for lists with ImageUploadField columns, turning each field's
 * posted value into a stored file and removing those files again. While an item is added or
 * updated, each image field's after-property is parsed as a multi-column value whose third entry
 * names an action ('current', 'upload' or 'delete'). The result is written back into
 * AfterProperties before the item is saved. Uploads take the posted file from the HTTP request
 * captured in the constructor, store it through ImageUploadEnabler and may create a thumbnail
 * through ImageResizer. Deleting an item deletes the picture of each image field, and adding an
 * attachment deletes attachments named like an image field's file. Event firing is turned off
 * around the work that changes items.
 */
using System;
using System.Web;
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace CysaRix.SiteColumns
{
    [CLSCompliant(false)]
    public class ImageUploadItemEventReceiver : SPItemEventReceiver
    {
        /// <summary>
        /// Both stay null when the receiver is constructed without a current HTTP context; Upload
        /// reads posted files from _request, and GetCurrentWeb hands _context to
        /// Utility.OpenWebInEventReceiver.
        /// </summary>
        HttpContext _context;
        HttpRequest _request;
    
        public ImageUploadItemEventReceiver()
        {
            if (HttpContext.Current != null)
	        {
                _context = HttpContext.Current;
                if (_context != null)
                {
                    _request = _context.Request;
                }
	        }
        }

        public override void ItemAttachmentAdded(SPItemEventProperties properties)
        {
            TryCatch.Run(() =>
                {
                    var item = GetCurrentItem(properties);
                    if (item != null)
                    {
                        bool attachmentExists = false;
                        // Only fields whose value has non-empty InternalData are checked; for each
                        // one, the file name at the end of its URL is looked up among the item's
                        // attachments and deleted when present.
                        var filedContainAttachments = Utility.GetFiledsByType<ImageUploadField>(item.Fields);
                        for (int i = 0; i < filedContainAttachments.Count; i++)
                        {
                            var field = filedContainAttachments[i];
                            var fieldValue = item[field.Id] as ImageUploadField.ImageUrlValue;
                            if (fieldValue != null && !String.IsNullOrEmpty(fieldValue.InternalData))
                            {
                                string fileName_PartOne = Utility.Url.GetFileNameFromURL(fieldValue.Url);
                                if (Utility.GetIsAttachmentExists(item, fileName_PartOne))
                                {
                                    item.Attachments.Delete(fileName_PartOne);
                                    attachmentExists = true;
                                }
                            }
                        }
                        // The item is saved only if an attachment was deleted, with event firing
                        // off so this save does not raise item events back into this receiver.
                        if (attachmentExists)
                        {
                            DisableEventFiring();
                            item.Update();
                            EnableEventFiring();
                        }
                    }
                });
            base.ItemAttachmentAdded(properties);
        }

        public override void ItemAdding(SPItemEventProperties properties)
        {
            TryCatch.Run(() =>
            {
                TryCatch.RunCode runAfterEvent = null;
                if (null == runAfterEvent)
                {
                    var web = GetCurrentWeb(properties);
                    if (web != null)
                    {
                        DisableEventFiring();
                        if (runAfterEvent == null)
                        {
                            // The delegate runs at once through TryCatch.RunWithoutException,
                            // between DisableEventFiring and EnableEventFiring.
                            runAfterEvent = () =>
                                {
                                    var list = web.Lists[properties.ListId];
                                    // isNewItem is true because no stored item exists yet:
                                    // 'current' values are left alone and an upload has no old
                                    // picture to delete.
                                    RefreshUploadImages(list, properties, true);
                                };
                        }
                        TryCatch.RunWithoutException(runAfterEvent);

                        EnableEventFiring();
                    }
                }
            });
            base.ItemAdding(properties);
        }

        public override void ItemUpdating(SPItemEventProperties properties)
        {
            TryCatch.Run(() =>
               {
                   TryCatch.RunCode runAfterEvent = null;
                   if (null == runAfterEvent)
                   {
                       var web = GetCurrentWeb(properties);
                       if (web != null)
                       {
                           DisableEventFiring();
                           if (runAfterEvent == null)
                           {
                               runAfterEvent = () =>
                                   {
                                       var list = web.Lists[properties.ListId];
                                       // isNewItem is false: the existing item's ListItemId is
                                       // used to delete its old picture before an upload and to
                                       // find the picture on 'delete'.
                                       RefreshUploadImages(list, properties, false);
                                   };
                           }
                           TryCatch.RunWithoutException(runAfterEvent);

                           EnableEventFiring();
                       }
                   }
               });
            base.ItemUpdating(properties);
        }

        public override void ItemDeleting(SPItemEventProperties properties)
        {
            TryCatch.Run(() =>
            {
                TryCatch.RunCode runAfterEvent = null;
                if (null == runAfterEvent)
                {
                    var item = GetCurrentItem(properties);
                    if (item != null)
                    {
                        DisableEventFiring();
                        if (runAfterEvent == null)
                        {
                            runAfterEvent = () =>
                                {
                                    var fieldImages = Utility.GetFiledsByType<ImageUploadField>(item.Fields);
                                    for (int i = 0; i < fieldImages.Count; i++)
                                    {
                                        var fieldImage = fieldImages[i];
                                        // Runs before the item is removed, so the item and its
                                        // field values can still be read to locate each picture.
                                        ImageUploadEnabler.DeletePicture(item, fieldImage);
                                    }
                                };
                        }
                        TryCatch.RunWithoutException(runAfterEvent);

                        EnableEventFiring();
                    }
                }
            });
            base.ItemDeleting(properties);
        }

        private void RefreshUploadImages(SPList list, SPItemEventProperties properties, bool isNewItem)
        {
            // Fields come from the list, not the item, so every ImageUploadField column is
            // processed even if the form posted nothing for it; such a column gets a null
            // after-property and is skipped.
            var imageFields = Utility.GetFiledsByType<ImageUploadField>(list.Fields);
            for (int i = 0; i < imageFields.Count; i++)
            {
                var image = imageFields[i];
                RefreshUploadImage(list, image, properties, isNewItem);
            }
        }

        private void RefreshUploadImage(SPList list, ImageUploadField field, SPItemEventProperties properties, bool isNewItem)
        {
            string fieldInternalName;
            object afterProperties = GetAfterProperties(field, properties, out fieldInternalName);
            // The value is a string in SPFieldMultiColumnValue form: entry 0 is a URL or the key
            // of a posted file, entry 1 is carried over, entry 2 is the action and entry 3 is
            // optional.
            if (afterProperties != null && afterProperties is string)
            {
                var multiValue = new SPFieldMultiColumnValue((string)afterProperties);
                if (multiValue != null)
                {
                    int count = multiValue.Count;
                    // Any other entry count, or an action other than the three below, leaves
                    // AfterProperties untouched.
                    if (count == 3 || count == 4)
                    {
                        var newValue = new SPFieldMultiColumnValue(4);

                        var action = multiValue[2];
                        switch (action)
                        {
                            case "current":
                                {
                                    // On an existing item the value is rewritten from entries 0, 1
                                    // and 3 with entry 2 left empty, so the action marker is not
                                    // stored; on a new item nothing is written.
                                    if (!isNewItem)
                                    {
                                        newValue[0] = multiValue[0];
                                        newValue[1] = multiValue[1];

                                        if (4 == multiValue.Count)
                                        {
                                            newValue[3] = multiValue[3];
                                        }
                                        SetUploadImageFieldValue(fieldInternalName, properties, newValue);
                                    }
                                }
                                return;
                            case "upload":
                                {
                                    SecurityUtility.RunWithElevatedPrivilegesOnList runWithElevat = null;
                                    {
                                        var user = list.ParentWeb.CurrentUser;
                                        bool userHasEditItemPermissions = list.DoesUserHavePermissions(user, SPBasePermissions.EditListItems);
                                        bool userHasAddItemPermissions = list.DoesUserHavePermissions(user, SPBasePermissions.AddListItems);
                                        // -1 tells Upload there is no existing item whose picture
                                        // must be removed first.
                                        int itemId = isNewItem ? -1 : properties.ListItemId;

                                        // Example: a user who may edit but not add items uploads
                                        // under SecurityUtility.RunWithElevatedPrivileges on the
                                        // list; a user with add rights, or with neither right,
                                        // uploads under their own account.
                                        if (userHasEditItemPermissions && !userHasAddItemPermissions)
                                        {
                                            SPList listToElevate = list;
                                            if (runWithElevat == null)
                                            {
                                                // The lambda assigns the captured newValue, so the
                                                // write below sees the result of the elevated
                                                // Upload; it uploads to the list instance that the
                                                // elevated call passes in.
                                                runWithElevat = (_list) =>
                                                    {
                                                        newValue = Upload(_list, field, itemId, multiValue);
                                                    };
                                            }
                                            SecurityUtility.RunWithElevatedPrivileges(listToElevate, runWithElevat);
                                        }
                                        else
                                        {
                                            newValue = Upload(list, field, itemId, multiValue);
                                        }
                                    }

                                    // When Upload stored nothing it returns null, and
                                    // SetUploadImageFieldValue then writes an empty string.
                                    SetUploadImageFieldValue(fieldInternalName, properties, newValue);
                                }
                                return;
                            case "delete":
                                {

                                    // A new item has no stored picture, so only the field value is
                                    // cleared.
                                    if (!isNewItem)
                                    {
                                        var item = GetCurrentItem(properties);
                                        ImageUploadEnabler.DeletePicture(item, field);
                                    }
                                    SetUploadImageFieldValue(fieldInternalName, properties, null);
                                }
                                return;
                        }

                    }
                }
            }
        }

        private SPFieldMultiColumnValue Upload(SPList list, ImageUploadField field, int itemId, SPFieldMultiColumnValue multiValue)
        {
            // On an existing item, the field's previous picture is deleted before the new file is
            // stored.
            if (itemId != -1)
            {
                var existingItem = list.GetItemById(itemId);
                ImageUploadEnabler.DeletePicture(existingItem, field);
            }

            // A GUID in 'N' format (32 hex digits, no dashes) is passed as the new image name, so
            // the name does not depend on the posted file's name.
            string getNewImageName = Guid.NewGuid().ToString("N");
            // Entry 0 of the posted value is the key of the file in the request's Files
            // collection.
            HttpPostedFile postedImage = _request.Files[multiValue[0]];
            var file = ImageUploadEnabler.UploadNewImage(list, getNewImageName, postedImage, field);

            if (file != null)
            {
                string fileUrl = Utility.Url.CombineUrl(list.ParentWeb.ServerRelativeUrl, file.Url);

                bool isImage = false;
                // The stored file is read back and decoded; any exception while decoding only
                // marks it as not an image.
                using (var inputSream = file.OpenBinaryStream())
                {
                    IUImage image = null;
                    try
                    {
                        image = IUImage.FromStream(inputSream);
                        isImage = true;
                    }
                    catch
                    {
                    }

                    if (isImage)
                    {
                        // A thumbnail is made only for a decodable image whose field asks for a
                        // size other than Default.
                        if (field.ImageSizeType != ImageSizeType.Default)
                        {
                            ImageResizer.EnsureThumbnail(image, file, field, list.ParentWeb);
                        }
                        image.Dispose();
                    }
                }

                var newValue = new SPFieldMultiColumnValue(4);
                newValue[0] = fileUrl;
                newValue[1] = multiValue[1];
                // Entry 2 is 'new' only on lists with attachments enabled; otherwise it stays
                // empty.
                if (list.EnableAttachments)
                {
                    newValue[2] = "new";
                }
                // Non-image files get an IconSize.Size32 icon file name for their URL in entry 3;
                // images get an empty string.
                newValue[3] = isImage ? "" : ImageUploadEnabler.GetIconFileName(list.ParentWeb, fileUrl, IconSize.Size32);
                return newValue;
            }
            return null;
        }

        private SPWeb GetCurrentWeb(SPItemEventProperties properties)
        {
            var ret = Utility.OpenWebInEventReceiver(properties, _context);
            return ret;
        }

        private SPListItem GetCurrentItem(SPItemEventProperties properties)
        {
            SPListItem ret = null;
            // Returns null when no web could be opened; the item is looked up by the event's list
            // and item ids.
            var curWeb = GetCurrentWeb(properties);
            if (curWeb != null)
            {
                ret = curWeb.Lists[properties.ListId].GetItemById(properties.ListItemId);
            }
            return ret;
        }

        private void SetUploadImageFieldValue(string propertyKey, SPItemEventProperties properties, SPFieldMultiColumnValue newValue)
        {
            // A null value, or one with an empty entry 0, is written as an empty string, which
            // clears the field.
            properties.AfterProperties[propertyKey] = ((newValue == null) || String.IsNullOrEmpty(newValue[0])) ? "" : newValue.ToString();
        }

        private object GetAfterProperties(ImageUploadField field, SPItemEventProperties properties, out string propertyKey)
        {
            object ret = null;
            // propertyKey reports the key the value was found under, so SetUploadImageFieldValue
            // writes back to the same key.
            propertyKey = field.InternalName;

            ret = properties.AfterProperties[propertyKey];
            if (ret == null)
            {
                // Some receivers leave properties.AfterProperties[field.InternalName] empty
                // while properties.AfterProperties[field.Title] has our value
                ret = properties.AfterProperties[field.Title];
                if (ret != null)
                {
                    propertyKey = field.Title;
                }
            }

            return ret;
        }
    }
}
