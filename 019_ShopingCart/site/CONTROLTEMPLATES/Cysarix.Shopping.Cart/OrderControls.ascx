<%@ Control Language="C#" Inherits="ShopingCart.ControlTemplates.Cysarix.Shopping.Cart.OrderControls, ShopingCart" %>
<%@ Import Namespace="ShopingCart.Resource.RunTime" %>
<%-- An order for the shop's administrator: who, when, the order form's fields, the payment, the total and its status. --%>
<div class="order-controls">
  <table>
    <tr><th><%= CysaRix_ShopingCart_v1.lblConfFieldName %></th><td><asp:PlaceHolder ID="phName" runat="server" /></td></tr>
    <tr><th>Login</th><td><asp:PlaceHolder ID="phLogin" runat="server" /></td></tr>
    <tr><th><%= CysaRix_ShopingCart_v1.dataDate %></th><td><asp:PlaceHolder ID="phDate" runat="server" /></td></tr>
    <tr><th><%= CysaRix_ShopingCart_v1.lblConfOrderNow %></th><td><asp:PlaceHolder ID="phFields" runat="server" /></td></tr>
    <tr><th><%= CysaRix_ShopingCart_v1.lblPayPal %></th><td><asp:PlaceHolder ID="phPayment" runat="server" /></td></tr>
    <tr><th><%= CysaRix_ShopingCart.Total %></th><td><asp:PlaceHolder ID="phTotals" runat="server" /></td></tr>
    <tr><th><%= CysaRix_ShopingCart_v1.lblStatus %></th><td><asp:DropDownList ID="lstStatuses" runat="server" /> <asp:Button ID="btnSave" runat="server" Text='<%# CysaRix_ShopingCart_v1.lblSave %>' /></td></tr>
  </table>
</div>
