<%@ Control Language="C#" Inherits="ShopingCart.ControlTemplates.Cysarix.Shopping.Cart.HistoryControls, ShopingCart" %>
<%@ Import Namespace="ShopingCart.Resource.RunTime" %>
<%-- The user's orders (newest first), the chosen order's total and ordering it again. --%>
<div class="history-controls new">
  <label><%= CysaRix_ShopingCart.ControlOrders %> <asp:DropDownList ID="lstOrders" runat="server" AutoPostBack="true" data-role="orders" /></label>
  <button type="button" class="gencol" data-action="reorder"><%= CysaRix_ShopingCart.BtnResend %></button>
  <div class="history-total"><asp:PlaceHolder ID="phHistoryTotal" runat="server" /></div>
</div>
