<%@ Page Language="C#" Inherits="ShopingCart.WebMethods, ShopingCart" %>
<%-- The shop's page methods (ASP.NET AJAX): POST WebMethods.aspx/<Method> with {"model":{...}}. --%>
