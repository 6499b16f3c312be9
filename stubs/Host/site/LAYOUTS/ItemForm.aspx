<%@ Page Language="C#" MasterPageFile="~/_layouts/v4.master" Inherits="CysaRix.Host.Pages.ListFormPage, CysaRix.Host" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%-- Stand-in for a list's item forms (NewForm, EditForm, DispForm and a library's Upload). --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server"><%= HttpUtility.HtmlEncode(Title) %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
  <asp:Literal ID="Message" runat="server" />
  <SharePoint:FormToolBar runat="server" />
  <p id="DocumentRow"><input type="file" id="Document" runat="server" /></p>
  <asp:PlaceHolder ID="Fields" runat="server" />
  <asp:Literal ID="Attachments" runat="server" />
  <p><input type="file" id="Attachment" runat="server" /></p>
  <p>
    <asp:Button ID="SaveButton" runat="server" Text="Save" OnClick="Save_Click" />
    <asp:Button ID="DeleteButton" runat="server" Text="Delete Item" OnClick="Delete_Click" CausesValidation="false" OnClientClick="return confirm('Delete this item?');" />
    <asp:HyperLink ID="EditLink" runat="server" Text="Edit Item" />
    <asp:Button ID="CancelButton" runat="server" Text="Close" OnClick="Cancel_Click" CausesValidation="false" />
  </p>
</asp:Content>
