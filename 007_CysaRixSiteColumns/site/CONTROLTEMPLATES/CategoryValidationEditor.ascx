<%@ Control Language="C#" Inherits="CysaRix.SiteColumns.CategoryValidationEditor, CysaRix.SiteColumns.Category" %>
<%@ Register TagPrefix="wssuc" TagName="InputFormSection" Src="~/_controltemplates/inputformsection.ascx" %>
<%@ Register TagPrefix="wssuc" TagName="InputFormControl" Src="~/_controltemplates/inputformcontrol.ascx" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%-- The Category column's validation settings, as SharePoint's column pages give them: the formula
     an item's value must meet, and the message shown when it does not. --%>
<wssuc:InputFormSection ID="ifsColumnValidation" runat="server" Title="Column Validation" Collapsible="true"
    Description="Specify the formula you want to use to validate the data in this column when new items are saved to this list. The formula must evaluate to TRUE for validation to pass. Type descriptive text that will help site visitors understand what is needed for a valid entry in this column; it is shown when the formula is not met.">
  <Template_InputFormControls>
    <wssuc:InputFormControl ID="ifcFormula" runat="server" LabelText="Formula:" ExampleText="Example: =[Category]&lt;&gt;&quot;Closed&quot;">
      <Template_Control>
        <SharePoint:InputFormTextBox ID="VldFormula" runat="server" TextMode="MultiLine" Rows="5" Columns="40" />
      </Template_Control>
    </wssuc:InputFormControl>
    <wssuc:InputFormControl ID="ifcMessage" runat="server" LabelText="User message:">
      <Template_Control>
        <SharePoint:InputFormTextBox ID="VldMessage" runat="server" TextMode="MultiLine" Rows="3" Columns="40" />
      </Template_Control>
    </wssuc:InputFormControl>
  </Template_InputFormControls>
</wssuc:InputFormSection>
