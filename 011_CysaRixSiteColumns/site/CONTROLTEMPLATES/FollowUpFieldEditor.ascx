<%@ Control Language="C#" Inherits="CysaRix.SiteColumns.FollowUpFieldEditor, CysaRix.SiteColumns.FollowUp" %>
<%@ Register TagPrefix="wssuc" TagName="InputFormSection" Src="~/_controltemplates/inputformsection.ascx" %>
<%@ Register TagPrefix="wssuc" TagName="InputFormControl" Src="~/_controltemplates/inputformcontrol.ascx" %>
<%-- The Follow-up column's settings on the column pages (the section converting a date and time
     column to it and back is added by the editor): the status image, the description shown and
     the "complete" option. --%>
<wssuc:InputFormSection ID="ifsFollowUpSettings" runat="server">
  <Template_InputFormControls>
    <wssuc:InputFormControl ID="ifcFollowUp" runat="server">
      <Template_Control>
        <asp:CheckBox ID="chkShowStatusImage" runat="server" />
        <br /><asp:Label ID="lbShowDescriptionAs" runat="server" AssociatedControlID="rblDescriptionMode" />
        <asp:RadioButtonList ID="rblDescriptionMode" runat="server" />
        <asp:CheckBox ID="chkShowCompleteOption" runat="server" />
      </Template_Control>
    </wssuc:InputFormControl>
  </Template_InputFormControls>
</wssuc:InputFormSection>
