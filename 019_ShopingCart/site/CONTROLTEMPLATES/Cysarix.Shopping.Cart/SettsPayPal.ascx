<%@ Control Language="C#" Inherits="ShopingCart.ControlTemplates.Cysarix.Shopping.Cart.SettsPayPal, ShopingCart" %>
<%@ Import Namespace="ShopingCart.Resource.RunTime" %>
<%-- The shop's PayPal settings. --%>
<div class="sc-form" data-form="payPalSettings" style="display:none">
  <h3><%= CysaRix_ShopingCart_v1.lblPayPalSettings %></h3>
  <label><input type="checkbox" data-field="IsSandbox" /> <%= CysaRix_ShopingCart_v1.lblPPIsSandbox %></label>
  <label><%= CysaRix_ShopingCart_v1.lblPPEndpointSB %> <input type="text" data-field="EndPointSB" /></label>
  <label><%= CysaRix_ShopingCart_v1.lblPPHostSB %> <input type="text" data-field="HostSB" /></label>
  <label><%= CysaRix_ShopingCart_v1.lblPPEndpointLive %> <input type="text" data-field="EndPointLive" /></label>
  <label><%= CysaRix_ShopingCart_v1.lblPPHostLive %> <input type="text" data-field="HostLive" /></label>
  <label><%= CysaRix_ShopingCart_v1.lblPPAPIUserName %> <input type="text" data-field="APIUsername" /></label>
  <label><%= CysaRix_ShopingCart_v1.lblPPAPIPassword %> <input type="password" data-field="APIPassword" /></label>
  <label><%= CysaRix_ShopingCart_v1.lblPPAPISignature %> <input type="text" data-field="APISignature" /></label>
  <label><%= CysaRix_ShopingCart_v1.lblPPBrandName %> <input type="text" data-field="BrandName" /></label>
  <label><%= CysaRix_ShopingCart_v1.lblPPCurrencyCode %> <input type="text" data-field="CurrencyCode" /></label>
  <label><%= CysaRix_ShopingCart_v1.lblPPTimeout %> <input type="text" data-field="Timeout" /></label>
  <button type="button" class="gencol" data-action="savePayPalSettings"><%= CysaRix_ShopingCart_v1.lblSave %></button>
  <button type="button" data-action="closeForm"><%= CysaRix_ShopingCart_v1.lblGlobalClose %></button>
</div>
