<%@ Control Language="C#" Inherits="ShopingCart.ControlTemplates.Cysarix.Shopping.Cart.EditPrice, ShopingCart" %>
<%@ Import Namespace="ShopingCart.Resource.RunTime" %>
<%-- A product's prices and stock: the general price and stock, its sizes and types (one a line) and the price and stock of each size and type. --%>
<div class="sc-form" data-form="editPrices" style="display:none">
  <h3><%= CysaRix_ShopingCart_v1.lblManageProduct %></h3>
  <label><%= CysaRix_ShopingCart_v1.lblGeneralPrice %> <input type="text" data-field="Price" /></label>
  <label><%= CysaRix_ShopingCart_v1.lblGeneralStock %> <input type="text" data-field="Stock" /></label>
  <label><%= CysaRix_ShopingCart_v1.lblSizes %> <textarea data-field="Sizes" rows="4"></textarea></label>
  <label><%= CysaRix_ShopingCart_v1.lblTypes %> <textarea data-field="Types" rows="4"></textarea></label>
  <button type="button" data-action="pricesTable"><%= CysaRix_ShopingCart_v1.lblAdd %></button>
  <table>
    <thead><tr><th><%= CysaRix_ShopingCart_v1.lblSize %></th><th><%= CysaRix_ShopingCart_v1.lblType %></th><th><%= CysaRix_ShopingCart_v1.lblPrice %></th><th><%= CysaRix_ShopingCart_v1.lblStock %></th></tr></thead>
    <tbody data-role="prices"></tbody>
  </table>
  <button type="button" class="gencol" data-action="savePrices"><%= CysaRix_ShopingCart_v1.lblSave %></button>
  <button type="button" data-action="closeForm"><%= CysaRix_ShopingCart_v1.lblGlobalClose %></button>
</div>
