<%@ Page Language="C#" MasterPageFile="~/_layouts/v4.master" Inherits="CysaRix.WebParts.Layouts.CysaRix.WebParts.Emailing.Test, CysaRix.WebParts.Email" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%-- The SMTP test page (for site managers): sends one e-mail (To, From, subject, body) through the
     farm's mail server, with the process's or the given domain credentials and optionally SSL. --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">E-mail Test</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server">E-mail Test</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
  <asp:Label ID="LiteralSuccessMessage" runat="server" />
  <SharePoint:InputFormCustomValidator ID="ValidatorEmail" runat="server" OnServerValidate="ValidateEmail" Display="Dynamic" />
  <table>
    <tr><td>To:</td><td><asp:TextBox ID="TxtEmailTo" runat="server" CssClass="ms-input" Columns="40" /></td></tr>
    <tr><td>From:</td><td><asp:TextBox ID="TxtEmailFrom" runat="server" CssClass="ms-input" Columns="40" /></td></tr>
    <tr><td>Subject:</td><td><asp:TextBox ID="TxtEmailSubject" runat="server" CssClass="ms-input" Columns="40" Text="Test e-mail" /></td></tr>
    <tr><td>Body:</td><td><asp:TextBox ID="TxtEmailBody" runat="server" CssClass="ms-input" TextMode="MultiLine" Rows="6" Columns="40" /></td></tr>
    <tr><td colspan="2">
      <asp:RadioButton ID="RadioDefaultCredentials" runat="server" GroupName="Credentials" Text="Default credentials" Checked="true" /><br />
      <asp:RadioButton ID="RadioCutomCredentials" runat="server" GroupName="Credentials" Text="These credentials" />
    </td></tr>
    <tr id="rowCredentials" runat="server"><td colspan="2">
      Domain: <asp:TextBox ID="TxtDomain" runat="server" CssClass="ms-input" />
      User name: <asp:TextBox ID="TxtUsername" runat="server" CssClass="ms-input" />
      Password: <asp:TextBox ID="TxtPassword" runat="server" CssClass="ms-input" TextMode="Password" />
    </td></tr>
    <tr><td colspan="2"><asp:CheckBox ID="checkSSL" runat="server" Text="Use SSL" /></td></tr>
  </table>
  <asp:Button ID="BtnSendEmail" runat="server" CssClass="ms-ButtonHeightWidth" Text="Send" OnClick="BtnSendEmail_Click" />
</asp:Content>
