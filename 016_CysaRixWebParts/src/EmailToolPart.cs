/*
 * Builds the editing panel for an email web part and copies settings both ways between its
 * controls and the parent EmailWebPart. CreateChildControls calls one Build method per section.
 * Each Build method reads the web part's current values into new controls and keeps them in
 * fields. Validate checks the recipient editors, and ApplyChanges writes every field back to the
 * web part and rebuilds it. OnPreRender and BoxContent_PreRender set each optional input's first
 * display from its radio or checkbox state and attach inline onclick script, so toggling shows or
 * hides it in the browser without a postback. Checkboxes for features outside the product's
 * edition are disabled before rendering.
 */
using System;
using System.Collections.Generic;

using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using CysaRix.SharePoint.Common;
using CysaRix.SharePoint.Common.Common;
using CysaRix.License;


namespace CysaRix.WebParts
{
  /// <summary>
  /// Used ro edit email input tool part.
  /// </summary>
  internal class EmailToolPart : CommonToolPart
  {

    #region Controls

    //-------------------------------------------------------

    // permissions
    private CheckBoxList _listAllowSendTo;
    /// <summary>
    /// Index 0 selects the preview (image) view and index 1 the new email form; ApplyChanges maps
    /// them to Preview and NewEmail.
    /// </summary>
    private RadioButtonList _radioDefaultView;
    private TextBox _textImageCaption;
    private TextBox _textMessageEmailSent;
    private TextBox _textMessageEmailError;
    private TextBox _textEmailSubject;
    /// <summary>
    /// Both attachment checkboxes are disabled in OnPreRender when the product info is not covered
    /// by the professional edition.
    /// </summary>
    private CheckBox _checkAttachFromSharePoint;
    private CheckBox _checkAttachFromComputer;
    private TextBox _textEmailFrom;
    /// <summary>
    /// Index 0 means the current user sends, stored as an empty EmailFrom; index 1 stores the
    /// trimmed text of _textEmailFrom.
    /// </summary>
    private RadioButtonList _radioEmailFrom;
    /// <summary>
    /// Index 0 reuses the From address, stored as an empty EmailReplyTo; index 1 stores the trimmed
    /// text of _textEmailReplyTo.
    /// </summary>
    private RadioButtonList _radioEmailReplyTo;
    private TextBox _textEmailReplyTo;
    /// <summary>
    /// The To, Cc and Bcc editors are each loaded from the same EmailRecipientsEditor user control
    /// template and differ only in ID and settings.
    /// </summary>
    private EmailRecipientsEditor _editorEmailTo;
    private EmailRecipientsEditor _editorEmailCc;
    private EmailRecipientsEditor _editorEmailBcc;
    /// <summary>
    /// When one of these is unchecked, Validate skips the matching Cc or Bcc editor, and
    /// ApplyChanges stores null recipients and a false hidden flag for that box.
    /// </summary>
    private CheckBox _checkShowCc;
    private CheckBox _checkShowBcc;
    private HtmlEditor _htmlEditor;
    private EmailPicker _pickerEmailSender;
    /// <summary>
    /// Index 0 lets all users send, stored as an empty EmailPermissionString; index 1 limits
    /// sending to the accounts held in _pickerEmailSender.
    /// </summary>
    private RadioButtonList _radioEmailSender;
    /// <summary>
    /// The store editor is displayed only while this box is both checked and enabled; OnPreRender
    /// disables it when the enterprise edition check fails.
    /// </summary>
    protected CheckBox _checkEnablEmailStore;
    protected EmailStoreEditor _emailStoreControl;
    #endregion

    /// <summary>
    /// Gets the email web part.
    /// </summary>
    /// <value>The email web part.</value>
    public EmailWebPart EmailWebPart
    {
      // This is a direct cast, so hosting this tool part under any other web part type throws
      // InvalidCastException on first use; every read or write of settings goes through this
      // property.
      get { return (EmailWebPart)ParentWebPart; }
    }

    /// <summary>
    /// Prerenders box content. We need this method to hide not active boxes. This
    /// might be slow on old PCs, but does not require javascript
    /// </summary>
    /// <param name="sender">The parent of this sender is always div that should hide</param>
    /// <param name="e"></param>
    private void BoxContent_PreRender(object sender, EventArgs e)
    {
      TryCatch.Run(delegate
      {
        // The sender is the editor container div made in BuildAdditionalEmailTargetPart. Its
        // parent is the section body, whose first control is the Show checkbox added just before
        // the div.
        HtmlGenericControl content = (HtmlGenericControl)sender;
        Control parentControl = content.Parent;
        CheckBox checkControl = parentControl.Controls[0] as CheckBox;
        // If the first child is not a CheckBox, the div keeps its default display and gets no
        // script.
        if (checkControl != null)
        {
          // Server-side state sets the first display, and the onclick script keeps it in step in
          // the browser. For example, an unchecked Show Cc box renders the Cc editor with
          // display:none until the user ticks it.
          content.Style[HtmlTextWriterStyle.Display] = checkControl.Checked ? "" : "none";
          checkControl.Attributes["onclick"] = String.Format("document.getElementById('{0}').style.display = this.checked ? '' : 'none';", content.ClientID);
        }
      });
    }


    /// <summary>
    /// Gets the web part's caption.
    /// </summary>
    protected override string Caption
    {
      get { return CysaRix.WebParts.Resources.RunTime.CysaRix_Email.Text_EmailWebPartSetings; }
    }

    /// <summary>
    /// Gets the main error text.
    /// </summary>
    /// <value>The main error text.</value>
    protected override string MainErrorText
    {
      get { return Resources.RunTime.CysaRix_Email.Error_EmailEditorMainError; }
    }

    /// <summary>
    /// Creates the child controls.
    /// </summary>
    protected override void CreateChildControls()
    {
      // Base controls are created first, so each section is appended after them. Every field used
      // by Validate, ApplyChanges and OnPreRender is created in one of these Build calls, so they
      // must run before those members. A separator precedes each section and one more closes the
      // list.
      base.CreateChildControls();
      TryCatch.Run(delegate
      {
        Controls.Add(new EditSeparator());
        BuildSelectionSetPart();

        Controls.Add(new EditSeparator());
        BuildEmailToPart();

        Controls.Add(new EditSeparator());
        BuildEmailCcPart();

        Controls.Add(new EditSeparator());
        BuildEmailBccPart();

        Controls.Add(new EditSeparator());
        BuildEmailSubjectPart();

        Controls.Add(new EditSeparator());
        BuildEmailAttachmentsPart();

        Controls.Add(new EditSeparator());
        BuildEmailBodyPart();

        Controls.Add(new EditSeparator());
        BuildEmailFromPart();

        Controls.Add(new EditSeparator());
        BuildEmailReplyToPart();

        Controls.Add(new EditSeparator());
        BuildDefaultViewPart();

        Controls.Add(new EditSeparator());
        BuildEmailStorePart();

        Controls.Add(new EditSeparator());
        BuildMessagesPart();

        Controls.Add(new EditSeparator());
      });
    }

    /// <summary>
    /// Cancels the client changes.
    /// </summary>
    public override void CancelChanges()
    {
      base.CancelChanges();
    }

    /// <summary>
    /// Validates the specified throw error.
    /// </summary>
    /// <param name="throwError">if set to <c>true</c> [throw error].</param>
    protected override void Validate(bool throwError)
    {
      TryCatch.Run(delegate
      {
        // To is always validated. Cc and Bcc are validated only when their Show checkbox is
        // ticked, so a box that is not shown never blocks saving.
        bool validEmailTo = _editorEmailTo.Validate();
        bool validEmailCc = !_checkShowCc.Checked || _editorEmailCc.Validate();
        bool validEmailBcc = !_checkShowBcc.Checked || _editorEmailBcc.Validate();
        
        // The sender picker is validated only for the custom-users option, and its result is read
        // back through IsValid in the condition below.
        if (_radioEmailSender.SelectedIndex == 1)
        {
          _pickerEmailSender.Validate();
        }

        if (!validEmailTo || !validEmailCc || !validEmailBcc || (_radioEmailSender.SelectedIndex == 1 && !_pickerEmailSender.IsValid))
        {
          // IsValid is only lowered here, never raised, and base.Validate then runs with that
          // value.
          IsValid = false;
        }
      });

      base.Validate(throwError);
    }

    /// <summary>
    /// Applies the web part changes.
    /// </summary>
    public override void ApplyChanges()
    {
      TryCatch.Run(delegate
      {
        BeforeApplyChanges();

        // permission list
        string[] perms = new string[4];
        // Slots follow the item order built in BuildSelectionSetPart: User, SPGroup, DL,
        // EmailAddress. An unselected slot stays null when the array is joined with commas. For
        // example, ticking only Users and external addresses sets slots 0 and 3 and leaves 1 and 2
        // null.
        if (_listAllowSendTo.Items[0].Selected)
        {
          perms[0] = EmailSelectionType.User.ToString();
        }
        if (_listAllowSendTo.Items[1].Selected)
        {
          perms[1] = EmailSelectionType.SPGroup.ToString();
        }
        if (_listAllowSendTo.Items[2].Selected)
        {
          perms[2] = EmailSelectionType.DL.ToString();
        }
        if (_listAllowSendTo.Items[3].Selected)
        {
          perms[3] = EmailSelectionType.EmailAddress.ToString();
        }
        EmailWebPart.PickerSelectionSet = Utility.JoinStrings(",", perms);

        // An empty string marks the all-users option, and BuildSelectionSetPart maps an empty
        // EmailPermissionString back to index 0; the round trip relies on that pairing.
        EmailWebPart.EmailPermissionString = _radioEmailSender.SelectedIndex == 0 ? "" : EmailWebPart.ConvertToString(_pickerEmailSender.Keys);
        EmailWebPart.DefaultView = _radioDefaultView.SelectedIndex == 0 ? EmailDisplayMode.Preview : EmailDisplayMode.NewEmail;
        EmailWebPart.EmailImageCaption = _textImageCaption.Text;       
        EmailWebPart.MessageOnEmailSent = _textMessageEmailSent.Text;
        EmailWebPart.MessageOnEmailError = _textMessageEmailError.Text;
        EmailWebPart.EmailSubject = _textEmailSubject.Text;
        // From and Reply-to follow the same rule: an empty value reselects index 0 when the panel
        // is rebuilt. Custom text is trimmed, so input of only spaces is stored empty and comes
        // back as the default option.
        EmailWebPart.EmailFrom = _radioEmailFrom.SelectedIndex == 0 ? "" : _textEmailFrom.Text.Trim();
        EmailWebPart.EmailReplyTo = _radioEmailReplyTo.SelectedIndex == 0 ? "" : _textEmailReplyTo.Text.Trim();
        EmailWebPart.AllowAttachFromSharePoint = _checkAttachFromSharePoint.Checked;
        EmailWebPart.AllowAttachFromComputer = _checkAttachFromComputer.Checked;
        EmailWebPart.ShowCcBox = _checkShowCc.Checked;
        EmailWebPart.ShowBccBox = _checkShowBcc.Checked;

        // A box that is not shown is never stored as hidden, whatever its editor says.
        EmailWebPart.MakeCcBoxHidden = _checkShowCc.Checked ? _editorEmailCc.MakeBoxHidden : false;
        EmailWebPart.MakeBccBoxHidden = _checkShowBcc.Checked ? _editorEmailBcc.MakeBoxHidden : false;

        EmailWebPart.AllowToEditing = _editorEmailTo.AllowBoxEdit;
        // For a Cc or Bcc box that is not shown or is hidden, the editor's AllowBoxEdit is not
        // read and a fixed value is stored instead: true for Cc, false for Bcc.
        EmailWebPart.AllowCcEditing = _checkShowCc.Checked && !_editorEmailCc.MakeBoxHidden ? _editorEmailCc.AllowBoxEdit : true;
        EmailWebPart.AllowBccEditing = _checkShowBcc.Checked && !_editorEmailBcc.MakeBoxHidden ? _editorEmailBcc.AllowBoxEdit : false;

        EmailWebPart.EmailTo = _editorEmailTo.EmailPickerControl.Keys;
        // Recipients of a box that is not shown are stored as null rather than as the editor's
        // keys.
        EmailWebPart.EmailCc = _checkShowCc.Checked ? _editorEmailCc.EmailPickerControl.Keys : null;
        EmailWebPart.EmailBcc = _checkShowBcc.Checked ? _editorEmailBcc.EmailPickerControl.Keys : null;
        EmailWebPart.EmailBody = _htmlEditor.HTML;

        // The list source triple (ID, view, column) is copied only when the editor reports
        // AddFromSPList. Otherwise all three are cleared, and the Build methods read an empty list
        // ID back as AddFromSPList false.
        if (_editorEmailTo.AddFromSPList)
        {
          EmailWebPart.EmailToRecipientsListID = _editorEmailTo.EmailUserListID;
          EmailWebPart.EmailToRecipientsListView = _editorEmailTo.EmailUserListView;
          EmailWebPart.EmailToRecipientsListColumn = _editorEmailTo.EmailUserColumn;
        }
        else
        {
          EmailWebPart.EmailToRecipientsListID = "";
          EmailWebPart.EmailToRecipientsListView = "";
          EmailWebPart.EmailToRecipientsListColumn = "";
        }

        if (_editorEmailCc.AddFromSPList)
        {
          EmailWebPart.EmailCcRecipientsListID = _editorEmailCc.EmailUserListID;
          EmailWebPart.EmailCcRecipientsListView = _editorEmailCc.EmailUserListView;
          EmailWebPart.EmailCcRecipientsListColumn = _editorEmailCc.EmailUserColumn;
        }
        else
        {
          EmailWebPart.EmailCcRecipientsListID = "";
          EmailWebPart.EmailCcRecipientsListView = "";
          EmailWebPart.EmailCcRecipientsListColumn = "";
        }

        if (_editorEmailBcc.AddFromSPList)
        {
          EmailWebPart.EmailBccRecipientsListID = _editorEmailBcc.EmailUserListID;
          EmailWebPart.EmailBccRecipientsListView = _editorEmailBcc.EmailUserListView;
          EmailWebPart.EmailBccRecipientsListColumn = _editorEmailBcc.EmailUserColumn;
        }
        else
        {
          EmailWebPart.EmailBccRecipientsListID = "";
          EmailWebPart.EmailBccRecipientsListView = "";
          EmailWebPart.EmailBccRecipientsListColumn = "";
        }

        // When the store is enabled, its settings are copied from the editor into the web part.
        // When it is disabled, the web part's store values are reset, so they are not kept for
        // later.
        if (_checkEnablEmailStore.Checked)
        {
          EmailStoreImpl.Copy(_emailStoreControl, EmailWebPart);
        }
        else
        {
          EmailWebPart.ResetEmailStoreValues(); 
        }
        EmailWebPart.EnabledEmailStore = _checkEnablEmailStore.Checked;
       
        // The web part is rebuilt only after base.ApplyChanges, so its child controls reflect the
        // values just written.
        base.ApplyChanges();
        EmailWebPart.RecreateChildControls();
      });

    }

    /// <summary>
    /// Raises the <see cref="E:System.Web.UI.Control.PreRender"/> event.
    /// </summary>
    /// <param name="e">The <see cref="T:System.EventArgs"/> object that contains the event data.</param>
    protected override void OnPreRender(EventArgs e)
    {
      base.OnPreRender(e);
      TryCatch.Run(delegate
      {
        // The first display follows the server-side radio selection; index 0 of each list is the
        // default option, whose extra input is hidden.
        _textEmailFrom.Style[HtmlTextWriterStyle.Display] = _radioEmailFrom.SelectedIndex == 0 ? "none" : "";
        _textEmailReplyTo.Style[HtmlTextWriterStyle.Display] = _radioEmailReplyTo.SelectedIndex == 0 ? "none" : "";
        _pickerEmailSender.Style[HtmlTextWriterStyle.Display] = _radioEmailSender.SelectedIndex == 0 ? "none" : "";

        // {0} is the client ID of the input to toggle and {1} the condition that hides it. For
        // item 0 of _radioEmailFrom this renders "... = this.checked ? 'none' : '';", so choosing
        // the default hides the text box. For item 1, clicking gives !this.checked as false, so
        // the box is shown.
        string js = "document.getElementById('{0}').style.display = {1} ? 'none' : '';";
        _radioEmailFrom.Items[0].Attributes["onclick"] = String.Format(js, _textEmailFrom.ClientID, "this.checked");
        _radioEmailFrom.Items[1].Attributes["onclick"] = String.Format(js, _textEmailFrom.ClientID, "!this.checked");
        _radioEmailReplyTo.Items[0].Attributes["onclick"] = String.Format(js, _textEmailReplyTo.ClientID, "this.checked");
        _radioEmailReplyTo.Items[1].Attributes["onclick"] = String.Format(js, _textEmailReplyTo.ClientID, "!this.checked");
        _radioEmailSender.Items[0].Attributes["onclick"] = String.Format(js, _pickerEmailSender.ClientID, "this.checked");
        _radioEmailSender.Items[1].Attributes["onclick"] = String.Format(js, _pickerEmailSender.ClientID, "!this.checked");

        // Attachment options need the professional edition; the checkboxes stay on the page,
        // disabled, with a tooltip naming the edition limit.
        if (!LicenseUtility.CoverageProfessionalEdition(EmailWebPart.GetProductInfo()))
        {
          _checkAttachFromSharePoint.Enabled = false;
          _checkAttachFromSharePoint.ToolTip = Resources.RunTime.CysaRix_Email.Text_FeatureIsNotIncludedInEdition;

          _checkAttachFromComputer.Enabled = false;
          _checkAttachFromComputer.ToolTip = Resources.RunTime.CysaRix_Email.Text_FeatureIsNotIncludedInEdition;
        }

        // The email store and choosing recipients from a SharePoint list need the enterprise
        // edition. This check must run before the store display line below, because that line
        // reads _checkEnablEmailStore.Enabled.
        if (!LicenseUtility.CoverageEnterpriseEdition(EmailWebPart.GetProductInfo()))
        {
          _checkEnablEmailStore.Enabled = false;
          _checkEnablEmailStore.ToolTip = Resources.RunTime.CysaRix_Email.Text_FeatureIsNotIncludedInEdition;

          _editorEmailTo.CheckSelectFromList.Enabled = false;
          _editorEmailTo.CheckSelectFromList.ToolTip = Resources.RunTime.CysaRix_Email.Text_FeatureIsNotIncludedInEdition;

          _editorEmailCc.CheckSelectFromList.Enabled = false;
          _editorEmailCc.CheckSelectFromList.ToolTip = Resources.RunTime.CysaRix_Email.Text_FeatureIsNotIncludedInEdition;

          _editorEmailBcc.CheckSelectFromList.Enabled = false;
          _editorEmailBcc.CheckSelectFromList.ToolTip = Resources.RunTime.CysaRix_Email.Text_FeatureIsNotIncludedInEdition;
        }

        // Even if the web part's stored flag is enabled, the store editor stays hidden when the
        // edition check disabled its checkbox.
        _emailStoreControl.Style[HtmlTextWriterStyle.Display] = _checkEnablEmailStore.Checked && _checkEnablEmailStore.Enabled ? "" : "none";
        _checkEnablEmailStore.Attributes["onclick"] = String.Format("document.getElementById('{0}').style.display = this.checked ? '' : 'none';", _emailStoreControl.ClientID);

      });
    }

    /// <summary>
    /// Builds the selection set part.
    /// </summary>
    private void BuildSelectionSetPart()
    {
      AddSectionHead(Resources.RunTime.CysaRix_Email.Text_EmailPermissions);
      Control sectionBody = AddSectionBody();

      sectionBody.Controls.Add(new LiteralControl(CysaRix.WebParts.Resources.RunTime.CysaRix_Email.Text_AllowSendingEmailTo + "<br/>"));
      _listAllowSendTo = new CheckBoxList();
      _listAllowSendTo.ID = "listAllowSendTo";
      _listAllowSendTo.CellPadding = 0;
      _listAllowSendTo.CellSpacing = 0;
      // users
      ListItem listItemUsers = new ListItem(CysaRix.WebParts.Resources.RunTime.CysaRix_Email.Text_AllowSendingEmailTo_Users, ConvertUtility.ConvertIntegerToString((int)EmailSelectionType.User));
      // Item values carry the enum's integer, but ApplyChanges reads these items by position, not
      // by value.
      ListItem listItemGroups = new ListItem(CysaRix.WebParts.Resources.RunTime.CysaRix_Email.Text_AllowSendingEmailTo_SPGroup, ConvertUtility.ConvertIntegerToString((int)EmailSelectionType.SPGroup));
      ListItem listItemDistributions = new ListItem(CysaRix.WebParts.Resources.RunTime.CysaRix_Email.Text_AllowSendingEmailTo_DL, ConvertUtility.ConvertIntegerToString((int)EmailSelectionType.DL));
      ListItem listItemExternalEmail = new ListItem(CysaRix.WebParts.Resources.RunTime.CysaRix_Email.Text_AllowSendingEmailTo_ExternalEmail, ConvertUtility.ConvertIntegerToString((int)EmailSelectionType.EmailAddress));
      // EnsureAccountSelection returns one flag per item, in the order the items are added below.
      // These four indexes and those in ApplyChanges must stay aligned with that order.
      bool[] isSelectedList = EmailWebPart.EnsureAccountSelection(true);
      listItemUsers.Selected = isSelectedList[0];
      listItemGroups.Selected = isSelectedList[1];
      listItemDistributions.Selected = isSelectedList[2];
      listItemExternalEmail.Selected = isSelectedList[3];
      _listAllowSendTo.Items.Add(listItemUsers);
      _listAllowSendTo.Items.Add(listItemGroups);
      _listAllowSendTo.Items.Add(listItemDistributions);
      _listAllowSendTo.Items.Add(listItemExternalEmail);
      sectionBody.Controls.Add(_listAllowSendTo);

      // current or custom permissions
      sectionBody.Controls.Add(new LiteralControl("<br/>" + Resources.RunTime.CysaRix_Email.Text_EmailPermissions_Title));
      _radioEmailSender = new RadioButtonList();
      _radioEmailSender.ID = "listEmailSender";
      _radioEmailSender.CellPadding = 0;
      _radioEmailSender.CellSpacing = 0;
      ListItem listItemAllUsers = new ListItem(Resources.RunTime.CysaRix_Email.Text_EmailPermissions_AllUsers, "0");
      ListItem listItemCurrentUsers = new ListItem(Resources.RunTime.CysaRix_Email.Text_EmailPermissions_CustomUsers, "1");

      // current user selection
      _radioEmailSender.Items.Add(listItemAllUsers);
      _radioEmailSender.Items.Add(listItemCurrentUsers);
      // A non-empty permission string selects the custom-users option and shows the picker.
      _radioEmailSender.SelectedIndex = String.IsNullOrEmpty(EmailWebPart.EmailPermissionString) ? 0 : 1;

      sectionBody.Controls.Add(_radioEmailSender);
      _pickerEmailSender = new EmailPicker();
      _pickerEmailSender.ID = "PickerEmailSender";
      sectionBody.Controls.Add(_pickerEmailSender);
      // The sender picker offers only users and SharePoint groups, fewer kinds than the recipient
      // pickers. Its keys come from the stored string, and ApplyChanges writes them back through
      // ConvertToString.
      _pickerEmailSender.SelectionSet = "User,SPGroup";
      _pickerEmailSender.Keys = EmailWebPart.ConvertToList(EmailWebPart.EmailPermissionString);
    }

    /// <summary>
    /// Builds the default view part.
    /// </summary>
    private void BuildDefaultViewPart()
    {
      AddSectionHead(Resources.RunTime.CysaRix_Email.Text_DefaultView);
      Control sectionBody = AddSectionBody();
      sectionBody.Controls.Add(new LiteralControl(CysaRix.WebParts.Resources.RunTime.CysaRix_Email.Text_DefaultView_Description + "<br/>"));

      _radioDefaultView = new RadioButtonList();
      _radioDefaultView.ID = "listDefaultView";
      _radioDefaultView.CellPadding = 0;
      _radioDefaultView.CellSpacing = 0;

      ListItem listItemUsers = new ListItem(CysaRix.WebParts.Resources.RunTime.CysaRix_Email.Text_DefaultView_Image, "0");
      ListItem listItemGroups = new ListItem(CysaRix.WebParts.Resources.RunTime.CysaRix_Email.Text_DefaultView_NewEmailForm, "1");
      _radioDefaultView.Items.Add(listItemUsers);
      _radioDefaultView.Items.Add(listItemGroups);
      // Any mode other than Preview is shown as the email form (index 1). ApplyChanges maps index 1
      // back to NewEmail.
      _radioDefaultView.SelectedIndex = EmailWebPart.DefaultView == EmailDisplayMode.Preview ? 0 : 1;

      sectionBody.Controls.Add(_radioDefaultView);      
    }

    /// <summary>
    /// Builds the email store part.
    /// </summary>
    private void BuildEmailStorePart()
    {
      AddSectionHead(Resources.RunTime.CysaRix_Email.Text_StoreEmail);
      Control sectionBody = AddSectionBody();

      _checkEnablEmailStore = new CheckBox();
      _checkEnablEmailStore.ID = "checkEnablEmailStore";
      _checkEnablEmailStore.Checked = EmailWebPart.EnabledEmailStore;
      _checkEnablEmailStore.Text = _checkEnablEmailStore.ToolTip = CysaRix.WebParts.Resources.RunTime.CysaRix_Email.Text_EnableStoreEmail;
      sectionBody.Controls.Add(_checkEnablEmailStore);

      _emailStoreControl = new EmailStoreEditor();
      _emailStoreControl.ID = "emailStore";
      _emailStoreControl.CssClass = "ab-emails-storecontainer";
      // Settings are copied from the web part into the editor here, the reverse of the copy in
      // ApplyChanges.
      EmailStoreImpl.Copy(EmailWebPart, _emailStoreControl);
      sectionBody.Controls.Add(_emailStoreControl);      
    }

    /// <summary>
    /// Builds the error body part.
    /// </summary>
    private void BuildMessagesPart()
    {
      AddSectionHead(Resources.RunTime.CysaRix_Email.Text_EmailStrings);
      Control sectionBody = AddSectionBody();
      // The table has six rows and one column. Each even row holds a label, and the odd row below
      // it holds that label's text box: caption, sent message, then error message.
      HtmlTableEx table = new HtmlTableEx(6, 1);
      table.Style[HtmlTextWriterStyle.Width] = "100%";
      table.Rows[0].Cells[0].InnerText = Resources.RunTime.CysaRix_Email.Text_EmailStrings_ImageTooltip;
      table.Rows[2].Cells[0].InnerText = Resources.RunTime.CysaRix_Email.Text_EmailStrings_OnEmailSent;
      table.Rows[4].Cells[0].InnerText = Resources.RunTime.CysaRix_Email.Text_EmailStrings_OnEmailError;

      _textImageCaption = new TextBox();
      _textImageCaption.ID = "TxtImageCaption";
      _textImageCaption.Text = EmailWebPart.EmailImageCaption;
      _textImageCaption.CssClass = "UserInput ab-UserInput";
      table.Rows[1].Cells[0].Controls.Add(_textImageCaption);

      _textMessageEmailSent = new TextBox();
      _textMessageEmailSent.ID = "TxtMsgEmailSent";
      _textMessageEmailSent.Text = EmailWebPart.MessageOnEmailSent;
      _textMessageEmailSent.CssClass = "UserInput ab-UserInput";
      table.Rows[3].Cells[0].Controls.Add(_textMessageEmailSent);

      _textMessageEmailError = new TextBox();
      _textMessageEmailError.ID = "TxtMsgEmailError";
      _textMessageEmailError.Text = EmailWebPart.MessageOnEmailError;
      _textMessageEmailError.CssClass = "UserInput ab-UserInput";
      table.Rows[5].Cells[0].Controls.Add(_textMessageEmailError);

      sectionBody.Controls.Add(table);     
    }


    /// <summary>
    /// Builds the email to part.
    /// </summary>
    private void BuildEmailToPart()
    {
      AddSectionHead(String.Format(Resources.RunTime.CysaRix_Email.Text_EmailBox, Resources.RunTime.CysaRix_Email.Text_EmailTo));
      Control sectionBody = AddSectionBody();
      _editorEmailTo = Page.LoadControl("~/_controltemplates/CysaRix.WebParts/Emailing/EmailRecipientsEditor.ascx") as EmailRecipientsEditor;
      _editorEmailTo.ID = "EmailToEditor";
      _editorEmailTo.EmailBoxName = Resources.RunTime.CysaRix_Email.Text_EmailTo;
      _editorEmailTo.Standalone = false;
      _editorEmailTo.AllowBoxEdit = EmailWebPart.AllowToEditing;
      // With MakeBoxHiddenVisible off, the To editor is built without the hide setting that Cc and
      // Bcc receive, and ApplyChanges stores no hidden flag for To.
      _editorEmailTo.MakeBoxHiddenVisible = false;
      // A stored list ID is what turns on the list source; the view and column are copied as
      // stored.
      _editorEmailTo.AddFromSPList = !String.IsNullOrEmpty(EmailWebPart.EmailToRecipientsListID);
      _editorEmailTo.EmailUserListID = EmailWebPart.EmailToRecipientsListID;
      _editorEmailTo.EmailUserListView = EmailWebPart.EmailToRecipientsListView;
      _editorEmailTo.EmailUserColumn = EmailWebPart.EmailToRecipientsListColumn;
      sectionBody.Controls.Add(_editorEmailTo);

      // Picker settings are applied after the editor is in the control tree. The selection set
      // allows all four account kinds.
      _editorEmailTo.EmailPickerControl.SelectionSet = "User,DL,SPGroup,EmailAddress";
      _editorEmailTo.EmailPickerControl.Keys = EmailWebPart.EmailTo;
    }

    /// <summary>
    /// Builds the email CC part.
    /// </summary>
    private void BuildEmailCcPart()
    {
      _checkShowCc = new CheckBox();
      _checkShowCc.ID = "checkShowCc";
      // The Show Cc checkbox is created here but filled and placed by
      // BuildAdditionalEmailTargetPart. The Cc and Bcc methods differ only in IDs and in which web
      // part properties they read.
      _editorEmailCc = Page.LoadControl("~/_controltemplates/CysaRix.WebParts/Emailing/EmailRecipientsEditor.ascx") as EmailRecipientsEditor;
      _editorEmailCc.ID = "EmailCcEditor";
      _editorEmailCc.EmailBoxName = Resources.RunTime.CysaRix_Email.Text_EmailCc;
      _editorEmailCc.AddFromSPList = !String.IsNullOrEmpty(EmailWebPart.EmailCcRecipientsListID);
      _editorEmailCc.EmailUserListID = EmailWebPart.EmailCcRecipientsListID;
      _editorEmailCc.EmailUserListView = EmailWebPart.EmailCcRecipientsListView;
      _editorEmailCc.EmailUserColumn = EmailWebPart.EmailCcRecipientsListColumn;

      this.BuildAdditionalEmailTargetPart(Resources.RunTime.CysaRix_Email.Text_EmailCc, _editorEmailCc, EmailWebPart.EmailCc, EmailWebPart.ShowCcBox, _checkShowCc, EmailWebPart.AllowCcEditing, EmailWebPart.MakeCcBoxHidden, Resources.RunTime.CysaRix_Email.Text_EmailCc);
    }

    /// <summary>
    /// Builds the email BCC part.
    /// </summary>
    private void BuildEmailBccPart()
    {
      _checkShowBcc = new CheckBox();
      _checkShowBcc.ID = "checkShowBcc";
      _editorEmailBcc = Page.LoadControl("~/_controltemplates/CysaRix.WebParts/Emailing/EmailRecipientsEditor.ascx") as EmailRecipientsEditor;
      _editorEmailBcc.ID = "EmailBccEditor";
      _editorEmailBcc.EmailBoxName = Resources.RunTime.CysaRix_Email.Text_EmailBcc;
      _editorEmailBcc.AddFromSPList = !String.IsNullOrEmpty(EmailWebPart.EmailBccRecipientsListID);
      _editorEmailBcc.EmailUserListID = EmailWebPart.EmailBccRecipientsListID;
      _editorEmailBcc.EmailUserListView = EmailWebPart.EmailBccRecipientsListView;
      _editorEmailBcc.EmailUserColumn = EmailWebPart.EmailBccRecipientsListColumn;

      this.BuildAdditionalEmailTargetPart(Resources.RunTime.CysaRix_Email.Text_EmailBcc, _editorEmailBcc, EmailWebPart.EmailBcc, EmailWebPart.ShowBccBox, _checkShowBcc, EmailWebPart.AllowBccEditing, EmailWebPart.MakeBccBoxHidden, Resources.RunTime.CysaRix_Email.Text_EmailBcc);
    }

    /// <summary>
    /// Builds the additional email target part.
    /// </summary>
    /// <param name="boxName">Name of the box.</param>
    /// <param name="editorEmailBox">The editor email box.</param>
    /// <param name="defValues">The def values.</param>
    /// <param name="showBox">if set to <c>true</c> [show box].</param>
    /// <param name="checkShow">The check show.</param>
    /// <param name="allowEditing">if set to <c>true</c> [allow editing].</param>
    /// <param name="makeHidden">if set to <c>true</c> [make hidden].</param>
    /// <param name="emailFieldName">Name of the email field.</param>
    private void BuildAdditionalEmailTargetPart(string boxName, EmailRecipientsEditor editorEmailBox, List<string> defValues, bool showBox, CheckBox checkShow, bool allowEditing, bool makeHidden, string emailFieldName)
    {
      AddSectionHead(String.Format(Resources.RunTime.CysaRix_Email.Text_EmailBox, boxName));
      Control sectionBody = AddSectionBody();

      // The checkbox is added to the section body before the container div; BoxContent_PreRender
      // depends on this order to find it as the div's first sibling.
      checkShow.Checked = showBox;
      checkShow.Text = String.Format(Resources.RunTime.CysaRix_Email.Text_ShowEmailBox, boxName);
      sectionBody.Controls.Add(checkShow);

      HtmlGenericControl editorContainer = new HtmlGenericControl("div");
      editorContainer.Attributes["class"] = "ab-BoxContent";
      // The ID is built from the box name, which is a resource string. For example, a box name of
      // Cc gives the ID CcCont.
      editorContainer.ID = String.Format("{0}Cont", boxName);
      editorContainer.PreRender += new EventHandler(BoxContent_PreRender);
      sectionBody.Controls.Add(editorContainer);


      // Unlike the To editor, this editor is given its hide setting from the web part.
      editorEmailBox.Standalone = false;
      editorEmailBox.MakeBoxHidden = makeHidden;
      editorEmailBox.AllowBoxEdit = allowEditing;
      editorContainer.Controls.Add(editorEmailBox);

      editorEmailBox.EmailPickerControl.SelectionSet = "User,DL,SPGroup,EmailAddress";
      editorEmailBox.EmailPickerControl.Keys = defValues;
    }

    /// <summary>
    /// Builds the email subject part.
    /// </summary>
    private void BuildEmailSubjectPart()
    {
      AddSectionHead(String.Format(Resources.RunTime.CysaRix_Email.Text_EmailBox, Resources.RunTime.CysaRix_Email.Text_EmailSubject));
      Control sectionBody = AddSectionBody();
      _textEmailSubject = new TextBox();
      _textEmailSubject.ID = "TxtEmailSubject";
      // The subject is saved untrimmed, unlike the From and Reply-to text.
      _textEmailSubject.Text = EmailWebPart.EmailSubject;
      _textEmailSubject.CssClass = "UserInput ab-UserInput";

      sectionBody.Controls.Add(_textEmailSubject);
    }

    /// <summary>
    /// Builds the email attachments part.
    /// </summary>
    private void BuildEmailAttachmentsPart()
    {
      AddSectionHead(String.Format(Resources.RunTime.CysaRix_Email.Text_EmailBox, Resources.RunTime.CysaRix_Email.Text_EmailAttachments));
      Control sectionBody = AddSectionBody();

      _checkAttachFromSharePoint = new CheckBox();
      _checkAttachFromSharePoint.ID = "CheckAttachFromSharePoint";
      _checkAttachFromSharePoint.Text = _checkAttachFromSharePoint.ToolTip = Resources.RunTime.CysaRix_Email.Text_EmailAttachments_FromSharePoint;
      _checkAttachFromSharePoint.Checked = EmailWebPart.AllowAttachFromSharePoint;
      // nowrap keeps each label on one line, and a literal line break separates the two options.
      _checkAttachFromSharePoint.Style[HtmlTextWriterStyle.WhiteSpace] = "nowrap";
      sectionBody.Controls.Add(_checkAttachFromSharePoint);
      sectionBody.Controls.Add(new LiteralControl("<br/>"));

      _checkAttachFromComputer = new CheckBox();
      _checkAttachFromComputer.ID = "CheckAttachFromComputer";
      _checkAttachFromComputer.Text = _checkAttachFromComputer.ToolTip = Resources.RunTime.CysaRix_Email.Text_EmailAttachments_FromComputer;
      _checkAttachFromComputer.Checked = EmailWebPart.AllowAttachFromComputer;
      _checkAttachFromComputer.Style[HtmlTextWriterStyle.WhiteSpace] = "nowrap";
      sectionBody.Controls.Add(_checkAttachFromComputer);
    }

    /// <summary>
    /// Builds the email body part.
    /// </summary>
    private void BuildEmailBodyPart()
    {
      AddSectionHead(String.Format(Resources.RunTime.CysaRix_Email.Text_EmailBox, Resources.RunTime.CysaRix_Email.Text_EmailBody));
      Control sectionBody = AddSectionBody();

      // The editor is constructed with this tool part, and ApplyChanges reads its HTML back
      // unchanged into EmailBody.
      _htmlEditor = new HtmlEditor(this);
      _htmlEditor.HTML = EmailWebPart.EmailBody;
      sectionBody.Controls.Add(_htmlEditor);
    }

    /// <summary>
    /// Builds the email from part.
    /// </summary>
    private void BuildEmailFromPart()
    {
      AddSectionHead(String.Format(Resources.RunTime.CysaRix_Email.Text_EmailBox, Resources.RunTime.CysaRix_Email.Text_EmailFrom));
      Control sectionBody = AddSectionBody();
      _radioEmailFrom = new RadioButtonList();
      _radioEmailFrom.ID = "listEmailFrom";
      _radioEmailFrom.CellPadding = 0;
      _radioEmailFrom.CellSpacing = 0;
      ListItem listItemCurrentUser = new ListItem(Resources.RunTime.CysaRix_Email.Text_EmailFrom_CurrentUser, "0");
      ListItem listItemCurrentEmail = new ListItem(Resources.RunTime.CysaRix_Email.Text_EmailFrom_Custom, "1");

      // current user selection
      _radioEmailFrom.Items.Add(listItemCurrentUser);
      _radioEmailFrom.Items.Add(listItemCurrentEmail);
      // An empty stored EmailFrom selects the current-user option. The text box below is filled
      // either way, and OnPreRender hides it for index 0.
      _radioEmailFrom.SelectedIndex = String.IsNullOrEmpty(EmailWebPart.EmailFrom) ? 0 : 1;

      sectionBody.Controls.Add(_radioEmailFrom);
      _textEmailFrom = new TextBox();
      _textEmailFrom.ID = "TxtEmailFrom";
      _textEmailFrom.Text = EmailWebPart.EmailFrom;
      _textEmailFrom.ToolTip = Resources.RunTime.CysaRix_Email.Text_EmailFrom_Custom_ToolTip;
      _textEmailFrom.CssClass = "UserInput ab-UserInput-Tab";
      sectionBody.Controls.Add(_textEmailFrom);
    }

    /// <summary>
    /// Builds the email reply to part.
    /// </summary>
    private void BuildEmailReplyToPart()
    {
      AddSectionHead(String.Format(Resources.RunTime.CysaRix_Email.Text_EmailBox, Resources.RunTime.CysaRix_Email.Text_EmailReplyTo));
      Control sectionBody = AddSectionBody();

      _radioEmailReplyTo = new RadioButtonList();
      _radioEmailReplyTo.ID = "listEmailReplyTo";
      _radioEmailReplyTo.CellPadding = 0;
      _radioEmailReplyTo.CellSpacing = 0;

      ListItem listItemCurrentUser = new ListItem(Resources.RunTime.CysaRix_Email.Text_EmailReplyTo_EmailFrom, "0");
      ListItem listItemCurrentEmail = new ListItem(Resources.RunTime.CysaRix_Email.Text_EmailReplyTo_CustomValue, "1");

      // current user selection
      _radioEmailReplyTo.Items.Add(listItemCurrentUser);
      _radioEmailReplyTo.Items.Add(listItemCurrentEmail);
      // An empty stored EmailReplyTo selects reuse of the From address, and OnPreRender then hides
      // the text box.
      _radioEmailReplyTo.SelectedIndex = String.IsNullOrEmpty(EmailWebPart.EmailReplyTo) ? 0 : 1;

      sectionBody.Controls.Add(_radioEmailReplyTo);
      _textEmailReplyTo = new TextBox();
      _textEmailReplyTo.ID = "TxtEmailReplyto";
      _textEmailReplyTo.Text = EmailWebPart.EmailReplyTo;
      // The Reply-to text box shows the same tooltip resource as the From text box.
      _textEmailReplyTo.ToolTip = Resources.RunTime.CysaRix_Email.Text_EmailFrom_Custom_ToolTip;
      _textEmailReplyTo.CssClass = "UserInput ab-UserInput-Tab";
      sectionBody.Controls.Add(_textEmailReplyTo);
    }
  }
}
