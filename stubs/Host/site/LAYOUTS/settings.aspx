<%@ Page Language="C#" MasterPageFile="~/_layouts/v4.master" Inherits="CysaRix.Host.Pages.SiteSettingsPage, CysaRix.Host" %>
<%-- Stand-in for SharePoint's site settings page. --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">Site Settings</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server">Site Settings</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server"><asp:Literal ID="Links" runat="server" /></asp:Content>
