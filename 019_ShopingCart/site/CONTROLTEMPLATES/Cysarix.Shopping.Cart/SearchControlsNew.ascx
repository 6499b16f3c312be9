<%@ Control Language="C#" Inherits="ShopingCart.ControlTemplates.Cysarix.Shopping.Cart.SearchControls, ShopingCart" %>
<%@ Import Namespace="ShopingCart.Resource.RunTime" %>
<%-- Product search: category, subcategory, words and sort; a change posts the page back. --%>
<div class="search-controls new">
  <label><%= CysaRix_ShopingCart_v1.lblCategory %> <asp:DropDownList ID="lstCategories" runat="server" AutoPostBack="true" /></label>
  <label><%= CysaRix_ShopingCart_v1.lblSubcategory %> <asp:DropDownList ID="lstSubCategories" runat="server" AutoPostBack="true" /></label>
  <label><%= CysaRix_ShopingCart_v1.lblSearchPattern %> <asp:TextBox ID="txtFilter" runat="server" /></label>
  <input type="submit" class="gencol" value="<%= CysaRix_ShopingCart_v1.lblSearch %>" />
  <span class="filter-parts"><asp:PlaceHolder ID="phTxtFilterParts" runat="server" /></span>
  <label><%= CysaRix_ShopingCart_v1.lblSortPrice %> <asp:DropDownList ID="lstPriceSort" runat="server" AutoPostBack="true" data-role="sort" /></label>
  <span class="sort-buttons">
    <a id="btnSortPriceAsc" runat="server" class="gencol" data-action="sort" data-sort="Asc"><%= CysaRix_ShopingCart.LstSortPriceAsc %></a>
    <a id="btnSortPriceDesc" runat="server" class="gencol" data-action="sort" data-sort="Desc"><%= CysaRix_ShopingCart.LstSortPriceDesc %></a>
    <a id="btnSortDateAsc" runat="server" class="gencol" data-action="sort" data-sort="AscDate"><%= CysaRix_ShopingCart_v1.LstSortDateAsc %></a>
    <a id="btnSortDateDesc" runat="server" class="gencol" data-action="sort" data-sort="DescDate"><%= CysaRix_ShopingCart_v1.LstSortDateDesc %></a>
  </span>
</div>
