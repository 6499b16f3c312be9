<%@ Page Language="C#" MasterPageFile="~/_layouts/v4.master" Inherits="CysaRix.Host.Pages.ListViewPage, CysaRix.Host" %>
<%-- Stand-in for a list's view pages (AllItems.aspx and the other views, served for every list). --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server"><%= HttpUtility.HtmlEncode(Title) %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
  <asp:Literal ID="Toolbar" runat="server" />
  <asp:PlaceHolder ID="View" runat="server" />
</asp:Content>
