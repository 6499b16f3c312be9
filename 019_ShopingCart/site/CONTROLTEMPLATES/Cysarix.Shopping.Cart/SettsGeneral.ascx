<%@ Control Language="C#" Inherits="ShopingCart.ControlTemplates.Cysarix.Shopping.Cart.SettsGeneral, ShopingCart" %>
<%@ Import Namespace="ShopingCart.Resource.RunTime" %>
<%-- The shop's general settings. --%>
<div class="sc-form" data-form="generalSettings" style="display:none">
  <h3><%= CysaRix_ShopingCart_v1.lblGenSettings %></h3>
  <label><%= CysaRix_ShopingCart_v1.lblSettVendorEmail %> <input type="text" data-field="VendorEmail" /></label>
  <label><%= CysaRix_ShopingCart_v1.lblSettSendFrom %> <input type="text" data-field="SendFrom" /></label>
  <label><%= CysaRix_ShopingCart_v1.lblSettProductsPerPage %> <input type="text" data-field="ProductsPerPage" /></label>
  <label><input type="checkbox" data-field="SendEmail" /> <%= CysaRix_ShopingCart_v1.lblSettSendEmail %></label>
  <label><input type="checkbox" data-field="SendEmailClient" /> <%= CysaRix_ShopingCart_v1.lblSettSendEmailClient %></label>
  <label><input type="checkbox" data-field="SendEmailBidding" /> <%= CysaRix_ShopingCart_v1.lblSettEmailBidding %></label>
  <label><input type="checkbox" data-field="EnableBidding" /> <%= CysaRix_ShopingCart_v1.lblSettBidding %></label>
  <label><input type="checkbox" data-field="EnableStock" /> <%= CysaRix_ShopingCart_v1.lblSettEnableStock %></label>
  <label><input type="checkbox" data-field="EnableNewDesign" /> <%= CysaRix_ShopingCart_v1.lblSettEnableNewDesign %></label>
  <asp:PlaceHolder ID="phPayPal" runat="server"><label><input type="checkbox" data-field="EnablePayPal" /> <%# CysaRix_ShopingCart_v1.lblSettEnablePayPal %></label></asp:PlaceHolder>
  <button type="button" class="gencol" data-action="saveGeneralSettings"><%= CysaRix_ShopingCart_v1.lblSave %></button>
  <button type="button" data-action="closeForm"><%= CysaRix_ShopingCart_v1.lblGlobalClose %></button>
</div>
