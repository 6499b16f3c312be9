/* listviewemailribbonV4.js: the list view ribbon's Send Email command (needs sendemail.js). The
   server writes, for each list whose view offers it, its id and whether several selected items
   may be sent at once in window.SendEmail_ListView_Ribbon, "|{LIST-ID}|1|{OTHER-ID}|0|". */

/* "1" when several items of this list may be sent at once, "0" when one, null when none. */
function SendEmail_RibbonMode(listId) {
    var pairs = (window.SendEmail_ListView_Ribbon || "").split("|");
    for (var i = 1; i + 1 < pairs.length; i += 2) {
        if (listId && pairs[i] == listId.toUpperCase()) {
            return pairs[i + 1];
        }
    }
    return null;
}

/* The ids of the items selected in the list view (SharePoint's selection). */
function SendEmail_SelectedItemIds() {
    var ids = [];
    if (window.SP && SP.ListOperation && SP.ListOperation.Selection) {
        var items = SP.ListOperation.Selection.getSelectedItems();
        for (var i = 0; i < items.length; i++) {
            ids.push(items[i].id);
        }
    }
    return ids;
}

function SendEmail_CanSendSelectedItems(listId) {
    var mode = SendEmail_RibbonMode(listId);
    var count = SendEmail_SelectedItemIds().length;
    return mode != null && count > 0 && (count == 1 || mode == "1");
}

/* Opens the send page for the items selected in the view of this list. */
function SendEmail_SendSelectedItems(webUrl, listId) {
    if (SendEmail_CanSendSelectedItems(listId)) {
        SendEmail_Open(SendEmail_SendPageUrl(webUrl, listId, SendEmail_SelectedItemIds()));
    }
}
