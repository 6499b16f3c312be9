<%@ Control Language="C#" Inherits="CysaRix.SiteColumns.DateTimeFieldEditor, CysaRix.SiteColumns.DateTime" %>
<%@ Register TagPrefix="wssuc" TagName="InputFormSection" Src="~/_controltemplates/inputformsection.ascx" %>
<%@ Register TagPrefix="wssuc" TagName="InputFormControl" Src="~/_controltemplates/inputformcontrol.ascx" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%-- The Date and Time column's settings on the column pages: date only or date and time, the default
     value (none, today or a fixed date in its calendar) and the minimum and maximum dates (their
     calendars are made by the editor). --%>
<SharePoint:ScriptLink runat="server" Name="CysaRix.SiteColumns/datetime.js" />
<wssuc:InputFormSection ID="FormSection" runat="server">
  <Template_InputFormControls>
    <wssuc:InputFormControl ID="ifcFormat" runat="server" LabelText="Date and Time Format:">
      <Template_Control>
        <asp:RadioButton ID="RadioDateOnly" runat="server" GroupName="Format" Text="Date Only" />
        <asp:RadioButton ID="RadioDateTime" runat="server" GroupName="Format" Text="Date &amp; Time" />
      </Template_Control>
    </wssuc:InputFormControl>
    <wssuc:InputFormControl ID="ifcDefault" runat="server" LabelText="Default value:">
      <Template_Control>
        <asp:RadioButton ID="RadioDefaultNone" runat="server" GroupName="Default" Text="(None)" /><br />
        <asp:RadioButton ID="RadioDefaultToday" runat="server" GroupName="Default" Text="Today's Date" /><br />
        <asp:RadioButton ID="RadioDefaultSet" runat="server" GroupName="Default" />
        <span id="Label_RadioDefaultSet" runat="server"></span>
      </Template_Control>
    </wssuc:InputFormControl>
    <wssuc:InputFormControl ID="ifcLimits" runat="server" LabelText="Minimum and maximum date (leave empty for none):">
      <Template_Control>
        <table>
          <tr><td>Minimum:</td><td id="CellMinDate" runat="server"></td></tr>
          <tr><td>Maximum:</td><td id="CellMaxDate" runat="server"></td></tr>
        </table>
        <SharePoint:InputFormCustomValidator ID="ValidatorDateTimeValues" runat="server" OnServerValidate="ValidateDateTimeValueSettings" Display="Dynamic" />
      </Template_Control>
    </wssuc:InputFormControl>
  </Template_InputFormControls>
</wssuc:InputFormSection>
