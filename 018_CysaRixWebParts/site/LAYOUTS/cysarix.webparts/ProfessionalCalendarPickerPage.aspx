<%@ Page Language="C#" MasterPageFile="~/_layouts/pickerdialog.master" Inherits="CysaRix.WebParts.CalendarPickerPage, CysaRix.WebParts.ProfessionalCalendar" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="CysaRix" TagName="SelectPicker" Src="~/_controltemplates/CysaRix.WebParts/CalendarSelectPicker.ascx" %>
<%-- The calendar source picker (CalendarPickerPage), opened from the calendar's tool part: a
     SharePoint list (a web of this site collection or a web's URL, the list, the view) or a SQL
     Server table (server, logon, database, table) with the columns of the events, the tooltip, the
     colours and who sees the source. --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">Calendar</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderAdditionalPageHead" runat="server">
<script type="text/javascript">
// Shows the simple tooltip's column list or the extended tooltip's column chooser.
function Tooltip_Changed(mode, pickerAreaId, listId) {
    document.getElementById(pickerAreaId).style.display = mode == 2 ? "" : "none";
    document.getElementById(listId).style.display = mode == 1 ? "" : "none";
}
// A radio button was chosen: shows what belongs to it and hides what belongs to the other.
function Calendar_CheckChanged(radio, idToShow, idToHide) {
    var show = idToShow ? document.getElementById(idToShow) : null, hide = idToHide ? document.getElementById(idToHide) : null;
    if (show) { show.style.display = radio.checked ? "" : "none"; }
    if (hide) { hide.style.display = radio.checked ? "none" : ""; }
}
</script>
</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderDialogHeaderPageTitle" runat="server"><asp:Literal ID="LiteralCalendarPicker" runat="server" /></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderDialogDescription" runat="server"><asp:Literal ID="LiteralCalendarDescription" runat="server" /></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderDialogBodyMainSection" runat="server">
<SharePoint:InputFormCustomValidator ID="CalendarValidator" runat="server" OnServerValidate="ValidateCalendarSettings" CssClass="ms-error" Display="Dynamic" />
<table class="ms-authoringcontrols" cellpadding="2" cellspacing="0" width="100%">
  <tr>
    <td class="ms-formlabel" nowrap="nowrap"><asp:Literal ID="LiteralCalendarName" runat="server" /></td>
    <td class="ms-formbody"><asp:TextBox ID="TextCalendarName" runat="server" Width="300" /></td>
  </tr>
  <tr>
    <td class="ms-formlabel" nowrap="nowrap"><asp:Literal ID="LiteralDataSource" runat="server" /></td>
    <td class="ms-formbody">
      <asp:RadioButton ID="RadioDataSourceSPList" runat="server" GroupName="DataSource" Checked="true" AutoPostBack="true" /><br />
      <asp:RadioButton ID="RadioDataSourceSQL" runat="server" GroupName="DataSource" AutoPostBack="true" />
    </td>
  </tr>
  <tr id="RowSPSite" runat="server">
    <td runat="server" class="ms-formlabel" nowrap="nowrap"><asp:Literal ID="LiteralSite" runat="server" /></td>
    <td runat="server" class="ms-formbody">
      <asp:RadioButton ID="RadioSiteCurrent" runat="server" GroupName="Site" Checked="true" AutoPostBack="true" />
      <div id="divCurrentSite" runat="server"><asp:DropDownList ID="DDLSite" runat="server" AutoPostBack="true" /></div>
      <asp:RadioButton ID="RadioTypeWebURL" runat="server" GroupName="Site" AutoPostBack="true" />
      <div id="divTypeWebUrl" runat="server">
        <asp:TextBox ID="textWebUrl" runat="server" Width="260" />
        <asp:Button ID="BtnResolveWeb" runat="server" CausesValidation="false" />
      </div>
    </td>
  </tr>
  <tr id="RowSPSiteSep" runat="server"><td runat="server" colspan="2"><hr /></td></tr>
  <tr id="RowSPList" runat="server">
    <td runat="server" class="ms-formlabel" nowrap="nowrap"><asp:Literal ID="LiteralList" runat="server" /></td>
    <td runat="server" class="ms-formbody"><asp:DropDownList ID="DDLList" runat="server" AutoPostBack="true" /></td>
  </tr>
  <tr id="RowSPListview" runat="server">
    <td runat="server" class="ms-formlabel" nowrap="nowrap"><asp:Literal ID="LiteralListView" runat="server" /></td>
    <td runat="server" class="ms-formbody"><asp:DropDownList ID="DDLView" runat="server" AutoPostBack="true" /></td>
  </tr>
  <tr id="RowSQLServer" runat="server" visible="false">
    <td runat="server" class="ms-formlabel" nowrap="nowrap"><asp:Literal ID="LiteralSQLServer" runat="server" /></td>
    <td runat="server" class="ms-formbody"><asp:TextBox ID="TxtSQLServerName" runat="server" Width="260" /></td>
  </tr>
  <tr id="RowSQLLogon" runat="server" visible="false">
    <td runat="server" class="ms-formlabel" nowrap="nowrap"><span id="LiteralSLQLogonToServer" runat="server"></span></td>
    <td runat="server" class="ms-formbody">
      <asp:RadioButton ID="RadioSQLTrusted" runat="server" GroupName="SQLLogon" /><br />
      <span id="LabelSQLTrustedDesc" runat="server" class="ms-descriptiontext"></span><br />
      <asp:RadioButton ID="RadioSQLLogon" runat="server" GroupName="SQLLogon" Checked="true" />
      <div id="divSQLLogon" runat="server">
        <asp:Literal ID="LiteralSQLUser" runat="server" /> <asp:TextBox ID="TxtSQLUser" runat="server" /><br />
        <asp:Literal ID="LiteralSQLPassword" runat="server" /> <asp:TextBox ID="TxtSQLPassword" runat="server" TextMode="Password" />
      </div>
    </td>
  </tr>
  <tr id="RowSQLRefresh" runat="server" visible="false">
    <td runat="server"></td>
    <td runat="server" class="ms-formbody"><asp:Button ID="BtnSQLRefresh" runat="server" CausesValidation="false" /></td>
  </tr>
  <tr id="RowSQLDatabase" runat="server" visible="false">
    <td runat="server" class="ms-formlabel" nowrap="nowrap"><asp:Literal ID="LiteralSQLDatabase" runat="server" /></td>
    <td runat="server" class="ms-formbody"><asp:DropDownList ID="ListSQLDatabases" runat="server" AutoPostBack="true" /></td>
  </tr>
  <tr id="RowSQLDatatable" runat="server" visible="false">
    <td runat="server" class="ms-formlabel" nowrap="nowrap"><asp:Literal ID="LiteralSQLDatatable" runat="server" /></td>
    <td runat="server" class="ms-formbody"><asp:DropDownList ID="ListSQLDatatables" runat="server" AutoPostBack="true" /></td>
  </tr>
  <tr id="RowSQLSep" runat="server" visible="false"><td runat="server" colspan="2"><hr /></td></tr>
  <tr id="RowGoogleCalendar" runat="server" visible="false"><td runat="server" colspan="2"></td></tr>
  <tr id="RowGoogleCalendarLogon" runat="server" visible="false"><td runat="server" colspan="2"></td></tr>
  <tr id="RowColumnStartDate" runat="server">
    <td runat="server" class="ms-formlabel" nowrap="nowrap"><asp:Literal ID="LiteralColumnStartDate" runat="server" /></td>
    <td runat="server" class="ms-formbody"><asp:DropDownList ID="DDLColumnStartDate" runat="server" /></td>
  </tr>
  <tr id="RowColumnEndDate" runat="server">
    <td runat="server" class="ms-formlabel" nowrap="nowrap"><asp:Literal ID="LiteralColumnEndDate" runat="server" /></td>
    <td runat="server" class="ms-formbody"><asp:DropDownList ID="DDLColumnEndDate" runat="server" /></td>
  </tr>
  <tr id="RowColumnTitle" runat="server">
    <td runat="server" class="ms-formlabel" nowrap="nowrap"><asp:Literal ID="LiteralColumnTitle" runat="server" /></td>
    <td runat="server" class="ms-formbody"><asp:DropDownList ID="DDLColumnTitle" runat="server" /></td>
  </tr>
  <tr id="RowColumnLocation" runat="server">
    <td runat="server" class="ms-formlabel" nowrap="nowrap"><asp:Literal ID="LiteralColumnLocation" runat="server" /></td>
    <td runat="server" class="ms-formbody"><asp:DropDownList ID="DDLColumnLocation" runat="server" /></td>
  </tr>
  <tr id="RowColumnsSep" runat="server"><td runat="server" colspan="2"><hr /></td></tr>
  <tr>
    <td class="ms-formlabel" nowrap="nowrap"><asp:Literal ID="LiteralColumnTooltip" runat="server" /></td>
    <td class="ms-formbody">
      <asp:RadioButton ID="RadioTooltipSimple" runat="server" GroupName="Tooltip" Checked="true" /><br />
      <asp:DropDownList ID="DDLColumnTooltip" runat="server" /><br />
      <asp:RadioButton ID="RadioTooltipExtended" runat="server" GroupName="Tooltip" />
      <div id="SelectPickerArea" runat="server"><CysaRix:SelectPicker ID="SelectPicker" runat="server" /></div>
    </td>
  </tr>
  <tr>
    <td class="ms-formlabel" nowrap="nowrap"><asp:Literal ID="LiteralColorBack" runat="server" /></td>
    <td id="TDBackColor" runat="server" class="ms-formbody"></td>
  </tr>
  <tr>
    <td class="ms-formlabel" nowrap="nowrap"><asp:Literal ID="LiteralColorText" runat="server" /></td>
    <td id="TDTextColor" runat="server" class="ms-formbody"></td>
  </tr>
  <tr>
    <td class="ms-formlabel" nowrap="nowrap"><asp:Literal ID="LiteralPermissions" runat="server" /></td>
    <td class="ms-formbody">
      <asp:RadioButton ID="RadioVisiblityAll" runat="server" GroupName="Visibility" Checked="true" /><br />
      <asp:RadioButton ID="RadioVisiblitySpecified" runat="server" GroupName="Visibility" />
      <div id="divVisibilitySpecified" runat="server">
        <SharePoint:PeopleEditor ID="PeopleEditor1" runat="server" SelectionSet="User,SecGroup,SPGroup" />
        <div class="ms-descriptiontext"><asp:Literal ID="LiteralUsersAllDescription" runat="server" /></div>
      </div>
    </td>
  </tr>
</table>
</asp:Content>
