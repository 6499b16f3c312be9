<%@ Page Language="C#" MasterPageFile="~/_layouts/v4.master" Inherits="CysaRix.Host.Pages.ListSettingsPage, CysaRix.Host" %>
<%-- Stand-in for SharePoint's list settings page (the links features add to it). --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">List Settings</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server">List Settings</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server"><asp:Literal ID="Links" runat="server" /></asp:Content>
