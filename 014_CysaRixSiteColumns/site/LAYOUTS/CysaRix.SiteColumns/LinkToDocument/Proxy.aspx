<%@ Page Language="C#" Inherits="CysaRix.SiteColumns.ProxyPage, CysaRix.SiteColumns.LinkToDocument" %>
<%-- The links' tooltip service: for a posted ItemId (a serialized object) it answers "s" and the
     path of web, library, folders and file as links. --%>
