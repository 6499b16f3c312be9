<%@ Control Language="C#" Inherits="CysaRix.SiteColumns.DiscussionFieldEditor, CysaRix.SiteColumns.Discussion" %>
<%@ Register TagPrefix="wssuc" TagName="InputFormSection" Src="~/_controltemplates/inputformsection.ascx" %>
<%@ Register TagPrefix="wssuc" TagName="InputFormControl" Src="~/_controltemplates/inputformcontrol.ascx" %>
<%-- The Discussion column's settings on the column pages: the signature (user, date mode, position),
     the order of the entries, the list view, who may edit entries, and, for a new list column, the
     multi-line text column whose entries it imports. --%>
<wssuc:InputFormSection ID="ifsDiscussionColumnSettings" runat="server">
  <Template_InputFormControls>
    <wssuc:InputFormControl ID="ifcSignature" runat="server">
      <Template_Control>
        <asp:CheckBox ID="chkShowUser" runat="server" />
        <br /><asp:Label ID="lbShowDateLike" runat="server" AssociatedControlID="rblDateMode" />
        <asp:RadioButtonList ID="rblDateMode" runat="server" />
        <asp:Label ID="lblSignaturePosition" runat="server" AssociatedControlID="RadioSignaturePosition" />
        <asp:RadioButtonList ID="RadioSignaturePosition" runat="server" />
      </Template_Control>
    </wssuc:InputFormControl>
    <wssuc:InputFormControl ID="ifcEntries" runat="server">
      <Template_Control>
        <asp:Label ID="lblChronologicalOrder" runat="server" AssociatedControlID="RadioChronologicalOrder" />
        <asp:RadioButtonList ID="RadioChronologicalOrder" runat="server" />
        <asp:CheckBox ID="chkShowInListView" runat="server" />
        <br /><asp:Label ID="lblCommentEditing" runat="server" AssociatedControlID="CheckCommentEditing" />
        <asp:CheckBoxList ID="CheckCommentEditing" runat="server" />
      </Template_Control>
    </wssuc:InputFormControl>
  </Template_InputFormControls>
</wssuc:InputFormSection>
<wssuc:InputFormSection ID="ifsDiscussionImportData" runat="server">
  <Template_InputFormControls>
    <wssuc:InputFormControl ID="ifcImport" runat="server">
      <Template_Control>
        <asp:Label ID="LabelImportTitle" runat="server" AssociatedControlID="DDLImportColumn" />
        <asp:DropDownList ID="DDLImportColumn" runat="server" />
      </Template_Control>
    </wssuc:InputFormControl>
  </Template_InputFormControls>
</wssuc:InputFormSection>
