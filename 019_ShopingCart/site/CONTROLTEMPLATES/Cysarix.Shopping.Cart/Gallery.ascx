<%@ Control Language="C#" Inherits="ShopingCart.ControlTemplates.Cysarix.Shopping.Cart.Gallery, ShopingCart" %>
<%@ Import Namespace="ShopingCart.Resource.RunTime" %>
<%-- A product's gallery: its pictures one at a time. --%>
<div class="sc-form" data-form="gallery" style="display:none">
  <img data-role="picture" alt="" />
  <button type="button" data-action="galleryPrevious"><%= CysaRix_ShopingCart.GalleryPrevious %></button>
  <button type="button" data-action="galleryNext"><%= CysaRix_ShopingCart.GalleryNext %></button>
  <button type="button" data-action="closeForm"><%= CysaRix_ShopingCart_v1.lblGlobalClose %></button>
</div>
