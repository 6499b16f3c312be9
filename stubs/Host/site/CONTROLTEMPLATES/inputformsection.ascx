<%@ Control Language="C#" Inherits="Microsoft.SharePoint.WebControls.InputFormSection, Microsoft.SharePoint" %>
<%-- Stand-in for SharePoint's settings-page section (its Template_InputFormControls, title, description). --%>
