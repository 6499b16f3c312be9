<%@ Control Language="C#" Inherits="ShopingCart.ShopingCartUserControl, ShopingCart" %>
<%@ Import Namespace="ShopingCart.Resource.RunTime" %>
<%-- The shop web part's body: the licence notice, the admin bar, the menu, the view's controls and
     products (in an update panel), the forms of the view (shown by shoppingcart.js). --%>
<link rel="stylesheet" type="text/css" href="<%# StyleHref %>" />
<script type="text/javascript" src="/_layouts/Cysarix.ShopingCart/scripts/shoppingcart.js"></script>
<div class="shopping-cart <%# TransparentSep %>" data-weburl="<%# Ctx.WebUrl %>">
  <div id="divLicense" runat="server" class="license"></div>
  <div class="sc-message" data-role="message"></div>
  <asp:PlaceHolder ID="phAdminTopbar" runat="server">
    <div class="admin-topbar">
      <button type="button" data-action="addProduct"><%# CysaRix_ShopingCart_v1.lblAddProduct %></button>
      <button type="button" data-action="generalSettings"><%# CysaRix_ShopingCart_v1.lblGenSettings %></button>
      <button type="button" data-action="orderNowEdit"><%# CysaRix_ShopingCart_v1.lblConfOrderNow %></button>
      <asp:PlaceHolder ID="phEditPayPal" runat="server"><button type="button" data-action="payPalSettings"><%# CysaRix_ShopingCart_v1.lblPayPalSettings %></button></asp:PlaceHolder>
    </div>
  </asp:PlaceHolder>
  <asp:PlaceHolder ID="phLogBtns" runat="server"><button type="button" data-action="showLog">Log</button></asp:PlaceHolder>
  <asp:PlaceHolder ID="phMenu" runat="server" />
  <asp:UpdatePanel ID="updMain" runat="server" UpdateMode="Conditional">
    <ContentTemplate>
      <asp:PlaceHolder ID="phControls" runat="server" />
      <div class="products"><asp:PlaceHolder ID="contProducts" runat="server" /></div>
      <asp:PlaceHolder ID="phPagination" runat="server" />
      <div id="contError" runat="server" class="sc-error"></div>
      <asp:HiddenField ID="hdnError" runat="server" />
      <asp:HiddenField ID="hdnLog1" runat="server" />
      <asp:HiddenField ID="hdnLog2" runat="server" />
    </ContentTemplate>
  </asp:UpdatePanel>
  <asp:PlaceHolder ID="phForms" runat="server" />
</div>
