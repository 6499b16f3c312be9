<%@ Control Language="C#" Inherits="ShopingCart.ControlTemplates.ProductControl, ShopingCart" %>
<%@ Import Namespace="ShopingCart.Resource.RunTime" %>
<%-- A product in the classic design (every view). --%>
<div class="product classic" data-role="product" data-pid="<%# Product.Id %>" data-size="<%# HttpUtility.HtmlEncode(Product.Size) %>" data-type="<%# HttpUtility.HtmlEncode(Product.Type) %>" data-quantity="<%# Product.Quantity %>">
  <a class="image" href="<%# HttpUtility.HtmlEncode(ProductUrl) %>"><img class="<%# EmptyImageUrl %>" src="<%# HttpUtility.HtmlEncode(Product.ImageUrl) %>" alt="" /></a>
  <div class="info">
    <h3 class="title"><a href="<%# HttpUtility.HtmlEncode(ProductUrl) %>"><%# HttpUtility.HtmlEncode(Product.Title) %></a></h3>
    <div class="description"><%# Product.Item.Description %></div>
    <button type="button" data-action="gallery" data-images="<%# HttpUtility.HtmlEncode(Product.Item.Gallery) %>" style="<%# string.IsNullOrEmpty(Product.Item.Gallery) ? "display:none" : "" %>"><%# CysaRix_ShopingCart.GalleryNext %></button>
    <div class="price" data-role="price"><%# HelperFactory.Formatter.FormatPrice(Product.Price) %></div>
    <div class="stock <%# HiddenClass %>"><span class="<%# GetStockAmountClass + " " + Product.GetStockLabelClass(Product.Size, Product.Type) %>" data-role="stock"><%# StockAmount %></span></div>
    <asp:DropDownList ID="lstSizes" runat="server" data-role="size" />
    <asp:DropDownList ID="lstTypes" runat="server" data-role="type" />
    <asp:PlaceHolder ID="phCartInfo" runat="server" Visible="false">
      <div class="cart-info"><%# Mode == ShopingCart.ControlTemplates.ProductView.Cart ? Product.QuantityHtml : ProductQuantity %>&nbsp;<span class="total"><%# CysaRix_ShopingCart.Total + " " + HelperFactory.Formatter.FormatPrice(Product.PriceTotal) %></span></div>
    </asp:PlaceHolder>
    <asp:PlaceHolder ID="phBiddingMsg" runat="server" />
    <asp:PlaceHolder ID="phBidding" runat="server" Visible="false">
      <div class="bidding"><%# HttpUtility.HtmlEncode(Product.IsBiddingProduct ? string.Format(CysaRix_ShopingCart_v1.lblBidLast, HelperFactory.Formatter.FormatPrice(Product.BiddingInfo.CurrentPrice ?? Product.BiddingInfo.InitialPrice ?? 0)) : "") %>
        <button type="button" class="gencol" <%# BtnBidAction %> <%# BtnBidDisabled %>><%# CysaRix_ShopingCart_v1.lblBidPlaceBid %></button></div>
    </asp:PlaceHolder>
    <asp:PlaceHolder ID="phAddToCart" runat="server"><button type="button" class="gencol" data-action="addToCart"><%# HttpUtility.HtmlEncode(AddToCartBtnText) %></button></asp:PlaceHolder>
    <asp:PlaceHolder ID="phRemoveFromCart" runat="server" Visible="false"><button type="button" data-action="removeFromCart"><%# CysaRix_ShopingCart.BtnRemoveFromCart %></button></asp:PlaceHolder>
    <asp:PlaceHolder ID="phRemoveAllFromCart" runat="server" Visible="false"><button type="button" data-action="removeAllFromCart"><%# CysaRix_ShopingCart_v1.lblDelete %></button></asp:PlaceHolder>
    <asp:PlaceHolder ID="phEditProduct" runat="server"><% if (HelperFactory.Perm.IsViewAdmin) { %>
      <div class="admin">
        <a href="<%# HttpUtility.HtmlEncode(HelperFactory.WebUrl.TrimEnd('/') + "/Lists/Products/EditForm.aspx?ID=" + Product.Id) %>"><%# CysaRix_ShopingCart_v1.lblEditProduct %></a>
        <button type="button" data-action="editPrices"><%# CysaRix_ShopingCart_v1.lblEditPrice %></button>
        <button type="button" data-action="deleteProduct"><%# CysaRix_ShopingCart_v1.lblDeleteProduct %></button>
      </div>
    <% } %></asp:PlaceHolder>
    <asp:PlaceHolder ID="phEditBidding" runat="server"><% if (HelperFactory.Perm.IsViewAdmin) { %>
      <div class="admin bidding-admin"><%# CysaRix_ShopingCart_v1.lblBidAdmin %>
        <asp:PlaceHolder ID="phNewInfo" runat="server"><button type="button" data-action="newBiddingInfo"><%# CysaRix_ShopingCart_v1.lblBidNew %></button></asp:PlaceHolder>
        <asp:PlaceHolder ID="phEditInfo" runat="server"><a href="<%# HttpUtility.HtmlEncode(Product.IsBiddingProduct ? HelperFactory.WebUrl.TrimEnd('/') + "/Lists/BiddingInfo/EditForm.aspx?ID=" + Product.BiddingInfo.Id : "") %>"><%# CysaRix_ShopingCart_v1.lblBidEdit %></a></asp:PlaceHolder>
        <asp:PlaceHolder ID="phDeleteInfo" runat="server"><button type="button" data-action="deleteBiddingInfo"><%# CysaRix_ShopingCart_v1.lblBidDelete %></button></asp:PlaceHolder>
      </div>
    <% } %></asp:PlaceHolder>
  </div>
</div>
