<%@ Control Language="C#" Inherits="ShopingCart.ControlTemplates.Cysarix.Shopping.Cart.CartControls, ShopingCart" %>
<%@ Import Namespace="ShopingCart.Resource.RunTime" %>
<%-- The cart's total and its buttons: PayPal (a postback to PayPal's checkout), order without payment, confirm the PayPal payment. --%>
<div class="cart-controls classic">
  <div class="cart-total"><asp:PlaceHolder ID="phCartTotal" runat="server" /></div>
  <asp:PlaceHolder ID="phBtnSendOrderNoPay" runat="server"><input id="btnSendOrderNoPay" runat="server" type="button" class="gencol" data-action="orderNow" value='<%# CysaRix_ShopingCart_v1.lblOrderNowNoPay %>' /></asp:PlaceHolder>
  <asp:PlaceHolder ID="phBtnPayPal" runat="server"><asp:Button ID="btnPayPal" runat="server" CssClass="gencol paypal" Text='<%# CysaRix_ShopingCart_v1.lblPayPal %>' /></asp:PlaceHolder>
  <asp:PlaceHolder ID="phBtnPayPalConfirm" runat="server"><input id="btnPayPalConfirm" runat="server" type="button" class="gencol" data-action="payPalConfirm" value='<%# CysaRix_ShopingCart_v1.lblPayConfirm %>' /></asp:PlaceHolder>
</div>
