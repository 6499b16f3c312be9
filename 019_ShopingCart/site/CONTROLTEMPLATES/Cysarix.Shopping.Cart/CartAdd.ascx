<%@ Control Language="C#" Inherits="ShopingCart.ControlTemplates.Cysarix.Shopping.Cart.CartAdd, ShopingCart" %>
<%@ Import Namespace="ShopingCart.Resource.RunTime" %>
<%-- How many of the product to put into the cart. --%>
<div class="sc-form" data-form="cartAdd" style="display:none">
  <label><%= CysaRix_ShopingCart_v1.lblCartQuantity %> <input type="text" data-field="Amount" value="1" /></label>
  <button type="button" class="gencol" data-action="confirmAddToCart"><%= CysaRix_ShopingCart.BtnAddToCart %></button>
  <button type="button" data-action="closeForm"><%= CysaRix_ShopingCart_v1.lblGlobalClose %></button>
</div>
