<%@ Page Language="C#" MasterPageFile="~/_layouts/v4.master" Inherits="CysaRix.LicenseManager.LicenseFormPage, CysaRix.LicenseManager" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%-- The licence form of one product (?ProductID=): its licence status, version and edition, the
     farm id, entering a licence key, the maker's trial and purchase pages. --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server"><asp:Literal ID="literalPageTitle" runat="server" /></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server"><asp:Literal ID="literalPageTitleInTitleArea" runat="server" /></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
  <p class="ms-descriptiontext"><asp:Literal ID="literalPageDescription" runat="server" /></p>
  <table class="ms-propertysheet" width="100%">
    <SharePoint:InputFormSection runat="server" Title="Product">
      <Template_InputFormControls>
        <SharePoint:InputFormControl runat="server" LabelText="Name">
          <Template_Control><b><asp:Literal ID="literalProductName" runat="server" /></b><br /><asp:Literal ID="literalProductDescription" runat="server" /></Template_Control>
        </SharePoint:InputFormControl>
      </Template_InputFormControls>
    </SharePoint:InputFormSection>
    <SharePoint:InputFormSection runat="server" Title="License">
      <Template_InputFormControls>
        <SharePoint:InputFormControl runat="server" LabelText="Status">
          <Template_Control><asp:Literal ID="literalLicenseStatus" runat="server" /><asp:Literal ID="literalLicenseVersion" runat="server" /></Template_Control>
        </SharePoint:InputFormControl>
        <SharePoint:InputFormControl runat="server" LabelText="Edition">
          <Template_Control><asp:Literal ID="literalLicenseEdition" runat="server" />
            (<a href="<%= GetFeatureComparisonUrl() %>" target="_blank">compare the editions</a>)</Template_Control>
        </SharePoint:InputFormControl>
      </Template_InputFormControls>
    </SharePoint:InputFormSection>
    <SharePoint:InputFormSection runat="server" Title="Farm ID" Description="Licenses are issued for this farm ID.">
      <Template_InputFormControls>
        <SharePoint:InputFormControl runat="server" LabelText="Farm ID">
          <Template_Control><asp:TextBox ID="TxtFarmID" runat="server" ReadOnly="true" Columns="40" />
            <SharePoint:ToolBarButton ID="ButtonCopyFarmID" runat="server" Text="Copy Farm ID" ToolTip="Copy the farm ID to the clipboard" /></Template_Control>
        </SharePoint:InputFormControl>
      </Template_InputFormControls>
    </SharePoint:InputFormSection>
    <SharePoint:InputFormSection ID="formLicenseOperations" runat="server" Title="License Operations" Description="Enter a license key, or get one from CysaRix.">
      <Template_InputFormControls>
        <SharePoint:InputFormControl runat="server" LabelText="">
          <Template_Control>
            <SharePoint:ToolBarButton ID="ButtonConvert" runat="server" OnClick="btnConvert_Click" />
            <span id="ButtonGetFreeTrial" runat="server">| <a href="<%= GetLicenseUrl() %>" target="_blank">Get a free trial license of <%= GetProductName() %></a></span>
            <span id="ButtonPurchase" runat="server">| <a href="<%= GetPurchaseUrl() %>" target="_blank">Purchase a license</a></span>
            <asp:Panel ID="panelActivate" runat="server">
              License key:<br />
              <asp:TextBox ID="txtLicense" runat="server" TextMode="MultiLine" Rows="4" Columns="60" /><br />
              <asp:Button ID="btnActivate" runat="server" CssClass="ms-ButtonHeightWidth2" Text="Activate" OnClick="btnActivate_Click" />
              <asp:Button ID="btnCancel" runat="server" CssClass="ms-ButtonHeightWidth2" Text="Cancel" CausesValidation="false" OnClick="btnCancel_Click" />
              <asp:Label ID="lbLicenceError" runat="server" CssClass="ms-error" Visible="false" Text="The license key is not valid for this product and farm." />
            </asp:Panel>
            <asp:Panel ID="PanelDeleteLicense" runat="server">
              <asp:Button ID="btnDelete" runat="server" CssClass="ms-ButtonHeightWidth2" Text="Delete License" CausesValidation="false" OnClick="btnDelete_Click" />
            </asp:Panel>
          </Template_Control>
        </SharePoint:InputFormControl>
      </Template_InputFormControls>
    </SharePoint:InputFormSection>
  </table>
  <asp:Button ID="btnGoBack" runat="server" CssClass="ms-ButtonHeightWidth2" Text="Go Back" CausesValidation="false" OnClick="btnGoBack_Click" />
</asp:Content>
