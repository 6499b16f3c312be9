<%@ Control Language="C#" Inherits="CysaRix.SiteColumns.CategoryFieldEditor, CysaRix.SiteColumns.Category" %>
<%@ Register TagPrefix="wssuc" TagName="InputFormSection" Src="~/_controltemplates/inputformsection.ascx" %>
<%@ Register TagPrefix="wssuc" TagName="InputFormControl" Src="~/_controltemplates/inputformcontrol.ascx" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="CysaRix" Namespace="CysaRix.SiteColumns" Assembly="CysaRix.SiteColumns.Category" %>
<%-- The Category column's settings on the column pages: the categories and their colours, the edit
     format, fill-in categories and their colour, the default category and the empty item, the view
     formats, the tooltip, and the look of the colour markers (size, alignment, look). The texts come
     from the editor's resources. --%>
<wssuc:InputFormSection ID="ifsCategorySettings" runat="server">
  <Template_InputFormControls>
    <wssuc:InputFormControl ID="ifcCategories" runat="server">
      <Template_Control>
        <asp:Label ID="lbCategories" runat="server" />
        <CysaRix:CategoryTable ID="tblCategories" runat="server" />
      </Template_Control>
    </wssuc:InputFormControl>
    <wssuc:InputFormControl ID="ifcEditFormat" runat="server">
      <Template_Control>
        <asp:Label ID="lbDisplayChoicesAs" runat="server" />
        <asp:RadioButtonList ID="rblEditFormat" runat="server" />
      </Template_Control>
    </wssuc:InputFormControl>
    <wssuc:InputFormControl ID="ifcFillIn" runat="server">
      <Template_Control>
        <asp:Label ID="lbAllowFillIn" runat="server" /><br />
        <asp:RadioButton ID="rbFillInYes" runat="server" GroupName="FillIn" AutoPostBack="true" />
        <asp:RadioButton ID="rbFillInNo" runat="server" GroupName="FillIn" AutoPostBack="true" />
        <CysaRix:CategoryTable ID="tblFillIn" runat="server" AllowCategoriesAdding="false" />
      </Template_Control>
    </wssuc:InputFormControl>
    <wssuc:InputFormControl ID="ifcDefaultValue" runat="server">
      <Template_Control>
        <asp:Label ID="lbDefaultValue" runat="server" /><br />
        <asp:DropDownList ID="dlistDefaultCategry" runat="server" /><br />
        <asp:CheckBox ID="cbShowEmptyItem" runat="server" />
      </Template_Control>
    </wssuc:InputFormControl>
    <wssuc:InputFormControl ID="ifcViewFormat" runat="server">
      <Template_Control>
        <asp:Label ID="lbViewCategory" runat="server" />
        <asp:RadioButtonList ID="rblViewFormat" runat="server" />
        <asp:Label ID="lbViewCategoryDisplayForm" runat="server" />
        <asp:RadioButtonList ID="rblViewFormatDisplayForm" runat="server" />
      </Template_Control>
    </wssuc:InputFormControl>
    <wssuc:InputFormControl ID="ifcTooltip" runat="server">
      <Template_Control>
        <asp:Label ID="lbTooltip" runat="server" /><br />
        <asp:RadioButton ID="RadioTooltipSimple" runat="server" GroupName="Tooltip" /><br />
        <asp:RadioButton ID="RadioTooltipAllCategopries" runat="server" GroupName="Tooltip" />
        <div id="ContTooltipSPStyle" runat="server" style="padding-left:20px"><asp:CheckBox ID="CheckTooltipSPStyle" runat="server" /></div>
        <asp:RadioButton ID="RadioTooltipOtherColumn" runat="server" GroupName="Tooltip" />
        <div id="ContTooltipColumns" runat="server" style="padding-left:20px"><asp:DropDownList ID="ListTooltipColumns" runat="server" /></div>
      </Template_Control>
    </wssuc:InputFormControl>
  </Template_InputFormControls>
</wssuc:InputFormSection>
<wssuc:InputFormSection ID="ifsCategoryLookSettings" runat="server">
  <Template_InputFormControls>
    <wssuc:InputFormControl ID="ifcImageSize" runat="server">
      <Template_Control>
        <asp:Label ID="lblImageSize" runat="server" /><br />
        <asp:Literal ID="LiteralWidth" runat="server" /> <asp:TextBox ID="TextImageWidth" runat="server" Columns="4" />
        <asp:Literal ID="LiteralHeight" runat="server" /> <asp:TextBox ID="TextImageHeight" runat="server" Columns="4" />
        <SharePoint:InputFormCustomValidator ID="ValidatorImageSize" runat="server" OnServerValidate="ValidateImageSize" Display="Dynamic" />
      </Template_Control>
    </wssuc:InputFormControl>
    <wssuc:InputFormControl ID="ifcAlignment" runat="server">
      <Template_Control>
        <asp:Label ID="lblAllignment" runat="server" /><br />
        <asp:DropDownList ID="ListAlignment" runat="server" />
      </Template_Control>
    </wssuc:InputFormControl>
    <wssuc:InputFormControl ID="ifcCategoryLook" runat="server">
      <Template_Control>
        <asp:Label ID="LabelCategoryLook" runat="server" />
        <asp:RadioButtonList ID="rblCategoryLook" runat="server" />
      </Template_Control>
    </wssuc:InputFormControl>
  </Template_InputFormControls>
</wssuc:InputFormSection>
