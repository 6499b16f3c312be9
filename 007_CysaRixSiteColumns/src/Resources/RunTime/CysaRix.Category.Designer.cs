namespace CysaRix.SiteColumns.Resources.RunTime
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class CysaRix_Category
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal CysaRix_Category()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CysaRix.SiteColumns.Resources.RunTime.CysaRix.Category", typeof(CysaRix_Category).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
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

        internal static string Error_ItemIsNotFounded
        {
            get { return ResourceManager.GetString("Error_ItemIsNotFounded", resourceCulture); }
        }

        internal static string Error_ListIsNotFounded
        {
            get { return ResourceManager.GetString("Error_ListIsNotFounded", resourceCulture); }
        }

        internal static string Error_OnGetTooltipColumnValue
        {
            get { return ResourceManager.GetString("Error_OnGetTooltipColumnValue", resourceCulture); }
        }

        internal static string Error_TooltipColumnIsNotFounded
        {
            get { return ResourceManager.GetString("Error_TooltipColumnIsNotFounded", resourceCulture); }
        }

        internal static string ImageSizeNumber_Error_Text
        {
            get { return ResourceManager.GetString("ImageSizeNumber_Error_Text", resourceCulture); }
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

        internal static string txt_AllowFillInCcategories
        {
            get { return ResourceManager.GetString("txt_AllowFillInCcategories", resourceCulture); }
        }

        internal static string txt_Categories
        {
            get { return ResourceManager.GetString("txt_Categories", resourceCulture); }
        }

        internal static string txt_CategoryColumnSettings
        {
            get { return ResourceManager.GetString("txt_CategoryColumnSettings", resourceCulture); }
        }

        internal static string txt_CategoryLook
        {
            get { return ResourceManager.GetString("txt_CategoryLook", resourceCulture); }
        }

        internal static string txt_CategoryLook_Advanced
        {
            get { return ResourceManager.GetString("txt_CategoryLook_Advanced", resourceCulture); }
        }

        internal static string txt_CategoryLook_Simple
        {
            get { return ResourceManager.GetString("txt_CategoryLook_Simple", resourceCulture); }
        }

        internal static string txt_CategoryLookAndFeel
        {
            get { return ResourceManager.GetString("txt_CategoryLookAndFeel", resourceCulture); }
        }

        internal static string txt_DefaultCategory
        {
            get { return ResourceManager.GetString("txt_DefaultCategory", resourceCulture); }
        }

        internal static string txt_DeleteCategory
        {
            get { return ResourceManager.GetString("txt_DeleteCategory", resourceCulture); }
        }

        internal static string txt_EditCategoryAs
        {
            get { return ResourceManager.GetString("txt_EditCategoryAs", resourceCulture); }
        }

        internal static string txt_EditFormat_CheckBoxes
        {
            get { return ResourceManager.GetString("txt_EditFormat_CheckBoxes", resourceCulture); }
        }

        internal static string txt_EditFormat_DropDown
        {
            get { return ResourceManager.GetString("txt_EditFormat_DropDown", resourceCulture); }
        }

        internal static string txt_EditFormat_RadioButtons
        {
            get { return ResourceManager.GetString("txt_EditFormat_RadioButtons", resourceCulture); }
        }

        internal static string txt_FillInCategory
        {
            get { return ResourceManager.GetString("txt_FillInCategory", resourceCulture); }
        }

        internal static string txt_Header_CategoryName
        {
            get { return ResourceManager.GetString("txt_Header_CategoryName", resourceCulture); }
        }

        internal static string txt_Header_Color
        {
            get { return ResourceManager.GetString("txt_Header_Color", resourceCulture); }
        }

        internal static string txt_Header_ColorHex
        {
            get { return ResourceManager.GetString("txt_Header_ColorHex", resourceCulture); }
        }

        internal static string txt_Header_Image
        {
            get { return ResourceManager.GetString("txt_Header_Image", resourceCulture); }
        }

        internal static string txt_ImageHeight
        {
            get { return ResourceManager.GetString("txt_ImageHeight", resourceCulture); }
        }

        internal static string txt_ImageSize
        {
            get { return ResourceManager.GetString("txt_ImageSize", resourceCulture); }
        }

        internal static string txt_ImageWidth
        {
            get { return ResourceManager.GetString("txt_ImageWidth", resourceCulture); }
        }

        internal static string txt_No
        {
            get { return ResourceManager.GetString("txt_No", resourceCulture); }
        }

        internal static string txt_ProgressTextAlign
        {
            get { return ResourceManager.GetString("txt_ProgressTextAlign", resourceCulture); }
        }

        internal static string txt_ProgressTextAlign_Center
        {
            get { return ResourceManager.GetString("txt_ProgressTextAlign_Center", resourceCulture); }
        }

        internal static string txt_ProgressTextAlign_Left
        {
            get { return ResourceManager.GetString("txt_ProgressTextAlign_Left", resourceCulture); }
        }

        internal static string txt_ProgressTextAlign_Right
        {
            get { return ResourceManager.GetString("txt_ProgressTextAlign_Right", resourceCulture); }
        }

        internal static string txt_PropertiesGroupCategory
        {
            get { return ResourceManager.GetString("txt_PropertiesGroupCategory", resourceCulture); }
        }

        internal static string txt_ShowEmptyItemLabel
        {
            get { return ResourceManager.GetString("txt_ShowEmptyItemLabel", resourceCulture); }
        }

        internal static string txt_Table_AddNewCategory
        {
            get { return ResourceManager.GetString("txt_Table_AddNewCategory", resourceCulture); }
        }

        internal static string txt_Tooltip_AllCategories
        {
            get { return ResourceManager.GetString("txt_Tooltip_AllCategories", resourceCulture); }
        }

        internal static string txt_Tooltip_OtherColumn
        {
            get { return ResourceManager.GetString("txt_Tooltip_OtherColumn", resourceCulture); }
        }

        internal static string txt_Tooltip_Simple
        {
            get { return ResourceManager.GetString("txt_Tooltip_Simple", resourceCulture); }
        }

        internal static string txt_TooltipCaption
        {
            get { return ResourceManager.GetString("txt_TooltipCaption", resourceCulture); }
        }

        internal static string txt_ToolTipStyle_Skined
        {
            get { return ResourceManager.GetString("txt_ToolTipStyle_Skined", resourceCulture); }
        }

        internal static string txt_ViewCategoryAs
        {
            get { return ResourceManager.GetString("txt_ViewCategoryAs", resourceCulture); }
        }

        internal static string txt_ViewCategoryInItemFormsAs
        {
            get { return ResourceManager.GetString("txt_ViewCategoryInItemFormsAs", resourceCulture); }
        }

        internal static string txt_ViewFormat_AsInListView
        {
            get { return ResourceManager.GetString("txt_ViewFormat_AsInListView", resourceCulture); }
        }

        internal static string txt_ViewFormat_Image
        {
            get { return ResourceManager.GetString("txt_ViewFormat_Image", resourceCulture); }
        }

        internal static string txt_ViewFormat_ImageAndText
        {
            get { return ResourceManager.GetString("txt_ViewFormat_ImageAndText", resourceCulture); }
        }

        internal static string txt_ViewFormat_Text
        {
            get { return ResourceManager.GetString("txt_ViewFormat_Text", resourceCulture); }
        }

        internal static string txt_Yes
        {
            get { return ResourceManager.GetString("txt_Yes", resourceCulture); }
        }
    }
}
