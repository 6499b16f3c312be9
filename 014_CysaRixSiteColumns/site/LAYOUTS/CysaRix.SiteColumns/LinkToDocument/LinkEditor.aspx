<%@ Page Language="C#" MasterPageFile="~/_layouts/pickerdialog.master" Inherits="CysaRix.SiteColumns.LinkEditor, CysaRix.SiteColumns.LinkToDocument" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="Common" Namespace="CysaRix.SharePoint.Common" Assembly="CysaRix.SharePoint.Common" %>
<%-- The dialog that picks the documents and folders of a Link to document column (and the root
     of its settings): the tree of webs, document libraries, folders and files; OK hands the
     checked (or the selected) objects back to the opener. --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">Select</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderDialogHeaderPageTitle" runat="server">
  <asp:Image ID="pickerIcon" runat="server" ImageUrl="/_layouts/images/CysaRix.SiteColumns/LinkToDocument/rtelnk.gif" /> <asp:Literal ID="dialogTitle" runat="server" />
</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderDialogDescription" runat="server"><asp:Literal ID="dialogDescription" runat="server" /></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderDialogBodySection" runat="server">
  <SharePoint:FormDigest ID="FormDigest1" runat="server" />
  <input type="hidden" id="SelectedNodes" runat="server" />
  <Common:BrowseTreeView ID="browsTreeView" runat="server" SelectedNodeStyle-BackColor="#CCE0FF" />
</asp:Content>
