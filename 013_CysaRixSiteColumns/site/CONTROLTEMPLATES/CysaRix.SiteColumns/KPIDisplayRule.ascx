<%@ Control Language="C#" Inherits="CysaRix.SiteColumns.KPIDisplayRule, CysaRix.SiteColumns.KPI" %>
<%-- A KPI's display rules: which values are better, the goal and the warning level (fixed numbers,
     or with AllowDynamicValues a fixed number or another column of the item), and the icon shown
     for each state. --%>
<table class="ms-authoringcontrols">
  <tr>
    <td colspan="3"><asp:Literal ID="LiteralRulesBetterValuesAre" runat="server" /> <asp:DropDownList ID="DropDownBetterValue" runat="server" /></td>
  </tr>
  <tr>
    <td><asp:Literal ID="LiteralRuleGoalDisplay" runat="server" /> <asp:Image ID="ImageOK" runat="server" /></td>
    <td><asp:Label ID="LiteralRulesGoalCondition" runat="server" /></td>
    <td>
      <span id="ctrlGoalSimple" runat="server"><asp:TextBox ID="txtGoalValue" runat="server" Columns="8" /></span>
      <span id="ctrlGoalExtended" runat="server">
        <asp:RadioButton ID="radioGoalStatic" runat="server" GroupName="GoalSource" /> <asp:TextBox ID="txtGoalStaticValue" runat="server" Columns="8" /><br />
        <asp:RadioButton ID="radioGoalColumn" runat="server" GroupName="GoalSource" /> <asp:DropDownList ID="listGoalColumn" runat="server" />
      </span>
      <asp:Literal ID="LiteralGoalValue" runat="server" />
    </td>
  </tr>
  <tr>
    <td><asp:Literal ID="LiteralRulesWarningDisplay" runat="server" /> <asp:Image ID="ImageWarning" runat="server" /></td>
    <td><asp:Label ID="LiteralRulesWarningCondition" runat="server" /></td>
    <td>
      <span id="ctrlWarningSimple" runat="server"><asp:TextBox ID="txtWarningValue" runat="server" Columns="8" /></span>
      <span id="ctrlWarningExtended" runat="server">
        <asp:RadioButton ID="radioWarningStatic" runat="server" GroupName="WarningSource" /> <asp:TextBox ID="txtWarningStaticValue" runat="server" Columns="8" /><br />
        <asp:RadioButton ID="radioWarningColumn" runat="server" GroupName="WarningSource" /> <asp:DropDownList ID="listWarningColumn" runat="server" />
      </span>
      <asp:Literal ID="LiteralWarningValue" runat="server" />
    </td>
  </tr>
  <tr>
    <td><asp:Literal ID="LiteralRulesOtherwiseDisplay" runat="server" /> <asp:Image ID="ImageProblem" runat="server" /></td>
    <td colspan="2"><asp:Literal ID="LiteralRulesOtherwiseCondition" runat="server" /></td>
  </tr>
</table>
