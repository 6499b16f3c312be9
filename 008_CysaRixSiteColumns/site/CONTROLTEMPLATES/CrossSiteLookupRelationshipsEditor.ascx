<%@ Control Language="C#" Inherits="CysaRix.SiteColumns.CrossSiteLookupRelationshipsEditor, CysaRix.SiteColumns.CrossSiteLookup" %>
<%@ Register TagPrefix="wssuc" TagName="InputFormSection" Src="~/_controltemplates/inputformsection.ascx" %>
<%@ Register TagPrefix="wssuc" TagName="InputFormControl" Src="~/_controltemplates/inputformcontrol.ascx" %>
<%-- The relationship settings of a lookup column: whether it is a relationship, and what deleting
     a looked-up item does (posted as IsRelationship, EnforceRI and ChooseRelationshipDeleteBehavior). --%>
<wssuc:InputFormSection ID="inputSectionLookupRelationships" runat="server" Title="Relationship" Description="Specify what happens when an item this column looks up is deleted.">
  <Template_InputFormControls>
    <wssuc:InputFormControl runat="server" LabelText="Relationship behavior:">
      <Template_Control>
        <% bool cascade, restrict, enforce, relationship; GetDeleteBehaviorInternal(out cascade, out restrict, out enforce, out relationship); %>
        <% if (IsRelationshipCheckboxVisible) { %>
        <label><input type="checkbox" name="IsRelationship" <%= relationship ? "checked=\"checked\"" : "" %> /> This column is a relationship</label><br />
        <% } %>
        <% if (IsRIPanelVisible) { %>
        <label><input type="checkbox" name="EnforceRI" <%= enforce ? "checked=\"checked\"" : "" %> /> Enforce relationship behavior</label><br />
        <label><input type="radio" name="ChooseRelationshipDeleteBehavior" value="Restrict" <%= restrict ? "checked=\"checked\"" : "" %> /> Restrict delete</label>
        <label><input type="radio" name="ChooseRelationshipDeleteBehavior" value="Cascade" <%= cascade ? "checked=\"checked\"" : "" %> /> Cascade delete</label>
        <% } %>
      </Template_Control>
    </wssuc:InputFormControl>
  </Template_InputFormControls>
</wssuc:InputFormSection>
