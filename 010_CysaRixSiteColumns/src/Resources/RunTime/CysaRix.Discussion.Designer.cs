namespace CysaRix.SiteColumns.Resources.RunTime
{
	/// <summary>
	/// A strongly-typed resource class, for looking up localized strings.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
	[System.Diagnostics.DebuggerNonUserCode]
	[System.Runtime.CompilerServices.CompilerGenerated]
	internal class CysaRix_Discussion
	{
		private static System.Resources.ResourceManager resourceMan;

		private static System.Globalization.CultureInfo resourceCulture;

		internal CysaRix_Discussion()
		{
		}

		/// <summary>
		/// Returns the cached ResourceManager instance used by this class.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
				{
					System.Resources.ResourceManager temp = new System.Resources.ResourceManager("CysaRix.SiteColumns.Resources.RunTime.CysaRix.Discussion", typeof(CysaRix_Discussion).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}

		/// <summary>
		/// Overrides the current thread's CurrentUICulture property for all
		/// resource lookups using this strongly typed resource class.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static System.Globalization.CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}

		internal static string Import_Caption
		{
			get { return ResourceManager.GetString("Import_Caption", resourceCulture); }
		}

		internal static string Import_Description
		{
			get { return ResourceManager.GetString("Import_Description", resourceCulture); }
		}

		internal static string Import_HowToDo
		{
			get { return ResourceManager.GetString("Import_HowToDo", resourceCulture); }
		}

		internal static string Import_SelectColumn
		{
			get { return ResourceManager.GetString("Import_SelectColumn", resourceCulture); }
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

		internal static string txt_ChronologicalOrder
		{
			get { return ResourceManager.GetString("txt_ChronologicalOrder", resourceCulture); }
		}

		internal static string txt_ChronologicalOrder_Reverse
		{
			get { return ResourceManager.GetString("txt_ChronologicalOrder_Reverse", resourceCulture); }
		}

		internal static string txt_ChronologicalOrder_Standard
		{
			get { return ResourceManager.GetString("txt_ChronologicalOrder_Standard", resourceCulture); }
		}

		internal static string txt_Comment_Cancel
		{
			get { return ResourceManager.GetString("txt_Comment_Cancel", resourceCulture); }
		}

		internal static string txt_Comment_Delete
		{
			get { return ResourceManager.GetString("txt_Comment_Delete", resourceCulture); }
		}

		internal static string txt_Comment_Edit
		{
			get { return ResourceManager.GetString("txt_Comment_Edit", resourceCulture); }
		}

		internal static string txt_Comment_Update
		{
			get { return ResourceManager.GetString("txt_Comment_Update", resourceCulture); }
		}

		internal static string txt_CommentsEditing
		{
			get { return ResourceManager.GetString("txt_CommentsEditing", resourceCulture); }
		}

		internal static string txt_CommentsEditing_ListOwner
		{
			get { return ResourceManager.GetString("txt_CommentsEditing_ListOwner", resourceCulture); }
		}

		internal static string txt_CommentsEditing_SiteAdmin
		{
			get { return ResourceManager.GetString("txt_CommentsEditing_SiteAdmin", resourceCulture); }
		}

		internal static string txt_CommentsEditing_Users
		{
			get { return ResourceManager.GetString("txt_CommentsEditing_Users", resourceCulture); }
		}

		internal static string txt_ConfirmDeleteMessage
		{
			get { return ResourceManager.GetString("txt_ConfirmDeleteMessage", resourceCulture); }
		}

		internal static string txt_DateOnly
		{
			get { return ResourceManager.GetString("txt_DateOnly", resourceCulture); }
		}

		internal static string txt_DiscussionColumnSettings
		{
			get { return ResourceManager.GetString("txt_DiscussionColumnSettings", resourceCulture); }
		}

		internal static string txt_NoExistingEntries
		{
			get { return ResourceManager.GetString("txt_NoExistingEntries", resourceCulture); }
		}

		internal static string txt_PropertiesGroupDescription
		{
			get { return ResourceManager.GetString("txt_PropertiesGroupDescription", resourceCulture); }
		}

		internal static string txt_ShowDateLike
		{
			get { return ResourceManager.GetString("txt_ShowDateLike", resourceCulture); }
		}

		internal static string txt_ShowInListView
		{
			get { return ResourceManager.GetString("txt_ShowInListView", resourceCulture); }
		}

		internal static string txt_ShowUserLogin
		{
			get { return ResourceManager.GetString("txt_ShowUserLogin", resourceCulture); }
		}

		internal static string txt_SignaturePosition
		{
			get { return ResourceManager.GetString("txt_SignaturePosition", resourceCulture); }
		}

		internal static string txt_SignaturePosition_Bottom
		{
			get { return ResourceManager.GetString("txt_SignaturePosition_Bottom", resourceCulture); }
		}

		internal static string txt_SignaturePosition_Top
		{
			get { return ResourceManager.GetString("txt_SignaturePosition_Top", resourceCulture); }
		}

		internal static string txt_ViewEntries
		{
			get { return ResourceManager.GetString("txt_ViewEntries", resourceCulture); }
		}

		internal static string txt_WholeDate
		{
			get { return ResourceManager.GetString("txt_WholeDate", resourceCulture); }
		}

		internal static string txt_WithoutDate
		{
			get { return ResourceManager.GetString("txt_WithoutDate", resourceCulture); }
		}
	}
}
