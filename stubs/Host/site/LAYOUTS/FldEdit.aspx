<%@ Page Language="C#" MasterPageFile="~/_layouts/v4.master" Inherits="CysaRix.Host.Pages.FieldEditPage, CysaRix.Host" %>
<%@ Register TagPrefix="wssuc" TagName="InputFormSection" Src="~/_controltemplates/inputformsection.ascx" %>
<%-- Stand-in for SharePoint's column pages (FldNew.aspx, FldEdit.aspx, FldEditEx.aspx): name, type,
     and the standard settings or the field type's editor control; a new column's "Add to default view". --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">Column</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server">Column</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
  <table>
    <tr><td>Column name:</td><td><asp:TextBox ID="FieldTitle" runat="server" /></td></tr>
    <tr><td>Description:</td><td><asp:TextBox ID="FieldDescription" runat="server" TextMode="MultiLine" /></td></tr>
    <tr><td>Require a value:</td><td><asp:CheckBox ID="FieldRequired" runat="server" /></td></tr>
    <tr><td>Type:</td><td><asp:RadioButtonList ID="FieldType" runat="server" AutoPostBack="true" /></td></tr>
  </table>
  <asp:PlaceHolder ID="StandardSettings" runat="server">
    <p>Choices (one per line): <asp:TextBox ID="Choices" runat="server" TextMode="MultiLine" /></p>
    <p><asp:CheckBox ID="AppendOnly" runat="server" Text="Append changes to existing text (multiple lines of text)" /></p>
    <p>Lookup list: <asp:DropDownList ID="LookupList" runat="server" /> column: <asp:TextBox ID="LookupField" runat="server" Text="Title" /></p>
  </asp:PlaceHolder>
  <table>
    <asp:PlaceHolder ID="Editor" runat="server" />
    <wssuc:InputFormSection ID="OptionalSettings" runat="server" Title="Additional Column Settings">
      <Template_InputFormControls>
        <tr><td><asp:CheckBox ID="onetidIOAddToDefView" runat="server" Text="Add to default view" Checked="true" /></td></tr>
      </Template_InputFormControls>
    </wssuc:InputFormSection>
  </table>
  <asp:Label ID="Message" runat="server" CssClass="ms-formvalidation" />
  <p>
    <asp:Button ID="OkButton" runat="server" Text="OK" OnClick="Ok_Click" />
    <asp:Button ID="onetidDeleteItem" runat="server" Text="Delete" OnClick="Delete_Click" CausesValidation="false" UseSubmitBehavior="false" OnClientClick="if (!confirm('Delete this column?')) return false;" />
  </p>
</asp:Content>
