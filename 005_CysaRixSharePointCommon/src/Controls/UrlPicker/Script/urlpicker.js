/* urlpicker.js: the client side of UrlPicker (needs pickerbase.js). UrlPicker picks one object;
   its URL is shown in the read-only text box elemToRenderID, and showDialog (from PickerBase) is
   what the control's button calls. */

function UrlPicker(options) {
    this.init(options);
}

UrlPicker.prototype = new PickerBase();
UrlPicker.prototype.constructor = UrlPicker;

UrlPicker.prototype.render = function () {
    var box = document.getElementById(this.options.elemToRenderID);
    if (box) {
        box.value = this.items.length ? this.items[0].url : "";
    }
};
