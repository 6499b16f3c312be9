/* documentpicker.js: the client side of the Link to document column's picker (DocumentPicker,
   needs pickerbase.js). It opens the link dialog (showDialog, from PickerBase), keeps the picked
   objects in the control's hidden input and lists them in elemToRenderID: each as a link (with
   its icon when displayIcon), a remove button and, when allowEditTitle, a title editor; the
   edited title travels in the object's serialized value ("...?Title:<title>"). The buttons' texts
   come from window.localizedDocumentPickerData. */

function DocumentPicker(options) {
    this.init(options);
    this.render();
}

DocumentPicker.prototype = new PickerBase();
DocumentPicker.prototype.constructor = DocumentPicker;

DocumentPicker.prototype.texts = function () {
    return window.localizedDocumentPickerData ||
        { remBtnText: "Remove", editTitleBtnText: "Edit", applyTitleBtnText: "Apply", cancelBtnText: "Cancel" };
};

DocumentPicker.prototype.clear = function () {
    this.setItems([]);
};

DocumentPicker.prototype.remove = function (index) {
    this.items.splice(index, 1);
    this.writeValue();
    this.render();
};

/* Gives the item at index this title (kept in its serialized value). */
DocumentPicker.prototype.setTitle = function (index, title) {
    var item = this.items[index];
    item.value = item.value.replace(/\?Title:[^?|]*/, "") + (title ? "?Title:" + title.replace(/[?|]/g, " ") : "");
    item.title = title || item.title;
    this.writeValue();
    this.render();
};

DocumentPicker.prototype.editTitle = function (index, line) {
    var picker = this, t = this.texts();
    var item = this.items[index];
    line.innerHTML = "";
    var box = document.createElement("input");
    box.type = "text";
    box.value = item.title;
    var apply = document.createElement("a");
    apply.href = "javascript://";
    apply.appendChild(document.createTextNode(t.applyTitleBtnText));
    apply.onclick = function () { picker.setTitle(index, box.value); return false; };
    var cancel = document.createElement("a");
    cancel.href = "javascript://";
    cancel.appendChild(document.createTextNode(t.cancelBtnText));
    cancel.onclick = function () { picker.render(); return false; };
    line.appendChild(box);
    line.appendChild(document.createTextNode(" "));
    line.appendChild(apply);
    line.appendChild(document.createTextNode(" "));
    line.appendChild(cancel);
};

DocumentPicker.prototype.button = function (text, action) {
    var link = document.createElement("a");
    link.href = "javascript://";
    link.className = "ab-linktodocument-button";
    link.appendChild(document.createTextNode(text));
    link.onclick = function () { action(); return false; };
    return link;
};

DocumentPicker.prototype.render = function () {
    var box = document.getElementById(this.options.elemToRenderID);
    if (!box) {
        return;
    }
    var picker = this, t = this.texts();
    box.innerHTML = "";
    for (var i = 0; i < this.items.length; i++) {
        (function (index, item) {
            var line = document.createElement("div");
            line.className = "ab-linktodocument-item";
            var link = document.createElement("a");
            link.href = item.url;
            link.target = "_blank";
            if (picker.options.displayIcon && item.iconUrl) {
                var icon = document.createElement("img");
                icon.src = item.iconUrl;
                icon.alt = "";
                icon.align = "absmiddle";
                link.appendChild(icon);
                link.appendChild(document.createTextNode("\u00a0"));
            }
            link.appendChild(document.createTextNode(item.title));
            line.appendChild(link);
            if (item.message) {
                line.appendChild(document.createTextNode(" (" + item.message + ")"));
            }
            line.appendChild(document.createTextNode(" "));
            if (picker.options.allowEditTitle) {
                line.appendChild(picker.button(t.editTitleBtnText, function () { picker.editTitle(index, line); }));
                line.appendChild(document.createTextNode(" "));
            }
            line.appendChild(picker.button(t.remBtnText, function () { picker.remove(index); }));
            box.appendChild(line);
        })(i, this.items[i]);
    }
    if (!this.options.allowMultiValues) {
        box.appendChild(this.button("...", function () { picker.showDialog(); }));
    }
};
