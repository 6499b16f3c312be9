<%@ Page Language="C#" MasterPageFile="~/_layouts/v4.master" Inherits="CysaRix.Host.Pages.CentralAdminPage, CysaRix.Host" %>
<%-- Stand-in for Central Administration's home page. --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">Central Administration</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server">Central Administration</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server"><asp:Literal ID="Links" runat="server" /></asp:Content>
