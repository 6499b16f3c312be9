<%@ Control Language="C#" Inherits="CysaRix.SiteColumns.CrossSiteLookupFieldEditor, CysaRix.SiteColumns.CrossSiteLookup" %>
<%@ Register TagPrefix="wssuc" TagName="InputFormSection" Src="~/_controltemplates/inputformsection.ascx" %>
<%@ Register TagPrefix="wssuc" TagName="InputFormControl" Src="~/_controltemplates/inputformcontrol.ascx" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%-- The Cross-site lookup column's settings on the column pages: the web and list looked up (fixed
     once the column exists), the column shown, filters by view and folder, the picker dialog and
     its columns, multiple values, adding new items (online or through the new form), item editing,
     dependent columns, the default value and the datasheet (compatibility) mode. --%>
<script type="text/javascript" src="/_layouts/CysaRix.SiteColumns/crosssitelookupeditor.js"></script>
<wssuc:InputFormSection ID="ifsLookupColumnSettings" runat="server">
  <Template_InputFormControls>
    <wssuc:InputFormControl ID="ifcGetInformationInThisSite" runat="server">
      <Template_Control>
        <asp:DropDownList ID="DropDownWeb" runat="server" AutoPostBack="true" OnSelectedIndexChanged="SelectedTargetWebChanged" />
        <asp:Label ID="LabelWeb" runat="server" />
      </Template_Control>
    </wssuc:InputFormControl>
    <wssuc:InputFormControl ID="ifcGetInformationInThisList" runat="server">
      <Template_Control>
        <asp:DropDownList ID="DropDownList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="SelectedTargetListChanged" />
        <asp:Label ID="LabelList" runat="server" />
      </Template_Control>
    </wssuc:InputFormControl>
    <wssuc:InputFormControl ID="ifcDisplayColumn" runat="server">
      <Template_Control>
        <asp:DropDownList ID="DropDownField" runat="server" />
        <br /><asp:CheckBox ID="CheckAllowMultiValue" runat="server" Text="Allow multiple values" />
        <span id="SpanDocLibWarning" runat="server" class="ms-formvalidation" visible="false"></span>
        <br /><asp:CheckBox ID="cbxUnlimitedLengthInDocLib" runat="server" Text="Allow unlimited length in document libraries" />
        <span id="SpanLengthWarning" runat="server" class="ms-formvalidation" visible="false"></span>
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
    <wssuc:InputFormControl ID="ifcItemsAdding" runat="server">
      <Template_Control>
        <asp:Literal ID="LiteralItemAdding" runat="server" />
        <br /><asp:RadioButton ID="RadioNoAdding" runat="server" GroupName="ItemsAdding" />
        <br /><asp:RadioButton ID="RadioCustomAdding" runat="server" GroupName="ItemsAdding" />
        <table id="TableAddNewLink" runat="server">
          <tr>
            <td><asp:Literal ID="LiteralAddNewLinkText" runat="server" /></td>
            <td><asp:TextBox ID="TextAddNewLinkText" runat="server" /></td>
          </tr>
        </table>
        <br /><asp:RadioButton ID="RadioOnlineAdding" runat="server" GroupName="ItemsAdding" />
        <table id="TableAddNew" runat="server">
          <tr>
            <td><asp:Literal ID="LiteralAddNewButtonText" runat="server" /></td>
            <td><asp:TextBox ID="TextAddNewButtonText" runat="server" /></td>
          </tr>
        </table>
      </Template_Control>
    </wssuc:InputFormControl>
    <wssuc:InputFormControl ID="ifcItemsEditing" runat="server">
      <Template_Control>
        <asp:Literal ID="LiteralItemEditing" runat="server" />
        <asp:RadioButtonList ID="listItemsEditing" runat="server" />
      </Template_Control>
    </wssuc:InputFormControl>
    <wssuc:InputFormControl ID="ifcLabelDependentLookupFields" runat="server">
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
