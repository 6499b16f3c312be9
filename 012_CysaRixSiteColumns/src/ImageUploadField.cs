/*
 * Implements an image column on top of multi-line text. Size, link and upload-filter settings are
 * kept through CommonFieldHelper. Stored text becomes an ImageUrlValue through ParseValue, and is
 * rendered as an img tag or as plain text. Rendering accepts either CAML HTML that carries an item
 * id and file path, or an ordinary URL value. Adding the field registers the list's item receivers
 * and a web receiver. Deleting the last such field removes those receivers and the upload folder;
 * otherwise the deleted field's pictures are removed item by item. Update calls the helper's hooks
 * before and after the base update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint.WebControls;
using System.Web.UI;
using Microsoft.SharePoint.Utilities;
using System.Globalization;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Security.Permissions;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Administration;
using CysaRix.License;

namespace CysaRix.SiteColumns
{
    using CysaRix.SiteColumns.Resources.RunTime;

    [CLSCompliant(false)]
    public sealed partial class ImageUploadField : SPFieldMultiLineText, ICommonColumn
    {
        #region Product Info

        /// <summary>
        /// Together with PRODUCT_MajorVersion this identifies the product passed to
        /// ProductInfo.GetProductInfo.
        /// </summary>
        static internal Guid PRODUCT_Guid = new Guid("6d1ac75e-3fad-4cb6-ace9-81b991b8b9d3");
        
        static internal ProductInfo GetProductInfo()
        {
            return ProductInfo.GetProductInfo(PRODUCT_Guid, PRODUCT_MajorVersion);
        }
        /// <summary>
        /// Looked up once per field instance and then cached in _productInfo.
        /// </summary>
        internal ProductInfo ProductInfo
        {
            get
            {
                if (_productInfo == null)
                {
                    _productInfo = GetProductInfo();
                }
                return _productInfo;
            }
        }
        internal const int PRODUCT_MajorVersion = 2;


        #endregion

        #region default constructors

        public ImageUploadField(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        {
            Helper.Init();
        }

        public ImageUploadField(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        {
            Helper.Init();
        }

        #endregion

        #region Field properties

        public string AcceptableFileExtensions
        {
            get
            {
                return (string)Helper.GetPropertyValue(PROPERTY_AcceptableFileExtensions);
            }
            set
            {
                Helper.SetPropertyValue(PROPERTY_AcceptableFileExtensions, value, false);
            }
        }

        public bool ShowAsLink
        {
            get
            {
               // Falls back to false when no value is stored.
               return (bool)Helper.GetPropertyValue(PROPERTY_ShowAsLink, false);
            }
            set
            {
                Helper.SetPropertyValue(PROPERTY_ShowAsLink, value, false);
            }
        }

        internal const string PROPERTY_AcceptableFileExtensions = "AcceptableFileExtensions";

        internal const ImageSizeType PROPERTY_ImageSizeType_Default = ImageSizeType.Default;
        internal const ImageSizeType PROPERTY_ImageSizeTypeInItemForm_Default = ImageSizeType.AsInListViews;
        internal const string PROPERTY_ImageSizeType = "ImageSize";
        internal const string PROPERTY_ImageWidth = "ImageWidth";
        internal const string PROPERTY_ImageHeight = "ImageHeight";
        internal const string PROPERTY_MaxWidth = "MaxWidth";
        internal const string PROPERTY_MaxHeight = "MaxHeight";
        internal const string PROPERTY_ImageSizeTypeInItemForm = "ImageSizeInItemForm";
        internal const string PROPERTY_ImageWidthInItemForm = "ImageWidthInItemForm";
        internal const string PROPERTY_ImageHeightInItemForm = "ImageHeightInItemForm";
        internal const int PROPERTY_ImageWidth_Default = 0;
        internal const int PROPERTY_ImageHeight_Default = 0;

        internal const string PROPERTY_ShowAsLink = "ShowAsLink";
        internal const bool PROPERTY_ShowAsLink_Default = false;

        public ImageSizeType ImageSizeType
        {
            get
            {
                return (ImageSizeType)Helper.GetPropertyValue(PROPERTY_ImageSizeType, ImageSizeType.Default);
            }
            set
            {                
                // AsInListViews has no meaning for the list-view setting itself, so it is stored
                // as Default. The value is stored as an int and cast back to the enum by the
                // getter.
                if (value == ImageSizeType.AsInListViews)
                {
                    value = ImageSizeType.Default;
                }
                
                Helper.SetPropertyValue(PROPERTY_ImageSizeType, (int)value, false);
            }
        }

        public int ImageHeight
        {
            get
            {
                return (int)Helper.GetPropertyValue(PROPERTY_ImageHeight, 0);
            }
            set
            {
                Helper.SetPropertyValue(PROPERTY_ImageHeight, value, false);
            }
        }

        public int ImageWidth
        {
            get
            {
                return (int)Helper.GetPropertyValue(PROPERTY_ImageWidth, 0);
            }
            set
            {
                Helper.SetPropertyValue(PROPERTY_ImageWidth, value, false);
            }
        }

        public int MaxHeight
        {
            get
            {
                return (int)Helper.GetPropertyValue(PROPERTY_MaxHeight, 0);
            }
            set
            {
                Helper.SetPropertyValue(PROPERTY_MaxHeight, value, false);
            }
        }

        public int MaxWidth
        {
            get
            {
                return (int)Helper.GetPropertyValue(PROPERTY_MaxWidth, 0);
            }
            set
            {
                Helper.SetPropertyValue(PROPERTY_MaxWidth, value, false);
            }
        }

        public ImageSizeType ImageSizeTypeInItemForm
        {
            get
            {
                return (ImageSizeType)Helper.GetPropertyValue(PROPERTY_ImageSizeTypeInItemForm, ImageSizeType.AsInListViews);
            }
            set
            {
                Helper.SetPropertyValue(PROPERTY_ImageSizeTypeInItemForm, (int)value, false);
            }
        }

        public int ImageHeightInItemForm
        {
            get
            {
                // While the item-form size type is AsInListViews, the list-view ImageHeight is
                // returned and the stored item-form height is ignored. The setter still writes the
                // stored value.
                var val = ImageSizeTypeInItemForm == ImageSizeType.AsInListViews ?
                    ImageHeight : (int)Helper.GetPropertyValue(PROPERTY_ImageHeightInItemForm, 0);

                return val;
            }
            set
            {
                Helper.SetPropertyValue(PROPERTY_ImageHeightInItemForm, value, false);
            }
        }

        public int ImageWidthInItemForm
        {
            get
            {
                // Same rule as ImageHeightInItemForm: AsInListViews falls back to ImageWidth.
                var val = ImageSizeTypeInItemForm == ImageSizeType.AsInListViews ?
                    ImageWidth : (int)Helper.GetPropertyValue(PROPERTY_ImageWidthInItemForm, 0);

                return val;
            }
            set
            {
                Helper.SetPropertyValue(PROPERTY_ImageWidthInItemForm, value, false);
            }
        }

        public string[] GetAcceptableFileExtensions()
        {
            // UploadFileExtensionsBuilder parses the AcceptableFileExtensions string.
            string[] exts = UploadFileExtensionsBuilder.GetFileExtensions(AcceptableFileExtensions);
            return exts;
        }

        public bool UseFileUploadingExtenionsFilter
        {
            get
            {
                bool useFilter = UploadFileExtensionsBuilder.GetIsFileUploadingFilterEnabled(AcceptableFileExtensions);
                return useFilter;
            }
        }

        /// <summary>
        /// A null or empty name returns false. With the filter off, any name passes. With the
        /// filter on, the lower-case extension must be in the parsed array. For example, "A.PNG"
        /// passes only if the array holds "png", and a name with no extension yields "".
        /// </summary>
        public bool IsFileUploadAllowed(string fileName)
        {
            bool allowed = false;

            if (!string.IsNullOrEmpty(fileName))
            {
                string ext = GetFileExtension(fileName);

                if (!UploadFileExtensionsBuilder.GetIsFileUploadingFilterEnabled(AcceptableFileExtensions))
                {
                    allowed = true;
                }
                else
                {
                    string[] exts = UploadFileExtensionsBuilder.GetFileExtensions(AcceptableFileExtensions);
                    allowed = Array.IndexOf(exts, ext) >= 0;
                }
            }

            return allowed;
        }

        public Size GetThumbnailRestriction()
        {
            int width = 0;
            int height = 0;

            // Any other size type returns Size(0, 0). Example: Specified with width 200 and height
            // 100 gives Size(200, 100).
            if (ImageSizeType == ImageSizeType.Limited || ImageSizeType == ImageSizeType.Specified)
            {
                width = ImageWidth;
                height = ImageHeight;
            }

            return new Size(width, height);
        }

        #endregion

        #region SPField

        public override BaseFieldControl FieldRenderingControl
        {
            [SharePointPermission(System.Security.Permissions.SecurityAction.LinkDemand, ObjectModel = true)]
            get
            {
                // A new control is created on each access and bound to the field by InternalName.
                BaseFieldControl fieldControl = new ImageUploadFieldControl();
                fieldControl.FieldName = InternalName;
                return fieldControl;
            }
        }

        public override object GetFieldValue(string value)
        {
            // Template mode is off, so a token prefix is resolved against the parent list's web.
            return ParseValue(value, false);
        }

        /// <summary>
        /// The format placeholders are {0} link target, {1} image source, {2} encoded description
        /// and {3} extra attributes. ShowAsLink decides whether the image is wrapped in a link.
        /// </summary>
        public override string GetFieldValueAsHtml(object value)
        {
            string output = "";

            TryCatch.Run(
                delegate()
                {                    
                    if (value != null)
                    {                        
                        string template =
                            ShowAsLink ?
                            "<a href=\"{0}\" title='{2}' ><img src=\"{1}\" border='0' alt=\"{2}\" title=\"{2}\" {3}/></a>" :
                            "<img src=\"{1}\" border='0' alt=\"{2}\" title=\"{2}\" {3}/>";

                                                
                        // The value is the field's value object or its stored text.
                        string fieldValue = value.ToString();
                        
                        // "&nbsp;" is removed before decoding so it does not survive as a
                        // non-breaking space character.
                        fieldValue = fieldValue.Replace("&nbsp;", "");
                        string decodedHtmlValue = SPHttpUtility.HtmlDecode(fieldValue);

                        // for safari may be there is no <br> tags in valueHTML
                        decodedHtmlValue = decodedHtmlValue.Replace("<br>", "");
                        // may be it is camlHTML value
                        string attachmentName;
                        string fullUrl;
                        bool writtenToOutput = false;
                        // The CAML HTML form of attachmentName is "itemId#fileUrl#description".
                        // Example: "5#/Lists/a/b.tif#Scan" has id 5, which is greater than 0, so
                        // the output is the encoded fullUrl. The file part "/Lists/a/b.tif" is a
                        // TIFF; on a browser without TIFF support the template is filled with the
                        // TIFF icon and the description "Scan".
                        if (FieldUtility.GetValueFromCAMLHTML(decodedHtmlValue, "ITEMID", out attachmentName, out fullUrl))
                        {
                            if (!string.IsNullOrEmpty(attachmentName))
                            {
                                int startPosition = 0;
                                int delimeterPos = attachmentName.IndexOf("#");
                                if (-1 != delimeterPos)
                                {
                                    // check if ITME Id is positive integer value
                                    string itemId = attachmentName.Substring(startPosition, delimeterPos - startPosition);
                                    int iitemId;
                                    // A non-numeric or non-positive id writes nothing here, but
                                    // the file part is still checked.
                                    if (int.TryParse(itemId, NumberStyles.Integer, CultureInfo.InvariantCulture, out iitemId) && 0 < iitemId)
                                    {
                                        writtenToOutput = true;
                                        output = SPHttpUtility.HtmlEncode(fullUrl);
                                    }

                                    startPosition = delimeterPos + 1;
                                    delimeterPos = attachmentName.IndexOf("#", startPosition);

                                    if (-1 != delimeterPos)
                                    {
                                        string fileUrl = attachmentName.Substring(startPosition, delimeterPos - startPosition);

                                        if (!string.IsNullOrEmpty(fileUrl) && IsTiffImage(fileUrl) && !IsBrowserSupportTiff())
                                        {
                                            string description = "";

                                            startPosition = delimeterPos + 1;
                                            if (startPosition < attachmentName.Length)
                                            {
                                                description = attachmentName.Substring(startPosition);
                                            }

                                            writtenToOutput = true;
                                            output = string.Format(template,
                                               SPHttpUtility.HtmlUrlAttributeEncode(fileUrl),
                                               SPHttpUtility.HtmlUrlAttributeEncode(ICONS_TiffImage),
                                               SPHttpUtility.HtmlEncode(description),
                                               ""
                                            );
                                        }
                                    }
                                }
                            }

                        }

                        // Reached when the CAML HTML path wrote nothing. GetValidatedUrlValue
                        // throws for values that are neither a string nor an SPFieldUrlValue.
                        if (!writtenToOutput)
                        {
                            SPFieldUrlValue urlValue = GetValidatedUrlValue(value);

                            if (urlValue != null)
                            {
                                // The link target keeps the original URL even when the image
                                // source is replaced below.
                                string encodedImageUrl = urlValue.Url;
                                string src = urlValue.Url;
                                string style = "";

                                // Source order: the TIFF icon on a browser without TIFF support,
                                // then the stored Icon under /_layouts/images/, then the resizing
                                // handler for Specified or Limited, and otherwise the stored URL.
                                if (!string.IsNullOrEmpty(src) && IsTiffImage(src) && !IsBrowserSupportTiff())
                                {
                                    src = ICONS_TiffImage;
                                }
                                else
                                {
                                    ImageUrlValue imageUrlValue = urlValue as ImageUrlValue;

                                    if (imageUrlValue != null && !string.IsNullOrEmpty(imageUrlValue.Icon))
                                    {
                                        src = "/_layouts/images/" + imageUrlValue.Icon;
                                    }
                                    else if (ImageSizeType == ImageSizeType.Specified || ImageSizeType == ImageSizeType.Limited)
                                    {
                                        // The handler receives the encoded image URL and this
                                        // field's internal name.
                                        src = string.Format("/_layouts/CysaRix.SiteColumns/ImageUploadHandler.ashx?ImageUrl={0}&FieldName={1}",
                                            SPHttpUtility.HtmlUrlAttributeEncode(encodedImageUrl),
                                            InternalName);

                                        // Calculate image size

                                        int width = ImageWidth;
                                        int height = ImageHeight;

                                        // For Limited, the configured size goes to the client
                                        // script through onload, and the image starts at 1x1
                                        // pixel. Example: 200x100 gives onload "...this,
                                        // '200','100'" and style "width:1px;height:1px;".
                                        if (ImageSizeType == ImageSizeType.Limited)
                                        {
                                            // The script comes with the picture, as a list view has no field control registering it.
                                            template = "<script type=\"text/javascript\" src=\"/_layouts/CysaRix.SiteColumns/imageupload.js\"></script>" + template;
                                            style += string.Format("onload=\"ImageUpload_UpdateImage( this, '{0}','{1}');\" ", width, height);
                                            width = 1;
                                            height = 1;
                                        }

                                        // Example: Specified with width 200 and height 0 gives "
                                        // style='width:200px;'". When both are 0, no style
                                        // attribute is added.
                                        if (0 < width || 0 < height)
                                        {
                                            style += " style='";
                                            if (0 < width)
                                            {
                                                style += string.Format("width:{0}px;", width);
                                            }
                                            if (0 < height)
                                            {
                                                style += string.Format("height:{0}px;", height);
                                            }
                                            style += "'";
                                        }
                                    }
                                }

                                // The style attributes are built here and go into {3} without
                                // encoding. Only the URLs and the description are encoded.
                                output = string.Format(template,
                                    SPHttpUtility.HtmlUrlAttributeEncode(encodedImageUrl),
                                    SPHttpUtility.HtmlUrlAttributeEncode(src),
                                    SPHttpUtility.HtmlEncode(urlValue.Description),
                                    style);
                            }
                        }

                    }
                });


            return output;
        }



        /// <summary>
        /// In template-saving state the result is the four-column string with the web URL turned
        /// into the token, so the value can be moved. Otherwise the result is the file name taken
        /// from the URL, a comma and the description.
        /// </summary>
        public override string GetFieldValueAsText(object value)
        {
            TryCatch.RunCode runCodeBlock = null;

            string text = "";

            if (value != null)
            {                
                // A static flag on CommonFieldHelper, not a setting of this field instance.
                if (CommonFieldHelper.InSavedToTemplateState)
                {
                    var urlValue = ParseValue(value.ToString(), true);

                    if (urlValue != null)
                    {
                        text = urlValue.ToString();
                    }
                }
                else
                {

                    if (runCodeBlock == null)
                    {
                        runCodeBlock =
                            delegate()
                            {
                                if (value != null)
                                {                                    
                                    SPFieldUrlValue urlValue = GetValidatedUrlValue(value);
                                    if (urlValue != null)
                                    {
                                        string fileName = Utility.Url.GetFileNameFromURL(urlValue.Url);
                                        text = (fileName + ", " + urlValue.Description);
                                    }
                                }
                            };
                    }
                    
                    
                    TryCatch.Run(runCodeBlock);
                }

            }

            return text;
        }

        public override object PreviewValueTyped
        {
            get
            {
                // The preview has an empty URL and the localized picture description text.
                return new SPFieldUrlValue()
                {
                    Description = CysaRix_ImageUpload.txt_PictureDescription,
                    Url = ""
                };
            }
        }

        public override Type FieldValueType
        {
            get
            {
                // Reports the base URL value type, although GetFieldValue returns the
                // ImageUrlValue subclass.
                return typeof(SPFieldUrlValue);
            }
        }

        public override void Update()
        {
            // BeforeUpdate must run before base.Update and AfterUpdate after it. Keep this order
            // when adding steps.
            Helper.BeforeUpdate();
            base.Update();
            Helper.AfterUpdate();
        }

        public override void OnUpdated()
        {
            base.OnUpdated();
            Helper.OnUpdated();
        }

        public override void OnAdded(SPAddFieldOptions op)
        {            
            // The base call comes first so the field already belongs to the list when receivers
            // are registered. Neither registration asks for unsafe updates.
            base.OnAdded(op);

            TryCatch.Run(
                delegate()
                {
                    Helper.AfterFieldAdded();
                    SPList list = ParentList;
                    if (list != null)
                    {
                        EnsureAddEventReceiver(list, false);                        
                        ImageUploadWebEventReceiver.EnsureAddEventReceiver(list.ParentWeb, false, list);
                    }
                });                       
        }

        // Called when the field is being deleted from the list.
        public override void OnDeleting()
        {
            // The cleanup runs before base.OnDeleting, while the field still exists and the query
            // below can still reference it.
            TryCatch.Run(
                delegate()
                {
                    SPList list = ParentList;

                    if (list != null)
                    {
                        // get all image uploading fields of this list
                        List<ImageUploadField> fields = Utility.GetFiledsByType<ImageUploadField>(list.Fields);

                        // The count includes the field being deleted, so a count of 1 or less
                        // means it is the list's last image upload field. Only then are the list
                        // receivers, the web receiver and the upload root folder removed.
                        if (fields.Count <= 1)
                        {
                            // this is last one
                            DeleteEventReceiver(list);
                            ImageUploadWebEventReceiver.DeleteEventReceiver(list.ParentWeb, list);

                            // Delete Picture Upload Folder

                            // This list will not have any image uploads          
                            SPFolder mainFolder = ImageUploadEnabler.GetUploadRootFolder(list, false);
                            // GetUploadRootFolder can return null; with no folder there is nothing
                            // to delete.
                            if (mainFolder != null)
                            {
                                mainFolder.Delete();
                            }
                        }
                        else
                        {
                            // Get all rows with this field
                            SPQuery query = new SPQuery();

                            // Means that we will get only  list items with defined picture upload
                            query.Query = string.Format(@"
<Where>
    <IsNotNull>
        <FieldRef Name='{0}'></FieldRef>
    </IsNotNull>
</Where>", InternalName);

                            query.ViewFields = string.Format(@"
<FieldRef Name='ID'/>
<FieldRef Name='{0}'/>", InternalName);

                            SPListItemCollection items = list.GetItems(query);

                            // remove the pictures of all these items
                            for (int i = 0; i < items.Count; i++)
                            {
                                SPListItem listItem = items[i];

                                // Each matching item's picture for this field is removed through
                                // ImageUploadEnabler.
                                ImageUploadEnabler.DeletePicture(listItem, this);
                            }

                        }
                    }

                });

            base.OnDeleting();
        }

        #endregion


    }
}
