/*
 * A SharePoint list settings page that edits a list's email settings: recipients, subject and body
 * templates, attachments, sender, reply-to, where the send action appears, and email storage. On
 * the first request OnLoad sets the localized labels, loads the stored ListEmailSettings into the
 * controls and binds the template key repeaters; on postbacks the controls keep their posted
 * values and are not reloaded. Clicking save runs page validation, including
 * ValidateEmailSettings, builds a new settings object from the control state and saves it before
 * redirecting. OnPreRender runs on every request to attach client-side show/hide scripts, set each
 * box's initial visibility and disable options the licensed edition does not cover.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint.WebPartPages;
using CysaRix.SharePoint.Common;
using CysaRix.WebParts.Resources.RunTime;
using CysaRix.SharePoint.Common.Common;
using System.Web.UI;
using CysaRix.SharePoint.Common.Pages;
using Microsoft.SharePoint.Utilities;
using CysaRix.WebParts;
using CysaRix.License;

namespace CysaRix.WebParts
{
	/// <summary>
	/// Settings page bound to the list supplied by ListPageBase through List; every load and save
	/// goes through that list.
	/// </summary>
	public class ListEmailSettingsPage : ListPageBase
	{
		protected string PageTitle
		{
			get
			{
				return CysaRix_Email.Text_EmailSettings_PageTitle;
			}
		}
		
		/// <summary>
		/// Same resource text as PageTitle with a trailing colon appended.
		/// </summary>
		protected string PageTitleInTitleArea
		{
			get
			{
				return string.Format("{0}:", CysaRix_Email.Text_EmailSettings_PageTitle);
			}
		}

		/// <summary>
		/// EnabledTrue and EnabledFalse are always set to opposite values on load, but only
		/// EnabledTrue is read on save.
		/// </summary>
		protected RadioButton EnabledTrue;
		protected RadioButton EnabledFalse;
		
		/// <summary>
		/// Item 0 means all users may send and item 1 means custom users; the selected index
		/// decides whether the permission picker's accounts are stored.
		/// </summary>
		protected RadioButtonList listEmailSender;
		protected HtmlControl divPermBox;
		protected EmailPicker EmailPickerPermissions;

		protected EmailRecipientsEditor EmailToEditor;

		protected TextBox TxtSubject;
		protected CheckBox CheckEmailSubjectAllowEditing;
		protected CheckBox CheckAttachCurrentItem;
		protected CheckBox CheckAttachFilesFromSharePoint;
		protected CheckBox CheckAttachFilesFromComputer;
		protected EmailRichTextEditor TxtBody;
		protected CheckBox CheckEmailBodyAllowEditing;

		protected CheckBox CheckEmailCc;
		protected HtmlControl divEmailCcBox;
		protected EmailRecipientsEditor EmailCCEditor;

		protected CheckBox CheckEmailBcc;
		protected HtmlControl divEmailBccBox;
		protected EmailRecipientsEditor EmailBccEditor;

		protected RadioButtonList listEmailFrom;
		protected HtmlControl divEmailFromBox;
		protected TextBox TxtEmailFrom;

		protected RadioButtonList listReplyTo;
		protected HtmlControl divReplyToBox;
		protected TextBox TxtReplyTo;
		
		protected RadioButton DispFormEnabledTrue;
		protected RadioButton DispFormEnabledFalse;
		protected RadioButton EditItemEnabledTrue;
		protected RadioButton EditItemEnabledFalse;
		protected RadioButton RadioListViewRibbonYes;
		protected RadioButton RadioListViewRibbonNo;
		protected CheckBox CheckMultipleSelection;

		// drop down containing columns from which we fill user names for Sent To
		protected CheckBoxList ListSentTo;		
		// drop down, from which we fetch user's email address
		protected DropDownList ListSentToAddresss;

		protected Literal TextEmailContentListItemTemplates;
		protected Literal TextEmailContentUserTemplates;
		protected Repeater RepeaterColumnKeys;
		protected Repeater RepeaterUserColumnKeys;

		protected InputFormSection SectionEnableEmail;
		protected InputFormControl FormenableEmail;

		protected InputFormSection SectionSendEmailAction;
		protected InputFormControl FormShowOnItemDispForm;
		protected InputFormControl FormShowOnItemEdit;
		protected InputFormControl FormShowOnListViewRibbon;

		protected InputFormSection SectionEmailPermissions;
		protected InputFormControl FormEmailPermissions;

		protected InputFormSection SectionEmailRecipients;
		protected InputFormControl FormEmailTo;
		protected InputFormControl FormEmailCc;
		protected InputFormControl FormEmailBcc;

		protected InputFormSection SectionEmailContent;
		protected InputFormControl FormEmailSubject;
		protected InputFormControl FormEmailAttachments;
		protected InputFormControl FormEmailBody;

		protected InputFormSection SectionEmailFrom;
		protected InputFormControl FormEmailFrom;
		protected InputFormControl FormEmailReplyTo;

		protected InputFormSection SectionEmailStore;
		protected InputFormControl FormEmailStore;
		protected CheckBox CheckEnablEmailStore;

		protected EmailStoreEditor EmailStoreControl;

		protected Literal TextSectionEmailContentDesc;

		protected Literal TextEmailToColumns;
		protected Literal TextEmailToAddressColumn;
		#region Handlers

		/// <summary>
		/// Cached per page instance so the license checks in OnPreRender load product info at most
		/// once per request.
		/// </summary>
		private ProductInfo _productInfo;
		private ProductInfo ProductInfo
		{
			get
			{
				if (_productInfo == null)
				{
					_productInfo = EmailWebPart.LoadProductInfo();
				}
				return _productInfo;
			}
		}

		/// <summary>
		/// Server validator handler: the To editor is always checked, while Cc and Bcc are checked
		/// only when their boxes are ticked, so a hidden box never blocks saving.
		/// </summary>
		protected void ValidateEmailSettings( object source, ServerValidateEventArgs args )
		{
			TryCatch.Run( () =>
			{
					InputFormCustomValidator validator = (InputFormCustomValidator)source;
					
					bool allValid = true;
					// Each editor's Validate is evaluated into its own variable before they are
					// combined, so a failing To box does not skip the Cc or Bcc checks.
					bool sendToIsValid = EmailToEditor.Validate();
					bool emailCCIsValid = !CheckEmailCc.Checked || EmailCCEditor.Validate();
					bool emailBccIsValid = !CheckEmailBcc.Checked || EmailBccEditor.Validate();
					
					if (!sendToIsValid || !emailCCIsValid || !emailBccIsValid)
					{
						allValid = false;
					}

					// args.IsValid is only ever set to false here; on success it keeps the value
					// it arrived with.
					if (!allValid)
					{
						validator.ErrorMessage = CysaRix_Email.Error_EmailEditorMainError;
						args.IsValid = allValid;
					}
			} );
		}

		// control initialization for server-side code execution
		protected override void OnInitComplete( EventArgs e )
		{
			// The base init runs first, then the picker selection sets are applied before load and
			// postback processing use the pickers.
			base.OnInitComplete( e );

			TryCatch.Run( () =>
			{
				EmailPickerPermissions.SelectionSet = "User,SPGroup";
				// The To, Cc and Bcc pickers accept users, distribution lists, groups and plain
				// addresses, while the permission picker above accepts only users and groups.
				EmailToEditor.EmailPickerControl.SelectionSet = "User,DL,SPGroup,EmailAddress";
				EmailCCEditor.EmailPickerControl.SelectionSet = "User,DL,SPGroup,EmailAddress";
				EmailBccEditor.EmailPickerControl.SelectionSet = "User,DL,SPGroup,EmailAddress";

				// Only the Cc and Bcc editors get the list, which they need for their option to
				// take recipients from a column of the current list.
				EmailCCEditor.List = this.List;
				EmailBccEditor.List = this.List;
			} );
		}

		// loading the values, that actual user wants to save
		protected override void OnLoad( EventArgs e )
		{
			base.OnLoad( e );

			TryCatch.Run( () =>
			{
				// Controls are filled only on the first request; on postbacks, SetEmailToColumns
				// and the other save steps read the items and values that ASP.NET carried over.
				if( !Page.IsPostBack )
				{
					InitilizeControls();

					// Settings are loaded before any control is populated, because the recipient
					// column list and the address drop-down preselect from them.
					ListEmailSettings emailSettings = ListEmailSettings.LoadSettings( List );
					InitializeFromEmailSettings( emailSettings );

					BuildEmailToDataSource( emailSettings );
					BuildEmailToAddressDataSource( emailSettings );

					// init all repeaters and point them to their respective settings, that will delivered for every email template box
					RepeaterColumnKeys.DataSource = GetAllowedKeyFields( List.Fields );
					RepeaterColumnKeys.DataBind();

					RepeaterUserColumnKeys.DataSource = GetAllowedUserKeyFields();
					RepeaterUserColumnKeys.DataBind();
				}
				
			} );
		}

		// build the settings object from the controls and save it
		protected void BtnSave_Click( object sender, EventArgs e )
		{
			// Saving runs only when all page validators, including ValidateEmailSettings, passed;
			// otherwise the page renders again with its messages.
			if( IsValid )
			{
				TryCatch.Run( () =>
				{
					ListEmailSettings emailSettings = BuildEmailSettings();
					emailSettings.Save();
				} );
				// Returns to the list edit page; the UseSource flag lets a Source query string
				// value override that target.
				SPUtility.Redirect( ListEditPageLayoutsRelativeUrl, SPRedirectFlags.UseSource | SPRedirectFlags.RelativeToLayoutsPage, Context );
			}
		}

		/// <summary>
		/// Leaves without building or saving settings, so any edits on the page are discarded.
		/// </summary>
		protected void BtnCancel_Click( object sender, EventArgs e )
		{
			SPUtility.Redirect( ListEditPageLayoutsRelativeUrl, SPRedirectFlags.UseSource | SPRedirectFlags.RelativeToLayoutsPage, Context );
		}
		
		#endregion Handlers
		
		#region Overridables

		protected override void OnPreRender(EventArgs e)
		{
			// Runs on first loads and postbacks alike, so the scripts and visibility below always
			// reflect the current control values.
			base.OnPreRender( e );

			TryCatch.Run( () =>
			{
				CysaRix.SharePoint.Common.Common.WebResourceManager.RegisterCSSResource( this, typeof(EmailWebPart), @"CysaRix.WebParts.CSS.email_base.css" );

				//Call CreateChildControls explicitly as some controls with ClientSide validations 
				//might throw exceptions during the Validate set.
				this.EnsureChildControls();
		
				// Choosing "all users" (item 0) hides the permission box and choosing custom users
				// shows it; the server sets the matching initial display so the page renders
				// correctly before any click.
				listEmailSender.Items[0].Attributes["onclick"] = GetScriptToHideOnCheckChanged( true, divPermBox.ClientID );
				listEmailSender.Items[1].Attributes["onclick"] = GetScriptToHideOnCheckChanged( false, divPermBox.ClientID );
				divPermBox.Style[HtmlTextWriterStyle.Display] = listEmailSender.SelectedIndex == 0 ? "none" : "";

				// For the Cc checkbox, hideOnChecked is false, so the box is shown while the
				// checkbox is ticked; the Bcc checkbox below works the same way.
				CheckEmailCc.Attributes["onclick"] = GetScriptToHideOnCheckChanged( false, divEmailCcBox.ClientID );
				divEmailCcBox.Style[HtmlTextWriterStyle.Display] = CheckEmailCc.Checked ? "" : "none";

				CheckEmailBcc.Attributes["onclick"] = GetScriptToHideOnCheckChanged( false, divEmailBccBox.ClientID );
				divEmailBccBox.Style[HtmlTextWriterStyle.Display] = CheckEmailBcc.Checked ? "" : "none";

				// From and Reply-To follow the permission pattern: item 0 (current user or the
				// From address) hides the custom text box and item 1 shows it.
				listEmailFrom.Items[0].Attributes["onclick"] = GetScriptToHideOnCheckChanged( true, divEmailFromBox.ClientID );
				listEmailFrom.Items[1].Attributes["onclick"] = GetScriptToHideOnCheckChanged( false, divEmailFromBox.ClientID );
				divEmailFromBox.Style[HtmlTextWriterStyle.Display] = listEmailFrom.SelectedIndex == 0 ? "none" : "";

				listReplyTo.Items[0].Attributes["onclick"] = GetScriptToHideOnCheckChanged( true, divReplyToBox.ClientID );
				listReplyTo.Items[1].Attributes["onclick"] = GetScriptToHideOnCheckChanged( false, divReplyToBox.ClientID );
				divReplyToBox.Style[HtmlTextWriterStyle.Display] = listReplyTo.SelectedIndex == 0 ? "none" : "";

				// Forces the ribbon and its command UI to show on this page when a ribbon exists.
				SPRibbon ribbonInstance = SPRibbon.GetCurrent( this );
				if( ribbonInstance != null )
				{
					ribbonInstance.Visible = true;
					ribbonInstance.CommandUIVisible = true;
				}

				// On enterprise coverage, both ribbon radios call a client function that refreshes
				// the multiple-selection option; otherwise that option is disabled and forced off.
				if (LicenseUtility.CoverageEnterpriseEdition(ProductInfo))
				{
					RadioListViewRibbonYes.Attributes["onclick"] =
						string.Format("ABEmail_RefreshMultipleSelection()");
					RadioListViewRibbonNo.Attributes["onclick"] =
						string.Format("ABEmail_RefreshMultipleSelection()");
				}
				else
				{
					CheckMultipleSelection.Enabled = false;
					CheckMultipleSelection.Checked = false;
					CheckMultipleSelection.ToolTip = CysaRix_Email.Text_FeatureIsNotIncludedInEdition;
				}

				// Without professional coverage, the three attachment checkboxes are disabled with
				// an explanatory tooltip, but their checked state is left as loaded.
				if (!LicenseUtility.CoverageProfessionalEdition(ProductInfo) )
				{
					CheckAttachCurrentItem.Enabled = false;
					CheckAttachCurrentItem.ToolTip = CysaRix_Email.Text_FeatureIsNotIncludedInEdition;

					CheckAttachFilesFromSharePoint.Enabled = false;
					CheckAttachFilesFromSharePoint.ToolTip = CysaRix_Email.Text_FeatureIsNotIncludedInEdition;

					CheckAttachFilesFromComputer.Enabled = false;
					CheckAttachFilesFromComputer.ToolTip = CysaRix_Email.Text_FeatureIsNotIncludedInEdition;
				}

				// Email storage and picking recipients from another list also need enterprise
				// coverage; each recipient editor's select-from-list checkbox is disabled
				// separately.
				if (!LicenseUtility.CoverageEnterpriseEdition(ProductInfo))
				{
					CheckEnablEmailStore.Enabled = false;
					CheckEnablEmailStore.ToolTip = CysaRix_Email.Text_FeatureIsNotIncludedInEdition;

					EmailToEditor.CheckSelectFromList.Enabled = false;
					EmailToEditor.CheckSelectFromList.ToolTip = CysaRix_Email.Text_FeatureIsNotIncludedInEdition;
					EmailCCEditor.CheckSelectFromList.Enabled = false;
					EmailCCEditor.CheckSelectFromList.ToolTip = CysaRix_Email.Text_FeatureIsNotIncludedInEdition;
					EmailBccEditor.CheckSelectFromList.Enabled = false;
					EmailBccEditor.CheckSelectFromList.ToolTip = CysaRix_Email.Text_FeatureIsNotIncludedInEdition;

				}

				// The store editor is shown only when its checkbox is both ticked and enabled, so
				// without enterprise coverage it stays hidden even if storage was enabled before.
				CheckEnablEmailStore.Attributes["onclick"] = GetScriptToHideOnCheckChanged( false, EmailStoreControl.ClientID );
				EmailStoreControl.Style[HtmlTextWriterStyle.Display] =
												CheckEnablEmailStore.Checked && CheckEnablEmailStore.Enabled ? "" : "none";
			} );
		}

		#endregion Overridables

		#region Init

		/// <summary>
		/// Sets every label, title and option text from the localized resources; this runs only on
		/// the first request because the texts persist across postbacks.
		/// </summary>
		private void InitilizeControls()
		{
			SectionEnableEmail.Title = CysaRix_Email.Text_EnabledEmailSettings;
			SectionEnableEmail.Description = CysaRix_Email.Text_EnabledEmaiSettingsl_desc;
			FormenableEmail.LabelText = CysaRix_Email.Text_EnabledEmailSettings_caption;

			SectionSendEmailAction.Title = CysaRix_Email.Text_SendEmailActionSettings;
			FormShowOnItemDispForm.LabelText = CysaRix_Email.Text_ActionShowOnItemDispForm;
			FormShowOnItemEdit.LabelText = CysaRix_Email.Text_ActionShowOnItemEditMenu;

			SectionEmailPermissions.Title = CysaRix_Email.Text_EmailPermissions;
			SectionEmailPermissions.Description = CysaRix_Email.Text_EmailPermissionsSettings_desc;
			FormEmailPermissions.LabelText = CysaRix_Email.Text_EmailPermissions_Title;

			SectionEmailRecipients.Title = CysaRix_Email.Text_EmailRecipientsSettings;
			SectionEmailRecipients.Description = CysaRix_Email.Text_EmailRecipientsSettings_desc;
			FormEmailTo.LabelText = CysaRix_Email.Text_EmailSendTo;
			// Text_EmailBox is a format string with one placeholder; here it wraps the Cc name,
			// and it is reused below for Bcc, Subject, Attachments, Body and From.
			FormEmailCc.LabelText = string.Format( CysaRix_Email.Text_EmailBox, CysaRix_Email.Text_EmailCc );
			FormEmailBcc.LabelText = string.Format( CysaRix_Email.Text_EmailBox, CysaRix_Email.Text_EmailBcc );
			
			SectionEmailContent.Title = CysaRix_Email.Text_EmailContentSettings;
			TextEmailContentListItemTemplates.Text = CysaRix_Email.Text_EmailContentSettings_ListItemTemplate;
			TextEmailContentUserTemplates.Text = CysaRix_Email.Text_EmailContentSettings_UserTemplates;
			FormEmailSubject.LabelText = string.Format( CysaRix_Email.Text_EmailBox, CysaRix_Email.Text_EmailSubject );
			FormEmailAttachments.LabelText = string.Format( CysaRix_Email.Text_EmailBox, CysaRix_Email.Text_EmailAttachments );
			FormEmailBody.LabelText = string.Format( CysaRix_Email.Text_EmailBox, CysaRix_Email.Text_EmailBody );

			SectionEmailFrom.Title = string.Format( CysaRix_Email.Text_EmailBox, CysaRix_Email.Text_EmailFrom );
			SectionEmailFrom.Description = CysaRix_Email.Text_EmailFromSettings_desc;
			FormEmailFrom.LabelText = string.Format( CysaRix_Email.Text_EmailBox, CysaRix_Email.Text_EmailFrom );
			FormEmailReplyTo.LabelText = CysaRix_Email.Text_EmailReplyTo;
			TextSectionEmailContentDesc.Text = CysaRix_Email.Text_EmailContentSettings_desc;
			
			SectionEmailStore.Title = CysaRix_Email.Text_StoreEmail;
			SectionEmailStore.Description = CysaRix_Email.Text_StoreEmail_desc;
			CheckEnablEmailStore.Text = CysaRix_Email.Text_EnableStoreEmail;
			
			EnabledTrue.Text = CysaRix_Email.Text_Yes;
			EnabledFalse.Text = CysaRix_Email.Text_No;

			DispFormEnabledTrue.Text = CysaRix_Email.Text_Yes;
			DispFormEnabledFalse.Text = CysaRix_Email.Text_No;

			EditItemEnabledTrue.Text = CysaRix_Email.Text_Yes;
			EditItemEnabledFalse.Text = CysaRix_Email.Text_No;

			FormShowOnListViewRibbon.LabelText = CysaRix_Email.Text_ActionShowOnListViewRibbon;
			RadioListViewRibbonYes.Text = CysaRix_Email.Text_Yes;
			RadioListViewRibbonNo.Text = CysaRix_Email.Text_No;
			CheckMultipleSelection.Text = CysaRix_Email.Text_MultipleSelection;

			// These radio lists must already have at least two items; the code relies on indexes 0
			// and 1 throughout.
			listEmailSender.Items[0].Text = CysaRix_Email.Text_EmailPermissions_AllUsers;
			listEmailSender.Items[1].Text = CysaRix_Email.Text_EmailPermissions_CustomUsers;

			listEmailFrom.Items[0].Text = CysaRix_Email.Text_EmailFrom_CurrentUser;
			listEmailFrom.Items[1].Text = CysaRix_Email.Text_EmailFrom_Custom;

			listReplyTo.Items[0].Text = CysaRix_Email.Text_EmailReplyTo_EmailFrom;
			listReplyTo.Items[1].Text = CysaRix_Email.Text_EmailReplyTo_CustomValue;

			TextEmailToColumns.Text = CysaRix_Email.Text_EmailTo_Columns;

			TextEmailToAddressColumn.Text = CysaRix_Email.Text_EmailTo_EmailAddressColumn;
			
			EmailToEditor.EmailBoxName = CysaRix_Email.Text_EmailTo;
			EmailCCEditor.EmailBoxName = CysaRix_Email.Text_EmailCc;
			EmailBccEditor.EmailBoxName = CysaRix_Email.Text_EmailBcc;

			CheckEmailSubjectAllowEditing.Text = CheckEmailSubjectAllowEditing.ToolTip = string.Format( CysaRix_Email.Text_AllowEmailFieldEdit, CysaRix_Email.Text_EmailSubject );
			CheckEmailBodyAllowEditing.Text = CheckEmailBodyAllowEditing.ToolTip = CysaRix_Email.Text_AllowEditingBody;

			CheckEmailCc.Text = CheckEmailCc.ToolTip = string.Format( CysaRix_Email.Text_ShowEmailBox, CysaRix_Email.Text_EmailCc );
			CheckEmailBcc.Text = CheckEmailBcc.ToolTip = string.Format( CysaRix_Email.Text_ShowEmailBox, CysaRix_Email.Text_EmailBcc );

			// In a document library the option attaches the current document; in other lists it
			// attaches the current item's attachments.
			CheckAttachCurrentItem.Text = CheckAttachCurrentItem.ToolTip =
				List.BaseType == SPBaseType.DocumentLibrary ? CysaRix_Email.Text_EmailAttachments_CurrentDocument : CysaRix_Email.Text_EmailAttachments_CurrentItemAtttachments;
			CheckAttachFilesFromSharePoint.Text = CheckAttachFilesFromSharePoint.ToolTip = CysaRix_Email.Text_EmailAttachments_FromSharePoint;
			CheckAttachFilesFromComputer.Text = CheckAttachFilesFromComputer.ToolTip = CysaRix_Email.Text_EmailAttachments_FromComputer;
		}

		/// <summary>
		/// Internal names of system columns kept out of the template key lists and the address
		/// drop-down, even when they are otherwise visible.
		/// </summary>
		internal readonly static string[] COLUMNS_Exclude = new string[] { "_UIVersionString", "_CopySource", "CheckoutUser", "_CheckinComment", "ItemChildCount", "FolderChildCount", "ParentVersionString", "ParentLeafName" };
		
		// Aux: get the list of keys that can be referenced in templates (we have ready keys [flags] and array of not hidden columns)
		private List<string> GetAllowedKeyFields( SPFieldCollection fields )
		{
			// Builds the sorted list of keys that templates can use. A null collection gives an
			// empty list. Otherwise it adds ItemLink, adds File for document libraries, then adds
			// each visible, non-computed, non-excluded column by its display title. Example: a
			// custom list with Title, Status and Attachments where attachments are disabled gives
			// ItemLink, Status, Title.
			List<string> result = new List<string>();
			if (fields != null)
			{
				result.Add("ItemLink"); // {ITEM_LINK}
				// Display the File Leaf Name key only if the list is document library
				if (fields.List.BaseType == SPBaseType.DocumentLibrary)
				{
					result.Add("File");
				}

				// Fields are read by index through Utility.GetFieldByIndex, and null results are
				// skipped by the check below.
				for (int i = 0, n = fields.Count; i < n; i++)
				{
					SPField field = Utility.GetFieldByIndex(fields, i);
					if (field != null && !field.Hidden && field.Group != "_Hidden" && field.Type != SPFieldType.Computed &&
						-1 == Array.IndexOf<string>(COLUMNS_Exclude, field.InternalName))
					{
						// Attachments is offered only when the list allows attachments, because
						// otherwise it can never have a value.
						if (field.InternalName == "Attachments" && !field.ParentList.EnableAttachments)
						{
							continue;
						}
						
						result.Add(field.Title); // {REPLACE_VALUE=Field1} -- field.Title vs field.InternalName? Essential, field.Title!
					}
				}

			}
			// Sorting mixes the fixed keys in with the column titles alphabetically, so ItemLink
			// and File do not stay at the top.
			result.Sort();
			return result;
		}
		// same function as above, except for them of user type
		private List<string> GetAllowedUserKeyFields( )
		{
			// Filters the site user information list's columns like GetAllowedKeyFields, but also
			// drops Boolean columns and the author, editor, created, modified and attachment
			// columns. Each key is prefixed, so a column titled Department becomes
			// USER.Department, and the list is sorted on these prefixed names.
			List<string> result = new List<string>();
			// Depends on SPContext.Current, so it only works inside a SharePoint request.
			SPList userList = SPContext.Current.Web.SiteUserInfoList;
			SPFieldCollection fields = userList.Fields;

			foreach (SPField field in fields) 
			{
				if ( field != null && !field.Hidden && field.Group != "_Hidden" && field.Type != SPFieldType.Computed &&
					field.Type != SPFieldType.Boolean && -1 == Array.IndexOf<string>(COLUMNS_Exclude, field.InternalName) &&
					field.InternalName != "Attachments" && field.InternalName != "Editor" && field.InternalName != "Author" &&
					field.InternalName != "Created" && field.InternalName != "Modified")
				{
					result.Add( @"USER." + field.Title );
				}
			}
			result.Sort();
			return result;
		}

		/// <summary>
		/// Adds one checkbox item per visible person column, with the title as text and the
		/// internal name as value, ticking it when the stored SendToColumns contains that internal
		/// name. It appends to the existing items, so it runs only on the first request.
		/// </summary>
		private void BuildEmailToDataSource( ListEmailSettings settings )
		{
			List<SPFieldUser> fields = Utility.GetFiledsByType<SPFieldUser>( List.Fields );

			for( int i = 0; i < fields.Count; ++i )
			{
				SPFieldUser field = fields[i];
				if( field != null && !field.Hidden )
				{
					ListItem emailSentToColumn = new ListItem( field.Title, field.InternalName );
					emailSentToColumn.Selected = settings.SendToColumns.Contains( field.InternalName );
					ListSentTo.Items.Add( emailSentToColumn );
				}
			}
		}
		/// <summary>
		/// Replaces the stored column list with the internal names of the items now ticked; an
		/// empty selection stores an empty list.
		/// </summary>
		private void SetEmailToColumns( ListEmailSettings settings )
		{
			settings.SendToColumns.Clear();
			for( int i = 0; i < ListSentTo.Items.Count; i++ )
			{
				ListItem item = ListSentTo.Items[i];
				if( item.Selected )
				{
					settings.SendToColumns.Add( item.Value );
				}
			}
		}
		/// <summary>
		/// Fills the address drop-down with visible text and multi-line text columns that are not
		/// excluded, preselecting the stored SendToAddressColumn.
		/// </summary>
		private void BuildEmailToAddressDataSource( ListEmailSettings settings )
		{
			ControlUtility.AddFieldsToDropDown( ListSentToAddresss, List.Fields, settings.SendToAddressColumn, true, 
				delegate( SPField field ) 
				{
					bool ret = field != null && !field.Hidden && ( field.Type == SPFieldType.Text || field.Type == SPFieldType.Note ) && -1 == Array.IndexOf<string>( COLUMNS_Exclude, field.InternalName );
					return ret;
				} );
		}

		/// <summary>
		/// Copies each stored setting into its control; paired yes/no radios always get opposite
		/// values, so exactly one of each pair is checked.
		/// </summary>
		private void InitializeFromEmailSettings( ListEmailSettings emailSettings )
		{
			EnabledTrue.Checked = emailSettings.Enabled;
			EnabledFalse.Checked = !emailSettings.Enabled;

			// Templates are stored with internal field names and converted to display names for
			// editing; BuildEmailSettings converts them back with ProcessChangeFieldsToInternal.
			TxtSubject.Text = emailSettings.ProcessChangeFieldsToDisplayName( emailSettings.SubjectTemplate, List.Fields );
			CheckEmailSubjectAllowEditing.Checked = emailSettings.EditingSubject;

			CheckAttachCurrentItem.Checked = emailSettings.AttachCurentItem;
			CheckAttachFilesFromSharePoint.Checked = emailSettings.AttachFilesFromSharePoint;
			CheckAttachFilesFromComputer.Checked = emailSettings.AttachFilesFromComputer;
			TxtBody.HTML = emailSettings.ProcessChangeFieldsToDisplayName( emailSettings.BodyTemplate, List.Fields );
			CheckEmailBodyAllowEditing.Checked = emailSettings.EditingBody;

			// An empty sender list means anyone may send and selects index 0; one or more accounts
			// selects the custom option at index 1.
			listEmailSender.SelectedIndex = emailSettings.SenderAccounts.Count == 0 ? 0 : 1;
			EmailPickerPermissions.UpdateEntities( ControlUtility.BuildPeoplePickerEntries( emailSettings.SenderAccounts ) );

			EmailToEditor.SetEmailPickerDefaultValue( emailSettings.SendToAccounts );
			EmailToEditor.AllowBoxEdit = emailSettings.EditingSendTo;

			// Picking recipients from another list counts as switched on whenever a list ID was
			// stored; the Cc and Bcc editors below apply the same rule to their columns and lists.
			EmailToEditor.AddFromSPList = !String.IsNullOrEmpty( emailSettings.SendToUsersList );
			EmailToEditor.EmailUserListID = emailSettings.SendToUsersList;
			EmailToEditor.EmailUserListView = emailSettings.SendToUsersListView;
			EmailToEditor.EmailUserColumn = emailSettings.SendToUsersListColumn;
			
			CheckEmailCc.Checked = emailSettings.AddCc;
			EmailCCEditor.SetEmailPickerDefaultValue( emailSettings.CcAccounts );
			EmailCCEditor.AddFromCurrentList = !String.IsNullOrEmpty( emailSettings.CcColumn );
			EmailCCEditor.ListColumn = emailSettings.CcColumn;
			EmailCCEditor.MakeBoxHidden = emailSettings.MakeCcHidden;
			EmailCCEditor.AllowBoxEdit = emailSettings.EditingCc;
			EmailCCEditor.AddFromSPList = !String.IsNullOrEmpty( emailSettings.EmailCcUsersList );
			EmailCCEditor.EmailUserListID = emailSettings.EmailCcUsersList;
			EmailCCEditor.EmailUserListView = emailSettings.EmailCcUsersListView;
			EmailCCEditor.EmailUserColumn = emailSettings.EmailCcUsersListColumn;

			CheckEmailBcc.Checked = emailSettings.AddBcc;
			EmailBccEditor.SetEmailPickerDefaultValue( emailSettings.BccAccounts );
			EmailBccEditor.AddFromCurrentList = !String.IsNullOrEmpty( emailSettings.BccColumn );
			EmailBccEditor.ListColumn = emailSettings.BccColumn;
			EmailBccEditor.MakeBoxHidden = emailSettings.MakeBccHidden;
			EmailBccEditor.AllowBoxEdit = emailSettings.EditingBcc;
			EmailBccEditor.AddFromSPList = !String.IsNullOrEmpty( emailSettings.EmailBccUsersList );
			EmailBccEditor.EmailUserListID = emailSettings.EmailBccUsersList;
			EmailBccEditor.EmailUserListView = emailSettings.EmailBccUsersListView;
			EmailBccEditor.EmailUserColumn = emailSettings.EmailBccUsersListColumn;

			// An empty stored From address selects the current-user option; any other value
			// selects the custom option and fills the text box. Reply-To below follows the same
			// rule.
			listEmailFrom.SelectedIndex = String.IsNullOrEmpty( emailSettings.EmailFrom ) ? 0 : 1;
			TxtEmailFrom.Text = emailSettings.EmailFrom;

			listReplyTo.SelectedIndex = String.IsNullOrEmpty( emailSettings.ReplyTo ) ? 0 : 1;
			TxtReplyTo.Text = emailSettings.ReplyTo;
			
			DispFormEnabledTrue.Checked = emailSettings.ShowOnItemDisplayForm;
			DispFormEnabledFalse.Checked = !emailSettings.ShowOnItemDisplayForm;

			EditItemEnabledTrue.Checked = emailSettings.ShowOnItemEditMenu;
			EditItemEnabledFalse.Checked = !emailSettings.ShowOnItemEditMenu;

			RadioListViewRibbonYes.Checked = emailSettings.ShowOnListViewRibbon;
			RadioListViewRibbonNo.Checked = !emailSettings.ShowOnListViewRibbon;

			CheckMultipleSelection.Checked = emailSettings.AllowMultipleSelection;

			// The store editor is filled from the settings before its enabling checkbox is set.
			emailSettings.CopyTo( EmailStoreControl );
			CheckEnablEmailStore.Checked = emailSettings.EnabledEmailStore;
		}

		#endregion

		#region Save Stuff

		/// <summary>
		/// Builds a new settings object for the list from the current control values alone; the
		/// caller saves it.
		/// </summary>
		private ListEmailSettings BuildEmailSettings()
		{
			ListEmailSettings emailSettings = new ListEmailSettings( List );

			emailSettings.Enabled = EnabledTrue.Checked;
			// Sender accounts are read from the picker only when custom users is selected;
			// otherwise the list is cleared, so InitializeFromEmailSettings reads an empty list
			// back as "all users".
			BuildAccountsFromPeoplePicker( EmailPickerPermissions, emailSettings.SenderAccounts, /* IsLimitedAccess = */ listEmailSender.SelectedIndex == 1 );
			emailSettings.SubjectTemplate = emailSettings.ProcessChangeFieldsToInternal( TxtSubject.Text, List.Fields );
			emailSettings.EditingSubject = CheckEmailSubjectAllowEditing.Checked;
			emailSettings.AttachCurentItem = CheckAttachCurrentItem.Checked;
			emailSettings.AttachFilesFromSharePoint = CheckAttachFilesFromSharePoint.Checked;
			emailSettings.AttachFilesFromComputer = CheckAttachFilesFromComputer.Checked;
			emailSettings.BodyTemplate = emailSettings.ProcessChangeFieldsToInternal( TxtBody.HTML, List.Fields );
			emailSettings.EditingBody = CheckEmailBodyAllowEditing.Checked;

			// To recipients are always taken from the picker, while Cc and Bcc are taken only when
			// their boxes are ticked.
			EmailToEditor.BuildEmailPickerValues( emailSettings.SendToAccounts, true );
			SetEmailToColumns( emailSettings );
			emailSettings.SendToAddressColumn = ListSentToAddresss.SelectedValue;
			
			emailSettings.EditingSendTo = EmailToEditor.AllowBoxEdit;
			// The external recipient list ID, view and column are assigned only when that option
			// is on; otherwise they keep whatever the new settings object holds.
			if( EmailToEditor.AddFromSPList )
			{
				emailSettings.SendToUsersList = EmailToEditor.EmailUserListID;
				emailSettings.SendToUsersListView = EmailToEditor.EmailUserListView;
				emailSettings.SendToUsersListColumn = EmailToEditor.EmailUserColumn;
			}

			emailSettings.AddCc = CheckEmailCc.Checked;
			EmailCCEditor.BuildEmailPickerValues( emailSettings.CcAccounts, emailSettings.AddCc );
			if (EmailCCEditor.AddFromCurrentList)
			{
				emailSettings.CcColumn = EmailCCEditor.ListColumn;
			}
			// With Cc unticked, Cc is never stored as hidden; editing is stored as allowed
			// whenever Cc is unticked or hidden, and otherwise follows the editor.
			emailSettings.MakeCcHidden = CheckEmailCc.Checked ? EmailCCEditor.MakeBoxHidden : false;
			emailSettings.EditingCc = CheckEmailCc.Checked && !EmailCCEditor.MakeBoxHidden ? EmailCCEditor.AllowBoxEdit : true;
			if( EmailCCEditor.AddFromSPList )
			{
				emailSettings.EmailCcUsersList = EmailCCEditor.EmailUserListID;
				emailSettings.EmailCcUsersListView = EmailCCEditor.EmailUserListView;
				emailSettings.EmailCcUsersListColumn = EmailCCEditor.EmailUserColumn;
			}

			emailSettings.AddBcc = CheckEmailBcc.Checked;
			EmailBccEditor.BuildEmailPickerValues( emailSettings.BccAccounts, emailSettings.AddBcc );
			if (EmailBccEditor.AddFromCurrentList)
			{
				emailSettings.BccColumn = EmailBccEditor.ListColumn;
			}
			// With Bcc unticked, Bcc is never stored as hidden; editing is stored as not allowed
			// whenever Bcc is unticked or hidden, and otherwise follows the editor.
			emailSettings.MakeBccHidden = CheckEmailBcc.Checked ? EmailBccEditor.MakeBoxHidden : false;
			emailSettings.EditingBcc = CheckEmailBcc.Checked && !EmailBccEditor.MakeBoxHidden ? EmailBccEditor.AllowBoxEdit : false;
			if( EmailBccEditor.AddFromSPList )
			{
				emailSettings.EmailBccUsersList = EmailBccEditor.EmailUserListID;
				emailSettings.EmailBccUsersListView = EmailBccEditor.EmailUserListView;
				emailSettings.EmailBccUsersListColumn = EmailBccEditor.EmailUserColumn;
			}

			// The current-user and From-address options store an empty string, which is what makes
			// the load step select index 0 again.
			emailSettings.EmailFrom = listEmailFrom.SelectedIndex == 1 ? TxtEmailFrom.Text : "";
			emailSettings.ReplyTo = listReplyTo.SelectedIndex == 1 ? TxtReplyTo.Text : "";

			emailSettings.ShowOnItemDisplayForm = DispFormEnabledTrue.Checked;
			emailSettings.ShowOnItemEditMenu = EditItemEnabledTrue.Checked;
			emailSettings.ShowOnListViewRibbon = RadioListViewRibbonYes.Checked;
			emailSettings.AllowMultipleSelection = CheckMultipleSelection.Checked;

			// With storage ticked, the store editor's values are copied in; otherwise the store
			// values are reset. The enabled flag is set last in both cases.
			if (CheckEnablEmailStore.Checked)
			{
				emailSettings.CopyFrom(EmailStoreControl);
			}
			else
			{
				emailSettings.ResetEmailStoreValues();
			}
			emailSettings.EnabledEmailStore = CheckEnablEmailStore.Checked;

			return emailSettings;
		}
		// Aux: retrieve all the values from PeoplePicker into List<string>
		private void BuildAccountsFromPeoplePicker( EmailPicker picker, List<string> accountsProp, bool predicateVal )
		{
			if( predicateVal )
			{
				ControlUtility.BuildAccountsFromPeoplePicker( picker, accountsProp );
			}
			else
			{
				accountsProp.Clear();
			}
		}
		#endregion Save Stuff

		/// <summary>
		/// Builds the onclick call for the page's client show/hide function. Example: hideOnChecked
		/// false with one ID divCc gives Email_CheckChanged( this, ['divCc'], false );. Several IDs
		/// are quoted and joined with ',' into one array literal.
		/// </summary>
		private string GetScriptToHideOnCheckChanged( bool hideOnChecked, params string[] idToHide )
		{
			string functionName = "Email_CheckChanged";
			string idsString = "'" + Utility.JoinStrings( "','", idToHide ) + "'";
			string hideString = hideOnChecked ? "true" : "false";

			// function Email_CheckChanged should be added externally in HTML source. As all embedded macro handlers.
			string script = string.Format( "{0}( this, [{1}], {2} );", functionName, idsString, hideString );
			return script;
		}
	}
}
