<%@ Page Language="C#" MasterPageFile="~/_layouts/v4.master" Inherits="CysaRix.Host.Pages.CreateListPage, CysaRix.Host" %>
<%-- Stand-in for SharePoint's create page: a custom list, a document library or a calendar. --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">Create</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server">Create</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
  <p>Name: <asp:TextBox ID="ListTitle" runat="server" /></p>
  <p>Description: <asp:TextBox ID="ListDescription" runat="server" TextMode="MultiLine" /></p>
  <asp:RadioButtonList ID="Template" runat="server">
    <asp:ListItem Value="GenericList" Selected="True">Custom List</asp:ListItem>
    <asp:ListItem Value="DocumentLibrary">Document Library</asp:ListItem>
    <asp:ListItem Value="Events">Calendar</asp:ListItem>
  </asp:RadioButtonList>
  <asp:Label ID="Message" runat="server" CssClass="ms-formvalidation" />
  <p><asp:Button ID="CreateButton" runat="server" Text="Create" OnClick="Create_Click" /></p>
</asp:Content>
