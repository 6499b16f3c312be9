<%@ Page Language="C#" MasterPageFile="~/_layouts/v4.master" Inherits="CysaRix.Host.Pages.NewFolderPage, CysaRix.Host" %>
<%-- Stand-in for SharePoint's new folder page of a library: the folder's name. --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">New Folder</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server">New Folder</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
  <p>Name: <asp:TextBox ID="FolderName" runat="server" /></p>
  <asp:Label ID="Message" runat="server" CssClass="ms-formvalidation" />
  <p><asp:Button ID="OkButton" runat="server" Text="Save" OnClick="Ok_Click" /></p>
</asp:Content>
