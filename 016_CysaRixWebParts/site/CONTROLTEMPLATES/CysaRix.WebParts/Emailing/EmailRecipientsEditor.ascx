<%@ Control Language="C#" Inherits="CysaRix.WebParts.EmailRecipientsEditor, CysaRix.WebParts.Email" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="Email" Namespace="CysaRix.WebParts" Assembly="CysaRix.WebParts.Email" %>
<%-- The recipients of one e-mail box (To, Cc or Bcc): default accounts and addresses, users from a
     column of the current list or from a column of another list (and view), whether the box is
     hidden and whether it can be edited. --%>
<div><asp:Literal ID="TextEmailBoxSpecified" runat="server" /></div>
<Email:EmailPicker ID="EmailPickerBox" runat="server" />
<asp:Panel ID="panelCurrentListColumn" runat="server">
  <asp:CheckBox ID="checkAddFromCurrentList" runat="server" />
  <div id="contCurrentListColumnContainer" runat="server">
    <asp:DropDownList ID="ddlCurrentlListColumn" runat="server" />
    <SharePoint:InputFormCustomValidator ID="InputFormCustomValidator3" runat="server" Display="Dynamic" OnServerValidate="ValidateCurrentListColumn" />
  </div>
</asp:Panel>
<div><asp:CheckBox ID="checkAddFromList" runat="server" /></div>
<div id="contSPListContainer" runat="server">
  <div><asp:Literal ID="LiteralEmailRecipients_List" runat="server" /></div>
  <asp:DropDownList ID="ddlList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="List_SelectedIndexChanged" />
  <SharePoint:InputFormCustomValidator ID="InputFormCustomValidator1" runat="server" Display="Dynamic" OnServerValidate="ValidateEmailRecipientsList" />
  <div><asp:Literal ID="LiteralEmailRecipients_ListView" runat="server" /></div>
  <asp:DropDownList ID="ddlListView" runat="server" />
  <div><asp:Literal ID="LiteralEmailRecipients_Column" runat="server" /></div>
  <asp:DropDownList ID="ddlListColumn" runat="server" />
  <SharePoint:InputFormCustomValidator ID="InputFormCustomValidator2" runat="server" Display="Dynamic" OnServerValidate="ValidateEmailRecipientsListColumn" />
</div>
<div><asp:CheckBox ID="CheckEmailBoxMakeHidden" runat="server" /><asp:Literal ID="literalMakeBoxHiddenAfter" runat="server" Text="<br />" /></div>
<div><asp:CheckBox ID="CheckEmailBoxAllowEditing" runat="server" /></div>
