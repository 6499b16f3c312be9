<%@ Page Language="C#" MasterPageFile="~/_layouts/v4.master" Inherits="CysaRix.Host.Pages.SolutionsPage, CysaRix.Host" %>
<%-- Stand-in for Central Administration's solution management page. --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">Solution Management</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server">Solution Management</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server"><asp:Literal ID="Solutions" runat="server" /></asp:Content>
