/* pickerbase.js: the client side shared by the pickers (PickerBase and its subclasses) and the
   picker dialog pages (PickerPageBase). DocItem is one picked SharePoint object, as
   SPObject.ToJavaScript writes it; PickerBase opens the picker dialog with the query parameters
   PickerPageBase reads and keeps the picked objects in the control's hidden input, in the
   "value|value|" form SPObjectCollection.Deserialize reads back. */

function DocItem(iconUrl, url, title, value, message) {
    this.iconUrl = iconUrl;
    this.url = url;
    this.title = title;
    this.value = value;
    this.message = message || null;
}

/* options: {unicID, retValHiddenID, elemToRenderID, rootDoc, selectedDocs, siteID,
   allowMultiValues, allowChoose, filter, dialogUrl, dialogType}, as the server writes them. */
function PickerBase(options) {
    if (options) {
        this.init(options);
    }
}

PickerBase.prototype.init = function (options) {
    this.options = options;
    this.items = options.selectedDocs || [];
    this.writeValue();
};

/* The hidden input PickerBase renders: named by the control's UniqueID, with its ClientID as id. */
PickerBase.prototype.getHiddenInput = function () {
    return document.getElementsByName(this.options.retValHiddenID)[0] ||
        document.getElementById(this.options.unicID);
};

PickerBase.prototype.getSerializedValue = function () {
    var value = "";
    for (var i = 0; i < this.items.length; i++) {
        value += this.items[i].value + "|";
    }
    return value;
};

PickerBase.prototype.writeValue = function () {
    var input = this.getHiddenInput();
    if (input) {
        input.value = this.getSerializedValue();
    }
};

PickerBase.prototype.getDialogUrl = function () {
    var o = this.options;
    var url = o.dialogUrl;
    return url + (url.indexOf("?") < 0 ? "?" : "&") +
        "srvCntrl=" + encodeURIComponent(o.retValHiddenID) +
        "&siteID=" + encodeURIComponent(o.siteID) +
        "&rootDoc=" + encodeURIComponent(o.rootDoc) +
        "&chsdDocs=" + encodeURIComponent(this.getSerializedValue()) +
        "&mltVal=" + (o.allowMultiValues ? "true" : "false") +
        "&alwChs=" + encodeURIComponent(o.allowChoose) +
        "&fltr=" + encodeURIComponent(o.filter) +
        "&dlgType=" + encodeURIComponent(o.dialogType || 0);
};

/* Opens the dialog through SharePoint's commonShowModalDialog; the dialog's doCallBack hands back
   an array of DocItem through setModalDialogReturnValue. */
PickerBase.prototype.showDialog = function () {
    if (!this.options.dialogUrl) {
        return;
    }
    var picker = this;
    commonShowModalDialog(this.getDialogUrl(),
        "resizable:yes;status:no;scroll:no;help:no;center:yes;dialogWidth:500px;dialogHeight:550px;",
        function (items) {
            if (items) {
                picker.setItems(items);
            }
        });
};

PickerBase.prototype.setItems = function (items) {
    // An item the picker already holds stays as it is, with the title given it.
    var kept = [];
    for (var i = 0; i < items.length; i++) {
        kept.push(items[i]);
        for (var j = 0; j < this.items.length; j++) {
            if (this.items[j].url == items[i].url) {
                kept[i] = this.items[j];
            }
        }
    }
    this.items = this.options.allowMultiValues ? kept : kept.slice(0, 1);
    this.writeValue();
    this.render();
};

/* Shows the picked items; each subclass draws them in its elemToRenderID element. */
PickerBase.prototype.render = function () {
};
