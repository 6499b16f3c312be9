// The Image upload column's page script: the item form's picture options, the pictures limited to
// a maximum size, and the column settings' switches.

// Item form: shows the file input for "Upload new" (2) only, and the description for all but "Delete" (1).
function ImageUpload_UpdateUploadOption(option, uploadCellId, descriptionCellId) {
    var upload = document.getElementById(uploadCellId);
    var description = document.getElementById(descriptionCellId);
    if (upload) {
        upload.style.display = option == 2 ? "" : "none";
    }
    if (description) {
        description.style.display = option == 1 ? "none" : "";
    }
}

// A picture drawn at 1px until loaded: gives it its own size scaled down to fit the maximum width
// and height (0: that side is not limited), keeping its proportions.
function ImageUpload_UpdateImage(img, maxWidth, maxHeight) {
    img.onload = null;
    var width = img.naturalWidth, height = img.naturalHeight;
    maxWidth = parseInt(maxWidth, 10) || 0;
    maxHeight = parseInt(maxHeight, 10) || 0;
    if (maxWidth > 0 && width > maxWidth) {
        height = height * maxWidth / width;
        width = maxWidth;
    }
    if (maxHeight > 0 && height > maxHeight) {
        width = width * maxHeight / height;
        height = maxHeight;
    }
    img.style.width = Math.ceil(width) + "px";
    img.style.height = Math.ceil(height) + "px";
}

// Column settings: the extension inputs are enabled while the filter is on.
function UseFileExtensionFilterChanged(checkbox, containerId) {
    var container = document.getElementById(containerId);
    if (!container) {
        return;
    }
    var inputs = container.getElementsByTagName("input");
    for (var i = 0; i < inputs.length; i++) {
        inputs[i].disabled = !checkbox.checked;
    }
}

// Column settings: the maximum size inputs are shown while resizing is chosen.
function ImageUpload_CheckResize(radio, tableId, resize) {
    var table = document.getElementById(tableId);
    if (table) {
        table.style.display = resize ? "" : "none";
    }
}

// Column settings: the inputs of the size chosen (1: a size given, 2: a maximum size) are shown.
function ImageUpload_OnImageSizeChanged(specifyTableId, limitTableId, sizeType) {
    var specify = document.getElementById(specifyTableId);
    var limit = document.getElementById(limitTableId);
    if (specify) {
        specify.style.display = sizeType == 1 ? "" : "none";
    }
    if (limit) {
        limit.style.display = sizeType == 2 ? "" : "none";
    }
}
