<%@ Page Language="C#" MasterPageFile="~/_layouts/v4.master" Inherits="CysaRix.EmailAsAttachment.EmailSettings, CysaRix.EmailAsAttachment" %>
<%@ Register TagPrefix="wssuc" TagName="InputFormSection" Src="~/_controltemplates/inputformsection.ascx" %>
<%@ Register TagPrefix="wssuc" TagName="InputFormControl" Src="~/_controltemplates/inputformcontrol.ascx" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%-- A list's E-mail as Attachment settings (?List=): whether the action is enabled, and where it is
     offered (the item menu, the list view's ribbon; a file, files embedded as a ZIP, a ZIP download). --%>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitle" runat="server"><%= PageTitle %></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderPageTitleInTitleArea" runat="server"><%= PageTitleInTitleArea %> <SharePoint:ListProperty ID="ID_LinkTitle" Property="LinkTitle" runat="server" /></asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
  <asp:SiteMapPath ID="ContentMap" SiteMapProvider="SPContentMapProvider" runat="server" />
  <div id="LicenseMessageCont" runat="server"></div>
  <table class="ms-propertysheet" width="100%">
    <wssuc:InputFormSection ID="SectionEnableEmail" runat="server">
      <Template_InputFormControls>
        <wssuc:InputFormControl ID="FormEnableEmail" runat="server">
          <Template_Control>
            <asp:RadioButton ID="EnabledTrue" runat="server" GroupName="Enabled" />
            <asp:RadioButton ID="EnabledFalse" runat="server" GroupName="Enabled" />
          </Template_Control>
        </wssuc:InputFormControl>
      </Template_InputFormControls>
    </wssuc:InputFormSection>
    <wssuc:InputFormSection ID="SectionSendEmailAction" runat="server">
      <Template_InputFormControls>
        <wssuc:InputFormControl ID="FormShowOnItemEdit" runat="server">
          <Template_Control>
            <asp:RadioButton ID="EditItemEnabledTrue" runat="server" GroupName="EditItem" />
            <asp:RadioButton ID="EditItemEnabledFalse" runat="server" GroupName="EditItem" />
          </Template_Control>
        </wssuc:InputFormControl>
        <wssuc:InputFormControl ID="FormShowOnListViewRibbon" runat="server">
          <Template_Control>
            <asp:RadioButton ID="RadioListViewRibbonYes" runat="server" GroupName="ListViewRibbon" />
            <asp:RadioButton ID="RadioListViewRibbonNo" runat="server" GroupName="ListViewRibbon" />
          </Template_Control>
        </wssuc:InputFormControl>
        <wssuc:InputFormControl ID="FormShowZipOnItemEdit" runat="server">
          <Template_Control>
            <asp:RadioButton ID="EditItemZipEnabledTrue" runat="server" GroupName="EditItemZip" />
            <asp:RadioButton ID="EditItemZipEnabledFalse" runat="server" GroupName="EditItemZip" />
          </Template_Control>
        </wssuc:InputFormControl>
        <wssuc:InputFormControl ID="FormShowZipOnListViewRibbon" runat="server">
          <Template_Control>
            <asp:RadioButton ID="RadioZipListViewRibbonYes" runat="server" GroupName="ZipListViewRibbon" />
            <asp:RadioButton ID="RadioZipListViewRibbonNo" runat="server" GroupName="ZipListViewRibbon" />
          </Template_Control>
        </wssuc:InputFormControl>
        <wssuc:InputFormControl ID="FormShowZipDownloadOnItemEdit" runat="server">
          <Template_Control>
            <asp:RadioButton ID="RadioZipDownloadOnItemEditYes" runat="server" GroupName="ZipDownloadOnItemEdit" />
            <asp:RadioButton ID="RadioZipDownloadOnItemEditNo" runat="server" GroupName="ZipDownloadOnItemEdit" />
          </Template_Control>
        </wssuc:InputFormControl>
        <wssuc:InputFormControl ID="FormShowZipDownloadOnListViewRibbon" runat="server">
          <Template_Control>
            <asp:RadioButton ID="RadioZipDownloadOnListViewRibbonYes" runat="server" GroupName="ZipDownloadOnListViewRibbon" />
            <asp:RadioButton ID="RadioZipDownloadOnListViewRibbonNo" runat="server" GroupName="ZipDownloadOnListViewRibbon" />
          </Template_Control>
        </wssuc:InputFormControl>
      </Template_InputFormControls>
    </wssuc:InputFormSection>
  </table>
  <asp:Button ID="BtnSave" runat="server" CssClass="ms-ButtonHeightWidth" Text="OK" OnClick="BtnSave_Click" />
  <asp:Button ID="BtnCancel" runat="server" CssClass="ms-ButtonHeightWidth" Text="Cancel" CausesValidation="false" OnClick="BtnCancel_Click" />
</asp:Content>
