<%@ Control Language="C#" Inherits="Microsoft.SharePoint.WebControls.ToolBar, Microsoft.SharePoint" %>
<%-- Stand-in for SharePoint's toolbar user control: a row of the buttons a page adds. --%>
