/*
 * Lets an editor choose how uploaded images are sized: the default size, an exact width and
 * height, a maximum width and height, or the same size as in list views. The checked radio button
 * is the only store of the chosen mode, while the width and height numbers live in view state. On
 * postback, OnLoad reads the numbers from the text box pair of the checked mode, and OnPreRender
 * writes them back into that pair. Client script shows the matching size table when a radio is
 * clicked and again after the page loads. The two server validators check that the active pair
 * holds positive integers.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Globalization;
using CysaRix.SharePoint.Common;
using CysaRix.SiteColumns.Resources.RunTime;
using Microsoft.SharePoint.WebControls;

namespace CysaRix.SiteColumns
{
    [CLSCompliant(false)]
    public class ImageUploadSizeEditor : UserControl
    {
        protected RadioButton RadioDefaultSize;
        protected RadioButton RadioSpecifySize;
        protected RadioButton RadioLimitSize;
        protected RadioButton RadioUseTheSameAsInListViews;
        protected TextBox TextImageWidth;
        protected TextBox TextImageHeight;

        protected TextBox TextImageMaxWidth;
        protected TextBox TextImageMaxHeight;

        protected Literal LiteralWidth;
        protected Literal LiteralHeight;
        protected Literal LiteralMaxWidth;
        protected Literal LiteralMaxHeight;
        
        protected System.Web.UI.HtmlControls.HtmlTable TableSpecifySizeContent;
        protected System.Web.UI.HtmlControls.HtmlTable TableLimitSizeContent;

        protected System.Web.UI.HtmlControls.HtmlTableRow TRImageSizeAsInListViews;


        /// <summary>
        /// Read from the checked radio button; EnsureChildControls makes sure the radios exist
        /// before they are read.
        /// </summary>
        public ImageSizeType SizeType
        {
            get 
            {
                EnsureChildControls();
                return GetImageSizeType(); 
            }
            set { SetImageSizeType(value); }
        }

        /// <summary>
        /// 0 is the default and means no value: SetImageSizeValue then leaves the text box as it
        /// is.
        /// </summary>
        public int ImageWidth
        {
            get { return ControlUtility.GetViewStateValue<int>(this.ViewState, "ImageWidth", 0); }
            set { ControlUtility.SetViewStateValue<int>(ViewState, "ImageWidth", value, 0); }
        }

        public int ImageHeight
        {
            get { return ControlUtility.GetViewStateValue<int>(this.ViewState, "ImageHeight", 0); }
            set { ControlUtility.SetViewStateValue<int>(ViewState, "ImageHeight", value, 0); }
        }

        /// <summary>
        /// Only decides whether the 'same as in list views' row is rendered; applied in
        /// OnPreRender.
        /// </summary>
        public bool ShowRadioSizeInListViews
        {
            get { return ControlUtility.GetViewStateValue<bool>(this.ViewState, "ShowRadioSizeInListViews", false); }
            set { ControlUtility.SetViewStateValue<bool>(ViewState, "ShowRadioSizeInListViews", value, false); }
        }

        protected override void OnLoad(EventArgs e)
        {
            EnsureChildControls();

            base.OnLoad(e);

            // Example: with Specified checked and the boxes holding 120 and 80, ImageWidth becomes
            // 120 and ImageHeight 80; with Default or AsInListViews both become 0.
            if (Page.IsPostBack) 
            {
                ImageHeight = GetImageSizeValue(false);
                ImageWidth = GetImageSizeValue(true);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            SetImageSizeValue();

            // Click handlers and localized labels are set only on the first render; WebControl
            // attributes and texts are kept in view state across postbacks.
            if (!IsPostBack)
            {
                string clientScript = @"ImageUpload_OnImageSizeChanged( '{0}', '{1}', {2} );";
                // The radios pass 0, 1 and 2 while the body-load script passes
                // (int)GetImageSizeType(), so these numbers have to match the enum values for the
                // tables to start in the same state.
                RadioDefaultSize.Attributes["onclick"] = string.Format(clientScript, TableSpecifySizeContent.ClientID, TableLimitSizeContent.ClientID, "0");
                RadioSpecifySize.Attributes["onclick"] = string.Format(clientScript, TableSpecifySizeContent.ClientID, TableLimitSizeContent.ClientID, "1");
                RadioLimitSize.Attributes["onclick"] = string.Format(clientScript, TableSpecifySizeContent.ClientID, TableLimitSizeContent.ClientID, "2");

                LiteralHeight.Text = CysaRix_ImageUpload.txt_Height;
                LiteralWidth.Text = CysaRix_ImageUpload.txt_Width;

                LiteralMaxHeight.Text = CysaRix_ImageUpload.txt_MaxHeight;
                LiteralMaxWidth.Text = CysaRix_ImageUpload.txt_MaxWidth;

                RadioDefaultSize.Text = CysaRix_ImageUpload.txt_UseDefaultImageSize;
                RadioSpecifySize.Text = CysaRix_ImageUpload.txt_SpecifyImageSize;
                RadioLimitSize.Text = CysaRix_ImageUpload.txt_LimitImageSize;
                RadioUseTheSameAsInListViews.Text = CysaRix_ImageUpload.txt_UseTheSameAsInListViews;
			}

            // Registered on every render. The key includes ClientID, and a new GUID suffix gives
            // each editor its own function name. Pushing that name onto _spBodyOnLoadFunctionNames
            // makes SharePoint call it after the page body loads, and the
            // window.ImageUpload_OnImageSizeChanged check skips the call if that function is not
            // defined.
            Page.ClientScript.RegisterStartupScript(typeof(ImageUploadFieldEditor),
                                                    ClientID + "ImageUpload_OnBodyLoad",
                                                    string.Format(@"
function ImageUpload_OnBodyLoad{3}()
{{
    if(window.ImageUpload_OnImageSizeChanged)ImageUpload_OnImageSizeChanged( '{0}', '{1}', {2} );
}}
_spBodyOnLoadFunctionNames.push( 'ImageUpload_OnBodyLoad{3}' );
", TableSpecifySizeContent.ClientID, TableLimitSizeContent.ClientID, ((int)(GetImageSizeType())), Guid.NewGuid().ToString("N")),
                                                    true);
            TRImageSizeAsInListViews.Visible = ShowRadioSizeInListViews;
        }

        /// <summary>
        /// Each validator only checks its own mode, so text left in the unselected pair is never
        /// rejected.
        /// </summary>
        protected void ValidateImageSize(object source, ServerValidateEventArgs args)
        {
            TryCatch.Run(() =>
            {
                ValdiateInputInteger(source, args, ImageSizeType.Specified);
            });
        }

        protected void ValidateImageMaxSize(object source, ServerValidateEventArgs args)
        {
            TryCatch.Run(() =>
            {
                ValdiateInputInteger(source, args, ImageSizeType.Limited);
            });
        }

        void ValdiateInputInteger(object source, ServerValidateEventArgs args, ImageSizeType sizeTypeValidator)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            InputFormCustomValidator tvalidator = (InputFormCustomValidator)source;

            bool isValid = true;

            ImageSizeType sizeType = SizeType;
            // Example: with Limited checked, the Specified validator returns valid without looking
            // at its boxes, while the Limited validator checks max width and then max height.
            if (sizeType == sizeTypeValidator && sizeType != ImageSizeType.Default)
            {
                isValid = false;

                if (sizeType == ImageSizeType.Specified)
                {
                    // Height is checked only if width passed, so the error message and focus go to
                    // the first bad box.
                    if (ValidateTextBoxPositiveInteger(TextImageWidth, tvalidator))
                    {
                        isValid = ValidateTextBoxPositiveInteger(TextImageHeight, tvalidator);
                    }
                }
                else if (sizeType == ImageSizeType.Limited)
                {
                    if (ValidateTextBoxPositiveInteger(TextImageMaxWidth, tvalidator))
                    {
                        isValid = ValidateTextBoxPositiveInteger(TextImageMaxHeight, tvalidator);
                    }
                }
            }
            args.IsValid = isValid;
        }

        internal static bool ValidateTextBoxPositiveInteger(TextBox textBox, InputFormCustomValidator validator)
        {
            bool isValid = true;
            string txtValue = textBox.Text;
            // An empty box is valid here and later reads as 0; '0', '-5' or 'abc' fail, set the
            // validator's message and move focus to the box.
            if (!String.IsNullOrEmpty(txtValue))
            {
                int number = 0;
                if (!int.TryParse(txtValue, out number)
                    || number <= 0)
                {
                    validator.ErrorMessage = CysaRix_ImageUpload.ImageSizeNumber_Error_Text;
                    isValid = false;
                    textBox.Focus();
                }
            }
            return isValid;
        }

        private int GetImageSizeValue(bool width)
        {
            int ret = width ? 0 : 0;
            var sizeType = SizeType;
            string txt = "";
            if (sizeType == ImageSizeType.Specified)
            {
                txt = width ? TextImageWidth.Text : TextImageHeight.Text;
            }
            else if (sizeType == ImageSizeType.Limited)
            {
                txt = width ? TextImageMaxWidth.Text : TextImageMaxHeight.Text;
            }
            int number = 0;
            // Text that does not parse, including the empty string used for Default and
            // AsInListViews, gives 0.
            if (int.TryParse(txt, out number))
            {
                ret = number;
            }
            return ret;
        }

        private ImageSizeType GetImageSizeType()
        {
            ImageSizeType ret = ImageSizeType.Default;
            // The first checked radio wins in this order; with none checked, the mode is Default.
            if (RadioDefaultSize.Checked) ret = ImageSizeType.Default;
            else if (RadioSpecifySize.Checked) ret = ImageSizeType.Specified;
            else if (RadioLimitSize.Checked) ret = ImageSizeType.Limited;
            else if (RadioUseTheSameAsInListViews.Checked) ret = ImageSizeType.AsInListViews;
            return ret;
        }

        void SetImageSizeType(ImageSizeType sizeType)
        {
            // Every radio is assigned, so at most one stays checked; a value matching none of the
            // four unchecks all of them and reads back as Default.
            RadioDefaultSize.Checked = (sizeType == ImageSizeType.Default);
            RadioSpecifySize.Checked = (sizeType == ImageSizeType.Specified);
            RadioLimitSize.Checked = (sizeType == ImageSizeType.Limited);
            RadioUseTheSameAsInListViews.Checked = (sizeType == ImageSizeType.AsInListViews);
        }

        void SetImageSizeValue()
        {
            ImageSizeType sizeType = SizeType;
            // Only the two sized modes have text boxes, and the numbers go into the pair of the
            // checked mode.
            if (sizeType == ImageSizeType.Specified || sizeType == ImageSizeType.Limited) 
            {
                if (0 < ImageWidth)
                {
                    var textBox = sizeType == ImageSizeType.Specified ? TextImageWidth : TextImageMaxWidth;
                    textBox.Text = this.ImageWidth.ToString(CultureInfo.InvariantCulture);
                }
                
                if(0 < ImageHeight)
                {
                    var textBox = sizeType == ImageSizeType.Specified ? TextImageHeight : TextImageMaxHeight;
                    textBox.Text = this.ImageHeight.ToString(CultureInfo.InvariantCulture);
                }
            }
        }
    }
}
