<%@ Page Language="C#" Inherits="CysaRix.SiteColumns.FilterFollowUpPage, CysaRix.SiteColumns.FollowUp" %>
<%-- The Follow-up column's filter page (?FieldInternalName=<column>_Filter&ListId=&ViewId=): it writes
     each item's filter text from its follow-up value and answers the view's HTML of that column. --%>
<asp:Literal ID="LiteralResponse" runat="server" />
