/* attachments.js: the client side of the e-mail attachments picker (EmailAttachmentsPicker, needs
   pickerbase.js). Email_FilePicker opens the file picker dialog (showDialog, from PickerBase),
   keeps the picked files in the picker's hidden input and lists them, each with its remove link
   (text window.Email_Localization.remBtnText), in the elemToRenderID element. */

function Email_FilePicker(options) {
    this.init(options);
    this.render();
}

Email_FilePicker.prototype = new PickerBase();
Email_FilePicker.prototype.constructor = Email_FilePicker;

Email_FilePicker.prototype.remove = function (index) {
    this.items.splice(index, 1);
    this.writeValue();
    this.render();
};

Email_FilePicker.prototype.render = function () {
    var box = document.getElementById(this.options.elemToRenderID);
    if (!box) {
        return;
    }
    var text = (window.Email_Localization && window.Email_Localization.remBtnText) || "Delete";
    var picker = this;
    box.innerHTML = "";
    for (var i = 0; i < this.items.length; i++) {
        var item = this.items[i];
        var line = document.createElement("div");
        line.className = "ab-email-attacheditem";
        var icon = document.createElement("img");
        icon.src = item.iconUrl;
        icon.alt = "";
        icon.align = "absmiddle";
        var link = document.createElement("a");
        link.href = item.url;
        link.target = "_blank";
        link.appendChild(document.createTextNode(item.title));
        var remove = document.createElement("a");
        remove.href = "javascript://";
        remove.appendChild(document.createTextNode(text));
        remove.onclick = (function (index) {
            return function () { picker.remove(index); return false; };
        })(i);
        line.appendChild(icon);
        line.appendChild(document.createTextNode(" "));
        line.appendChild(link);
        line.appendChild(document.createTextNode(" "));
        line.appendChild(remove);
        box.appendChild(line);
    }
};
