<%@ Page Language="C#" MasterPageFile="~/_layouts/pickerdialog.master" Inherits="CysaRix.WebParts.FilePickerPage, CysaRix.WebParts.Email" %>
<%@ Register TagPrefix="Common" Namespace="CysaRix.SharePoint.Common" Assembly="CysaRix.SharePoint.Common" %>
<%-- The dialog that picks files of the site's document libraries to attach to an e-mail: the tree
     of webs, libraries, folders and files; OK hands the checked files back to the opener. --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server"><asp:Literal ID="dialogTitle" runat="server" /></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderDialogDescription" runat="server"><asp:Literal ID="dialogDescription" runat="server" /></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderDialogBodySection" runat="server">
  <Common:BrowseTreeView ID="browseTreeView" runat="server" />
</asp:Content>
