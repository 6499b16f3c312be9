<%@ Control Language="C#" Inherits="CysaRix.SiteColumns.KPIDisplayValue, CysaRix.SiteColumns.KPI" %>
<%-- How a KPI is shown: the icon alone or with the goal and the value, the icon set, and the
     captions of the goal and the value. --%>
<table class="ms-authoringcontrols">
  <tr>
    <td><asp:Literal ID="LiteralShowValue" runat="server" /></td>
    <td><asp:DropDownList ID="DropDownShowValue" runat="server" /></td>
  </tr>
  <tr>
    <td><asp:Literal ID="LiteraStatusIcons" runat="server" /></td>
    <td><asp:DropDownList ID="DropDownStatusIcon" runat="server" />
      <asp:Image ID="ImageOK" runat="server" /> <asp:Image ID="ImageWarning" runat="server" /> <asp:Image ID="ImageProblem" runat="server" /></td>
  </tr>
  <tr>
    <td><asp:Literal ID="LiteralGoalText" runat="server" /></td>
    <td><asp:TextBox ID="txtGoalText" runat="server" /></td>
  </tr>
  <tr>
    <td><asp:Literal ID="LiteralValueText" runat="server" /></td>
    <td><asp:TextBox ID="txtValueText" runat="server" /></td>
  </tr>
</table>
