<%@ Control Language="C#" Inherits="ShopingCart.ControlTemplates.Cysarix.Shopping.Cart.MakeBid, ShopingCart" %>
<%@ Import Namespace="ShopingCart.Resource.RunTime" %>
<%-- A bid on a bidding product. --%>
<div class="sc-form" data-form="makeBid" style="display:none">
  <label><%= CysaRix_ShopingCart_v1.lblBidAmount %> <input type="text" data-field="Amount" /></label>
  <button type="button" class="gencol" data-action="confirmBid"><%= CysaRix_ShopingCart_v1.lblBidPlaceBid %></button>
  <button type="button" data-action="closeForm"><%= CysaRix_ShopingCart_v1.lblGlobalClose %></button>
</div>
