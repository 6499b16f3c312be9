<%@ WebHandler Language="C#" Class="CysaRix.SiteColumns.FlexibleLinkHandler, CysaRix.SiteColumns.LinkToDocument" %>
