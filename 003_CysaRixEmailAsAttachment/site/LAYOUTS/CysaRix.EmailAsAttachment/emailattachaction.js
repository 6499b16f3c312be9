// CysaRix E-mail as Attachment, the list view ribbon's commands (its buttons are the feature's): a
// button is enabled when items are selected in a list the site action registers for it
// (window.EmailAsAttachment_ListView_Ribbon, ...Zip_..., ...ZipDownload_...: "|{LIST ID}|1|...|"), and
// runs the action (emailasattachment.js) on the selected items.

function EmailAsAttachment_RibbonEnabled(registry) {
    var list = SP.ListOperation.Selection.getSelectedList();
    return !!list && !!registry && registry.toUpperCase().indexOf("|" + list.toUpperCase() + "|1|") >= 0
        && SP.ListOperation.Selection.getSelectedItems().length > 0;
}

function EmailAsAttachment_RibbonRun(mode) {
    var items = SP.ListOperation.Selection.getSelectedItems();
    var ids = [];
    for (var i = 0; i < items.length; i++) {
        ids.push(items[i].id);
    }
    EmailAsAttachment_Run(mode, SP.ListOperation.Selection.getSelectedList(), ids);
}
