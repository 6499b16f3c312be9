<%@ Control Language="C#" Inherits="ShopingCart.ControlTemplates.Cysarix.Shopping.Cart.CartRemove, ShopingCart" %>
<%@ Import Namespace="ShopingCart.Resource.RunTime" %>
<%-- How many of the product to take out of the cart. --%>
<div class="sc-form" data-form="cartRemove" style="display:none">
  <label><%= CysaRix_ShopingCart_v1.lblCartQuantity %> <input type="text" data-field="Amount" value="1" /></label>
  <button type="button" class="gencol" data-action="confirmRemoveFromCart"><%= CysaRix_ShopingCart.BtnRemoveFromCart %></button>
  <button type="button" data-action="closeForm"><%= CysaRix_ShopingCart_v1.lblGlobalClose %></button>
</div>
