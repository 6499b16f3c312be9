<%@ Control Language="C#" Inherits="CysaRix.SiteColumns.KPIFieldEditor, CysaRix.SiteColumns.KPI" %>
<%@ Register TagPrefix="wssuc" TagName="InputFormSection" Src="~/_controltemplates/inputformsection.ascx" %>
<%@ Register TagPrefix="wssuc" TagName="InputFormControl" Src="~/_controltemplates/inputformcontrol.ascx" %>
<%@ Register TagPrefix="kpi" TagName="DisplayRule" Src="~/_controltemplates/CysaRix.SiteColumns/KPIDisplayRule.ascx" %>
<%@ Register TagPrefix="kpi" TagName="DisplayValue" Src="~/_controltemplates/CysaRix.SiteColumns/KPIDisplayValue.ascx" %>
<%@ Register TagPrefix="kpi" TagName="ListValueCalculation" Src="~/_controltemplates/CysaRix.SiteColumns/KPIListValueCalculation.ascx" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%-- The KPI column's settings on the column pages: where the indicator takes its value (a formula
     over the item's columns, a fixed list's view, a list given by an item's column, or each item's
     own settings) and how it is calculated; the display rules (goal, warning, better values); how
     it is shown (icons, values); and the details link. --%>
<script type="text/javascript" src="/_layouts/CysaRix.SiteColumns/kpi.js"></script>
<wssuc:InputFormSection ID="FormSectionIndicatorValue" runat="server">
  <Template_Description>
    <asp:Literal ID="LiteralIndicatorValueDescription" runat="server" />
  </Template_Description>
  <Template_InputFormControls>
    <wssuc:InputFormControl ID="FormIndicatorValueType" runat="server">
      <Template_Control>
        <asp:Literal ID="LiteralDataSourceDescription" runat="server" />
        <asp:RadioButton ID="RadioIndicatorCurrentItem" runat="server" GroupName="IndicatorType" AutoPostBack="true" /><br />
        <asp:RadioButton ID="RadioIndicatorFixedList" runat="server" GroupName="IndicatorType" AutoPostBack="true" /><br />
        <asp:RadioButton ID="RadioIndicatorDynamicList" runat="server" GroupName="IndicatorType" AutoPostBack="true" /><br />
        <asp:RadioButton ID="RadioIndicatorUserDefined" runat="server" GroupName="IndicatorType" AutoPostBack="true" />
      </Template_Control>
    </wssuc:InputFormControl>
    <wssuc:InputFormControl ID="InputFormSite" runat="server" Visible="false" />
    <wssuc:InputFormControl ID="InputFormList" runat="server" Visible="false" />
    <wssuc:InputFormControl ID="InputFormView" runat="server" Visible="false" />
    <wssuc:InputFormControl ID="InputFormCalculation" runat="server">
      <Template_Control>
        <kpi:ListValueCalculation ID="FixedListCalculationControl" runat="server" CalculationBehavior="Fixed" InsideFormSection="false" />
        <kpi:ListValueCalculation ID="DynamicListCalculationControl" runat="server" CalculationBehavior="Dynamic" InsideFormSection="false" />
        <SharePoint:InputFormCustomValidator ID="ValidatorValueCalculation" runat="server" OnServerValidate="ValidateValueCalculation" Display="Dynamic" />
      </Template_Control>
    </wssuc:InputFormControl>
    <wssuc:InputFormControl ID="InputFormFormula" runat="server">
      <Template_Control>
        <asp:Literal ID="LiteralFormFormula" runat="server" /><br />
        <asp:Label ID="LabelFormula" runat="server" AssociatedControlID="TextFormula" /><br />
        <asp:TextBox ID="TextFormula" runat="server" TextMode="MultiLine" Rows="3" CssClass="ms-long" /><br />
        <asp:Label ID="LabelInsertColumn" runat="server" AssociatedControlID="ListFormulaFields" /><br />
        <asp:ListBox ID="ListFormulaFields" runat="server" Rows="6" /><br />
        <a id="LinkAddFormula" runat="server"></a>
      </Template_Control>
    </wssuc:InputFormControl>
    <wssuc:InputFormControl ID="InputFormUpdateRules" runat="server">
      <Template_Control>
        <asp:RadioButton ID="RadioRecalculateforEveryViewer" runat="server" GroupName="UpdateRules" /><br />
        <asp:RadioButton ID="RadioManuallyUpdate" runat="server" GroupName="UpdateRules" />
      </Template_Control>
    </wssuc:InputFormControl>
    <wssuc:InputFormControl ID="InputFormShowDescription" runat="server">
      <Template_Control>
        <asp:CheckBox ID="CheckShowDescription" runat="server" />
      </Template_Control>
    </wssuc:InputFormControl>
  </Template_InputFormControls>
</wssuc:InputFormSection>
<wssuc:InputFormSection ID="FormSectionKPIDisplayRules" runat="server">
  <Template_Description>
    <asp:Literal ID="LiteralKPIDisplayRules" runat="server" />
  </Template_Description>
  <Template_InputFormControls>
    <wssuc:InputFormControl ID="InputFormRules" runat="server">
      <Template_Control>
        <kpi:DisplayRule ID="DisplayRule" runat="server" AllowDynamicValues="true" />
        <SharePoint:InputFormCustomValidator ID="ValidatorKPIDisplayRules" runat="server" OnServerValidate="ValidateKPIDisplayRules" Display="Dynamic" />
      </Template_Control>
    </wssuc:InputFormControl>
    <wssuc:InputFormControl ID="InputFormDisplayValue" runat="server">
      <Template_Control>
        <kpi:DisplayValue ID="DisplayValue" runat="server" />
      </Template_Control>
    </wssuc:InputFormControl>
  </Template_InputFormControls>
</wssuc:InputFormSection>
<wssuc:InputFormSection ID="FormSectionDetailsLink" runat="server">
  <Template_Description>
    <asp:Literal ID="LiteralDetailsLink" runat="server" />
  </Template_Description>
  <Template_InputFormControls>
    <wssuc:InputFormControl ID="InputFormDetailsPage" runat="server">
      <Template_Control>
        <asp:Literal ID="LiteralDetailsPage" runat="server" /><br />
        <asp:TextBox ID="txtDetailsPage" runat="server" CssClass="ms-long" /> <a id="LinkTestUrl" runat="server"></a><br />
        <span class="ms-formdescription"><asp:Literal ID="LiteralDetailsPageExample" runat="server" /> <asp:Literal ID="LiteralDetailsPageExampleHTML" runat="server" /></span>
      </Template_Control>
    </wssuc:InputFormControl>
  </Template_InputFormControls>
</wssuc:InputFormSection>
