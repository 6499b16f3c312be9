<%@ Page Language="C#" MasterPageFile="~/_layouts/v4.master" Inherits="CysaRix.LicenseManager.LicenseManagerPage, CysaRix.LicenseManager" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%-- The licence manager's product list (each registered product with its edition and licence
     status) and the feedback form. --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server">CysaRix License Manager</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server">CysaRix License Manager</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderAdditionalPageHead" runat="server">
  <script type="text/javascript">
    // Shows in the label the number of feedbacks sent for the product chosen in the drop-down,
    // from the hidden field's "productId:count;productId:count" list.
    function RefreshFeedbackCount(hfId, lbId, ddlId) {
        var hf = document.getElementById(hfId), lb = document.getElementById(lbId), ddl = document.getElementById(ddlId);
        if (!hf || !lb || !ddl || ddl.selectedIndex < 0) {
            return;
        }
        var product = ddl.options[ddl.selectedIndex].value, count = "0";
        var entries = hf.value ? hf.value.split(";") : [];
        for (var i = 0; i < entries.length; i++) {
            var pair = entries[i].split(":");
            if (pair[0] === product) {
                count = pair[1];
            }
        }
        lb.innerHTML = count;
    }
  </script>
</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
  <asp:Panel ID="panelProducts" runat="server">
    <h3 class="ms-standardheader">Installed products</h3>
    <SharePoint:SPGridView ID="gvProducts" runat="server">
      <Columns>
        <asp:HyperLinkField HeaderText="Product" DataTextField="DisplayName" DataNavigateUrlFields="ID" DataNavigateUrlFormatString="LicenseForm.aspx?ProductID={0}" />
        <asp:BoundField HeaderText="Version" DataField="Version" />
        <asp:TemplateField HeaderText="Edition">
          <ItemTemplate><%# GetProductEditionString(Container.DataItem) %></ItemTemplate>
        </asp:TemplateField>
        <asp:TemplateField HeaderText="License Status">
          <ItemTemplate><%# GetLicenseStatusString(Container.DataItem) %></ItemTemplate>
        </asp:TemplateField>
      </Columns>
    </SharePoint:SPGridView>
    <asp:Label ID="lbNoProducts" runat="server" Text="No CysaRix products are installed in this farm." />
  </asp:Panel>
  <asp:Panel ID="panelTip" runat="server" CssClass="ms-descriptiontext">
    Click a product's name to see its license status, the farm ID its license is issued for, and to enter a license key.
  </asp:Panel>
  <asp:Panel ID="panelFeedback" runat="server">
    <h3 class="ms-standardheader">Feedback</h3>
    <asp:LinkButton ID="btnShowHideFeedback" runat="server" CausesValidation="false" OnClick="btnShowHideFeedback_Click" />
    <asp:Panel ID="panelSendFeedback" runat="server">
      <table>
        <tr><td class="ms-authoringcontrols">Product:</td>
          <td><asp:DropDownList ID="ddlProducts" runat="server" /> Feedback sent: <asp:Label ID="lbCount" runat="server" Text="0" /></td></tr>
        <tr><td class="ms-authoringcontrols">Rating:</td>
          <td><asp:RadioButtonList ID="rblRate" runat="server" RepeatDirection="Horizontal">
            <asp:ListItem Value="1">1</asp:ListItem>
            <asp:ListItem Value="2">2</asp:ListItem>
            <asp:ListItem Value="3">3</asp:ListItem>
            <asp:ListItem Value="4">4</asp:ListItem>
            <asp:ListItem Value="5">5</asp:ListItem>
          </asp:RadioButtonList></td></tr>
        <tr><td class="ms-authoringcontrols">Comment:</td>
          <td><asp:TextBox ID="txtComment" runat="server" TextMode="MultiLine" Rows="5" Columns="60" /></td></tr>
        <tr><td class="ms-authoringcontrols">Your e-mail:</td>
          <td><asp:TextBox ID="txtMail" runat="server" Columns="40" /></td></tr>
        <tr><td></td>
          <td><asp:Button ID="btnSendFeedback" runat="server" CssClass="ms-ButtonHeightWidth2" Text="Send Feedback" OnClick="btnSendFeedback_Click" />
            <asp:Label ID="lbFeedbackError" runat="server" CssClass="ms-error" /></td></tr>
      </table>
      <asp:HiddenField ID="hfFeedback" runat="server" />
      <script type="text/javascript">
        RefreshFeedbackCount('<%= hfFeedback.ClientID %>', '<%= lbCount.ClientID %>', '<%= ddlProducts.ClientID %>');
      </script>
    </asp:Panel>
  </asp:Panel>
</asp:Content>
