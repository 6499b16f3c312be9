using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace CysaRix.SiteColumns.Resources.RunTime
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [DebuggerNonUserCode]
    internal class CysaRix_FollowUp
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal CysaRix_FollowUp()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (ReferenceEquals(resourceMan, null))
                {
                    ResourceManager manager = new ResourceManager("CysaRix.SiteColumns.Resources.RunTime.CysaRix.FollowUp", typeof(CysaRix_FollowUp).Assembly);
                    resourceMan = manager;
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string Convert_ListColumns_SelectColumn
        {
            get { return ResourceManager.GetString("Convert_ListColumns_SelectColumn", resourceCulture); }
        }

        internal static string ConvertFrom_ButtonText
        {
            get { return ResourceManager.GetString("ConvertFrom_ButtonText", resourceCulture); }
        }

        internal static string ConvertFrom_ConfirmMessage
        {
            get { return ResourceManager.GetString("ConvertFrom_ConfirmMessage", resourceCulture); }
        }

        internal static string ConvertFrom_FormControlTitle
        {
            get { return ResourceManager.GetString("ConvertFrom_FormControlTitle", resourceCulture); }
        }

        internal static string ConvertFrom_FormSectionDescription
        {
            get { return ResourceManager.GetString("ConvertFrom_FormSectionDescription", resourceCulture); }
        }

        internal static string ConvertFrom_FormSectionTitle
        {
            get { return ResourceManager.GetString("ConvertFrom_FormSectionTitle", resourceCulture); }
        }

        internal static string ConvertTo_ButtonText
        {
            get { return ResourceManager.GetString("ConvertTo_ButtonText", resourceCulture); }
        }

        internal static string ConvertTo_ConfirmMessage
        {
            get { return ResourceManager.GetString("ConvertTo_ConfirmMessage", resourceCulture); }
        }

        internal static string ConvertTo_FormControlTitle
        {
            get { return ResourceManager.GetString("ConvertTo_FormControlTitle", resourceCulture); }
        }

        internal static string ConvertTo_FormSectionDescription
        {
            get { return ResourceManager.GetString("ConvertTo_FormSectionDescription", resourceCulture); }
        }

        internal static string ConvertTo_FormSectionTitle
        {
            get { return ResourceManager.GetString("ConvertTo_FormSectionTitle", resourceCulture); }
        }

        internal static string license_Expired
        {
            get { return ResourceManager.GetString("license_Expired", resourceCulture); }
        }

        internal static string license_LicenseCenter_notdeployed
        {
            get { return ResourceManager.GetString("license_LicenseCenter_notdeployed", resourceCulture); }
        }

        internal static string license_LicenseCenter_notfound
        {
            get { return ResourceManager.GetString("license_LicenseCenter_notfound", resourceCulture); }
        }

        internal static string license_NotFound
        {
            get { return ResourceManager.GetString("license_NotFound", resourceCulture); }
        }

        internal static string license_NotFound_init
        {
            get { return ResourceManager.GetString("license_NotFound_init", resourceCulture); }
        }

        internal static string license_Trial
        {
            get { return ResourceManager.GetString("license_Trial", resourceCulture); }
        }

        internal static string license_Trial_short
        {
            get { return ResourceManager.GetString("license_Trial_short", resourceCulture); }
        }

        internal static string txt_CompleteAction
        {
            get { return ResourceManager.GetString("txt_CompleteAction", resourceCulture); }
        }

        internal static string txt_Completed
        {
            get { return ResourceManager.GetString("txt_Completed", resourceCulture); }
        }

        internal static string txt_Date
        {
            get { return ResourceManager.GetString("txt_Date", resourceCulture); }
        }

        internal static string txt_DatePeriod_Custom
        {
            get { return ResourceManager.GetString("txt_DatePeriod_Custom", resourceCulture); }
        }

        internal static string txt_DatePeriod_Expired
        {
            get { return ResourceManager.GetString("txt_DatePeriod_Expired", resourceCulture); }
        }

        internal static string txt_DatePeriod_NextWeek
        {
            get { return ResourceManager.GetString("txt_DatePeriod_NextWeek", resourceCulture); }
        }

        internal static string txt_DatePeriod_None
        {
            get { return ResourceManager.GetString("txt_DatePeriod_None", resourceCulture); }
        }

        internal static string txt_DatePeriod_ThisWeek
        {
            get { return ResourceManager.GetString("txt_DatePeriod_ThisWeek", resourceCulture); }
        }

        internal static string txt_DatePeriod_Today
        {
            get { return ResourceManager.GetString("txt_DatePeriod_Today", resourceCulture); }
        }

        internal static string txt_DatePeriod_Tomorrow
        {
            get { return ResourceManager.GetString("txt_DatePeriod_Tomorrow", resourceCulture); }
        }

        internal static string txt_FollowUpColumnSettings
        {
            get { return ResourceManager.GetString("txt_FollowUpColumnSettings", resourceCulture); }
        }

        internal static string txt_None
        {
            get { return ResourceManager.GetString("txt_None", resourceCulture); }
        }

        internal static string txt_PropertiesGroupDescription
        {
            get { return ResourceManager.GetString("txt_PropertiesGroupDescription", resourceCulture); }
        }

        internal static string txt_ShowCompleteOption
        {
            get { return ResourceManager.GetString("txt_ShowCompleteOption", resourceCulture); }
        }

        internal static string txt_ShowDescriptionAs
        {
            get { return ResourceManager.GetString("txt_ShowDescriptionAs", resourceCulture); }
        }

        internal static string txt_ShowStatusImage
        {
            get { return ResourceManager.GetString("txt_ShowStatusImage", resourceCulture); }
        }

        internal static string txt_Text
        {
            get { return ResourceManager.GetString("txt_Text", resourceCulture); }
        }

        internal static string txt_TextAndDate
        {
            get { return ResourceManager.GetString("txt_TextAndDate", resourceCulture); }
        }
    }
}
