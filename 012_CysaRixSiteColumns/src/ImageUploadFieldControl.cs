/*
 * Edits and displays an image column on a SharePoint list item, with a preview, a choice to keep,
 * delete or replace the picture, a file input and a description box. In New and Edit mode
 * CreateChildControls builds these controls, and OnPreRender shows or hides the upload and
 * description rows to match the selected option. On postback Validate checks the posted file, then
 * UpdateFieldValueInItem packs URL, description, an action marker and icon into a four-slot
 * multi-column value that Value hands to the base class. Display mode renders a linked preview.
 * Most of these methods read the stored value through GetFieldValue.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.SharePoint;
using CysaRix.SharePoint.Common;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration;
using System.Globalization;
using CysaRix.License;
using System.Web;
using CysaRix.SiteColumns.Resources.RunTime;

namespace CysaRix.SiteColumns
{
    [CLSCompliant(false)]
    public class ImageUploadFieldControl : BaseFieldControl
    {
        private FileUpload _upload;
        private HtmlImage _imagePreview;
        private RadioButtonList _radioPictureOPtions;
        private TextBox _txtDescription;
        private HtmlTableCell _cellUpload;
        private HtmlTableCell _cellDescription;
        private object _value;

        /// <summary>
        /// Indexed by the option's integer value, so the order must match the values AddOption and
        /// BuildUploadOptionArea pass: current, delete, upload new.
        /// </summary>
        private string[] UploadOptionTexts =
        {
            CysaRix_ImageUpload.txt_UploadOption_Current,
            CysaRix_ImageUpload.txt_UploadOption_Delete,
            CysaRix_ImageUpload.txt_UploadOption_UploadNew
        };

        public override object Value
        {
            get
            {
                // With a valid license the value is whatever the setter last stored, which
                // UpdateFieldValueInItem fills. Otherwise it stays the item's.
                if (((ImageUploadField)Field).ProductInfo.LicenseState != LicenseState.Active)
                {
                    // item field val
                    return ItemFieldValue;
                }
                else
                {
                    // DIP, export, etc
                    return _value;
                }

            }
            set
            {
                _value = value;
            }
        }

        /// <summary>
        /// Builds the saved value from the radio choice and the current value, then lets the base
        /// class write it through Value. If no option is selected, nothing is written.
        /// </summary>
        public override void UpdateFieldValueInItem()
        {
            TryCatch.Run(delegate()
            {
                string picOptionValue = _radioPictureOPtions.SelectedValue;
                if (!string.IsNullOrEmpty(picOptionValue))
                {
                    // The selected value is the option's integer that AddOption wrote with
                    // ToString, so it parses back to the same option.
                    EUploadOption uploadOption = (EUploadOption)Int32.Parse(picOptionValue, CultureInfo.InvariantCulture);

                    // update the value
                    SPFieldUrlValue currentValue = GetFieldValue();
                    // Slot layout: 0 URL, 1 description, 2 action marker, 3 icon. When the item
                    // has no value yet, the slots are left unset unless an option below fills
                    // them.
                    SPFieldMultiColumnValue multiColumnValue = new SPFieldMultiColumnValue(4);
                    if (null != currentValue)
                    {
                        multiColumnValue[0] = currentValue.Url;
                        multiColumnValue[1] = currentValue.Description;
                        multiColumnValue[2] = "";
                        ImageUploadField.ImageUrlValue imageUrlVal = currentValue as ImageUploadField.ImageUrlValue;
                        multiColumnValue[3] = null == imageUrlVal ? "" : imageUrlVal.Icon;
                    }

                    // Example: with "Delete" chosen on an item holding a picture, the result is
                    // URL "", description "", marker "delete" and icon "", whatever the current
                    // value held.
                    switch (uploadOption)
                    {
                        case EUploadOption.Min:
                            multiColumnValue[1] = _txtDescription.Text;
                            multiColumnValue[2] = "current";
                            break;
                        // Slot 0 gets the file input's UniqueID rather than a URL, tagged with the
                        // "upload" marker. If the posted file is missing or its type is not
                        // allowed, the current slots are kept with an empty marker.
                        case EUploadOption.UploadNew:
                            if (GetIsUploadFileAllowed())
                            {
                                multiColumnValue[0] = _upload.UniqueID;
                                multiColumnValue[1] = _txtDescription.Text;
                                multiColumnValue[2] = "upload";
                            }
                            break;
                        case EUploadOption.Delete:
                            multiColumnValue[0] = "";
                            multiColumnValue[1] = "";
                            multiColumnValue[2] = "delete";
                            multiColumnValue[3] = "";
                            break;
                    }
                    Value = multiColumnValue;

                    // Update control with the changes
                    base.UpdateFieldValueInItem();
                }
            }
             );
        }

        /// <summary>
        /// Runs only in New or Edit mode and only while the control is still valid, and stops at
        /// the first error so only one message is shown.
        /// </summary>
        public override void Validate()
        {
            if (ControlMode != SPControlMode.Display && IsValid)
            {
                base.Validate();

                if (IsValid)
                {
                    System.Web.HttpPostedFile file = _upload.PostedFile;

                    // A posted file counts as new only when it has content, so an empty file input
                    // leaves the stored picture in place.
                    bool isUploadingNewFile = !(file == null || file.ContentLength <= 0);

                    // check if file or just URL required
                    SPFieldUrlValue currentValue = GetFieldValue();
                    // A required field passes either with a new file or with a URL already stored.
                    if (Field.Required)
                    {
                        if (!isUploadingNewFile)
                        {
                            if (currentValue == null || string.IsNullOrEmpty(currentValue.Url))
                            {
                                ErrorMessage = SPResource.GetString("MissingRequiredField");
                                IsValid = false;
                                return;
                            }
                        }
                    }

                    if (isUploadingNewFile)
                    {
                        // The extension feeds both the error messages and the check against the
                        // central administration list of blocked extensions.
                        string fileExt = ImageUploadField.GetFileExtension(file.FileName);
                        // Check for allowed file extension in ImageUpload field
                        if (!((ImageUploadField)Field).IsFileUploadAllowed(file.FileName))
                        {
                            ErrorMessage = string.Format(CysaRix_ImageUpload.txt_TheFileHasUnacceptableTypeForUploading, string.IsNullOrEmpty(fileExt) ? "" : "*." + fileExt);
                            IsValid = false;
                            return;
                        }

                        SPWebApplication webAppAdmin = SPAdministrationWebApplication.Local;
                        if (webAppAdmin.BlockedFileExtensions.Contains(fileExt))
                        {
                            ErrorMessage = string.Format(CysaRix_ImageUpload.txt_TheFileHasBeenBlockedByAdministrator, string.IsNullOrEmpty(fileExt) ? "" : "*." + fileExt);
                            IsValid = false;
                        }
                    }
                }
            }
        }

        

        /// <summary>
        /// The event receiver is only ensured on the first request of a New or Edit form, not on
        /// postbacks.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (!Page.IsPostBack)
            {
                // Add write event handler
                if (ControlMode == SPControlMode.New || ControlMode == SPControlMode.Edit)
                {
                    ImageUploadField.EnsureAddEventReceiver(List, true);
                }
            }
        }
        
        /// <summary>
        /// True when the stored value carries an icon, or when it points to a TIFF image the
        /// requesting browser cannot show. In either case an icon is drawn instead of the picture
        /// itself.
        /// </summary>
        bool GetIsShowImageAsIcon()
        {
            bool isShowImageAsIcon = false;
            SPFieldUrlValue urlVal = GetFieldValue();
            ImageUploadField.ImageUrlValue imgUrlVal = urlVal as ImageUploadField.ImageUrlValue;
            if (null != imgUrlVal)
            {
                string imgIcon = imgUrlVal.Icon;
                ImageUploadField imgUploadField = (ImageUploadField)Field;
                isShowImageAsIcon = (!string.IsNullOrEmpty(imgIcon)) || (imgUploadField.IsTiffImage(imgUrlVal.Url) && !imgUploadField.IsBrowserSupportTiff(Page.Request));
            }

            return isShowImageAsIcon;
        }

        /// <summary>
        /// Builds a three-row table: preview and options side by side, then the upload row, then
        /// the description row, each spanning both columns.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            TryCatch.Run(delegate()
            {
                if (ControlMode == SPControlMode.New || ControlMode == SPControlMode.Edit)
                {
                    HtmlTable table = new HtmlTable();
                    table.CellSpacing = 0;
                    table.CellPadding = 0;
                    table.Style[HtmlTextWriterStyle.Width] = "386px";
                    table.Attributes["class"] = "ms-authoringcontrols";

                    HtmlTableRow tr1 = new HtmlTableRow();
                    HtmlTableRow tr2 = new HtmlTableRow();
                    HtmlTableRow tr3 = new HtmlTableRow();
                    HtmlTableCell cell1 = new HtmlTableCell();
                    HtmlTableCell cell2 = new HtmlTableCell();
                    // The upload and description cells are kept in fields because OnPreRender and
                    // the client script toggle their display.
                    _cellDescription = new HtmlTableCell();
                    _cellUpload = new HtmlTableCell();

                    cell1.Style[HtmlTextWriterStyle.TextAlign] = "center";
                    cell1.Style[HtmlTextWriterStyle.Width] = "30%";
                    cell1.Style[HtmlTextWriterStyle.WhiteSpace] = "nowrap";
                    cell1.Style[HtmlTextWriterStyle.Padding] = "2px";
                    cell2.Style[HtmlTextWriterStyle.Padding] = "2px";
                    cell2.Style[HtmlTextWriterStyle.Width] = "70%";
                    cell2.Style[HtmlTextWriterStyle.VerticalAlign] = "top";
                    _cellUpload.ColSpan = 2;
                    _cellDescription.Style[HtmlTextWriterStyle.Width] = "100%";
                    _cellDescription.ColSpan = 2;

                    Controls.Add(table);
                    table.Rows.Add(tr1);
                    table.Rows.Add(tr2);
                    table.Rows.Add(tr3);
                    tr1.Cells.Add(cell1);
                    tr1.Cells.Add(cell2);
                    tr2.Cells.Add(_cellUpload);
                    tr3.Cells.Add(_cellDescription);
                    _cellDescription.ID = "DescriptionTD";
                    _cellUpload.ID = "UploadTD";

                    // The options are built last because AddOption reads the ClientIDs of the
                    // upload and description cells, which need their IDs set and the cells placed
                    // in the table first.
                    BuildPreviewImageArea(cell1);
                    BuildDescriptionArea(_cellDescription);
                    BuildUploadArea(_cellUpload);
                    BuildUploadOptionArea(cell2);
                }
            });
        }

        /// <summary>
        /// Accepts either an SPFieldUrlValue or its string form, which is parsed into one. Any
        /// other value, and null, gives null.
        /// </summary>
        SPFieldUrlValue GetFieldValue()
        {
            object val = ItemFieldValue;
            SPFieldUrlValue fieldVal = val as SPFieldUrlValue;
            if (null == fieldVal && val is string)
            {
                fieldVal = new SPFieldUrlValue((string)val);
            }

            return fieldVal;
        }

        /// <summary>
        /// Unlike Validate, this looks only at whether a file was posted and its extension is
        /// allowed, not at its size.
        /// </summary>
        bool GetIsUploadFileAllowed()
        {
            ImageUploadField imgField = (ImageUploadField)Field;

            System.Web.HttpPostedFile file = _upload.PostedFile;

            bool isUploadingNewFile = null != file && imgField.IsFileUploadAllowed(file.FileName);

            return isUploadingNewFile;
        }

        /// <summary>
        /// Adds one radio item. Delete is disabled on a required field. Otherwise, with no stored
        /// URL, only "upload new" is enabled. Example: for an empty, optional field, current and
        /// delete are disabled and upload new is selected; once a URL exists, current is selected.
        /// </summary>
        void AddOption(EUploadOption uploadOption)
        {
            ListItem op = new ListItem();
            op.Attributes["class"] = "ms-authoringcontrols";

            op.Text = UploadOptionTexts[(int)uploadOption];
            op.Value = ((int)uploadOption).ToString();

            bool isEmptyUrl = IsEmptyUrl();

            if (uploadOption == EUploadOption.Delete && this.Field.Required)
            {
                op.Enabled = false;
            }
            else
            {
                op.Enabled = !isEmptyUrl || uploadOption == EUploadOption.UploadNew;
            }

            op.Selected = (isEmptyUrl && (uploadOption == EUploadOption.UploadNew)) || (!isEmptyUrl && (uploadOption == EUploadOption.Min));
            _radioPictureOPtions.Items.Add(op);

            // The click handler gets the option number and the client IDs of both cells so the
            // page script can show or hide them without a postback.
            op.Attributes["onclick"] = string.Format("ImageUpload_UpdateUploadOption({0}, \"{1}\", \"{2}\")", (int)uploadOption, _cellUpload.ClientID, _cellDescription.ClientID);
            op.Attributes["style"] = "white-space:nowrap;";
        }

        bool IsEmptyUrl()
        {
            SPFieldUrlValue urlVal = GetFieldValue();
            bool isEmptyUrl = null == urlVal || string.IsNullOrEmpty(urlVal.Url);
            return isEmptyUrl;
        }

        /// <summary>
        /// Creates three options, matching the three texts in UploadOptionTexts.
        /// </summary>
        void BuildUploadOptionArea(HtmlTableCell cellUploadOption)
        {
            _radioPictureOPtions = new RadioButtonList();

            cellUploadOption.Controls.Add(_radioPictureOPtions);

            for (int i = 0; i < 3; i++)
            {
                AddOption((EUploadOption)i);
            }
        }

        /// <summary>
        /// In icon mode a link with the file name is added next to the icon, so the user can still
        /// open the stored file.
        /// </summary>
        void BuildPreviewImageArea(HtmlTableCell cellImage)
        {
            // preview image
            _imagePreview = new HtmlImage();

            UpdatePreviewImage();

            cellImage.Controls.Add(_imagePreview);

            if (GetIsShowImageAsIcon())
            {
                SPFieldUrlValue urlVal = GetFieldValue();
                if (null != urlVal && !string.IsNullOrEmpty(urlVal.Url))
                {
                    HtmlAnchor link = new HtmlAnchor();
                    UpdateLinkSettings(link);
                    cellImage.Controls.Add(link);
                }
            }
        }

        /// <summary>
        /// Expects a stored URL; callers only reach it when the URL is not empty. Only in icon mode
        /// does the link get the file name as its text, because in display mode it wraps the
        /// preview image.
        /// </summary>
        void UpdateLinkSettings(HtmlAnchor link)
        {
            SPFieldUrlValue urlVal = GetFieldValue();
            // link
            if (GetIsShowImageAsIcon())
            {
                string fileName = Utility.Url.GetFileNameFromURL(urlVal.Url);
                link.Controls.Add(new LiteralControl(fileName));
            }
            link.HRef = urlVal.Url;
            link.Title = urlVal.Description;
            link.Style[HtmlTextWriterStyle.WhiteSpace] = "nowrap";
        }

        /// <summary>
        /// Shows a default picture when no URL is stored. Otherwise it shows either the icon or the
        /// picture itself, using the description as the alt text.
        /// </summary>
        void UpdatePreviewImage()
        {
            if (IsEmptyUrl())
            {
                _imagePreview.Src = "/_layouts/images/CysaRix.SiteColumns/ImageUpload/picture_default.png";
            }
            else
            {
                SPFieldUrlValue urlVal = GetFieldValue();
                _imagePreview.Src = GetIsShowImageAsIcon() && urlVal is ImageUploadField.ImageUrlValue ? GetIconUrl((ImageUploadField.ImageUrlValue)urlVal) : urlVal.Url;
                _imagePreview.Alt = urlVal.Description;
            }
            _imagePreview.Border = 0;
            _imagePreview.Style[HtmlTextWriterStyle.VerticalAlign] = "middle";
            _imagePreview.Style[HtmlTextWriterStyle.MarginRight] = "3px";

            SetImageSize();
        }

        /// <summary>
        /// The icon name is resolved under /_layouts/images, and a TIFF that the browser cannot
        /// show always gets the generic TIFF icon.
        /// </summary>
        private string GetIconUrl(ImageUploadField.ImageUrlValue urlVal)
        {
            string iconUrl = "/_layouts/images/" + urlVal.Icon;

            ImageUploadField field = (ImageUploadField)Field;

            if (field.IsTiffImage(urlVal.Url) && !field.IsBrowserSupportTiff(Page.Request))
            {
                iconUrl = "/_layouts/images/lg_ictif.gif";
            }
            return iconUrl;
        }

        /// <summary>
        /// Size rules apply only to a real picture, never to the default image or an icon.
        /// </summary>
        void SetImageSize()
        {
            if (!IsEmptyUrl() && !GetIsShowImageAsIcon())
            {
                // According to the properties, setting the size of the picture
                ImageUploadField field = Field as ImageUploadField;

                ImageSizeType sizeType = field.ImageSizeTypeInItemForm;
                // "As in list views" takes the type from the column's list setting, but width and
                // height still come from the item-form settings.
                if (sizeType == ImageSizeType.AsInListViews)
                {
                    sizeType = field.ImageSizeType;
                }

                int width = field.ImageWidthInItemForm;
                int height = field.ImageHeightInItemForm;

                // Only positive sizes are applied. Example: width 200 and height 0 give a 200px
                // width and leave the height to the browser.
                if (sizeType == ImageSizeType.Specified)
                {
                    if (0 < width)
                    {
                        _imagePreview.Style[HtmlTextWriterStyle.Width] = width + "px";
                    }
                    if (0 < height)
                    {
                        _imagePreview.Style[HtmlTextWriterStyle.Height] = height + "px";
                    }
                }
                else if (sizeType == ImageSizeType.Limited)
                {
                    // Example: width 120 and height 0 render onload="ImageUpload_UpdateImage(
                    // this, 120, 0 );", and the image stays at 1px until that script resizes it
                    // after it loads.
                    if (0 < width || 0 < height)
                    {
                        // The following styles is used in spite of preview purpose.
                        _imagePreview.Style[HtmlTextWriterStyle.Width] = @"1px";
                        _imagePreview.Style[HtmlTextWriterStyle.Height] = @"1px";

                        // This function is going to be called after the image is completely loaded.
                        _imagePreview.Attributes["onload"] = string.Format("ImageUpload_UpdateImage( this, {0}, {1} );", width, height);
                    }
                }
            }
        }

        /// <summary>
        /// The fixed ID keeps the input's UniqueID the same across postbacks, so
        /// UpdateFieldValueInItem and Validate read the posted file from the same input.
        /// </summary>
        void BuildUploadArea(HtmlTableCell cellUpload)
        {
            // file uploader
            _upload = new System.Web.UI.WebControls.FileUpload();
            _upload.CssClass = "ms-fileinput ms-long";
            _upload.Width = Unit.Percentage(100);
            _upload.Attributes["size"] = "56";
            _upload.ID = "_upload";
            cellUpload.Controls.Add(_upload);
        }

        /// <summary>
        /// The text box starts with the stored description, so choosing "current" and saving keeps
        /// it unless the user edits it.
        /// </summary>
        void BuildDescriptionArea(HtmlTableCell cellDescription)
        {
            cellDescription.Style[HtmlTextWriterStyle.WhiteSpace] = "nowrap";
            System.Web.UI.WebControls.Label lbl = new System.Web.UI.WebControls.Label();
            lbl.Text = CysaRix_ImageUpload.txt_TypeTheDescription;
            lbl.CssClass = "ms-formdescription";
            cellDescription.Controls.Add(lbl);
            cellDescription.Controls.Add(new LiteralControl("<br/>"));

            _txtDescription = new TextBox();
            _txtDescription.CssClass = "ms-long ms-spellcheck-true";
            _txtDescription.TextMode = TextBoxMode.SingleLine;
            _txtDescription.Width = Unit.Percentage(100);
            _txtDescription.ToolTip = CysaRix_ImageUpload.txt_UsedAsAlternativeTextForThePicture;

            // description
            SPFieldUrlValue urlVal = GetFieldValue();
            _txtDescription.Text = null == urlVal ? "" : urlVal.Description;

            cellDescription.Controls.Add(_txtDescription);
        }

        /// <summary>
        /// The page script is registered in every mode, while the form encoding and row visibility
        /// are set only where the edit controls exist.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            TryCatch.Run(delegate()
            {
                ScriptLink.Register(this.Page, "/_layouts/CysaRix.SiteColumns/imageupload.js", false);
                if (ControlMode == SPControlMode.Edit || ControlMode == SPControlMode.New)
                {
                    string browser = Page.Request.Browser.Browser;
                    // For any browser other than IE or Firefox, the form is switched to multipart
                    // encoding so the file content is posted.
                    if (0 != string.Compare(browser, "IE", StringComparison.InvariantCultureIgnoreCase)
                        && 0 != string.Compare(browser, "Firefox", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Page.Form.Enctype = "multipart/form-data";
                    }

                    bool isDescriptionVisible;
                    bool isUploadVisible;
                    int pictureOption_Delete = (int)EUploadOption.Delete;

                    // This server-side state matches what the click handler sets on the client:
                    // the description row is hidden only for Delete, and the upload row is shown
                    // only for "upload new".
                    isDescriptionVisible = !pictureOption_Delete.ToString().Equals(_radioPictureOPtions.SelectedValue);
                    isUploadVisible = (((int)EUploadOption.UploadNew).ToString().Equals(_radioPictureOPtions.SelectedValue));

                    _cellUpload.Style[HtmlTextWriterStyle.Display] = isUploadVisible ? "" : "none";
                    _cellDescription.Style[HtmlTextWriterStyle.Display] = isDescriptionVisible ? "" : "none";
                }
            });
        }

        /// <summary>
        /// Rendering goes through LicenseUtility.Render with the field's product info, which
        /// receives base.Render as the callback.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            LicenseUtility.Render(((ImageUploadField)Field).ProductInfo, base.Render, writer, this, false);
        }

        /// <summary>
        /// An empty URL renders a non-breaking space. Otherwise a new preview image is wrapped in a
        /// link to the stored URL and added to Controls before it is rendered.
        /// </summary>
        protected override void RenderFieldForDisplay(HtmlTextWriter output)
        {
            Control control = null;
            if (IsEmptyUrl())
            {
                control = new LiteralControl("&nbsp;");
            }
            else
            {
                // preview image
                _imagePreview = new HtmlImage();

                UpdatePreviewImage();
                SetImageSize();

                HtmlAnchor link = new HtmlAnchor();
                link.Controls.Add(_imagePreview);
                UpdateLinkSettings(link);

                control = link;
            }

            Controls.Add(control);
            control.RenderControl(output);
        }
    }

}
