<%@ Page Language="C#" MasterPageFile="~/_layouts/v4.master" Inherits="CysaRix.WebParts.SendEmailPage, CysaRix.WebParts.Email" %>
<%@ Register TagPrefix="Email" Namespace="CysaRix.WebParts" Assembly="CysaRix.WebParts.Email" %>
<%-- The send page of a list's items (List=, ID= or, Enterprise, selectedItems=id|id; Source=,
     IsDlg=): the Send Email web part filled from the list's e-mail settings and the items; Send
     delivers the mail and returns to Source (or closes the dialog). --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server"><%= PageTitle %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server"><%= PageTitle %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
  <div id="RibbonContainer" runat="server"></div>
  <Email:EmailWebPart ID="EmailWebPart1" runat="server" />
  <div class="ms-formtoolbar"><asp:Button ID="BtnSend" runat="server" CssClass="ms-ButtonHeightWidth" OnClick="BtnSend_Click" /></div>
</asp:Content>
