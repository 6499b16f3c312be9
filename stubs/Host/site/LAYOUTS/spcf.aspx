<%@ Page Language="C#" MasterPageFile="~/_layouts/v4.master" Inherits="CysaRix.Host.Pages.NewWebPartPage, CysaRix.Host" %>
<%-- Stand-in for SharePoint's page that creates a web part page. --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">New Web Part Page</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server">New Web Part Page</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
  Name: <asp:TextBox ID="PageName" runat="server" />.aspx
  <asp:Button ID="CreateButton" runat="server" Text="Create" OnClick="Create" />
  <asp:Label ID="Message" runat="server" CssClass="ms-error" />
</asp:Content>
