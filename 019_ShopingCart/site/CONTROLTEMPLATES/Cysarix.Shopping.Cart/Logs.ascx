<%@ Control Language="C#" Inherits="ShopingCart.ControlTemplates.Cysarix.Shopping.Cart.Logs, ShopingCart" %>
<%-- The debug log of the request (the web part's hidden log field). --%>
<div class="sc-form" data-form="log" style="display:none"><div data-role="log"></div><button type="button" data-action="closeForm">Close</button></div>
