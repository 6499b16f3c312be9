<%@ Page Language="C#" MasterPageFile="~/_layouts/v4.master" Inherits="CysaRix.WebParts.EmailGlobalSettingsPage, CysaRix.WebParts.Email" %>
<%@ Register TagPrefix="wssuc" TagName="InputFormSection" Src="~/_controltemplates/inputformsection.ascx" %>
<%@ Register TagPrefix="wssuc" TagName="InputFormControl" Src="~/_controltemplates/inputformcontrol.ascx" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%-- The site's e-mail settings (linked from site settings; kept on the site collection's root
     web): the SMTP server (the farm's, or a server, port, timeout, account and SSL of its own)
     and how mail to a distribution list is sent (to its address, or to its members, read from
     Active Directory with the domain and account given, checked against the directory). --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server"><asp:Literal ID="LiteralPageTitle" runat="server" /></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server"><asp:Literal ID="LiteralPageTitleInTitleArea" runat="server" /></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
  <SharePoint:InputFormCustomValidator ID="InputFormCustomValidator1" runat="server" OnServerValidate="ValidateEmailSettings" Display="Dynamic" />
  <table class="ms-propertysheet" width="100%">
    <wssuc:InputFormSection ID="SectionSMTP" runat="server">
      <Template_InputFormControls>
        <wssuc:InputFormControl ID="FormSMTP" runat="server">
          <Template_Control>
            <asp:RadioButton ID="RadioSMTPDefault" runat="server" GroupName="Smtp" AutoPostBack="true" /><br />
            <asp:RadioButton ID="RadioSMTPCustom" runat="server" GroupName="Smtp" AutoPostBack="true" />
            <div id="DivSmtpCustom" runat="server">
              <table>
                <tr><td><asp:Literal ID="LiteralSmtpServer" runat="server" /></td><td><asp:TextBox ID="TxtSmtp" runat="server" CssClass="ms-input" Columns="30" /></td></tr>
                <tr><td><asp:Literal ID="LiteralSmtpPort" runat="server" /></td><td><asp:TextBox ID="TxtSmtpPort" runat="server" CssClass="ms-input" Columns="6" /></td></tr>
                <tr><td><asp:Literal ID="LiteralSmtpTimeout" runat="server" /></td><td><asp:TextBox ID="TxtSmtpTimeout" runat="server" CssClass="ms-input" Columns="6" /></td></tr>
                <tr><td colspan="2"><asp:CheckBox ID="CheckEnableSSL" runat="server" /></td></tr>
                <tr><td colspan="2">
                  <asp:RadioButton ID="RadioSmtpAccountDefault" runat="server" GroupName="SmtpAccount" AutoPostBack="true" /><br />
                  <asp:RadioButton ID="RadioSmtpAccountCustom" runat="server" GroupName="SmtpAccount" AutoPostBack="true" />
                </td></tr>
              </table>
              <div id="DivSmtpAccount" runat="server">
                <table>
                  <tr><td><asp:Literal ID="LiteralSmtpDomain" runat="server" /></td><td><asp:TextBox ID="TxtSmtpDomain" runat="server" CssClass="ms-input" Columns="30" /></td></tr>
                  <tr><td><asp:Literal ID="LiteralSmtpUsername" runat="server" /></td><td><asp:TextBox ID="TxtSmtpUsername" runat="server" CssClass="ms-input" Columns="30" /></td></tr>
                  <tr><td><asp:Literal ID="LiteralSmtpPassword" runat="server" /></td><td id="ContSmtpPassword" runat="server"></td></tr>
                </table>
              </div>
            </div>
          </Template_Control>
        </wssuc:InputFormControl>
      </Template_InputFormControls>
    </wssuc:InputFormSection>
    <wssuc:InputFormSection ID="SectionDL" runat="server">
      <Template_InputFormControls>
        <wssuc:InputFormControl ID="FormDL" runat="server">
          <Template_Control>
            <asp:RadioButton ID="RadioEnableDL" runat="server" GroupName="DL" AutoPostBack="true" /><br />
            <asp:RadioButton ID="RadioExpandDL" runat="server" GroupName="DL" AutoPostBack="true" />
          </Template_Control>
        </wssuc:InputFormControl>
      </Template_InputFormControls>
    </wssuc:InputFormSection>
    <wssuc:InputFormSection ID="SectionAD" runat="server">
      <Template_InputFormControls>
        <wssuc:InputFormControl ID="FormADDomain" runat="server">
          <Template_Control><asp:TextBox ID="TxtDomain" runat="server" CssClass="ms-input" Columns="30" /></Template_Control>
        </wssuc:InputFormControl>
        <wssuc:InputFormControl ID="FormADUser" runat="server">
          <Template_Control>
            <asp:RadioButton ID="RadioUseAppPoolAccount" runat="server" GroupName="ADAccount" AutoPostBack="true" /><br />
            <asp:RadioButton ID="RadioSpecifyAccount" runat="server" GroupName="ADAccount" AutoPostBack="true" />
            <div id="divSpecifiedAccountCont" runat="server">
              <table>
                <tr><td><asp:Literal ID="LiteralUserName" runat="server" /></td><td><asp:TextBox ID="TxtUserName" runat="server" CssClass="ms-input" Columns="30" /></td></tr>
                <tr><td><asp:Literal ID="LiteralUserPassword" runat="server" /></td><td id="TdPasswordCont" runat="server"></td></tr>
              </table>
            </div>
          </Template_Control>
        </wssuc:InputFormControl>
      </Template_InputFormControls>
    </wssuc:InputFormSection>
  </table>
  <asp:Button ID="BtnSave" runat="server" CssClass="ms-ButtonHeightWidth" Text="OK" OnClick="BtnSave_Click" />
  <asp:Button ID="BtnCancel" runat="server" CssClass="ms-ButtonHeightWidth" Text="Cancel" CausesValidation="false" OnClick="BtnCancel_Click" />
</asp:Content>
