/*
 * Edits how email recipients are chosen: addresses typed into an EmailPicker, a column of the
 * current list, or a column of another list in the current web, optionally narrowed by one of that
 * list's views. CreateChildControls fills the list dropdown from SPContext.Current.Web, and each
 * list change cascades through OnListChanged to rebuild the view and column dropdowns. Setting
 * List rebinds the current-list column dropdown. Validate runs the picker and three custom
 * validators, and each validator checks its section only when that section's checkbox is checked
 * and enabled. OnPreRender adds client onclick scripts that show or hide sections, and sets
 * matching server-side display styles for the first render.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebPartPages.Communication;
using Microsoft.SharePoint.Utilities;

using CysaRix.SharePoint.Common;
using CysaRix.WebParts.Resources.RunTime;

namespace CysaRix.WebParts
{
	public class EmailRecipientsEditor : UserControl
	{
		/// <summary>
		/// List which has to be selectable in parameters of list+ (for example, form, display, view)
		/// </summary>
		private SPList _list = null;

		#region Controls

		protected Literal TextEmailBoxSpecified;
		protected EmailPicker EmailPickerBox;

		protected Panel panelCurrentListColumn;
		protected CheckBox checkAddFromCurrentList;
		protected HtmlGenericControl contCurrentListColumnContainer;
		protected DropDownList ddlCurrentlListColumn;
		protected InputFormCustomValidator InputFormCustomValidator3;

		protected CheckBox checkAddFromList;
		protected HtmlGenericControl contSPListContainer;

		protected Literal LiteralEmailRecipients_List;
		protected DropDownList ddlList;
		protected InputFormCustomValidator InputFormCustomValidator1;

		protected Literal LiteralEmailRecipients_ListView;
		protected DropDownList ddlListView;

		protected Literal LiteralEmailRecipients_Column;
		protected DropDownList ddlListColumn;
		protected InputFormCustomValidator InputFormCustomValidator2;

		protected CheckBox CheckEmailBoxMakeHidden;
		protected Literal literalMakeBoxHiddenAfter;
		protected CheckBox CheckEmailBoxAllowEditing;

		#endregion

		/// <summary>
		/// Kept in ViewState with a default of "" so it survives postbacks; OnLoad formats it into
		/// the text and tooltip of both email-box checkboxes.
		/// </summary>
		public string EmailBoxName
		{
			get { return ControlUtility.GetViewStateValue(ViewState, "EmailBoxName", ""); }
			set { ControlUtility.SetViewStateValue(ViewState, "EmailBoxName", value, ""); }
		}

		/// <summary>
		/// Defaults to true and decides which resource text OnLoad puts in TextEmailBoxSpecified.
		/// </summary>
		public bool Standalone
		{
			get { return ControlUtility.GetViewStateValue(ViewState, "Standalone", true); }
			set { ControlUtility.SetViewStateValue(ViewState, "Standalone", value, true); }
		}


		#region Common

		public bool MakeBoxHiddenVisible
		{
			// Shows or hides the checkbox together with its trailing literal; OnPreRender adds the
			// disabling script only while this is true.
			set
			{
				CheckEmailBoxMakeHidden.Visible = value;
				literalMakeBoxHiddenAfter.Visible = value;
			}
			get { return CheckEmailBoxMakeHidden.Visible; }
		}

		public bool MakeBoxHidden
		{
			set { CheckEmailBoxMakeHidden.Checked = value; }
			get { return CheckEmailBoxMakeHidden.Checked; }
		}

		public bool AllowBoxEdit
		{
			set { CheckEmailBoxAllowEditing.Checked = value; }
			get { return CheckEmailBoxAllowEditing.Checked; }
		}

		public bool AddFromSPList
		{
			set { checkAddFromList.Checked = value; }
			get { return checkAddFromList.Checked;}
		}

		public string EmailUserListID
		{
			// After selecting the list, OnListChanged rebuilds the view dropdown from scratch, so
			// set this before EmailUserListView or the view selection is lost.
			set
			{
				EnsureChildControls();
				ControlUtility.SetDropDownSelectedValue(ddlList, value);
				OnListChanged(SPContext.Current.Web);
			}
			get
			{
				EnsureChildControls();
				return ddlList.SelectedValue;
			}
		}

		public string EmailUserListView
		{
			set
			{
				EnsureChildControls();
				ControlUtility.SetDropDownSelectedValue(ddlListView, value);
			}
			get
			{
				EnsureChildControls();
				return ddlListView.SelectedValue;
			}
		}

		public string EmailUserColumn
		{
			set
			{
				// EnsureBindColumns binds the current-list column dropdown, and only when it is
				// still empty; it does not touch ddlListColumn.
				EnsureChildControls();
				EnsureBindColumns(false);
				ControlUtility.SetDropDownSelectedValue(ddlListColumn, value);
			}
			get
			{
				EnsureChildControls();
				return ddlListColumn.SelectedValue;
			}
		}

		#endregion

		public SPList List
		{
			// Forces a rebind of the current-list columns even if they are already bound; a null
			// list gives a null field collection, and OnLoad then hides the whole current-list
			// panel.
			set
			{
				_list = value;
				EnsureBindColumns(true);
			}
			get { return _list; }
		}

		public string ListColumn
		{
			set
			{
				EnsureChildControls();
				ControlUtility.SetDropDownSelectedValue(ddlCurrentlListColumn, value);
			}
			get
			{
				EnsureChildControls();
				return ddlCurrentlListColumn.SelectedValue;
			}
		}

		public bool AddFromCurrentList
		{
			set
			{
				EnsureChildControls();
				checkAddFromCurrentList.Checked = value;
			}
			get
			{
				EnsureChildControls();
				return checkAddFromCurrentList.Checked;
			}
		}

		internal EmailPicker EmailPickerControl
		{
			get { return EmailPickerBox; }
		}

		internal CheckBox CheckSelectFromList
		{
			get { return checkAddFromList; }
		}

		/// <summary>
		/// validates
		/// </summary>
		/// <returns></returns>
		public bool Validate()
		{
			EmailPickerControl.Validate();
			InputFormCustomValidator1.Validate();
			InputFormCustomValidator2.Validate();
			InputFormCustomValidator3.Validate();
			return EmailPickerControl.IsValid && InputFormCustomValidator1.IsValid && InputFormCustomValidator2.IsValid
				&& InputFormCustomValidator3.IsValid;
		}

		/// <summary>
		/// Sets up parameter control
		/// </summary>
		/// <param name="values"></param>
		public void SetEmailPickerDefaultValue(List<string> values)
		{
			// ControlUtility turns the plain strings into people-picker entries, which replace the
			// picker's current entities.
			ArrayList aLst = ControlUtility.BuildPeoplePickerEntries(values);
			EmailPickerControl.UpdateEntities(aLst);
		}

		/// <summary>
		/// Updates parameter from controls
		/// </summary>
		/// <param name="accountsProp"></param>
		public void BuildEmailPickerValues(List<string> accountsProp, bool predicateVal)
		{
			// When predicateVal is false the caller's list is emptied in place, so stored accounts
			// are dropped instead of kept.
			if (predicateVal)
				ControlUtility.BuildAccountsFromPeoplePicker(EmailPickerControl, accountsProp);
			else
				accountsProp.Clear();
		}

		#region Event handlers

		protected void List_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Rebuilds the view and column dropdowns for the newly selected list.
			SPWeb web = SPContext.Current.Web;
			OnListChanged(web);
		}

		protected void ValidateEmailRecipientsList(object source, ServerValidateEventArgs args)
		{
			// args.IsValid is written only on failure and otherwise stays at its default; a
			// missing list is reported only while "add from list" is both checked and enabled.
			TryCatch.Run(() =>
			             	{
								InputFormCustomValidator customValidator = (InputFormCustomValidator) source;

								bool bValid = true;
								string sErrorMessage = "";

								if (checkAddFromList.Checked && checkAddFromList.Enabled
									&& string.IsNullOrEmpty(ddlList.SelectedValue))
								{
									sErrorMessage = CysaRix_Email.Error_ListIsEmpty;
									bValid = false;
								}

								if (!bValid)
								{
									customValidator.ErrorMessage = sErrorMessage;
									args.IsValid = bValid;
								}
			             	}
				);
		}

		protected void ValidateEmailRecipientsListColumn(object source, ServerValidateEventArgs args)
		{
			// Same pattern as the list check, but it requires a column to be chosen in
			// ddlListColumn.
			TryCatch.Run(() =>
			             	{
								InputFormCustomValidator customValidator = (InputFormCustomValidator) source;

								bool bValid = true;
								string sErrorMessage = "";

								if (checkAddFromList.Checked && checkAddFromList.Enabled
									&& string.IsNullOrEmpty(ddlListColumn.SelectedValue))
								{
									sErrorMessage = CysaRix_Email.Error_ListColumnIsEmpty;
									bValid = false;
								}

								if (!bValid)
								{
									customValidator.ErrorMessage = sErrorMessage;
									args.IsValid = bValid;
								}
			             	}
				);
		}

		protected void ValidateCurrentListColumn(object source, ServerValidateEventArgs args)
		{
			// Also requires the panel to be visible; OnLoad hides it when no List is set, which
			// turns this check off.
			TryCatch.Run(() =>
			             	{
								InputFormCustomValidator customValidator = (InputFormCustomValidator) source;

								bool bValid = true;
								string sErrorMessage = "";

								if (panelCurrentListColumn.Visible && checkAddFromCurrentList.Enabled
									&& checkAddFromCurrentList.Checked
									&& string.IsNullOrEmpty(ddlCurrentlListColumn.SelectedValue))
								{
									sErrorMessage = CysaRix_Email.Error_ListColumnIsEmpty;
									bValid = false;
								}

								if (!bValid)
								{
									customValidator.ErrorMessage = sErrorMessage;
									args.IsValid = bValid;
								}
			             	}
				);
		}

		#endregion

		#region ASP.NET events

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			// Building child controls here fills ddlList before load, so property setters and
			// posted selections find existing items.
			EnsureChildControls();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Standalone use shows the recipients text; otherwise it shows the email box
			// default-value text.
			TextEmailBoxSpecified.Text = Standalone
			                             	? CysaRix_Email.Text_EmailTo_Users
			                             	: CysaRix_Email.Text_EmailBoxDefaultValue;
			CheckEmailBoxAllowEditing.Text = CheckEmailBoxAllowEditing.ToolTip =
			                                 string.Format(CysaRix_Email.Text_AllowEmailFieldEdit, EmailBoxName);
			CheckEmailBoxMakeHidden.Text = CheckEmailBoxMakeHidden.ToolTip =
			                               string.Format(CysaRix_Email.Text_MakeEmailFieldHidden, EmailBoxName);

			checkAddFromCurrentList.Text = CysaRix_Email.Text_EmailRecipientsFromColumn;
			checkAddFromList.Text = CysaRix_Email.Text_EmailRecipientsFromSPList;
			LiteralEmailRecipients_List.Text = CysaRix_Email.Text_EmailRecipientsFromSPList_List;
			LiteralEmailRecipients_ListView.Text = CysaRix_Email.Text_EmailRecipientsFromSPList_ListView;
			LiteralEmailRecipients_Column.Text = CysaRix_Email.Text_EmailRecipientsFromSPList_Column;

			// With no list to read columns from, the current-list option cannot apply, so its
			// panel is hidden.
			if (List == null)
			{
				panelCurrentListColumn.Visible = false;
			}

			// Binds current-list columns only if nothing has bound them yet, for example when the
			// List setter was never called.
			EnsureBindColumns(false);
		}

		#endregion

		#region controls

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			if (MakeBoxHiddenVisible)
			{
				// The client script disables the allow-editing checkbox and its parent when
				// "hidden" is ticked; Enabled mirrors that state on the server so the first render
				// matches.
				CheckEmailBoxMakeHidden.Attributes["onclick"] =
					string.Format("var checkel = document.getElementById('{0}'); checkel.disabled = checkel.parentNode.disabled = this.checked;", CheckEmailBoxAllowEditing.ClientID);
				CheckEmailBoxAllowEditing.Enabled = !CheckEmailBoxMakeHidden.Checked;
			}

			// The onclick toggles the section in the browser at once; the server style below
			// restores the right state after a postback, and also hides it when the checkbox is
			// disabled.
			checkAddFromList.Attributes["onclick"] =
				string.Format("document.getElementById('{0}').style.display = this.checked ? '' : 'none';",
				              contSPListContainer.ClientID);
			contSPListContainer.Style[HtmlTextWriterStyle.Display] = (checkAddFromList.Checked && checkAddFromList.Enabled)
			                                                         	? ""
			                                                         	: "none";
			// Same show/hide pairing for the current-list column section.
			checkAddFromCurrentList.Attributes["onclick"] =
				string.Format("document.getElementById('{0}').style.display = this.checked ? '' : 'none';",
				              contCurrentListColumnContainer.ClientID);
			contCurrentListColumnContainer.Style[HtmlTextWriterStyle.Display] =
				(checkAddFromCurrentList.Checked && checkAddFromCurrentList.Enabled)
				? ""
				: "none";


			//if list is not set in the property tool part will populate its list of lists from current site
			if (ddlList.Items.Count == 0)
			{
				// This rebuild also runs OnListChanged, which resets the view dropdown.
				BuildLists();
			}
		}

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			BuildLists();
		}

		#endregion

		#region Methods

		private void EnsureBindColumns(bool force)
		{
			// Passing force rebinds a filled dropdown, for example after List changes; otherwise
			// an existing binding is left alone.
			if (ddlCurrentlListColumn.Items.Count == 0 || force)
			{
				BindListColumns();
			}
		}

		private void BindListColumns()
		{
			// The current ListColumn value is passed as the value to select while the dropdown is
			// rebound.
			SPFieldCollection fieldCollection = (List != null) ? List.Fields : null;

			ControlUtility.AddFieldsToDropDown(
				ddlCurrentlListColumn,
				fieldCollection,
				ListColumn,
				true,
				(field) =>
					{
						bool res = false;
						if (null != field &&
							false == field.Hidden)
						{
							// Visible Text and Note fields are accepted unless their internal name
							// is in COLUMNS_Exclude; every visible User field is accepted without
							// that check. A hidden User field and an excluded Text field are both
							// left out.
							switch (field.Type)
							{
								case SPFieldType.Text:
								case SPFieldType.Note:
									res = -1 == Array.IndexOf(ListEmailSettingsPage.COLUMNS_Exclude, field.InternalName);
									break;
								case SPFieldType.User:
									res = true;
									break;
							}
						}
						return res;
					}
				);
		}

		private void OnListChanged(SPWeb web)
		{
			// An empty selection leaves listSel null, so the view dropdown keeps only its empty
			// option. A non-empty value must be a GUID, or the Guid constructor throws.
			SPList listSel = null;

			if (false == string.IsNullOrEmpty(ddlList.SelectedValue))
			{
				listSel = Utility.GetListById(web.Lists, new Guid(ddlList.SelectedValue));
			}

			BuildUserListView(listSel);
			BuildUserColumn(listSel);
		}

		private void BuildLists()
		{
			SPWeb web = SPContext.Current.Web;
			BuildLists(web);
		}

		/// <summary>
		/// Builds the list of lists
		/// </summary>
		/// <param name="web"></param>
		private void BuildLists(SPWeb web)
		{
			// The first option has an empty value, which the list validator treats as "no list
			// chosen".
			ddlList.Items.Clear();
			ddlList.Items.Add(new ListItem(CysaRix_Email.Text_EmptyOption, ""));

			SPListCollection listCollection = web.Lists;

			List<ListItem> items = new List<ListItem>();
			foreach (SPList list in listCollection)
			{
				// Hidden lists are skipped, so only lists users can see are offered.
				if (!list.Hidden)
				{
					items.Add(new ListItem(list.Title, list.ID.ToString()));
				}
			}
			ControlUtility.AddItemToDropDown(ddlList, items, "", true);


			// Cascades so the view and column dropdowns always match whatever list ends up
			// selected.
			OnListChanged(web);
		}

		private void BuildUserListView(SPList list)
		{
			SPViewCollection viewCollection = (null == list) ? null : list.Views;

			ddlListView.Items.Clear();
			// Cleared and restarted with the empty option, so an earlier view selection does not
			// survive a list change.
			ddlListView.Items.Add(new ListItem(CysaRix_Email.Text_EmptyOption, ""));

			List<ListItem> items = new List<ListItem>();
			if (null != viewCollection)
			{
				foreach (SPView view in viewCollection)
				{
					if (!view.Hidden)
					{
						// Only visible views are added, each keyed by its ID as a string.
						items.Add(new ListItem(view.Title, view.ID.ToString()));
					}
				}
			}
			ControlUtility.AddItemToDropDown(ddlListView, items, "", true);
		}

		private void BuildUserColumn(SPList list)
		{
			// Unlike BindListColumns, COLUMNS_Exclude applies to User fields here as well, and no
			// earlier selection is passed in (the selected value is "").
			SPFieldCollection fieldCollection = (null == list) ? null : list.Fields;

			ControlUtility.AddFieldsToDropDown(
				ddlListColumn,
				fieldCollection,
				"",
				true,
				(field) =>
					{
						bool res = (null != field)
						           && (false == field.Hidden)
						           &&
						           ((field.Type == SPFieldType.Text) || (field.Type == SPFieldType.Note) ||
						            (field.Type == SPFieldType.User))
						           && (-1 == Array.IndexOf(ListEmailSettingsPage.COLUMNS_Exclude, field.InternalName));
						return res;
					}
				);
		}

		#endregion
	}
}
