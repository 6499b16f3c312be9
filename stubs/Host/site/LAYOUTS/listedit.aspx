<%@ Page Language="C#" MasterPageFile="~/_layouts/v4.master" Inherits="CysaRix.Host.Pages.ListSettingsPage, CysaRix.Host" %>
<%-- Stand-in for SharePoint's list settings page: columns, the links features add, delete. --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">List Settings</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server">List Settings: <asp:Literal ID="ListName" runat="server" /></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
  <h3>Columns</h3>
  <asp:Literal ID="Columns" runat="server" />
  <asp:Literal ID="Links" runat="server" />
  <p><asp:Button ID="DeleteList" runat="server" Text="Delete this list" OnClick="Delete_Click" OnClientClick="return confirm('Delete this list?');" /></p>
</asp:Content>
