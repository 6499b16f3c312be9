<%@ Control Language="C#" AutoEventWireup="true" Inherits="ShopingCart.ControlTemplates.Cysarix.Shopping.Cart.Menu, ShopingCart" %>
<%@ Import Namespace="ShopingCart.Resource.RunTime" %>
<%-- The views: products, cart (with the count of products in it) and orders. --%>
<div class="menu new">
  <a id="btnProducts" runat="server" class="gencol"><%= CysaRix_ShopingCart.ControlProducts %></a>
  <a id="btnCart" runat="server" class="gencol"><%= CysaRix_ShopingCart.ControlCart %> (<span class="cart-count" data-role="cart-count"><%# CartProductsNumber %></span>)</a>
  <a id="btnHistory" runat="server" class="gencol"><%= CysaRix_ShopingCart.ControlOrders %></a>
</div>
