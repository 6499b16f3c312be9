<%@ Control Language="C#" Inherits="CysaRix.SiteColumns.ImageUploadSizeEditor, CysaRix.SiteColumns.ImageUpload" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%-- A picture size of the Image upload column (list views, or item forms): the original size, a
     size given, a maximum size, or (item forms) the same as in list views. --%>
<table class="ms-authoringcontrols">
  <tr id="TRImageSizeAsInListViews" runat="server">
    <td><asp:RadioButton ID="RadioUseTheSameAsInListViews" runat="server" GroupName="ImageSize" /></td>
  </tr>
  <tr>
    <td><asp:RadioButton ID="RadioDefaultSize" runat="server" GroupName="ImageSize" /></td>
  </tr>
  <tr>
    <td>
      <asp:RadioButton ID="RadioSpecifySize" runat="server" GroupName="ImageSize" />
      <table id="TableSpecifySizeContent" runat="server">
        <tr>
          <td><asp:Literal ID="LiteralWidth" runat="server" /></td>
          <td><asp:TextBox ID="TextImageWidth" runat="server" Columns="5" CssClass="ms-input" /></td>
          <td><asp:Literal ID="LiteralHeight" runat="server" /></td>
          <td><asp:TextBox ID="TextImageHeight" runat="server" Columns="5" CssClass="ms-input" /></td>
        </tr>
      </table>
      <SharePoint:InputFormCustomValidator ID="ValidatorImageSize" runat="server" OnServerValidate="ValidateImageSize" Display="Dynamic" />
    </td>
  </tr>
  <tr>
    <td>
      <asp:RadioButton ID="RadioLimitSize" runat="server" GroupName="ImageSize" />
      <table id="TableLimitSizeContent" runat="server">
        <tr>
          <td><asp:Literal ID="LiteralMaxWidth" runat="server" /></td>
          <td><asp:TextBox ID="TextImageMaxWidth" runat="server" Columns="5" CssClass="ms-input" /></td>
          <td><asp:Literal ID="LiteralMaxHeight" runat="server" /></td>
          <td><asp:TextBox ID="TextImageMaxHeight" runat="server" Columns="5" CssClass="ms-input" /></td>
        </tr>
      </table>
      <SharePoint:InputFormCustomValidator ID="ValidatorImageMaxSize" runat="server" OnServerValidate="ValidateImageMaxSize" Display="Dynamic" />
    </td>
  </tr>
</table>
