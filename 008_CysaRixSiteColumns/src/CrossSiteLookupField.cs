/*
 * Defines a SharePoint lookup field type built on CommonLookupField that supplies its own type
 * names for the single-value and multi-value variants, its own license product info and its own
 * rendering control. The inherited registration runs first, then three extra settings are
 * registered: the add-item mode, the add-new button text and the add-new link text. Each setting
 * is read and written through Helper under a string key, and its default applies when nothing is
 * stored. The rendering control is picked on each read of FieldRenderingControl from the field's
 * picker and multi-value settings.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration.Claims;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;
using System.ComponentModel;
using System.Security.Permissions;
using CysaRix.SharePoint.Common;
using CysaRix.License;
using CysaRix.SiteColumns.Resources.RunTime;

namespace CysaRix.SiteColumns
{
	[CLSCompliant(false)]
    public class CrossSiteLookupField : CommonLookupField
    {
        #region Constructors
        public CrossSiteLookupField(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        {
        }

        public CrossSiteLookupField(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        {
        }
        #endregion

        #region Internal members
        /// <summary>
        /// The LookupFieldTypeName and LookupMultiFieldTypeName overrides below return these two
        /// names, so editing them changes the type names the base class works with.
        /// </summary>
        internal const string CROSSSITELOOKUP_TYPENAME = "CysaRix.CrossSiteLookup";
        internal const string CROSSSITELOOKUPMULTI_TYPENAME = "CysaRix.CrossSiteLookupMulti";
        #endregion

        #region Api implementation
        protected override void RegisterFieldCustomProperties()
        {
            // Base registration runs first so the inherited properties stay registered alongside
            // the three added here.
            base.RegisterFieldCustomProperties();

            // The enum is registered as an int, the same form the LookupAddItemType getter casts
            // back and the setter writes.
            Helper.RegisterFieldProperty(PROPERTY_ItemsAddingType, false, (int)PROPERTY_ItemsAddingType_DEFAULT);
            Helper.RegisterFieldProperty(PROPERTY_AddNewButtonText, false, PROPERTY_AddNewButtonText_DEFAULT);
            Helper.RegisterFieldProperty(PROPERTY_AddNewLinkText, false, PROPERTY_AddNewLinkText_DEFAULT);
        }
        #endregion

        #region Api

        #region Overrides

        protected override string LookupFieldTypeName
        {
            get { return CROSSSITELOOKUP_TYPENAME; }
        }
        protected override string LookupMultiFieldTypeName
        {
            get { return CROSSSITELOOKUPMULTI_TYPENAME; }
        }
        #endregion
        #endregion

        #region License
        public static ProductInfo GetProductInfo()
        {
            // Passes the product id together with one localized message for each license state,
            // such as not found, trial and expired.
            return ProductInfo.GetProductInfo(LicenseConstants.CrossSiteLookupGuid
                , CysaRix_CrossSiteLookup.license_LicenseCenter_notfound
                , CysaRix_CrossSiteLookup.license_LicenseCenter_notdeployed
                , CysaRix_CrossSiteLookup.license_NotFound
                , CysaRix_CrossSiteLookup.license_NotFound_init
                , CysaRix_CrossSiteLookup.license_Trial
                , CysaRix_CrossSiteLookup.license_Expired
                , CysaRix_CrossSiteLookup.license_Trial_short);
        }

        protected override ProductInfo GetProductInfoInternal()
        {
            // The instance hook delegates to the static method, so static callers and the base
            // class get the same product info.
            return CrossSiteLookupField.GetProductInfo();
        }
        #endregion

        #region Property Overrides
        public override BaseFieldControl FieldRenderingControl
        {
            [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
            get
            {
                BaseFieldControl fieldControl = null;

                // The picker dialog takes precedence over multiple values: a field with both
                // UsePickerDialog and AllowMultipleValues set gets the picker control, and the
                // multi-value control is used only without the picker.
                if (this.UsePickerDialog)
                {
                    fieldControl = new CrossSiteLookupFieldWithPicker();
                }
                else if (this.AllowMultipleValues)
                {
                    fieldControl = new CrossSiteMultipleLookupFieldControl();
                }
                else
                {
                    fieldControl = new CrossSiteLookupFieldControl();
                }
                // The control is bound to this field by internal name, not by display name.
                fieldControl.FieldName = this.InternalName;
                return fieldControl;
            }
        }

        public override DatabaseMode DatabaseMode
        {
            // Falls back to ReadOnly when no mode is stored, and the stored int is cast back to
            // the enum.
            get { return (DatabaseMode)(int)Helper.GetPropertyValue(PROPERTY_DATABASEMODE, DatabaseMode.ReadOnly); }
            set { Helper.SetPropertyValue(PROPERTY_DATABASEMODE, (int)value, false); }
        }
        #endregion

        #region Properties

        #region Items Adding type
        internal const string PROPERTY_ItemsAddingType = "ItemsAddingType";
        internal const LookupAddItemType PROPERTY_ItemsAddingType_DEFAULT = LookupAddItemType.None;

        public LookupAddItemType LookupAddItemType
        {
            get
            {
                // When nothing is stored the default (int)LookupAddItemType.None comes back, so
                // the property reads as None.
                Int32 value = (Int32)Helper.GetPropertyValue(PROPERTY_ItemsAddingType, (int)PROPERTY_ItemsAddingType_DEFAULT);
                return (LookupAddItemType)value;
            }
            set
            {
                Helper.SetPropertyValue(PROPERTY_ItemsAddingType, (int)value, false);
            }
        }
        #endregion

        #region Add New Button Text
        internal const string PROPERTY_AddNewButtonText = "AddNewButtonText";
        /// <summary>
        /// This is static readonly rather than const because the text comes from a resource class
        /// and is read at run time.
        /// </summary>
        internal static readonly string PROPERTY_AddNewButtonText_DEFAULT = CysaRix_CrossSiteLookup.txt_AddNewButtonText;

        public String AddNewButtonText
        {
            get
            {
                return (String)Helper.GetPropertyValue(PROPERTY_AddNewButtonText, PROPERTY_AddNewButtonText_DEFAULT);
            }
            set
            {
                Helper.SetPropertyValue(PROPERTY_AddNewButtonText, value, false);
            }
        }
        #endregion

        #region Add New Link Text
        internal const string PROPERTY_AddNewLinkText = "AddNewLinkText";
        internal static readonly string PROPERTY_AddNewLinkText_DEFAULT = CysaRix_CrossSiteLookup.txt_AddNewLinkText;

        public String AddNewLinkText
        {
            get
            {
                return (String)Helper.GetPropertyValue(PROPERTY_AddNewLinkText, PROPERTY_AddNewLinkText_DEFAULT);
            }
            set
            {
                Helper.SetPropertyValue(PROPERTY_AddNewLinkText, value, false);
            }
        }
        #endregion

        #endregion

    }

}
