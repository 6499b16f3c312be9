<%@ Page Language="C#" Inherits="CysaRix.SiteColumns.KPIProxyPage, CysaRix.SiteColumns.KPI" %>
