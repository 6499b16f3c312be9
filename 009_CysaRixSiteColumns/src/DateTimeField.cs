using System;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using CysaRix.SharePoint.Common;

namespace CysaRix.SiteColumns
{
    /// <summary>
    /// This control renders a date and time.  The user can adjust the date and time drop-down fields or click the calendar icon to open the date picker where the date can be selected. 
    /// This control is derived from the SPFieldDateTime, so it has all properties of SPFieldDateTime, except DisplayFormat.
    /// Sample:
    /// [clip]
    /// &lt;pre>&lt;code>
    /// using Microsoft.SharePoint;
    /// using CysaRix.SiteColumns;
    /// namespace MyExample.SiteColumns
    /// {
    ///     [Guid("7bbfa643-437c-4ba0-af07-3e7235c985fc")]
    ///     [CLSCompliant(false)]
    ///     public class MyDateTimeField : DateTimeField
    ///     {
    ///         public MyDateTimeField(SPFieldCollection fields, string fieldName) : base(fields, fieldName) { }
    ///         public MyDateTimeField(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) { }
    ///     }
    /// }
    /// &lt;/code>&lt;/pre>
    /// [/clip]
    /// </summary>
    [CLSCompliant(false)]
    public class DateTimeField : SPFieldDateTime, CysaRix.SharePoint.Common.ICommonColumn
    {
        private static readonly Guid DATETIME_Guid = new Guid("52d80682-73d2-4f56-a6ee-1c852a175516");
        internal const string PROPERTY_MinDate = "MinDate";
        internal const string PROPERTY_MaxDate = "MaxDate";

        #region ---- ICommonColumn methods --------
        internal const string DATETIME_TYPENAME = "CysaRix.DateTime";

        /// <summary>
        /// Created on first use through Helper, which registers MinDate and MaxDate before anything
        /// reads them.
        /// </summary>
        CysaRix.SharePoint.Common.CommonFieldHelper _helper;
        /// <summary>
        /// Use this property to get the access to the helper object.
        /// </summary>
        public CysaRix.SharePoint.Common.CommonFieldHelper Helper
        {
            get 
            { 
                if (_helper == null)
                {
                    _helper = new CysaRix.SharePoint.Common.CommonFieldHelper(this);
                    // Both bounds must be registered before Helper.Init in the constructors,
                    // because Init loads the registered properties.
                    _helper.RegisterFieldProperty(PROPERTY_MinDate, false);
                    _helper.RegisterFieldProperty(PROPERTY_MaxDate, false);
                }
                return _helper; 
            }
        }
        #endregion

        #region ---- Constructors ----------
        /// <summary>
        /// Creates a new instance of SPField. This method should not be called directly.
        /// </summary>
        /// <param name="fields">A collection that represents the list columns.</param>
        /// <param name="fieldName">The internal name of the field.</param>
        public DateTimeField(SPFieldCollection fields, string fieldName) : base(fields, fieldName) 
        {
            // Both constructors run Init, so the custom properties are loaded however SharePoint
            // creates the field.
            this.Helper.Init();
        }
        /// <summary>
        /// Creates a new instance of SPField. This method should not be called directly.
        /// </summary>
        public DateTimeField(SPFieldCollection fields, string typeName, string displayName) : base(fields, typeName, displayName) 
        {
            this.Helper.Init();
        }
        #endregion

        #region ---- Properties ----------
        /// <summary>
        /// This property specifies when this field's values can start.
        /// If no value is set, there is no limit on the starting value.
        /// </summary>
        public DateTime? MinDate
        {
            get
            {
                // The bound is kept as an ISO 8601 string in the field's custom properties; an
                // empty string stands for no limit.
                string minDate = (string)Helper.GetPropertyValue(PROPERTY_MinDate);
                if (string.IsNullOrEmpty(minDate))
                {
                    return null;
                }

                DateTime? result = null;
                // A stored value that cannot be parsed gives null, meaning no limit, and never
                // throws, so a bad property cannot break the forms.
                TryCatch.RunWithoutException(delegate { result = SPUtility.CreateSystemDateTimeFromXmlDataDateTimeFormat(minDate); });
                return result;
            }
            set
            {
                // Null is written as an empty string, which the getter reads back as no limit.
                string xml = value == null ? "" : SPUtility.CreateISO8601DateTimeFromSystemDateTime(value.Value);
                Helper.SetPropertyValue(PROPERTY_MinDate, xml, false);
            }
        }

        /// <summary>
        /// This property specifies when this field's values can end.
        /// If no value is set, there is no limit on the ending value.
        /// </summary>
        public DateTime? MaxDate
        {
            get
            {
                string maxDate = (string)Helper.GetPropertyValue(PROPERTY_MaxDate);
                if (string.IsNullOrEmpty(maxDate))
                {
                    return null;
                }

                DateTime? result = null;
                TryCatch.RunWithoutException(delegate { result = SPUtility.CreateSystemDateTimeFromXmlDataDateTimeFormat(maxDate); });
                return result;
            }
            set
            {
                string xml = value == null ? "" : SPUtility.CreateISO8601DateTimeFromSystemDateTime(value.Value);
                Helper.SetPropertyValue(PROPERTY_MaxDate, xml, false);
            }
        }
        #endregion

        #region ---- Static methods ----------
        /// <summary> 
        /// Only internal usage!
        /// This method returns only right product info. can't be used as API function. 
        /// </summary>
        public static CysaRix.License.ProductInfo GetProductInfo()
        {
            // The Guid identifies this product to the license center, and the resource strings
            // supply the messages for each license state.
            return CysaRix.License.ProductInfo.GetProductInfo(
                DATETIME_Guid, 
                Resources.RunTime.CysaRix_DateTime.license_LicenseCenter_notfound,
                Resources.RunTime.CysaRix_DateTime.license_LicenseCenter_notdeployed,
                Resources.RunTime.CysaRix_DateTime.license_NotFound,
                Resources.RunTime.CysaRix_DateTime.license_NotFound_init,
                Resources.RunTime.CysaRix_DateTime.license_Trial,
                Resources.RunTime.CysaRix_DateTime.license_Expired,
                Resources.RunTime.CysaRix_DateTime.license_Trial_short);
        }
        #endregion

        #region ---- Core methods ----------
        /// <summary>
        /// Gets the control used to render this field.
        /// </summary>
        public override BaseFieldControl FieldRenderingControl
        {
            [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
            get
            {
                // A new control is made on every call, and it is bound to this column through the
                // internal name.
                BaseFieldControl control = new DateTimeFieldControl();
                control.FieldName = this.InternalName;
                return control;
            }
        }

        public override void Update()
        {
            // The helper runs both before and after base.Update so custom property values are
            // written into the field schema and kept after the save.
            this.Helper.BeforeUpdate();

            base.Update();

            this.Helper.AfterUpdate();
        }

        public override void OnUpdated()
        {
            base.OnUpdated();

            this.Helper.OnUpdated();
        }
	
	    public override void OnAdded(SPAddFieldOptions op)
        {
            base.OnAdded(op);

            this.Helper.AfterFieldAdded();
        }
	
        /// <summary>
        /// Gets the typed default value of the field.
        /// </summary>
        public override object DefaultValueTyped
        {
            get
            {
                return base.DefaultValueTyped;
            }
        }

        /// <summary>
        /// Override GetFieldValueAsText method in order to process exceptions for calculated column (name of the column with error will be shown)
        /// </summary>
        public override string GetFieldValueAsText(object value)
        {
            // The base formatting runs inside the helper, so an error in a calculated column can
            // show which column failed.
            return SharePoint.Common.CommonFieldHelper.GetFieldValueAsText(delegate { return base.GetFieldValueAsText(value); }, value);
        }

        #endregion
    }
}
