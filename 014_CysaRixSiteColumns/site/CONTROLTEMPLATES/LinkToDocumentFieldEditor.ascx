<%@ Control Language="C#" Inherits="CysaRix.SiteColumns.LinkToDocumentFieldEditor, CysaRix.SiteColumns.LinkToDocument" %>
<%@ Register TagPrefix="wssuc" TagName="InputFormSection" Src="~/_controltemplates/inputformsection.ascx" %>
<%@ Register TagPrefix="wssuc" TagName="InputFormControl" Src="~/_controltemplates/inputformcontrol.ascx" %>
<%@ Register TagPrefix="Common" Namespace="CysaRix.SharePoint.Common" Assembly="CysaRix.SharePoint.Common" %>
<%-- The Link to document column's settings on the column pages: multiple values, the icon, title
     editing, what may be picked (folders, files or both) and the root the dialog starts from. --%>
<wssuc:InputFormSection ID="SectionLinkSettings" runat="server" Title="Link settings">
  <Template_InputFormControls>
    <wssuc:InputFormControl ID="FormLinkOptions" runat="server">
      <Template_Control>
        <asp:CheckBox ID="CheckAllowMultiValues" runat="server" /><br />
        <asp:CheckBox ID="CheckDisplayIcon" runat="server" /><br />
        <asp:CheckBox ID="CheckAllowEditTitle" runat="server" /><br />
        <asp:Label ID="LiteralAllowSelect" runat="server" /><br />
        <asp:RadioButton ID="RadioFoldersOnly" runat="server" GroupName="AllowSelect" /><br />
        <asp:RadioButton ID="RadioFoldersAndFiles" runat="server" GroupName="AllowSelect" /><br />
        <asp:RadioButton ID="RadioFilesOnly" runat="server" GroupName="AllowSelect" /><br />
        <asp:Label ID="LiteralChooseRootDoc" runat="server" /><br />
        <Common:UrlPicker ID="UrlPickerRootDoc" runat="server" />
      </Template_Control>
    </wssuc:InputFormControl>
  </Template_InputFormControls>
</wssuc:InputFormSection>
