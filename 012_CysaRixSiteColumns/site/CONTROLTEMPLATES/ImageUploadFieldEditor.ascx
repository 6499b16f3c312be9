<%@ Control Language="C#" Inherits="CysaRix.SiteColumns.ImageUploadFieldEditor, CysaRix.SiteColumns.ImageUpload" %>
<%@ Register TagPrefix="wssuc" TagName="InputFormSection" Src="~/_controltemplates/inputformsection.ascx" %>
<%@ Register TagPrefix="wssuc" TagName="InputFormControl" Src="~/_controltemplates/inputformcontrol.ascx" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%-- The Image upload column's settings on the column pages: the file extensions accepted, the
     picture's size in list views and in item forms (ImageSizeEditor.ascx, loaded by the editor),
     the resizing of large pictures on upload and the link to the picture. --%>
<script type="text/javascript" src="/_layouts/CysaRix.SiteColumns/imageupload.js"></script>
<wssuc:InputFormSection ID="ifsImageUploadColumnSettings" runat="server">
  <Template_InputFormControls>
    <wssuc:InputFormControl ID="FormFileExtensions" runat="server">
      <Template_Control>
        <asp:CheckBox ID="CheckBoxUseFilter" runat="server" />
        <div id="DivFileExtensions" runat="server">
          <asp:Label ID="lbChoiseFileExtensions" runat="server" />
          <asp:CheckBoxList ID="CheckBoxList" runat="server" RepeatColumns="3" CssClass="ms-authoringcontrols" />
          <asp:Label ID="lbAdditionalFileExtensions" runat="server" AssociatedControlID="TextBoxAdditionalExtensions" /><br />
          <asp:TextBox ID="TextBoxAdditionalExtensions" runat="server" CssClass="ms-input" /><br />
          <asp:Label ID="lbExample" runat="server" CssClass="ms-formdescription" />
        </div>
      </Template_Control>
    </wssuc:InputFormControl>
    <wssuc:InputFormControl ID="FormImageSize" runat="server">
      <Template_Control>
        <b><asp:Literal ID="LiteralImageSize" runat="server" /></b>
        <div id="contImageSize" runat="server"></div>
      </Template_Control>
    </wssuc:InputFormControl>
    <wssuc:InputFormControl ID="FormImageSizeInItemForm" runat="server">
      <Template_Control>
        <b><asp:Literal ID="LiteralImageSizeInItemForm" runat="server" /></b>
        <div id="contImageSizeInItemForm" runat="server"></div>
      </Template_Control>
    </wssuc:InputFormControl>
    <wssuc:InputFormControl ID="FormResizeImage" runat="server">
      <Template_Control>
        <b><asp:Literal ID="LiteralResizeImage" runat="server" /></b><br />
        <asp:RadioButton ID="RadioResizeNo" runat="server" GroupName="ResizeImage" /><br />
        <asp:RadioButton ID="RadioResizeYes" runat="server" GroupName="ResizeImage" />
        <table id="TableMaxSizeContent" runat="server">
          <tr>
            <td><asp:Literal ID="LiteralMaxWidth" runat="server" /></td>
            <td><asp:TextBox ID="TextMaxWidth" runat="server" Columns="5" CssClass="ms-input" /></td>
          </tr>
          <tr>
            <td><asp:Literal ID="LiteralMaxHeight" runat="server" /></td>
            <td><asp:TextBox ID="TextMaxHeight" runat="server" Columns="5" CssClass="ms-input" /></td>
          </tr>
        </table>
        <SharePoint:InputFormCustomValidator ID="ValidatorMaxSize" runat="server" OnServerValidate="ValidateMaxSize" Display="Dynamic" />
      </Template_Control>
    </wssuc:InputFormControl>
    <wssuc:InputFormControl ID="FormShowAsLink" runat="server">
      <Template_Control>
        <asp:CheckBox ID="CheckShowAsLink" runat="server" />
      </Template_Control>
    </wssuc:InputFormControl>
  </Template_InputFormControls>
</wssuc:InputFormSection>
