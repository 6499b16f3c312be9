/*
 * Editor control for the settings of an image upload column, hosted on the column-settings page
 * through IFieldEditor. CreateChildControls loads two size editors, one for list display and one
 * for the item form, and fills the extension check boxes; InitializeWithField then copies the
 * field's stored values into the controls on the first request. OnSaveChange writes the controls
 * back through the field's Helper.SetPropertyValue, turning the extension choices into one comma
 * list or "*", and the resize choice into MaxWidth and MaxHeight. OnPreRender enables or hides
 * parts of the form to match the filter check box and resize radio buttons, and Render passes
 * output through LicenseUtility.
 */
#region using

using System;
using System.ComponentModel;
using System.Globalization;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Security;
using CysaRix.SharePoint.Common;
using CysaRix.License;
using CysaRix.SiteColumns.Resources.RunTime;


#endregion

namespace CysaRix.SiteColumns
{
    /// <summary>
    ///    Schema control for the image upload column
    /// </summary>
    [CLSCompliant(false)]
    public class ImageUploadFieldEditor : UserControl, IFieldEditor
    {
        protected CheckBoxList CheckBoxList;
        protected CheckBox CheckBoxUseFilter;
        protected HtmlControl DivFileExtensions;
        protected TextBox TextBoxAdditionalExtensions;
        protected Label lbChoiseFileExtensions;
        protected Label lbAdditionalFileExtensions;
        protected Label lbExample;
#pragma warning disable 649
        protected Literal LiteralImageSize;
        protected InputFormSection ifsImageUploadColumnSettings;
        protected ImageUploadSizeEditor _sizeEditor;
        protected HtmlControl contImageSize;
        protected Literal LiteralImageSizeInItemForm;
        protected ImageUploadSizeEditor _sizeEditorInItemForm;
        protected HtmlControl contImageSizeInItemForm;

        protected Literal LiteralResizeImage;
        protected TextBox TextMaxWidth;
        protected TextBox TextMaxHeight;
        protected Literal LiteralMaxWidth;
        protected Literal LiteralMaxHeight;
        protected RadioButton RadioResizeNo;
        protected RadioButton RadioResizeYes;
        protected HtmlTable TableMaxSizeContent;
        protected CheckBox CheckShowAsLink;


        /// <summary>
        /// Extensions offered as check boxes; any other extension stored on the field is shown in
        /// TextBoxAdditionalExtensions.
        /// </summary>
        private static readonly string[] ShownFileExtensions = new string[] { "gif", "png", "bmp", "jpg", "jpeg", "jpe" };
#pragma warning restore 649
        /// <summary>
        /// Initializes a new instance of the <see cref="ImageUploadFieldEditor"/> class.
        /// </summary>
        public ImageUploadFieldEditor()
        {
        }

        /// <summary>
        /// EnsureChildControls runs first so the size editors and check box items exist before
        /// values are copied into them.
        /// </summary>
        public void InitializeWithField(SPField field)
        {
            TryCatch.Run(
                delegate
                {
                    EnsureChildControls();
                    ImageUploadField iuField = field as ImageUploadField;
                    if (field != null && !Page.IsPostBack)
                    {
                        // add filter
                        string p_fileExtensions = iuField.AcceptableFileExtensions;
                        if (!UploadFileExtensionsBuilder.GetIsFileUploadingFilterEnabled(p_fileExtensions))
                        {
                            CheckBoxUseFilter.Checked = false;
                        }
                        else
                        {
                            CheckBoxUseFilter.Checked = true;
                            // Items are created selected, so all are cleared before the stored
                            // ones are ticked. Example: stored "jpg,png,tif" ticks jpg and png and
                            // puts "tif" in the text box.
                            for (int i = 0; i < CheckBoxList.Items.Count; i++)
                            {
                                CheckBoxList.Items[i].Selected = false;
                            }
                            string[] exts = UploadFileExtensionsBuilder.GetFileExtensions(p_fileExtensions);
                            string addExt = "";
                            for (int i = 0; i < exts.Length; i++)
                            {
                                string a = exts[i];
                                ListItem li = CheckBoxList.Items.FindByValue(a);
                                if (li == null)
                                {
                                    if (!string.IsNullOrEmpty(addExt))
                                    {
                                        addExt += ", ";
                                    }
                                    addExt += a;
                                }
                                else
                                {
                                    li.Selected = true;
                                }
                            }
                            TextBoxAdditionalExtensions.Text = addExt;
                        }

                        _sizeEditor.ImageWidth = iuField.ImageWidth;
                        _sizeEditor.ImageHeight = iuField.ImageHeight;

                        // A stored 0 or less means no limit and is shown as an empty box.
                        TextMaxHeight.Text = 0 < iuField.MaxHeight ? iuField.MaxHeight.ToString(CultureInfo.InvariantCulture) : "";
                        TextMaxWidth.Text = 0 < iuField.MaxWidth ? iuField.MaxWidth.ToString(CultureInfo.InvariantCulture) : "";

                        _sizeEditorInItemForm.ImageWidth = iuField.ImageWidthInItemForm;
                        _sizeEditorInItemForm.ImageHeight = iuField.ImageHeightInItemForm;

                    }

                    // Falls back to AutoSize for the list display and CustomSize for the item form
                    // when the field isn't an ImageUploadField.
                    if (!IsPostBack)
                    {
                        _sizeEditor.SizeType = iuField != null ? iuField.ImageSizeType : ImageSizeType.AutoSize;
                        _sizeEditorInItemForm.SizeType = iuField != null ? iuField.ImageSizeTypeInItemForm : ImageSizeType.CustomSize;

                        CheckShowAsLink.Checked = iuField != null ? iuField.ShowAsLink : false;
                        CheckShowAsLink.Text = CysaRix_ImageUpload.txt_ShowAsLink;

                        // The resize option counts as on when either maximum is positive, the same
                        // rule GetMaxSize writes back, since it saves 0 when resizing is off.
                        Boolean enableMaxSize = iuField != null && (0 < iuField.MaxWidth || 0 < iuField.MaxHeight);
                        RadioResizeYes.Checked = enableMaxSize;
                        RadioResizeNo.Checked = !enableMaxSize;
                    }

                }
            );
        }

        /// <summary>
        /// Reads the submitted control values and stores each setting on the field, passing
        /// bNewField through to every SetPropertyValue call.
        /// </summary>
        public void OnSaveChange(SPField field, bool bNewField)
        {
            TryCatch.Run(
                delegate
                {
                    // Upload Filter
                    string acceptableExtens = "";
                    if (CheckBoxUseFilter.Checked)
                    {
                        List<string> ds = new List<string>();
                        // Typed extensions are split on the builder's separators, so "*.tif; .svg"
                        // adds "tif" and "svg" ahead of the ticked items; with jpg ticked the
                        // stored value becomes "tif,svg,jpg".
                        string[] a = UploadFileExtensionsBuilder.GetFileExtensions(TextBoxAdditionalExtensions.Text);
                        for (int i = 0; i < a.Length; i++)
                        {
                            ds.Add(a[i]);
                        }
                        for (int i = 0; i < CheckBoxList.Items.Count; i++)
                        {
                            ListItem li = CheckBoxList.Items[i];
                            if (li.Selected)
                            {
                                ds.Add(li.Value);
                            }
                        }
                        acceptableExtens = UploadFileExtensionsBuilder.ConvertToString(ds);
                    }
                    else
                    {
                        // "*" is one of the values GetIsFileUploadingFilterEnabled treats as no
                        // filter, so the check box comes back unticked the next time the editor
                        // loads.
                        acceptableExtens = "*";
                    }

                    // Image Resize
                    ImageUploadField iuField = field as ImageUploadField;
                    iuField.Helper.SetPropertyValue("AcceptableFileExtensions", acceptableExtens, bNewField);

                    iuField.Helper.SetPropertyValue("ImageSize", (int)_sizeEditor.SizeType, bNewField);
                    iuField.Helper.SetPropertyValue("ImageWidth", _sizeEditor.ImageWidth, bNewField);
                    iuField.Helper.SetPropertyValue("ImageHeight", _sizeEditor.ImageHeight, bNewField);

                    iuField.Helper.SetPropertyValue("ImageSizeInItemForm", (int)_sizeEditorInItemForm.SizeType, bNewField);
                    iuField.Helper.SetPropertyValue("ImageWidthInItemForm", _sizeEditorInItemForm.ImageWidth, bNewField);
                    iuField.Helper.SetPropertyValue("ImageHeightInItemForm", _sizeEditorInItemForm.ImageHeight, bNewField);

                    // GetMaxSize yields 0 when resizing is off or the text isn't an integer, which
                    // InitializeWithField reads back as no limit.
                    iuField.Helper.SetPropertyValue("MaxWidth", GetMaxSize(true), bNewField);
                    iuField.Helper.SetPropertyValue("MaxHeight", GetMaxSize(false), bNewField);

                    iuField.Helper.SetPropertyValue("ShowAsLink", CheckShowAsLink.Checked, bNewField);

                    // Only an existing field that belongs to a list gets the event receiver
                    // ensured on the list's web at save.
                    if (!bNewField)
                    {
                        SPList list = field.ParentList;
                        if (list != null)
                        {
                            ImageUploadWebEventReceiver.EnsureAddEventReceiver(list.ParentWeb, true, list);
                        }
                    }


                }
                );
        }

        /// <summary>
        /// This property indicates whether the field should be displayed as a separate section.
        /// Controls its view in the UI
        /// </summary>
        public bool DisplayAsNewSection
        {
            get { return true; }
        }


        /// <summary>
        /// Keeps the scroll position across postbacks, such as the one a failed validator causes.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            Page.MaintainScrollPositionOnPostBack = true;
        }

        /// <summary>
        /// The size editors are rebuilt on every request because dynamically loaded controls must
        /// exist before view state and posted values are applied to them; the checkbox items are
        /// made on the first request and kept by the view state.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            TryCatch.Run(
                delegate
                {
                    // Both size editors come from the same template; the item-form one
                    // additionally shows its list-view radio option.
                    _sizeEditor = Page.LoadControl("~/_controltemplates/CysaRix.SiteColumns/ImageSizeEditor.ascx") as ImageUploadSizeEditor;
                    contImageSize.Controls.Add(_sizeEditor);

                    _sizeEditorInItemForm = Page.LoadControl("~/_controltemplates/CysaRix.SiteColumns/ImageSizeEditor.ascx") as ImageUploadSizeEditor;
                    _sizeEditorInItemForm.ShowRadioSizeInListViews = true;
                    contImageSizeInItemForm.Controls.Add(_sizeEditorInItemForm);


                    // Items are made selected on the first request. Posted values (read while the
                    // filter is posted on, as the client then enables the list) and
                    // InitializeWithField then set the real selection.
                    CheckBoxList.Enabled = Request.Form[CheckBoxUseFilter.UniqueID] != null;
                    string[] allowedFileExtensions = ShownFileExtensions;
                    // Items are added only when the list is empty, so items kept from an earlier
                    // request are not added a second time.
                    if (allowedFileExtensions != null && CheckBoxList.Items.Count == 0)
                    {
                        for (int i = 0; i < allowedFileExtensions.Length; i++)
                        {
                            string ext = allowedFileExtensions[i];
                            ListItem item = new ListItem();
                            item.Text = string.Format("*.{0}", ext);
                            item.Value = ext;
                            item.Selected = true;
                            item.Attributes["class"] = "ms-authoringcontrols";
                            CheckBoxList.Items.Add(item);

                        }
                    }

                    if (!IsPostBack)
                    {
                        ifsImageUploadColumnSettings.Title = CysaRix_ImageUpload.txt_ImageUploadColumnSettings;
                        ifsImageUploadColumnSettings.Description = CysaRix_ImageUpload.txt_PropertiesGroupDescription;

                        CheckBoxUseFilter.Text = CysaRix_ImageUpload.txt_UseFileExtensionsFilter;
                        // The client script receives the div's client id to toggle the extension
                        // controls without a postback.
                        CheckBoxUseFilter.Attributes["onclick"] = string.Format("UseFileExtensionFilterChanged(this,'{0}')", DivFileExtensions.ClientID);
                        lbChoiseFileExtensions.Text = CysaRix_ImageUpload.txt_ChoiseAcceptableFileExtensions;
                        lbAdditionalFileExtensions.Text = CysaRix_ImageUpload.txt_AdditionalListOfFileExtensions;
                        lbExample.Text = CysaRix_ImageUpload.txt_ExampleFileExtensions;

                        LiteralImageSize.Text = CysaRix_ImageUpload.txt_ImageSize;
                        LiteralImageSizeInItemForm.Text = CysaRix_ImageUpload.txt_ImageSizeInItemForm;
                    }
                }
            );
        }

        /// <summary>
        /// Sets the enabled state and visibility once all postback values and event handlers have
        /// been applied, so the page reflects the final state of the check box and radio buttons.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            TryCatch.Run(
                delegate
                {
                    Boolean disabled = !CheckBoxUseFilter.Checked;
                    // HtmlControls are switched through Disabled and WebControls through Enabled;
                    // other child controls, such as literals, are left as they are.
                    for (int i = 0; i < DivFileExtensions.Controls.Count; i++)
                    {
                        Control c = DivFileExtensions.Controls[i];
                        HtmlControl hc = c as HtmlControl;
                        if (hc != null)
                        {
                            hc.Disabled = disabled;
                        }
                        else
                        {
                            WebControl wc = c as WebControl;
                            if (wc != null)
                            {
                                wc.Enabled = !disabled;
                            }
                        }
                    }


                    if (!IsPostBack)
                    {
                        LiteralMaxHeight.Text = CysaRix_ImageUpload.txt_MaxHeight;
                        LiteralMaxWidth.Text = CysaRix_ImageUpload.txt_MaxWidth;
                        LiteralResizeImage.Text = CysaRix_ImageUpload.txt_ResizeImageCaption;
                        RadioResizeNo.Text = CysaRix_ImageUpload.txt_ResizeNo;
                        RadioResizeNo.ToolTip = CysaRix_ImageUpload.txt_ResizeNo_desc;
                        RadioResizeYes.Text = CysaRix_ImageUpload.txt_ResizeYes;
                        RadioResizeYes.ToolTip = CysaRix_ImageUpload.txt_ResizeYes_desc;
                        // Each radio passes the table's client id and whether to show it, so the
                        // client script can toggle the max-size table.
                        RadioResizeNo.Attributes["onclick"] = string.Format("ImageUpload_CheckResize( this, '{0}', false )", TableMaxSizeContent.ClientID);
                        RadioResizeYes.Attributes["onclick"] = string.Format("ImageUpload_CheckResize( this, '{0}', true )", TableMaxSizeContent.ClientID);
                    }
                    // The server sets the same visibility the client script would, so the table is
                    // hidden after a postback when No is selected.
                    TableMaxSizeContent.Style[HtmlTextWriterStyle.Display] = RadioResizeYes.Checked ? "" : "none";
                }
            );
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // base.Render is passed as the callback that LicenseUtility.Render receives along with
            // the product info, writer and this control.
            LicenseUtility.Render(ImageUploadField.GetProductInfo(), base.Render, writer, this, true);
        }

        /// <summary>
        /// Server validation handler for the max-size inputs; source must be an
        /// InputFormCustomValidator, or the cast below throws.
        /// </summary>
        protected void ValidateMaxSize(object source, ServerValidateEventArgs args)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            InputFormCustomValidator v = (InputFormCustomValidator)source;

            // Always valid when resizing is off; otherwise the height box is checked first, and
            // the width box is checked only if the height check passes.
            bool isValid = RadioResizeNo.Checked ||
                (ImageUploadSizeEditor.ValidateTextBoxPositiveInteger(TextMaxHeight, v)
                && ImageUploadSizeEditor.ValidateTextBoxPositiveInteger(TextMaxWidth, v));

            args.IsValid = isValid;
        }

        /// <summary>
        /// Returns the width box's value when width is true and the height box's otherwise, or 0
        /// when resizing is off or the text doesn't parse as an int.
        /// </summary>
        private int GetMaxSize(Boolean width)
        {
            int result = 0;

            if (RadioResizeYes.Checked)
            {
                int v;
                TextBox tb = width ? TextMaxWidth : TextMaxHeight;
                if (int.TryParse(tb.Text, out v))
                {
                    result = v;
                }
            }
            return result;
        }
    }
}
