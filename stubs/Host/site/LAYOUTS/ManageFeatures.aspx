<%@ Page Language="C#" MasterPageFile="~/_layouts/v4.master" Inherits="CysaRix.Host.Pages.ManageFeaturesPage, CysaRix.Host" %>
<%-- Stand-in for SharePoint's feature pages (site and site collection features). --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">Features</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server"><asp:Literal ID="Heading" runat="server" /></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
  <asp:Label ID="Message" runat="server" CssClass="ms-error" />
  <asp:PlaceHolder ID="Features" runat="server" />
</asp:Content>
