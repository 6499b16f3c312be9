<%@ Page Language="C#" MasterPageFile="~/_layouts/v4.master" Inherits="CysaRix.Host.Pages.TimerJobsPage, CysaRix.Host" %>
<%-- Stand-in for Central Administration's timer job definitions page. --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">Job Definitions</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server">Job Definitions</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
  <asp:Label ID="Message" runat="server" />
  <asp:PlaceHolder ID="Jobs" runat="server" />
</asp:Content>
