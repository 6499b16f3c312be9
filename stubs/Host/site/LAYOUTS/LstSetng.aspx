<%@ Page Language="C#" MasterPageFile="~/_layouts/v4.master" Inherits="CysaRix.Host.Pages.VersioningSettingsPage, CysaRix.Host" %>
<%-- Stand-in for SharePoint's versioning settings page of a list: item version history. --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">Versioning Settings</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server">Versioning Settings: <asp:Literal ID="ListName" runat="server" /></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
  <p><asp:CheckBox ID="EnableVersioning" runat="server" Text="Create a version each time you edit an item in this list" /></p>
  <p><asp:Button ID="OkButton" runat="server" Text="OK" OnClick="Ok_Click" /></p>
</asp:Content>
