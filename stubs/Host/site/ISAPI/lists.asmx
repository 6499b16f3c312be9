<%@ WebService Language="C#" Class="Microsoft.SharePoint.SoapServer.ListsService, Microsoft.SharePoint" %>
