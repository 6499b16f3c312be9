<%@ Page Language="C#" MasterPageFile="~/_layouts/v4.master" Inherits="CysaRix.WebParts.PasswordExpirationSettingsPage, CysaRix.WebParts.PasswordExpiration" %>
<%@ Register TagPrefix="wssuc" TagName="InputFormSection" Src="~/_controltemplates/inputformsection.ascx" %>
<%@ Register TagPrefix="wssuc" TagName="InputFormControl" Src="~/_controltemplates/inputformcontrol.ascx" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%-- The password expiration settings of the site collection: the Active Directory domain and the
     account the web part and the alert job read password expiry with (checked against the
     directory), the warning period and the alert e-mail (subject, body, From, Bcc). --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server"><asp:Literal ID="Literal_PageTitle" runat="server" /></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server"><asp:Literal ID="Literal_PageTitle2" runat="server" /></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
  <SharePoint:InputFormCustomValidator ID="ADValidator" runat="server" OnServerValidate="ValidateADSettings" Display="Dynamic" />
  <table class="ms-propertysheet" width="100%">
    <wssuc:InputFormSection ID="sectionADAccount" runat="server">
      <Template_InputFormControls>
        <wssuc:InputFormControl ID="frmDomain" runat="server">
          <Template_Control><asp:TextBox ID="TxtDomain" runat="server" CssClass="ms-input" Columns="40" /></Template_Control>
        </wssuc:InputFormControl>
        <wssuc:InputFormControl ID="frmAccountName" runat="server">
          <Template_Control><asp:TextBox ID="txtAdminName" runat="server" CssClass="ms-input" Columns="40" /></Template_Control>
        </wssuc:InputFormControl>
        <wssuc:InputFormControl ID="frmAccountPassword" runat="server">
          <Template_Control><asp:TextBox ID="txtAdminPassword" runat="server" CssClass="ms-input" Columns="40" TextMode="Password" /></Template_Control>
        </wssuc:InputFormControl>
      </Template_InputFormControls>
    </wssuc:InputFormSection>
    <wssuc:InputFormSection ID="sectionEmailSettings" runat="server">
      <Template_InputFormControls>
        <wssuc:InputFormControl ID="frmEmailGracePeriod" runat="server">
          <Template_Control><asp:TextBox ID="txtGracePeriod" runat="server" CssClass="ms-input" Columns="5" />&nbsp;<asp:Literal ID="Literal_GracePeriodDays" runat="server" />
            <div class="ms-descriptiontext"><asp:Literal ID="Literal_GracePeriod_desc" runat="server" /></div></Template_Control>
        </wssuc:InputFormControl>
        <wssuc:InputFormControl ID="frmEmailSubject" runat="server">
          <Template_Control><asp:TextBox ID="txtEmailSubject" runat="server" CssClass="ms-input" Columns="60" /></Template_Control>
        </wssuc:InputFormControl>
        <wssuc:InputFormControl ID="frmEmailBody" runat="server">
          <Template_Control><asp:TextBox ID="txtEmailBody" runat="server" CssClass="ms-input" TextMode="MultiLine" Rows="10" Columns="60" /></Template_Control>
        </wssuc:InputFormControl>
        <wssuc:InputFormControl ID="frmEmailFrom" runat="server">
          <Template_Control><asp:TextBox ID="txtEmailFrom" runat="server" CssClass="ms-input" Columns="40" /></Template_Control>
        </wssuc:InputFormControl>
        <wssuc:InputFormControl ID="frmEmailBcc" runat="server">
          <Template_Control><asp:TextBox ID="txtEmailBcc" runat="server" CssClass="ms-input" Columns="40" /></Template_Control>
        </wssuc:InputFormControl>
      </Template_InputFormControls>
    </wssuc:InputFormSection>
  </table>
  <asp:Button ID="BtnUpdate" runat="server" CssClass="ms-ButtonHeightWidth" Text="OK" OnClick="BtnUpdate_Click" />
  <asp:Button ID="BtnCancel" runat="server" CssClass="ms-ButtonHeightWidth" Text="Cancel" CausesValidation="false" OnClick="BtnCancel_Click" />
</asp:Content>
