<%@ Control Language="C#" Inherits="ShopingCart.ControlTemplates.Cysarix.Shopping.Cart.Pagination, ShopingCart" %>
<%@ Import Namespace="ShopingCart.Resource.RunTime" %>
<%-- Page links of the product list. --%>
<div class="pagination classic">
  <asp:HyperLink ID="lbtnFirst" runat="server" Text="<%# CysaRix_ShopingCart_v1.lblPaginationFirst %>" />
  <asp:HyperLink ID="lbtnPrevious" runat="server" Text="&lt;" />
  <asp:Repeater ID="repeaterNumbers" runat="server">
    <ItemTemplate><asp:HyperLink ID="lbtnNumber" runat="server" Text="<%# Container.DataItem %>" /></ItemTemplate>
  </asp:Repeater>
  <span id="divDots" runat="server"></span>
  <span id="lastPage" runat="server"><asp:HyperLink ID="lbtnLast" runat="server" Text="<%# CysaRix_ShopingCart_v1.lblPaginationLast %>" /></span>
  <asp:HyperLink ID="lbtnNext" runat="server" Text="&gt;" />
</div>
