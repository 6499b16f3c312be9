<%@ Page Language="C#" Inherits="CysaRix.Host.Pages.ListFormRedirectPage, CysaRix.Host" %>
<%-- Stand-in for SharePoint's generic list form address: redirects to the list's form. --%>
