<%@ Control Language="C#" Inherits="Microsoft.SharePoint.WebControls.InputFormControl, Microsoft.SharePoint" %>
<%-- Stand-in for SharePoint's settings-page input (its label and Template_Control). --%>
