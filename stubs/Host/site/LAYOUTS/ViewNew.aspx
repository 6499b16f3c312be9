<%@ Page Language="C#" MasterPageFile="~/_layouts/v4.master" Inherits="CysaRix.Host.Pages.NewViewPage, CysaRix.Host" %>
<%-- Stand-in for SharePoint's new view page: a name and a filter on a column's value. --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">Create View</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server">Create View</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
  <p>View name: <asp:TextBox ID="ViewName" runat="server" /></p>
  <p>Show items only when the column <asp:DropDownList ID="FilterField" runat="server" /> is equal to <asp:TextBox ID="FilterValue" runat="server" /></p>
  <asp:Label ID="Message" runat="server" CssClass="ms-formvalidation" />
  <p><asp:Button ID="OkButton" runat="server" Text="OK" OnClick="Ok_Click" /></p>
</asp:Content>
