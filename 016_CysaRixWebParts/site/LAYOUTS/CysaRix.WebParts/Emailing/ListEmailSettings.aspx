<%@ Page Language="C#" MasterPageFile="~/_layouts/v4.master" Inherits="CysaRix.WebParts.ListEmailSettingsPage, CysaRix.WebParts.Email" %>
<%@ Register TagPrefix="wssuc" TagName="InputFormSection" Src="~/_controltemplates/inputformsection.ascx" %>
<%@ Register TagPrefix="wssuc" TagName="InputFormControl" Src="~/_controltemplates/inputformcontrol.ascx" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="Email" Namespace="CysaRix.WebParts" Assembly="CysaRix.WebParts.Email" %>
<%@ Register TagPrefix="Email" TagName="EmailRecipientsEditor" Src="~/_controltemplates/CysaRix.WebParts/Emailing/EmailRecipientsEditor.ascx" %>
<%-- A list's e-mail settings (List=): whether its items can be sent, where the Send Email action
     shows, who may send, the recipients (accounts, user columns, an address column, another list),
     the subject and body templates with [Column] and [USER.Field] keys, attachments, From and
     Reply-To, and the e-mail store. Kept in the list's root folder (vti_emailsettings). --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server"><%= PageTitle %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server"><%= PageTitleInTitleArea %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
  <script type="text/javascript">
    // Shows or hides the elements of these ids as the clicked box or radio button is (un)checked.
    function Email_CheckChanged(element, ids, hideOnChecked) {
      var hide = hideOnChecked ? element.checked : !element.checked;
      for (var i = 0; i < ids.length; i++) {
        var target = document.getElementById(ids[i]);
        if (target) { target.style.display = hide ? "none" : ""; }
      }
    }
    // Several selected items can be sent only from the list view's ribbon.
    function ABEmail_RefreshMultipleSelection() {
      var ribbon = document.getElementById("<%= RadioListViewRibbonYes.ClientID %>");
      var multiple = document.getElementById("<%= CheckMultipleSelection.ClientID %>");
      if (ribbon && multiple) { multiple.disabled = !ribbon.checked; }
    }
  </script>
  <SharePoint:InputFormCustomValidator ID="ValidatorEmailSettings" runat="server" OnServerValidate="ValidateEmailSettings" Display="Dynamic" />
  <table class="ms-propertysheet" width="100%">
    <wssuc:InputFormSection ID="SectionEnableEmail" runat="server">
      <Template_InputFormControls>
        <wssuc:InputFormControl ID="FormenableEmail" runat="server">
          <Template_Control>
            <asp:RadioButton ID="EnabledTrue" runat="server" GroupName="Enabled" />
            <asp:RadioButton ID="EnabledFalse" runat="server" GroupName="Enabled" />
          </Template_Control>
        </wssuc:InputFormControl>
      </Template_InputFormControls>
    </wssuc:InputFormSection>
    <wssuc:InputFormSection ID="SectionSendEmailAction" runat="server">
      <Template_InputFormControls>
        <wssuc:InputFormControl ID="FormShowOnItemDispForm" runat="server">
          <Template_Control>
            <asp:RadioButton ID="DispFormEnabledTrue" runat="server" GroupName="DispForm" />
            <asp:RadioButton ID="DispFormEnabledFalse" runat="server" GroupName="DispForm" />
          </Template_Control>
        </wssuc:InputFormControl>
        <wssuc:InputFormControl ID="FormShowOnItemEdit" runat="server">
          <Template_Control>
            <asp:RadioButton ID="EditItemEnabledTrue" runat="server" GroupName="EditItem" />
            <asp:RadioButton ID="EditItemEnabledFalse" runat="server" GroupName="EditItem" />
          </Template_Control>
        </wssuc:InputFormControl>
        <wssuc:InputFormControl ID="FormShowOnListViewRibbon" runat="server">
          <Template_Control>
            <asp:RadioButton ID="RadioListViewRibbonYes" runat="server" GroupName="ListViewRibbon" />
            <asp:RadioButton ID="RadioListViewRibbonNo" runat="server" GroupName="ListViewRibbon" />
            <br /><asp:CheckBox ID="CheckMultipleSelection" runat="server" />
          </Template_Control>
        </wssuc:InputFormControl>
      </Template_InputFormControls>
    </wssuc:InputFormSection>
    <wssuc:InputFormSection ID="SectionEmailPermissions" runat="server">
      <Template_InputFormControls>
        <wssuc:InputFormControl ID="FormEmailPermissions" runat="server">
          <Template_Control>
            <asp:RadioButtonList ID="listEmailSender" runat="server">
              <asp:ListItem Value="0" />
              <asp:ListItem Value="1" />
            </asp:RadioButtonList>
            <div id="divPermBox" runat="server"><Email:EmailPicker ID="EmailPickerPermissions" runat="server" /></div>
          </Template_Control>
        </wssuc:InputFormControl>
      </Template_InputFormControls>
    </wssuc:InputFormSection>
    <wssuc:InputFormSection ID="SectionEmailRecipients" runat="server">
      <Template_InputFormControls>
        <wssuc:InputFormControl ID="FormEmailTo" runat="server">
          <Template_Control>
            <Email:EmailRecipientsEditor ID="EmailToEditor" runat="server" />
            <div><asp:Literal ID="TextEmailToColumns" runat="server" /></div>
            <asp:CheckBoxList ID="ListSentTo" runat="server" />
            <div><asp:Literal ID="TextEmailToAddressColumn" runat="server" /></div>
            <asp:DropDownList ID="ListSentToAddresss" runat="server" />
          </Template_Control>
        </wssuc:InputFormControl>
        <wssuc:InputFormControl ID="FormEmailCc" runat="server">
          <Template_Control>
            <asp:CheckBox ID="CheckEmailCc" runat="server" />
            <div id="divEmailCcBox" runat="server"><Email:EmailRecipientsEditor ID="EmailCCEditor" runat="server" /></div>
          </Template_Control>
        </wssuc:InputFormControl>
        <wssuc:InputFormControl ID="FormEmailBcc" runat="server">
          <Template_Control>
            <asp:CheckBox ID="CheckEmailBcc" runat="server" />
            <div id="divEmailBccBox" runat="server"><Email:EmailRecipientsEditor ID="EmailBccEditor" runat="server" /></div>
          </Template_Control>
        </wssuc:InputFormControl>
      </Template_InputFormControls>
    </wssuc:InputFormSection>
    <wssuc:InputFormSection ID="SectionEmailContent" runat="server">
      <Template_Description>
        <asp:Literal ID="TextSectionEmailContentDesc" runat="server" />
        <div><asp:Literal ID="TextEmailContentListItemTemplates" runat="server" />
          <asp:Repeater ID="RepeaterColumnKeys" runat="server"><ItemTemplate><span class="ms-descriptiontext">[<%# Container.DataItem %>]</span> </ItemTemplate></asp:Repeater></div>
        <div><asp:Literal ID="TextEmailContentUserTemplates" runat="server" />
          <asp:Repeater ID="RepeaterUserColumnKeys" runat="server"><ItemTemplate><span class="ms-descriptiontext">[<%# Container.DataItem %>]</span> </ItemTemplate></asp:Repeater></div>
      </Template_Description>
      <Template_InputFormControls>
        <wssuc:InputFormControl ID="FormEmailSubject" runat="server">
          <Template_Control>
            <asp:TextBox ID="TxtSubject" runat="server" CssClass="ms-input" Columns="60" />
            <br /><asp:CheckBox ID="CheckEmailSubjectAllowEditing" runat="server" />
          </Template_Control>
        </wssuc:InputFormControl>
        <wssuc:InputFormControl ID="FormEmailAttachments" runat="server">
          <Template_Control>
            <asp:CheckBox ID="CheckAttachCurrentItem" runat="server" /><br />
            <asp:CheckBox ID="CheckAttachFilesFromSharePoint" runat="server" /><br />
            <asp:CheckBox ID="CheckAttachFilesFromComputer" runat="server" />
          </Template_Control>
        </wssuc:InputFormControl>
        <wssuc:InputFormControl ID="FormEmailBody" runat="server">
          <Template_Control>
            <Email:EmailRichTextEditor ID="TxtBody" runat="server" />
            <asp:CheckBox ID="CheckEmailBodyAllowEditing" runat="server" />
          </Template_Control>
        </wssuc:InputFormControl>
      </Template_InputFormControls>
    </wssuc:InputFormSection>
    <wssuc:InputFormSection ID="SectionEmailFrom" runat="server">
      <Template_InputFormControls>
        <wssuc:InputFormControl ID="FormEmailFrom" runat="server">
          <Template_Control>
            <asp:RadioButtonList ID="listEmailFrom" runat="server">
              <asp:ListItem Value="0" />
              <asp:ListItem Value="1" />
            </asp:RadioButtonList>
            <div id="divEmailFromBox" runat="server"><asp:TextBox ID="TxtEmailFrom" runat="server" CssClass="ms-input" Columns="40" /></div>
          </Template_Control>
        </wssuc:InputFormControl>
        <wssuc:InputFormControl ID="FormEmailReplyTo" runat="server">
          <Template_Control>
            <asp:RadioButtonList ID="listReplyTo" runat="server">
              <asp:ListItem Value="0" />
              <asp:ListItem Value="1" />
            </asp:RadioButtonList>
            <div id="divReplyToBox" runat="server"><asp:TextBox ID="TxtReplyTo" runat="server" CssClass="ms-input" Columns="40" /></div>
          </Template_Control>
        </wssuc:InputFormControl>
      </Template_InputFormControls>
    </wssuc:InputFormSection>
    <wssuc:InputFormSection ID="SectionEmailStore" runat="server">
      <Template_InputFormControls>
        <wssuc:InputFormControl ID="FormEmailStore" runat="server">
          <Template_Control>
            <asp:CheckBox ID="CheckEnablEmailStore" runat="server" />
            <Email:EmailStoreEditor ID="EmailStoreControl" runat="server" CssClass="ab-emails-storecontainer" />
          </Template_Control>
        </wssuc:InputFormControl>
      </Template_InputFormControls>
    </wssuc:InputFormSection>
  </table>
  <asp:Button ID="BtnSave" runat="server" CssClass="ms-ButtonHeightWidth" Text="OK" OnClick="BtnSave_Click" />
  <asp:Button ID="BtnCancel" runat="server" CssClass="ms-ButtonHeightWidth" Text="Cancel" CausesValidation="false" OnClick="BtnCancel_Click" />
</asp:Content>
