<%@ Control Language="C#" Inherits="CysaRix.SiteColumns.ParentSelectorFieldEditor, CysaRix.SiteColumns.ParentSelector" %>
<%@ Register TagPrefix="wssuc" TagName="InputFormSection" Src="~/_controltemplates/inputformsection.ascx" %>
<%@ Register TagPrefix="wssuc" TagName="InputFormControl" Src="~/_controltemplates/inputformcontrol.ascx" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%-- The Parent selector column's settings on the column pages: the column shown, filters, the
     picker dialog and its columns, multiple values, hierarchy validation, dependent columns, the
     default value and the datasheet (compatibility) mode. --%>
<wssuc:InputFormSection ID="ifsLookupColumnSettings" runat="server">
  <Template_InputFormControls>
    <wssuc:InputFormControl ID="ifcDisplayColumn" runat="server">
      <Template_Control>
        <asp:Label ID="LabelField" runat="server" AssociatedControlID="DropDownField" />
        <asp:DropDownList ID="DropDownField" runat="server" />
        <br /><asp:CheckBox ID="CheckAllowMultiValue" runat="server" Text="Allow multiple values" />
        <span id="SpanDocLibWarning" runat="server" class="ms-formvalidation" visible="false"></span>
        <br /><asp:CheckBox ID="cbxUnlimitedLengthInDocLib" runat="server" Text="Allow unlimited length in document libraries" />
        <span id="SpanLengthWarning" runat="server" class="ms-formvalidation" visible="false"></span>
        <br /><asp:CheckBox ID="CheckHierarchicalIntegrity" runat="server" />
        <br /><asp:CheckBox ID="CheckUseFilterByView" runat="server" AutoPostBack="true" />
        <div id="CellListViewFilter" runat="server"><asp:DropDownList ID="DropDownView" runat="server" /></div>
        <br /><asp:CheckBox ID="CheckUsePickerDialog" runat="server" AutoPostBack="true" />
        <div id="PickerDialogArea" runat="server">
          <asp:Label ID="lbAvailableListColumns" runat="server" /> / <asp:Label ID="lbShowInPickerDialog" runat="server" />
          <SharePoint:GroupedItemPicker ID="PickerShowFieldsPicker" runat="server" CandidateControlId="SelectCandidate" ResultControlId="SelectResult" AddButtonId="AddButton" RemoveButtonId="RemoveButton" />
          <SharePoint:SPHtmlSelect ID="SelectCandidate" runat="server" multiple="true" Width="143" />
          <button id="AddButton" runat="server" type="button">Add &gt;</button>
          <button id="RemoveButton" runat="server" type="button">&lt; Remove</button>
          <SharePoint:SPHtmlSelect ID="SelectResult" runat="server" multiple="true" Width="143" />
          <button id="ButtonUp" runat="server" type="button"></button>
          <button id="ButtonDown" runat="server" type="button"></button>
        </div>
      </Template_Control>
    </wssuc:InputFormControl>
    <wssuc:InputFormControl ID="FormFilterBySubFolder" runat="server">
      <Template_Control>
        <asp:CheckBox ID="CheckUseFilterByFolders" runat="server" AutoPostBack="true" />
        <div id="CellSubFoldersFilter" runat="server"><asp:DropDownList ID="DropDownFolders" runat="server" /></div>
      </Template_Control>
    </wssuc:InputFormControl>
    <wssuc:InputFormControl ID="FormDocumentItemTypes" runat="server">
      <Template_Control>
        <asp:Literal ID="LiteralItemsType" runat="server" />
        <asp:RadioButtonList ID="DocumentRadioItemTypes" runat="server" />
      </Template_Control>
    </wssuc:InputFormControl>
    <wssuc:InputFormControl ID="ifcLabelDependentLookupFields" runat="server" LabelText="Add a column to show each of these additional fields:">
      <Template_Control>
        <asp:CheckBoxList ID="CbxlDependentLookupFields" runat="server" />
      </Template_Control>
    </wssuc:InputFormControl>
    <wssuc:InputFormControl ID="ifcDefaultValue" runat="server">
      <Template_Control>
        <asp:TextBox ID="TextDefaultValue" runat="server" />
      </Template_Control>
    </wssuc:InputFormControl>
  </Template_InputFormControls>
</wssuc:InputFormSection>
<wssuc:InputFormSection ID="ifsCompatibilityMode" runat="server">
  <Template_InputFormControls>
    <wssuc:InputFormControl ID="FormDatabaseMode" runat="server">
      <Template_Control>
        <asp:Literal ID="LiteralCompatibilityModeDescription" runat="server" />
        <asp:RadioButtonList ID="listDatabaseMode" runat="server" />
      </Template_Control>
    </wssuc:InputFormControl>
  </Template_InputFormControls>
</wssuc:InputFormSection>
