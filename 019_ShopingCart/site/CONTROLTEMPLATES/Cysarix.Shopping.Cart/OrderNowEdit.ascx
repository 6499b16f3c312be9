<%@ Control Language="C#" Inherits="ShopingCart.ControlTemplates.Cysarix.Shopping.Cart.OrderNowEdit, ShopingCart" %>
<%@ Import Namespace="ShopingCart.Resource.RunTime" %>
<%-- The order form's designer: each field's title, key, type, required, lines or choices, in order. --%>
<div class="sc-form" data-form="orderNowEdit" style="display:none">
  <h3><%= CysaRix_ShopingCart_v1.lblConfOrderNow %></h3>
  <table>
    <thead><tr><th><%= CysaRix_ShopingCart_v1.lblConfFieldName %></th><th><%= CysaRix_ShopingCart_v1.lblConfFieldKey %></th><th>Type</th><th><%= CysaRix_ShopingCart_v1.lblRequired %></th><th><%= CysaRix_ShopingCart_v1.lblNumberOfLines %> / <%= CysaRix_ShopingCart_v1.lblEnterChoices %></th><th></th></tr></thead>
    <tbody data-role="rows"></tbody>
  </table>
  <template data-role="row"><tr>
    <td><input type="text" data-field="Title" /></td><td><input type="text" data-field="Key" /></td>
    <td><select data-field="Type"><option value="Text"><%= CysaRix_ShopingCart_v1.lblFieldTypeText %></option><option value="TextMulti"><%= CysaRix_ShopingCart_v1.lblFieldTypeTextMulti %></option><option value="Dropdown"><%= CysaRix_ShopingCart_v1.lblFieldTypeDropdown %></option><option value="Picker"><%= CysaRix_ShopingCart_v1.lblFieldTypePicker %></option></select></td>
    <td><input type="checkbox" data-field="Required" /></td><td><input type="text" data-field="Extra" /></td>
    <td><button type="button" data-action="rowUp"><%= CysaRix_ShopingCart_v1.lblUp %></button><button type="button" data-action="rowDown"><%= CysaRix_ShopingCart_v1.lblDown %></button><button type="button" data-action="rowDelete"><%= CysaRix_ShopingCart_v1.lblDelete %></button></td>
  </tr></template>
  <button type="button" data-action="rowAdd"><%= CysaRix_ShopingCart_v1.lblFieldNew %></button>
  <button type="button" class="gencol" data-action="saveOrderNowEdit"><%= CysaRix_ShopingCart_v1.lblSave %></button>
  <button type="button" data-action="closeForm"><%= CysaRix_ShopingCart_v1.lblGlobalClose %></button>
</div>
