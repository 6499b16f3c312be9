<%@ Control Language="C#" Inherits="CysaRix.WebParts.CalendarSelectPicker, CysaRix.WebParts.ProfessionalCalendar" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%-- The calendar source picker's column chooser (CalendarSelectPicker): the available columns, the
     selected ones in their order, and the buttons moving them. --%>
<SharePoint:GroupedItemPicker ID="PickerShowFieldsPicker" runat="server" CandidateControlId="SelectCandidate" ResultControlId="SelectResult" AddButtonId="AddButton" RemoveButtonId="RemoveButton" />
<table class="ms-selectpicker" cellpadding="0" cellspacing="2">
  <tr>
    <td><asp:Label ID="LabelAvailableColumns" runat="server" /></td>
    <td></td>
    <td><asp:Label ID="LabelSelectedColumns" runat="server" /></td>
    <td></td>
  </tr>
  <tr>
    <td><SharePoint:SPHtmlSelect ID="SelectCandidate" runat="server" multiple="true" size="8" Width="160" /></td>
    <td valign="middle">
      <button id="AddButton" runat="server" type="button">Add &gt;</button><br />
      <button id="RemoveButton" runat="server" type="button">&lt; Remove</button>
    </td>
    <td><SharePoint:SPHtmlSelect ID="SelectResult" runat="server" multiple="true" size="8" Width="160" /></td>
    <td valign="middle">
      <button id="ButtonUp" runat="server" type="button">Up</button><br />
      <button id="ButtonDown" runat="server" type="button">Down</button>
    </td>
  </tr>
</table>
