<%@ Control Language="C#" Inherits="CysaRix.SiteColumns.KPIListValueCalculation, CysaRix.SiteColumns.KPI" %>
<%@ Register TagPrefix="wssuc" TagName="InputFormControl" Src="~/_controltemplates/inputformcontrol.ascx" %>
<%-- Where a list-based KPI takes its value: a site, list and view (fixed), or an item's column
     holding a site address and a view address (dynamic); and how: the number of items in the
     view, the percentage of them in a second view, the sum/average/minimum/maximum of a column,
     or a column of the first or last item. --%>
<wssuc:InputFormControl ID="InputFormSite" runat="server">
  <Template_Control>
    <asp:Literal ID="LiteralSite" runat="server" /><br />
    <asp:DropDownList ID="DropDownWeb" runat="server" AutoPostBack="true" OnSelectedIndexChanged="SelectedTargetWebChanged" />
  </Template_Control>
</wssuc:InputFormControl>
<wssuc:InputFormControl ID="InputFormList" runat="server">
  <Template_Control>
    <asp:Literal ID="LiteralList" runat="server" /><br />
    <asp:DropDownList ID="DropDownList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="SelectedTargetListChanged" />
  </Template_Control>
</wssuc:InputFormControl>
<wssuc:InputFormControl ID="InputFormView" runat="server">
  <Template_Control>
    <asp:Literal ID="LiteralView" runat="server" /><br />
    <asp:DropDownList ID="DropDownView" runat="server" />
  </Template_Control>
</wssuc:InputFormControl>
<wssuc:InputFormControl ID="InputFormSiteColumn" runat="server">
  <Template_Control>
    <asp:Literal ID="LiteralSiteColumn" runat="server" /><br />
    <asp:DropDownList ID="DropDownWebColumn" runat="server" /><br />
    <span class="ms-formdescription"><asp:Literal ID="LiteralSiteColumnDesc" runat="server" /></span>
  </Template_Control>
</wssuc:InputFormControl>
<wssuc:InputFormControl ID="InputFormListViewUrl" runat="server">
  <Template_Control>
    <asp:Literal ID="LiteralListViewUrl" runat="server" /><br />
    <asp:TextBox ID="TxtListViewUrl" runat="server" CssClass="ms-long" /><br />
    <span class="ms-formdescription"><asp:Literal ID="LiteralListViewUrlDesc" runat="server" />
      <asp:Literal ID="LiteralListViewUrlExample" runat="server" /> <asp:Literal ID="LiteralListViewUrlExampleText" runat="server" /></span>
  </Template_Control>
</wssuc:InputFormControl>
<wssuc:InputFormControl ID="InputFormCalculation" runat="server">
  <Template_Control>
    <asp:Literal ID="LiteralCalculation" runat="server" /><br />
    <asp:RadioButton ID="RadioNumberOfItemsInView" runat="server" GroupName="CalculationType" /><br />
    <asp:RadioButton ID="RadioPercentageOfItemsInView" runat="server" GroupName="CalculationType" /><br />
    <asp:Literal ID="LiteralPercentageListView" runat="server" />
    <asp:DropDownList ID="DropDownCalculationView" runat="server" /><asp:TextBox ID="TxtCalculationView" runat="server" CssClass="ms-long" /><br />
    <span class="ms-formdescription"><asp:Literal ID="LiteralPercentageExampleCaption" runat="server" /> <asp:Literal ID="LiteralPercentageExample" runat="server" /></span><br />
    <asp:RadioButton ID="RadioCalculationUsingAllItems" runat="server" GroupName="CalculationType" /><br />
    <asp:DropDownList ID="DropDownCalculationValue" runat="server" /> <asp:Literal ID="LiteralCalculationOf" runat="server" />
    <asp:DropDownList ID="DropDownCalculationField" runat="server" /><asp:TextBox ID="TxtCalculationField" runat="server" /><br />
    <asp:RadioButton ID="RadioAggregationFunction" runat="server" GroupName="CalculationType" /><br />
    <asp:DropDownList ID="DropDownAggFuncType" runat="server" /> <asp:Literal ID="LiteralAggColumn" runat="server" />
    <asp:DropDownList ID="DropDownAggFuncField" runat="server" /><asp:TextBox ID="TxtAggFuncField" runat="server" />
  </Template_Control>
</wssuc:InputFormControl>
