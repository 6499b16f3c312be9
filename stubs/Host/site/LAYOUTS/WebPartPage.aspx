<%@ Page Language="C#" MasterPageFile="~/_layouts/v4.master" Inherits="CysaRix.Host.Pages.WebPartPage, CysaRix.Host" %>
<%@ Register TagPrefix="WebPartPages" Namespace="Microsoft.SharePoint.WebPartPages" Assembly="Microsoft.SharePoint" %>
<%-- Stand-in for a SharePoint web part page (served for every web's SitePages/<name>.aspx). --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server"><asp:Literal ID="PageTitle" runat="server" /></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
  <WebPartPages:SPWebPartManager ID="WebPartManager" runat="server" />
  <asp:HyperLink ID="EditPage" runat="server" Text="Edit Page" />
  <asp:Panel ID="DesignBar" runat="server">
    Add a Web Part: <asp:DropDownList ID="Gallery" runat="server" />
    to <asp:DropDownList ID="Zone" runat="server"><asp:ListItem>Left</asp:ListItem><asp:ListItem>Right</asp:ListItem></asp:DropDownList>
    <asp:Button ID="AddButton" runat="server" Text="Add" OnClick="AddWebPart" />
    <asp:HyperLink ID="StopEditing" runat="server" Text="Stop Editing" />
  </asp:Panel>
  <table><tr>
    <td valign="top"><WebPartPages:WebPartZone ID="Left" HeaderText="Left" runat="server" /></td>
    <td valign="top"><WebPartPages:WebPartZone ID="Right" HeaderText="Right" runat="server" /></td>
    <td valign="top"><WebPartPages:ToolPane ID="ToolPane" runat="server" /></td>
  </tr></table>
</asp:Content>
