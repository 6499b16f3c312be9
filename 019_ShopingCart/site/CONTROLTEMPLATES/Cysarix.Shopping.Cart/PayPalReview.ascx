<%@ Control Language="C#" AutoEventWireup="true" Inherits="ShopingCart.ControlTemplates.Cysarix.Shopping.Cart.PayPalReview, ShopingCart" %>
<%@ Import Namespace="ShopingCart.Resource.RunTime" %>
<%-- The payer's details PayPal gives for the approved checkout (shown by shoppingcart.js from the hidden field). --%>
<div class="paypal-review">
  <h3><%= CysaRix_ShopingCart_v1.lblPayConfirm %></h3>
  <asp:HiddenField ID="hdnPayPalInfo" runat="server" />
  <table data-role="payer"></table>
</div>
