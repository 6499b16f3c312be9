/*
 * Defines a SharePoint date-time column type whose stored date also records whether a follow-up is
 * complete, using seconds set to 1 as the marker through FollowUpValue. Three custom properties
 * are read and written through one lazily created CommonFieldHelper registered with their
 * defaults: status image, description mode and complete option. Lifecycle overrides wrap the base
 * calls with helper hooks. On versions other than SharePoint 2010, they also create or delete a
 * hidden companion text column with the "_Filter" suffix. Value methods turn strings, DateTimes or
 * FollowUpValues into the stored string, and produce text or HTML through FollowUpFieldControl.
 */
using System;
using System.Security.Permissions;
using CysaRix.License;
using CysaRix.SharePoint.Common;
using CysaRix.SiteColumns.Resources.RunTime;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebControls;

namespace CysaRix.SiteColumns
{
    [CLSCompliant(false)]
    public class FollowUpField : SPFieldDateTime, ICommonColumn
	{
        #region Fields
        /// <summary>
        /// Custom property keys shared with the field editor and the conversion helper.
        /// </summary>
        internal const string PROPERTY_ShowStatusImage = "ShowStatusImage";
        internal const bool PROPERTY_ShowStatusImage_DefValue = true;

        internal const string PROPERTY_DescriptionMode = "DescriptionMode";
        internal const DescriptionMode PROPERTY_DescriptionMode_DefValue = DescriptionMode.Date;

        internal const string PROPERTY_ShowCompleteOption = "ShowCompleteOption";
        internal const bool PROPERTY_ShowCompleteOption_DefValue = false;

        /// <summary>
        /// The type name the conversion helper assigns when it turns a date column into a follow-up
        /// column.
        /// </summary>
        internal const string FOLLOWUP_TYPENAME = "CysaRix.FollowUp";

        /// <summary>
        /// Created on first access through Helper and kept for the lifetime of this field object.
        /// </summary>
        private CommonFieldHelper m_helper;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether [show status image].
        /// </summary>
        /// <value><c>true</c> if [show status image]; otherwise, <c>false</c>.</value>
        public bool ShowStatusImage
        {
            // The fallback value true matches the default registered for this property in Helper.
            get { return (bool)Helper.GetPropertyValue(PROPERTY_ShowStatusImage, true); }
            set { Helper.SetPropertyValue(PROPERTY_ShowStatusImage, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show complete option].
        /// </summary>
        /// <value><c>true</c> if [show complete option]; otherwise, <c>false</c>.</value>
        public bool ShowCompleteOption
        {
            get { return (bool)Helper.GetPropertyValue(PROPERTY_ShowCompleteOption, false); }
            set { Helper.SetPropertyValue(PROPERTY_ShowCompleteOption, value); }
        }

        /// <summary>
        /// Gets or sets the description mode.
        /// </summary>
        /// <value>The description mode.</value>
        public DescriptionMode DescriptionMode
        {
            get { return (DescriptionMode)Helper.GetPropertyValue(PROPERTY_DescriptionMode, DescriptionMode.Date); }
            set { Helper.SetPropertyValue(PROPERTY_DescriptionMode, value); }
        }

        /// <summary>
        /// Gets the helper.
        /// </summary>
        /// <value>The helper.</value>
        public CommonFieldHelper Helper
        {
            // The first access creates the helper and registers the three properties with the same
            // defaults that the property getters pass as fallbacks.
            get
            {
                if (null == m_helper)
                {
                    m_helper = new CommonFieldHelper(this);
                    m_helper.RegisterFieldProperty(PROPERTY_ShowStatusImage, true, true);
                    m_helper.RegisterFieldProperty(PROPERTY_DescriptionMode, true, DescriptionMode.Date);
                    m_helper.RegisterFieldProperty(PROPERTY_ShowCompleteOption, true, false);
                }

                return m_helper;
            }
        }

        public override BaseFieldControl FieldRenderingControl
        {
            [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
            get
            {
                // Each access builds a new FollowUpFieldControl bound to this column by its
                // internal name.
                BaseFieldControl fieldControl = new FollowUpFieldControl();
                fieldControl.FieldName = InternalName;
                return fieldControl;
            }
        }
        #endregion

        #region Constructor
        public FollowUpField(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
		{
            // Both constructors initialize the helper and force DateOnly display, so the stored
            // time-of-day seconds, which carry the completion marker, are not shown.
            Helper.Init();
            DisplayFormat = SPDateTimeFieldFormatType.DateOnly;
		}

        public FollowUpField(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
		{
            Helper.Init();
            DisplayFormat = SPDateTimeFieldFormatType.DateOnly;
        }
        #endregion Constructor

        #region Methods

        public override void Update()
		{
            // The helper's pre-save and post-save steps run on either side of the base save.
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
            base.OnAdded(op);
            TryCatch.Run(delegate
                             {
                                 // Runs after the base add, so this column already exists when its
                                 // companion filter column is created; the helper's post-add step
                                 // runs last.
                                 AddRelatedFilterableField();
                             });
            Helper.AfterFieldAdded();
        }

        public override void OnDeleting()
		{
		    TryCatch.RunWithoutException(delegate
		                                     {
            		                             // Removes the companion filter column first; base
            		                             // deletion then runs.
            		                             FieldUtility.DeleteRelatedField(this);
		                                     });
            
			base.OnDeleting();
		}

	    public override Type FieldValueType
        {
            // Values are exposed as FollowUpValue objects rather than plain DateTime.
            get { return typeof(FollowUpValue); }
        }

        public override string GetValidatedString(object value)
        {
            // Accepts a string, a FollowUpValue or a DateTime; null and any other type give an
            // empty string. For example, a DateTime at 10:30:01 is read as completed and
            // serialized in the form yyyy-MM-ddTHH:mm:ssZ, ending in ":01Z".
            FollowUpValue followUpValue = null;
            if (value != null && value is String)
            {
                followUpValue = new FollowUpValue((String)value);
            }
            else if (value is FollowUpValue)
            {
                followUpValue = (FollowUpValue)value;
            }
            else if (value is DateTime)
            {
                followUpValue = new FollowUpValue((DateTime) value);
            }

            return followUpValue == null ? String.Empty : followUpValue.ToString();
        }

		public override string GetFieldValueAsText(object value)
		{
		    return CommonFieldHelper.GetFieldValueAsText(delegate
		                                                     {
                                                                 string ret = null;
                                                                 TryCatch.Run(delegate
                                                                                  {
                                                                                      FollowUpValue followUpValue = FollowUpValue.GetValue(value);
                                                                                      SPWeb web = Utility.GetWebFromField(this);
                                                                                      // The text depends on the column's current
                                                                                      // DescriptionMode and on the web that contains the
                                                                                      // field.
                                                                                      ret = FollowUpFieldControl.GetFollowUpTextValue(followUpValue, DescriptionMode, web);
                                                                                  });

		                                                         return ret;
		                                                     }, value);
		}

        public override object GetFieldValue(string value)
        {
            // Returns the base date-time result rather than a FollowUpValue;
            // FollowUpValue.GetValue accepts that result later.
            return base.GetFieldValue(value);
        }

		public override string GetFieldValueAsHtml(object value)
		{
		    string result = "";
            TryCatch.Run(delegate
                             {
                                 //take care of the issue when value are extracted from CAML HTML
                                 string extractedValue;
                                 // List views can pass a CAML HTML fragment; its VALUE part is
                                 // taken out and parsed in place of the raw string.
                                 if ((value is String) && FieldUtility.GetValueFromCAMLHTML(value, "VALUE", out extractedValue))
                                 {
                                     value = extractedValue;
                                 }

                                 FollowUpValue followUpValue = FollowUpValue.GetValue(value);

                                 // if ShowCompleteOption is false - i.e. show all dates as open, not complete
                                 // otherwise there is no easy way to mark followup as not complete back, in case
                                 // it was completed
                                 if (!ShowCompleteOption && followUpValue.Completed)
                                 {
                                     followUpValue.Completed = false;
                                 }

                                 SPWeb web = Utility.GetWebFromField(this);
                                 // The HTML output uses the column's DescriptionMode and
                                 // ShowStatusImage settings.
                                 result = FollowUpFieldControl.GetFollowUpHtmlValue(followUpValue, DescriptionMode, ShowStatusImage, web);
                             });

            return result;
		}


        public static ProductInfo GetProductInfo()
        {
            // The field editor's Render passes this to LicenseUtility, along with the localized
            // license messages.
            return ProductInfo.GetProductInfo(
                LicenseConstants.FollowUpGuid,
                CysaRix_FollowUp.license_LicenseCenter_notfound,
                CysaRix_FollowUp.license_LicenseCenter_notdeployed,
                CysaRix_FollowUp.license_NotFound,
                CysaRix_FollowUp.license_NotFound_init,
                CysaRix_FollowUp.license_Trial,
                CysaRix_FollowUp.license_Expired,
                CysaRix_FollowUp.license_Trial_short);
        }

        internal void AddRelatedFilterableField()
        {
            // Only on versions other than SharePoint 2010. The companion is a text column with the
            // "_Filter" suffix, hidden and saved when it is created; a null result is skipped. It
            // is called from OnAdded and from the editor's save when the companion is missing.
            if (!Utility.IsSharePoint2010)
            {
                SPField field = FieldUtility.AddRelatedField(this, "_Filter", SPFieldType.Text);
                if (field != null)
                {
                    field.Hidden = true;
                    field.Update();
                }
            }
        }

		#endregion Methods
    }
}
