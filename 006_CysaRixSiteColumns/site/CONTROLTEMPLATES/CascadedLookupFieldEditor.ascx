<%@ Control Language="C#" Inherits="CysaRix.SiteColumns.CascadedLookupFieldEditor, CysaRix.SiteColumns.CascadedLookup" %>
<%@ Register TagPrefix="wssuc" TagName="InputFormSection" Src="~/_controltemplates/inputformsection.ascx" %>
<%@ Register TagPrefix="wssuc" TagName="InputFormControl" Src="~/_controltemplates/inputformcontrol.ascx" %>
<%-- The Cascaded lookup column's settings on the column pages: the web and list looked up (fixed
     once the column exists), the column shown, the parent column of this list and the column of
     the looked-up list it filters, filters by view and folder, adding new items, multiple values,
     dependent columns, the default value and the datasheet (compatibility) mode. --%>
<script type="text/javascript" src="/_layouts/CysaRix.SiteColumns/cascadedlookupeditor.js"></script>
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
    <wssuc:InputFormControl ID="ifcDispayColumn" runat="server">
      <Template_Control>
        <asp:DropDownList ID="DropDownField" runat="server" />
        <br /><asp:CheckBox ID="CheckAllowMultiValue" runat="server" Text="Allow multiple values" />
        <span id="SpanDocLibWarning" runat="server" class="ms-formvalidation" visible="false"></span>
        <br /><asp:CheckBox ID="cbxUnlimitedLengthInDocLib" runat="server" Text="Allow unlimited length in document libraries" />
        <span id="SpanLengthWarning" runat="server" class="ms-formvalidation" visible="false"></span>
        <br /><asp:CheckBox ID="CheckUseFilterByView" runat="server" AutoPostBack="true" />
        <div id="CellListViewFilter" runat="server"><asp:DropDownList ID="DropDownView" runat="server" /></div>
      </Template_Control>
    </wssuc:InputFormControl>
    <wssuc:InputFormControl ID="ifcParentColumn" runat="server">
      <Template_Control>
        <asp:DropDownList ID="DropDownParentLookupColumn" runat="server" />
        <asp:Label ID="LabelParentColumn" runat="server" Visible="false" />
      </Template_Control>
    </wssuc:InputFormControl>
    <wssuc:InputFormControl ID="ifcFilterColumn" runat="server">
      <Template_Control>
        <asp:DropDownList ID="DropDownCascadedFilterColumn" runat="server" />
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
