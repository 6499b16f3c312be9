/*
 * A SharePoint multi-line text field type, forced to full-HTML rich text, that keeps six extra
 * settings: multiple values, icon display, title editing, which object kind may be chosen, a root
 * document and a tooltip id. Each setting is registered once on a lazily built CommonFieldHelper,
 * and each property reads or writes it through that helper, falling back to its default when
 * nothing is stored. Update, OnUpdated and OnAdded wrap the base SharePoint calls with helper
 * hooks in a fixed order. Rendering in forms is handed to LinkToDocumentFieldControl, and text
 * conversion goes through the helper with the base conversion as a callback.
 */
using System;
using System.ComponentModel;

using System.Runtime.InteropServices;
using System.Xml.XPath;
using System.Security;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;

using CysaRix.SharePoint.Common;

namespace CysaRix.SiteColumns
{
    /// <summary>
    /// class
    /// </summary>
    public class LinkToDocumentField : SPFieldMultiLineText, ICommonColumn
    {

        /// <summary>
        /// Identifier passed to ProductInfo.GetProductInfo as the first argument of the product
        /// lookup.
        /// </summary>
        public static readonly Guid LinkToDocumentGuid = new Guid("a5f4f7cf-a602-40ea-ab2b-6319c8a0abf0");

        #region Constants
        /// <summary>
        /// Keys shared by the property accessors and the registrations in Helper; a getter and its
        /// registration must use the same name.
        /// </summary>
        internal const string PROP_NAME_ALLOW_MULTIVALUES = "AllowMultiValues";
        internal const string PROP_NAME_DISPLAY_ICON = "DisplayIcon";
        internal const string PROP_NAME_ALLOW_EDIT_TITLE = "AllowEditTitle";
        internal const string PROP_NAME_ALLOW_CHECK = "AllowCheck";
        internal const string PROP_NAME_ROOT_DOCUMENT = "RootDocument";
        internal const string PROP_NAME_TOOL_TIP_ID = "ToolTipId";

        /// <summary>
        /// Defaults used both at registration in Helper and as the fallback in each getter when no
        /// value is stored.
        /// </summary>
        internal const bool DEFAULT_PROP_VALUE_ALLOW_MULTIVALUES = false;
        internal const bool DEFAULT_PROP_VALUE_DISPLAY_ICON = true;
        internal const bool DEFAULT_PROP_VALUE_ALLOW_EDIT_TITLE = false;
        internal const ESPObjectType DEFAULT_PROP_VALUE_ALLOW_CHECK = ESPObjectType.both;
        /// <summary>
        /// With a null default, RootDocument returns null until a value is set, so callers must
        /// handle null.
        /// </summary>
        internal const string DEFAULT_PROP_NAME_ROOT_DOCUMENT = null;
        internal const string DEFAULT_PROP_VALUE_TOOL_TIP_ID = "LinkToDocument_ToolTip"; 
        #endregion


        #region Variables and constructors
        
        /// <summary>
        /// Filled on first access of Helper, which both constructors trigger through Helper.Init.
        /// </summary>
        private CommonFieldHelper _helper = null;

        /// <summary>
        /// Both constructors do the same work: they switch the field to full-HTML rich text and
        /// then initialise the helper, which runs only after the base constructor has bound the
        /// field to its collection.
        /// </summary>
        public LinkToDocumentField(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        {
            // set it to rich text, required in general
            RichText = true;
            RichTextMode = SPRichTextMode.FullHtml;

            // Reading Helper here builds the helper and registers all six properties before Init
            // runs.
            Helper.Init();
        }

        public LinkToDocumentField(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        {
            // set it to rich text, required in general
            RichText = true;
            RichTextMode = SPRichTextMode.FullHtml;

            Helper.Init();
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Returns the product information
        /// </summary>
        /// <returns></returns>
        public static CysaRix.License.ProductInfo GetProductInfo()
        {
            // All message arguments are strings passed by position, so swapping two of them still
            // compiles but shows the wrong text.
            return CysaRix.License.ProductInfo.GetProductInfo(
                    LinkToDocumentGuid,
                    Resources.RunTime.CysaRix_LinkToDocument.license_LicenseCenter_notfound,
                    Resources.RunTime.CysaRix_LinkToDocument.license_LicenseCenter_notdeployed,
                    Resources.RunTime.CysaRix_LinkToDocument.license_NotFound,
                    Resources.RunTime.CysaRix_LinkToDocument.license_NotFound_init,
                    Resources.RunTime.CysaRix_LinkToDocument.license_Trial,
                    Resources.RunTime.CysaRix_LinkToDocument.license_Expired,
                    Resources.RunTime.CysaRix_LinkToDocument.license_Trial_short);
        }
        #endregion

        #region Public Properties

        public bool AllowMultiValues
        {
            get
            {
                // An unset value comes back as the registered default, false, which unboxes to
                // bool.
                return (bool)Helper.GetPropertyValue(PROP_NAME_ALLOW_MULTIVALUES
                                                        , DEFAULT_PROP_VALUE_ALLOW_MULTIVALUES);
            }
            set
            {
                Helper.SetPropertyValue(PROP_NAME_ALLOW_MULTIVALUES, value);
            }
        }

        public bool DisplayIcon
        {
            get
            {
                return (bool)Helper.GetPropertyValue(PROP_NAME_DISPLAY_ICON
                                                        , DEFAULT_PROP_VALUE_DISPLAY_ICON);
            }
            set
            {
                Helper.SetPropertyValue(PROP_NAME_DISPLAY_ICON, value);
            }
        }

        public bool AllowEditTitle
        {
            get
            {
                return (bool)Helper.GetPropertyValue(PROP_NAME_ALLOW_EDIT_TITLE
                                                        , DEFAULT_PROP_VALUE_ALLOW_EDIT_TITLE);
            }
            set
            {
                Helper.SetPropertyValue(PROP_NAME_ALLOW_EDIT_TITLE, value);
            }
        }

        public ESPObjectType AllowChoose
        {
            get
            {
                // The setter stores the value as an int, and the getter casts the returned object
                // straight back to ESPObjectType; the default is both.
                return (ESPObjectType)Helper.GetPropertyValue(PROP_NAME_ALLOW_CHECK
                                                , DEFAULT_PROP_VALUE_ALLOW_CHECK);
            }

            set
            {
                Helper.SetPropertyValue(PROP_NAME_ALLOW_CHECK, (int)value);
            }
        }

        public string RootDocument
        {
            get
            {
                return (string)Helper.GetPropertyValue(PROP_NAME_ROOT_DOCUMENT
                                                        , DEFAULT_PROP_NAME_ROOT_DOCUMENT);
            }

            set
            {
                Helper.SetPropertyValue(PROP_NAME_ROOT_DOCUMENT, value);
            }
        }

        public string ToolTipId
        {
            get
            {
                // Uses ToString instead of a cast, so the stored value is turned into text
                // whatever its type.
                return Helper.GetPropertyValue(PROP_NAME_TOOL_TIP_ID, DEFAULT_PROP_VALUE_TOOL_TIP_ID).ToString();
            }

            set
            {
                // This is the only setter that passes a third argument, and ToolTipId is the only
                // property registered with true.
                Helper.SetPropertyValue(PROP_NAME_TOOL_TIP_ID, value, false);
            }
        }
        #endregion

        public override BaseFieldControl FieldRenderingControl
        {
            get
            {
                // A new control is created on each read; setting FieldName to InternalName is what
                // ties the control to this field on the item.
                BaseFieldControl fieldControl = new LinkToDocumentFieldControl();
                fieldControl.FieldName = InternalName;

                return fieldControl;
            }
        }

        #region nderlying events

        /// <summary>
        /// ovveriden to chenge the XmlDefinition befor update
        /// </summary>
        public override void Update()
        {
            // BeforeUpdate must run before base.Update so anything it changes on the field is
            // included in what the base call saves; AfterUpdate runs only after the save returns.
            Helper.BeforeUpdate();

            base.Update();

            Helper.AfterUpdate();
        }

        /// <summary>
        /// ovveriden to update property bag before on updated
        /// </summary>
        public override void OnUpdated()
        {
            // The base handler runs first, and the helper's hook follows it.
            base.OnUpdated();

            Helper.OnUpdated();
        }

        /// <summary>
        /// oveerrided on added
        /// </summary>
        public override void OnAdded(SPAddFieldOptions op)
        {
            // The helper's hook runs only after the base has finished adding the field.
            base.OnAdded(op);

            Helper.AfterFieldAdded();
        }

        #endregion

        /// <summary>
        /// Returns the Field value as a display string. 
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override string GetFieldValueAsText(object value)
        {
            // The helper gets a delegate that calls the base conversion, so it can fall back to
            // SharePoint's own text for a value it does not handle itself.
            return CommonFieldHelper.GetFieldValueAsText(
                                                        delegate()
                                                        {
                                                            return base.GetFieldValueAsText(value);
                                                        },
                                                        value);
        }
        #region protected/private methods

        /// <summary>
        /// depentent field helper
        /// </summary>
        public CommonFieldHelper Helper
        {
            get
            {
                // Creation and registration happen together on first access, so every later read
                // sees all properties already registered.
                if (_helper == null)
                {
                    _helper = new CommonFieldHelper(this);

                    // Each call gives a name, a flag and a default; only the tooltip id is
                    // registered with the flag set to true.
                    _helper.RegisterFieldProperty(PROP_NAME_ALLOW_MULTIVALUES, false, DEFAULT_PROP_VALUE_ALLOW_MULTIVALUES);
                    _helper.RegisterFieldProperty(PROP_NAME_DISPLAY_ICON, false, DEFAULT_PROP_VALUE_DISPLAY_ICON);
                    _helper.RegisterFieldProperty(PROP_NAME_ALLOW_EDIT_TITLE, false, DEFAULT_PROP_VALUE_ALLOW_EDIT_TITLE);
                    _helper.RegisterFieldProperty(PROP_NAME_ALLOW_CHECK, false, DEFAULT_PROP_VALUE_ALLOW_CHECK);
                    _helper.RegisterFieldProperty(PROP_NAME_ROOT_DOCUMENT, false, DEFAULT_PROP_NAME_ROOT_DOCUMENT);
                    _helper.RegisterFieldProperty(PROP_NAME_TOOL_TIP_ID, true, DEFAULT_PROP_VALUE_TOOL_TIP_ID);
                }

                return _helper;
            }
        }

        #endregion

    }
}
