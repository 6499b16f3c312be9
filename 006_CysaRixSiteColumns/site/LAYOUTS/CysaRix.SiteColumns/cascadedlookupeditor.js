// Script of the cascaded lookup column's editor (CascadedLookupFieldEditor.ascx).

// Shows the table of the add-new link's text when adding through the new item form is chosen (1),
// hides it for no adding (0).
function UpdateButtonTextEnabling(tableId, adding) {
    var table = document.getElementById(tableId);
    if (table) {
        table.style.display = adding == 1 ? "" : "none";
    }
}

// The filter column can be chosen only with a parent column: without one it is blank and disabled.
function CascadedLookup_OnChangeParent(parentSelect, filterSelectId) {
    var filter = document.getElementById(filterSelectId);
    if (!filter) {
        return;
    }
    if (parentSelect.value === "") {
        filter.selectedIndex = 0;
        filter.disabled = true;
    } else {
        filter.disabled = false;
    }
}
