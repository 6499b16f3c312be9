<%@ Page Language="C#" MasterPageFile="~/_layouts/v4.master" Inherits="CysaRix.Host.Pages.HomePage, CysaRix.Host" %>
<%-- Stand-in for a SharePoint web's home page (served for every web's default.aspx). --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server"><asp:Literal ID="WebTitle" runat="server" /></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
  <p><asp:Literal ID="WebDescription" runat="server" /></p>
  <h2>Lists</h2>
  <asp:Literal ID="Lists" runat="server" />
  <h2>Web Part Pages</h2>
  <asp:Literal ID="Pages" runat="server" />
  <asp:HyperLink ID="NewPage" runat="server" Text="New Web Part Page" />
  <h2>Sites</h2>
  <asp:Literal ID="Subwebs" runat="server" />
</asp:Content>
