<%@ Control Language="C#" AutoEventWireup="true" Inherits="ShopingCart.ControlTemplates.Cysarix.Shopping.Cart.OrderNow, ShopingCart" %>
<%@ Import Namespace="ShopingCart.Resource.RunTime" %>
<%-- The order form (its fields from the shop's order form template, shown by shoppingcart.js), with a people picker for each picker field. --%>
<div class="sc-form" data-form="orderNow" style="display:none">
  <h3><%= CysaRix_ShopingCart.ControlOrderNow %></h3>
  <p><%= CysaRix_ShopingCart_v1.lblOrderNowFaq %></p>
  <div data-role="fields"></div>
  <div class="pickers"><asp:PlaceHolder ID="phPickers" runat="server" /></div>
  <div data-role="total"></div>
  <button type="button" class="gencol" data-action="confirmOrder"><%= CysaRix_ShopingCart.ConfirmOrderSubmit %></button>
  <button type="button" data-action="closeForm"><%= CysaRix_ShopingCart.ConfirmOrderCancel %></button>
</div>
