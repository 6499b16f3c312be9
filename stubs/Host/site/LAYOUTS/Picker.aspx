<%@ Page Language="C#" MasterPageFile="~/_layouts/dialog.master" Inherits="CysaRix.Host.Pages.PickerPage, CysaRix.Host" %>
<%-- Stand-in for SharePoint's picker dialog page: the dialog (query, results) of the opening editor. --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">Select</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server"><asp:PlaceHolder ID="Dialog" runat="server" /></asp:Content>
