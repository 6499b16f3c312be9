/*
 * Declares the field's value type and shared helpers. ImageUrlValue extends the URL value with
 * internal data and an icon name, and writes all four parts as one multi-column string.
 * GetValidatedUrlValue turns a raw value into a URL value: a string that starts with the
 * multi-column separator is split by column index, and any other string goes to the standard URL
 * value parser. The Helper property builds CommonFieldHelper on first use and registers every
 * field property name with its default. The remaining methods pull file extensions out of names
 * and decide whether a TIFF image can be shown to the requesting browser.
 */
using System;
using Microsoft.SharePoint;
using System.Web;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Security;
using System.Security.Permissions;
using Microsoft.SharePoint.Administration;
using CysaRix.License;
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint.WebControls;
using System.Web.UI;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace CysaRix.SiteColumns
{
    public sealed partial class ImageUploadField : SPFieldMultiLineText, ICommonColumn
    {
        
        /// <summary>
        /// Column order Url, Description, InternalData, Icon must match the indexes read by
        /// ParseValue and GetValidatedUrlValue.
        /// </summary>
        internal class ImageUrlValue : SPFieldUrlValue
        {
            public ImageUrlValue()
                : base()
            {
            }
            public ImageUrlValue(string fieldValue)
                : base()
            {
            }

            string _internalData = "";
            internal string InternalData { get { return _internalData; } set { _internalData = value; } }
            string _icon = "";
            public string Icon { get { return _icon; } set { _icon = value; } }

            /// <summary>
            /// Always writes four columns, empty ones included. The serialized text starts with
            /// ";#", and that prefix is what GetValidatedUrlValue uses to recognise it.
            /// </summary>
            public override string ToString()
            {
                SPFieldMultiColumnValue val = new SPFieldMultiColumnValue(4);
                val[0] = base.Url;
                val[1] = base.Description;
                val[2] = this.InternalData;
                val[3] = this.Icon;
                return val.ToString();
            }
        }

        /// <summary>
        /// Created lazily by Helper; do not read it directly.
        /// </summary>
        CommonFieldHelper _helper;
        /// <summary>
        /// Cached by the ProductInfo property.
        /// </summary>
        ProductInfo _productInfo;


        /// <summary>
        /// An empty string returns null. A null value, or any object that is neither a string nor
        /// an SPFieldUrlValue, throws ArgumentNullException. An SPFieldUrlValue is returned as it
        /// is.
        /// </summary>
        SPFieldUrlValue GetValidatedUrlValue(object value)
        {
            SPFieldUrlValue urlValue = null;
            if (value is string)
            {
                string url = value as string;
                if (!string.IsNullOrEmpty(url))
                {
                    // Example: ";#/img/a.png;#Logo;#;#;#" gives Url "/img/a.png" and Description
                    // "Logo", with empty InternalData and Icon.
                    if (url.IndexOf(";#") == 0)
                    {
                        // this is multi-column value
                        SPFieldMultiColumnValue multiCol = new SPFieldMultiColumnValue(url);
                        urlValue = new ImageUrlValue()
                        {
                            Url = multiCol[0],
                            Description = multiCol.Count > 1 ? multiCol[1] : "",
                            InternalData = multiCol.Count > 2 ? multiCol[2] : "",
                            Icon = multiCol.Count > 3 ? multiCol[3] : "",
                        };
                    }
                    else
                    {
                        // Any other string goes to the SPFieldUrlValue string constructor, which
                        // does its own parsing.
                        urlValue = new SPFieldUrlValue((string)value);
                    }
                }
            }
            else if (!(value is SPFieldUrlValue))
            {
                throw new ArgumentNullException();
            }
            else
            {
                urlValue = (SPFieldUrlValue)value;
            }

            return urlValue;
        }

        /// <summary>
        /// Examples: "photo.JPG" gives pos 6 and returns "jpg". "noext" gives pos 0 and "file."
        /// gives pos 5, equal to the length; both return "". The result is always lower case.
        /// </summary>
        internal static string GetFileExtension(string fileName)
        {
            string fileExt = "";

            if (!string.IsNullOrEmpty(fileName))
            {
                int pos = fileName.LastIndexOf('.') + 1;

                if (0 < pos && pos < fileName.Length)
                {
                    fileExt = fileName.Substring(pos).ToLowerInvariant();
                }
            }

            return fileExt;
        }



        /// <summary>
        /// The constructors call Helper.Init, so this registration runs while the field is being
        /// constructed. Every property accessor in the class relies on these names being
        /// registered.
        /// </summary>
        public CommonFieldHelper Helper
        {
            get
            {
                if (_helper == null)
                {
                    _helper = new CommonFieldHelper(this);

                    _helper.RegisterFieldProperty(PROPERTY_AcceptableFileExtensions, false);

                    _helper.RegisterFieldProperty(PROPERTY_ImageSizeType, true, 0);
                    _helper.RegisterFieldProperty(PROPERTY_ImageWidth, true, PROPERTY_ImageWidth_Default);
                    _helper.RegisterFieldProperty(PROPERTY_ImageHeight, true, PROPERTY_ImageHeight_Default);

                    _helper.RegisterFieldProperty(PROPERTY_ImageSizeTypeInItemForm, false, 3);
                    _helper.RegisterFieldProperty(PROPERTY_ImageWidthInItemForm, false, 0);
                    _helper.RegisterFieldProperty(PROPERTY_ImageHeightInItemForm, false, 0);

                    _helper.RegisterFieldProperty(PROPERTY_ShowAsLink, true, PROPERTY_ShowAsLink_Default);

                    _helper.RegisterFieldProperty(PROPERTY_MaxWidth, false, 0);
                    _helper.RegisterFieldProperty(PROPERTY_MaxHeight, false, 0);
                }
                return _helper;
            }
        }

        /// <summary>
        /// HttpContext.Current is null outside a request, so reading Request can throw. The request
        /// then stays null, and the null request counts as TIFF-capable.
        /// </summary>
        internal bool IsBrowserSupportTiff()
        {
            HttpRequest request = null;
            try
            {
                request = HttpContext.Current.Request;
            }
            catch
            {
                // Ignore any exception
            }

            bool support = IsBrowserSupportTiff(request);

            return support;
        }
        /// <summary>
        /// Starts from true. Only browsers that BrowserCapabilities reports as IE7, IE8 or Mozilla
        /// are marked as unable to show TIFF.
        /// </summary>
        internal bool IsBrowserSupportTiff(HttpRequest request)
        {
            bool support = true;

            if (request != null)
            {
                BrowserCapabilities caps = new BrowserCapabilities(request);
                if (caps.IsBrowserIE8 || caps.IsBrowserIE7 || caps.IsBrowserMozilla)
                {
                    support = false;
                }
            }


            return support;
        }

        /// <summary>
        /// Uses Utility.Url.GetFileExtension, not this class's GetFileExtension. "tif" and "tiff"
        /// match in any case.
        /// </summary>
        internal bool IsTiffImage(string url)
        {
            bool isTiff = false;

            if (!string.IsNullOrEmpty(url))
            {
                string ext = Utility.Url.GetFileExtension(url);
                if (!string.IsNullOrEmpty(ext))
                {
                    if (string.Equals(ext, "TIFF", StringComparison.InvariantCultureIgnoreCase) ||
                        string.Equals(ext, "TIF", StringComparison.InvariantCultureIgnoreCase))
                    {
                        isTiff = true;
                    }


                }
            }

            return isTiff;
        }

    }

}
