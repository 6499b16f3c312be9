/*
 * Defines a SharePoint choice column whose settings (tooltip options, edit and view formats,
 * colours, the category list, image size, alignment and look) are kept as custom field properties.
 * Every property getter and setter goes through Helper, a CommonFieldHelper built lazily on first
 * use. The constructors create and initialise Helper first, so all property names are registered
 * before any read. The edit format decides two things: the rendering control handed to forms, and,
 * through AllowMultipleValues, whether the column holds one value or several. Update and the added
 * and updated events wrap the base SPFieldChoice calls with the helper's own steps. Static members
 * supply page resources and product licence information.
 */
using System;
using CysaRix.SharePoint.Common;
using CysaRix.SiteColumns.Resources.RunTime;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using CysaRix.License;
using System.Drawing;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Drawing.Imaging;
using System.Globalization;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Security;

namespace CysaRix.SiteColumns
{
    [System.CLSCompliant(false)]
    public class CategoryField : SPFieldChoice, ICommonColumn
    {
        /// <summary>
        /// These are the type names Update treats as its own. A field whose type is anything else
        /// skips the helper's before and after steps.
        /// </summary>
        internal const string CATEGORY_TYPENAME = "CysaRix.Category";
        internal const string CATEGORYMULTI_TYPENAME = "CysaRix.CategoryMulti";

        /// <summary>
        /// Each PROPERTY_ constant is the key under which one setting is stored. The paired
        /// _DefValue or _Default constant is what the getter falls back to when nothing is stored.
        /// </summary>
        internal const string PROPERTY_ToolTipId = "ToolTipId";
        internal string PROPERTY_ToolTipId_DefValue = "";

        internal const string PROPERTY_ShowAdvancedToolTip = "ShowAdvancedToolTip";
        internal const bool PROPERTY_ShowAdvancedToolTip_DefValue = true;

        internal const string PROPERTY_AdvancedToolTipStyle = "AdvancedToolTipStyle";
        internal const ToolTipStyle PROPERTY_AdvancedToolTipStyle_DefValue = ToolTipStyle.Simple;

        internal const string PROPERTY_EditFormat = "EditFormat";
        internal const CategoryEditFormatType PROPERTY_EditFormat_DefValue = CategoryEditFormatType.RadioButtons;

        internal const string PROPERTY_ViewFormat = "ViewFormat";
        internal const CategoreViewFormatType PROPERTY_ViewFormat_DefValue = CategoreViewFormatType.Image;

        internal const string PROPERTY_ViewFormatInItemDisplayForm = "ViewFormatInItemDisplayForm";
        internal const CategoreViewFormatType PROPERTY_ViewFormatInItemDisplayForm_DefValue = CategoreViewFormatType.AsInListView;

        internal const string PROPERTY_FillInColor = "FillInColor";
        internal const string PROPERTY_FillInColor_DefValue = "D3D3D3";

        internal const string PROPERTY_CategorySettings = "CategorySettings";
        /// <summary>
        /// The default holds three entries separated by ';'. Each entry is a name and a hex code
        /// joined by '|'.
        /// </summary>
        internal const string PROPERTY_CategorySettings_DefValue = "Category 1|FF0000;Category 2|00FF00;Category 3|0000FF";

        internal const string PROPERTY_ShowEmptyItem = "ShowEmptyItem";
        internal const bool PROPERTY_ShowEmptyItem_DefValue = false;

        /// <summary>
        /// The literal string is the stored key, not the constant's name. Changing the literal
        /// would leave values saved under the old key unread.
        /// </summary>
        internal const string PROPERTY_TooltipColumn = "ToltipColumn";
        internal const string PROPERTY_TooltipColumn_DefValue = "";

        internal const string PROPERTY_ImageWidth = "ImageWidth";
        internal const string PROPERTY_ImageHeight = "ImageHeight";
        /// <summary>
        /// Both image dimensions default to 14, the same size CategoryIndicator gives its panel.
        /// </summary>
        internal const int PROPERTY_ImageWidth_Default = 14;
        internal const int PROPERTY_ImageHeight_Default = 14;

        internal const string PROPERTY_Alignment = "Alignment";
        internal const CategoryAlignment PROPERTY_Alignment_Default = CategoryAlignment.Left;

        internal const string PROPERTY_CategoryLook = "CategoryLook";
        internal const CategoryLook PROPERTY_CategoryLook_Default = CategoryLook.Advanced;

        // {5927faca-0ffc-4276-abef-b24d3ed28529}
        public static Guid CategoryGuid = new Guid(0x5927faca, 0x0ffc, 0x4276, 0xab, 0xef, 0xb2, 0x4d, 0x3e, 0xd2, 0x85, 0x29);

        /// <summary>
        /// Created on the first access to Helper and reused for the rest of the object's life.
        /// </summary>
        private CommonFieldHelper m_helper;
        public CommonFieldHelper Helper
        {
            get
            {
                // The first access builds the helper and registers every property with its
                // default. Later Get and Set calls, and Init, therefore find every key already
                // known.
                if (m_helper == null)
                {
                    m_helper = new CommonFieldHelper(this);
                    m_helper.RegisterFieldProperty(PROPERTY_ToolTipId, true, PROPERTY_ToolTipId_DefValue);
                    m_helper.RegisterFieldProperty(PROPERTY_ShowAdvancedToolTip, true, PROPERTY_ShowAdvancedToolTip_DefValue);
                    m_helper.RegisterFieldProperty(PROPERTY_AdvancedToolTipStyle, true, PROPERTY_AdvancedToolTipStyle_DefValue);
                    m_helper.RegisterFieldProperty(PROPERTY_EditFormat, true, PROPERTY_EditFormat_DefValue);
                    m_helper.RegisterFieldProperty(PROPERTY_ViewFormat, true, PROPERTY_ViewFormat_DefValue);
                    m_helper.RegisterFieldProperty(PROPERTY_FillInColor, true, PROPERTY_FillInColor_DefValue);
                    m_helper.RegisterFieldProperty(PROPERTY_CategorySettings, true, PROPERTY_CategorySettings_DefValue);
                    m_helper.RegisterFieldProperty(PROPERTY_ViewFormatInItemDisplayForm, true, PROPERTY_ViewFormatInItemDisplayForm_DefValue);
                    m_helper.RegisterFieldProperty(PROPERTY_ShowEmptyItem, true, PROPERTY_ShowEmptyItem_DefValue);
                    m_helper.RegisterFieldProperty(PROPERTY_TooltipColumn, true, PROPERTY_TooltipColumn_DefValue);
                    m_helper.RegisterFieldProperty(PROPERTY_ImageWidth, true, PROPERTY_ImageWidth_Default);
                    m_helper.RegisterFieldProperty(PROPERTY_ImageHeight, true, PROPERTY_ImageHeight_Default);
                    // These two are registered without a default. Their getters return
                    // PROPERTY_Alignment_Default or PROPERTY_CategoryLook_Default when the stored
                    // string is null or empty.
                    m_helper.RegisterFieldProperty(PROPERTY_Alignment, true);
                    m_helper.RegisterFieldProperty(PROPERTY_CategoryLook, true);
                }

                return m_helper;
            }
        }
        
        #region Public properties

        public string ToolTipId
        {
            get { return Helper.GetPropertyValue(PROPERTY_ToolTipId, PROPERTY_ToolTipId_DefValue).ToString(); }
            set { Helper.SetPropertyValue(PROPERTY_ToolTipId, value); }
        }

        public bool ShowAdvancedToolTip
        {
            get { return (bool)Helper.GetPropertyValue(PROPERTY_ShowAdvancedToolTip, PROPERTY_ShowAdvancedToolTip_DefValue); }
            set { Helper.SetPropertyValue(PROPERTY_ShowAdvancedToolTip, value); }
        }

        public ToolTipStyle AdvancedToolTipStyle
        {
            get { return (ToolTipStyle)Helper.GetPropertyValue(PROPERTY_AdvancedToolTipStyle, PROPERTY_AdvancedToolTipStyle_DefValue); }
            set { Helper.SetPropertyValue(PROPERTY_AdvancedToolTipStyle, value); }
        }

        public CategoryEditFormatType EditFormat
        {
            get { return (CategoryEditFormatType)Helper.GetPropertyValue(PROPERTY_EditFormat, PROPERTY_EditFormat_DefValue); }
            set { Helper.SetPropertyValue(PROPERTY_EditFormat, value); }
        }

        public CategoreViewFormatType ViewFormat
        {
            get { return (CategoreViewFormatType)Helper.GetPropertyValue(PROPERTY_ViewFormat, PROPERTY_ViewFormat_DefValue); }
            set 
			{
				// The list view setting never stores AsInListView: assigning it stores Image, so
				// reading back after setting AsInListView returns Image.
				// ViewFormatInItemDisplayForm, whose default is AsInListView, has no such rule.
				if(value == CategoreViewFormatType.AsInListView)
					value = CategoreViewFormatType.Image;
				Helper.SetPropertyValue(PROPERTY_ViewFormat, value); 
			}
        }

        public CategoreViewFormatType ViewFormatInItemDisplayForm
        {
            get { return (CategoreViewFormatType)Helper.GetPropertyValue(PROPERTY_ViewFormatInItemDisplayForm, PROPERTY_ViewFormatInItemDisplayForm_DefValue); }
            set { Helper.SetPropertyValue(PROPERTY_ViewFormatInItemDisplayForm, value); }
        }

        public string FillInColor
        {
            get { return Helper.GetPropertyValue(PROPERTY_FillInColor, PROPERTY_FillInColor_DefValue).ToString(); }
            set { Helper.SetPropertyValue(PROPERTY_FillInColor, value); }
        }

        internal string CategorySettings
        {
            get { return Helper.GetPropertyValue(PROPERTY_CategorySettings, PROPERTY_CategorySettings_DefValue).ToString(); }
            set { Helper.SetPropertyValue(PROPERTY_CategorySettings, value); }
        }

        /// <summary>
        /// True only for the CheckBoxes edit format. CategorySiteAction uses it to report the
        /// column as MultiChoice instead of Choice.
        /// </summary>
        internal bool AllowMultipleValues
        {
            get
            {
                return EditFormat == CategoryEditFormatType.CheckBoxes;
            }
        }

        public bool ShowEmptyItem
        {
            get { return (bool)Helper.GetPropertyValue(PROPERTY_ShowEmptyItem, PROPERTY_ShowEmptyItem_DefValue); }
            set { Helper.SetPropertyValue(PROPERTY_ShowEmptyItem, value); }
        }

        public string TooltipColumn
        {
            // This is a direct string cast, so the stored value must be a string or null.
            get { return (string)Helper.GetPropertyValue(PROPERTY_TooltipColumn, PROPERTY_TooltipColumn_DefValue); }
            set { Helper.SetPropertyValue(PROPERTY_TooltipColumn, value); }
        }

        public int ImageHeight
        {
            get { return (int)Helper.GetPropertyValue(PROPERTY_ImageHeight, PROPERTY_ImageHeight_Default); }
            set { Helper.SetPropertyValue(PROPERTY_ImageHeight, value); }
        }

        public int ImageWidth
        {
            get { return (int)Helper.GetPropertyValue(PROPERTY_ImageWidth, PROPERTY_ImageWidth_Default); }
            set { Helper.SetPropertyValue(PROPERTY_ImageWidth, value); }
        }

        public CategoryAlignment Alignment
        {
            get 
            { 
                // The value is stored as the enum's integer in invariant-culture text. For
                // example, a value whose integer is 2 is saved as "2" and parsed back by
                // Int32.Parse; null or empty text returns the default.
                string value = (string)Helper.GetPropertyValue(PROPERTY_Alignment); 
                if(!String.IsNullOrEmpty(value))
                    return (CategoryAlignment)Int32.Parse(value, CultureInfo.InvariantCulture);
                return PROPERTY_Alignment_Default;
            }
            // Writing with the invariant culture lets the getter's invariant parse read the value
            // whatever the server's culture is.
            set { Helper.SetPropertyValue(PROPERTY_Alignment, ((int)value).ToString(CultureInfo.InvariantCulture) ); }
        }

        public CategoryLook CategoryLook
        {
            get 
            {
                // Same scheme as Alignment: integer text is parsed back, and
                // PROPERTY_CategoryLook_Default is returned when nothing is stored.
                string value = (string)Helper.GetPropertyValue(PROPERTY_CategoryLook);
                if (!String.IsNullOrEmpty(value))
                    return (CategoryLook)Int32.Parse(value, CultureInfo.InvariantCulture); 
                return PROPERTY_CategoryLook_Default;
            }
            set { Helper.SetPropertyValue(PROPERTY_CategoryLook, ((int)value).ToString(CultureInfo.InvariantCulture)); }
        }

        #endregion Public properties

        #region Ctor

        /// <summary>
        /// Both constructors touch Helper before returning, which builds the helper and registers
        /// all properties, and then call Init on it.
        /// </summary>
        public CategoryField (SPFieldCollection fields, string fieldName)
            : base (fields, fieldName)
        {
            this.Helper.Init();
        }

        public CategoryField(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        {
            this.Helper.Init();
        }

        #endregion Ctor

        #region Public methods
        
        /// <summary>
        /// Picks the edit control from EditFormat. EditFormat must be one of the three handled
        /// values; any other leaves fieldControl null when FieldName is set.
        /// </summary>
        public override BaseFieldControl FieldRenderingControl
        {
            [SharePointPermission(System.Security.Permissions.SecurityAction.LinkDemand, ObjectModel=true)]
            get
            {
                BaseFieldControl fieldControl = null;
                switch (EditFormat)
                {
                    case CategoryEditFormatType.CheckBoxes:
                        // The check box control gets no ShowEmptyItem value. Only the radio button
                        // and drop-down controls receive it.
                        fieldControl = new CategoryCheckBoxFieldControl();
                        break;
                    case CategoryEditFormatType.RadioButtons:
                        fieldControl = new CategoryRadioButtonFieldControl();
                        ((CategoryRadioButtonFieldControl)fieldControl).ShowEmptyItem = ShowEmptyItem;
                        break;
                    case CategoryEditFormatType.DropDown:
                        fieldControl = new CategoryDropDownFieldControl();
                        ((CategoryDropDownFieldControl)fieldControl).ShowEmptyItem = ShowEmptyItem;
                        break;
                }


                // Binds the control to this column by internal name, so it reads and writes this
                // field's value.
                fieldControl.FieldName = this.InternalName;
                return fieldControl;
            }
        }

        public override void Update()
        {
            // The helper steps run only for the two Category type names. Any other type name goes
            // straight to the base save.
            if(this.TypeAsString == CATEGORY_TYPENAME ||  
               this.TypeAsString == CATEGORYMULTI_TYPENAME)
            {
                // The order is BeforeUpdate, then the base save, then AfterUpdate. The base call
                // runs inside TryCatch.RunWithoutException.
                Helper.BeforeUpdate();

                TryCatch.RunWithoutException(delegate()
                {
                    base.Update(); // In order to save changes to SPField;
                });

                Helper.AfterUpdate();
            }
            else
            {
                base.Update();
            }
        }

        public override void OnUpdated()
        {
            // The base event handler runs first and the helper's step after it; OnAdded keeps the
            // same order.
            base.OnUpdated();
            Helper.OnUpdated();
        }

        public override void OnAdded(SPAddFieldOptions op)
        {
            base.OnAdded(op);
            Helper.AfterFieldAdded();
        }

        /// <summary>
        /// These three value conversions pass straight through to SPFieldChoice unchanged.
        /// </summary>
        public override object GetFieldValue(string value)
        {
            return base.GetFieldValue(value);
        }

        public override string GetFieldValueAsText(object value)
        {
            return base.GetFieldValueAsText(value);
        }

        public override string GetFieldValueAsHtml(object value)
        {
            return base.GetFieldValueAsHtml(value);
        }

        /// <summary>
        /// Registers the stylesheet and the two category scripts on the given page.
        /// CategoryIndicator.OnLoad registers the same three.
        /// </summary>
        public static void RegisterResources(System.Web.UI.Page page)
        {
			// FeatureReceiver.Version is added as a query string, so each version gives the
			// stylesheet a distinct URL.
			string url = "/_layouts/CysaRix.SiteColumns/cysarix.category.css?v=" + CysaRix.SharePoint.Common.FeatureReceiver.Version;
            CssRegistration.Register(url);
            ScriptLink.Register(page, "CysaRix.SiteColumns/categoryindicator.js", false);	
            ScriptLink.Register(page, "CysaRix.SiteColumns/categorytooltip.js", false);	
        }

        /// <summary>
        /// Builds licence information keyed by CategoryGuid. The localised messages for each
        /// licence state are passed in the order ProductInfo.GetProductInfo takes them.
        /// </summary>
        public static ProductInfo GetProductInfo()
        {
            return ProductInfo.GetProductInfo(
                CategoryField.CategoryGuid,
                CysaRix_Category.license_LicenseCenter_notfound,
                CysaRix_Category.license_LicenseCenter_notdeployed,
                CysaRix_Category.license_NotFound,
                CysaRix_Category.license_NotFound_init,
                CysaRix_Category.license_Trial,
                CysaRix_Category.license_Expired,
                CysaRix_Category.license_Trial_short);
        }

        #endregion Public methods
    }
}
