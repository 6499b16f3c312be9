/* categoryindicator.js: the Category column's colour markers and its column editor's scripts.
   A column's categories come as its settings, "Name|RRGGBB;Name|RRGGBB" (colours in hex without "#").
   The field controls put <img onload="Category_RenderColorIndicator(id, this, colour, width, height,
   look)"> before each choice; the column's DisplayPattern puts <img onload="Category_RenderValue(this)">
   in a value's element, whose data-* attributes hold the value and the column's settings. The look is
   0 (simple) or 1 (advanced); the view formats are 0 (image), 1 (image and text), 2 (text) and
   3 (in an item form: as in the list view). */

// The categories of a settings text: [{ name: "Red", color: "FF0000" }, ...].
function Category_ParseSettings(settings) {
    var categories = [];
    var entries = (settings || "").split(";");
    for (var i = 0; i < entries.length; i++) {
        var pair = entries[i].split("|");
        if (pair.length > 1) {
            categories.push({ name: pair[0], color: pair[1] });
        }
    }
    return categories;
}

// The colour of a category; a value that is no category (a fill-in value) takes the fill-in colour.
function Category_ColorOf(name, settings, fillInColor) {
    var categories = Category_ParseSettings(settings);
    for (var i = 0; i < categories.length; i++) {
        if (categories[i].name == name) {
            return categories[i].color;
        }
    }
    return fillInColor || "";
}

function Category_IsHex(hex) {
    return /^[0-9a-fA-F]{6}$/.test(hex || "");
}

function Category_HasClass(element, name) {
    return element && element.className && (" " + element.className + " ").indexOf(" " + name + " ") >= 0;
}

// Colours a marker; a marker with no colour (an empty choice) keeps its place but is not shown.
function Category_SetMarkerColor(marker, color) {
    color = (color || "").replace(/^#/, "");
    var classes = marker.className.replace(/\s*Category_Empty/g, "");
    if (Category_IsHex(color)) {
        marker.style.backgroundColor = "#" + color;
    } else {
        marker.style.backgroundColor = "";
        classes += " Category_Empty";
    }
    marker.className = classes;
}

function Category_CreateMarker(color, width, height, look) {
    var marker = document.createElement("span");
    marker.className = "Category_Marker Category_Look" + (look == "0" ? "0" : "1");
    if (width) {
        marker.style.width = parseInt(width, 10) + "px";
    }
    if (height) {
        marker.style.height = parseInt(height, 10) + "px";
    }
    Category_SetMarkerColor(marker, color);
    return marker;
}

// Puts a colour marker in place of the image that calls it; the marker takes the id given, so that
// the drop-down's change handler finds it again.
function Category_RenderColorIndicator(indicatorId, img, color, width, height, look) {
    var marker = Category_CreateMarker(color, width, height, look);
    if (indicatorId) {
        marker.id = indicatorId;
    }
    img.onload = null;
    if (img.parentNode) {
        img.parentNode.replaceChild(marker, img);
    }
    return marker;
}

// The preview of a row of the column editor's category table, written where its script stands.
function Category_RenderPreviewIndicator(color) {
    color = (color || "").replace(/^#/, "");
    document.write('<span class="Category_Preview" style="background-color:' + (Category_IsHex(color) ? "#" + color : "transparent") + '"></span>');
}

// Colours the marker or preview with this id (or the one inside the element with this id).
function Category_SetIndicatorColor(id, color) {
    var element = document.getElementById(id);
    if (!element) {
        return;
    }
    if (!Category_HasClass(element, "Category_Marker") && !Category_HasClass(element, "Category_Preview")) {
        var spans = element.getElementsByTagName("span");
        element = null;
        for (var i = 0; i < spans.length && !element; i++) {
            if (Category_HasClass(spans[i], "Category_Marker") || Category_HasClass(spans[i], "Category_Preview")) {
                element = spans[i];
            }
        }
        if (!element) {
            return;
        }
    }
    if (Category_HasClass(element, "Category_Marker")) {
        Category_SetMarkerColor(element, color);
    } else {
        element.style.backgroundColor = Category_IsHex(color) ? "#" + color : "transparent";
    }
}

// The drop-down edit format: the marker beside the list takes the colour of the chosen category.
function Category_DropDownChange(select, indicatorId, settings, look) {
    Category_SetIndicatorColor(indicatorId, Category_ColorOf(select.value, settings, ""));
}

// The column editor's category table: a colour picked in a row's colour list goes to its hex box
// and its preview.
function ChangeIconAndText(select, indicatorId, textBoxId) {
    var hex = select.value;
    if (!Category_IsHex(hex)) {
        return;
    }
    var textBox = document.getElementById(textBoxId);
    if (textBox) {
        textBox.value = hex.toUpperCase();
        textBox.className = textBox.className.replace(/\s*Category_Invalid/g, "");
    }
    Category_SetIndicatorColor(indicatorId, hex);
}

// A hex colour typed in a row's box: shown in its preview and chosen in its colour list (as the
// list's user-defined colour when it has no such entry). A text that is no colour is marked.
function TextBoxBlur(textBox, indicatorId, selectId) {
    var hex = textBox.value.replace(/^\s*#?|\s*$/g, "").toUpperCase();
    textBox.value = hex;
    if (!Category_IsHex(hex)) {
        if (textBox.className.indexOf("Category_Invalid") < 0) {
            textBox.className += " Category_Invalid";
        }
        return false;
    }
    textBox.className = textBox.className.replace(/\s*Category_Invalid/g, "");
    Category_SetIndicatorColor(indicatorId, hex);
    var select = document.getElementById(selectId);
    if (select) {
        var chosen = -1;
        for (var i = 0; i < select.options.length; i++) {
            if (select.options[i].value.toUpperCase() == hex) {
                chosen = i;
                break;
            }
        }
        for (var j = 0; j < select.options.length && chosen < 0; j++) {
            if (select.options[j].getAttribute("userdefined") == "true") {
                select.options[j].value = hex;
                select.options[j].style.backgroundColor = "#" + hex;
                chosen = j;
            }
        }
        if (chosen >= 0) {
            select.selectedIndex = chosen;
            if (typeof ColorDropDown_OnColorChanged == "function") {
                ColorDropDown_OnColorChanged(select);
            }
        }
    }
    return true;
}

// Keys in a row's hex box: Enter applies the colour instead of posting the page; only hex digits
// are typed.
function TextBoxKeyPressed(e, textBox, indicatorId, selectId) {
    e = e || window.event;
    var key = e.which || e.keyCode;
    var stop = false;
    if (key == 13) {
        TextBoxBlur(textBox, indicatorId, selectId);
        stop = true;
    } else if (key >= 32 && !e.ctrlKey && !e.metaKey && !/[0-9a-fA-F#]/.test(String.fromCharCode(key))) {
        stop = true;
    }
    if (stop) {
        if (e.preventDefault) {
            e.preventDefault();
        }
        e.returnValue = false;
    }
    return !stop;
}

// A category renamed in the table: ";" and "|" are dropped (they separate the settings), and the
// default category list shows the new name (its options are keyed by the category's id).
function Category_OnNameChanged(textBox) {
    var name = textBox.value.replace(/[;|]/g, "").replace(/^\s+|\s+$/g, "");
    textBox.value = name;
    var id = textBox.getAttribute("CategoryID");
    var selects = document.getElementsByTagName("select");
    for (var i = 0; i < selects.length; i++) {
        for (var j = 0; j < selects[i].options.length; j++) {
            if (id && selects[i].options[j].value == id) {
                selects[i].options[j].text = name;
            }
        }
    }
}

// The inputs of a category table whose ids carry this part (CatName_TXT_, CatColor_TXT_).
function Category_TableInputs(tableId, part) {
    var inputs = [];
    var table = tableId ? document.getElementById(tableId) : null;
    if (table) {
        var all = table.getElementsByTagName("input");
        for (var i = 0; i < all.length; i++) {
            if (all[i].id.indexOf(part) >= 0) {
                inputs.push(all[i]);
            }
        }
    }
    return inputs;
}

function Category_HiddenValue(name) {
    var fields = document.getElementsByName(name);
    return fields.length > 0 ? fields[0].value : null;
}

// The column page's submit check: every colour is a hex colour, and the categories have names,
// each once.
function IsFormValid() {
    var tables = [Category_HiddenValue("CategoriesTableID"), Category_HiddenValue("FillInTableID")];
    var message = null;
    for (var t = 0; t < tables.length; t++) {
        var colors = Category_TableInputs(tables[t], "CatColor_TXT_");
        for (var i = 0; i < colors.length; i++) {
            var hex = colors[i].value.replace(/^\s*#?|\s*$/g, "");
            if (!Category_IsHex(hex)) {
                colors[i].className += " Category_Invalid";
                message = message || "Type each colour as six hex digits, such as FF0000.";
            } else {
                colors[i].value = hex.toUpperCase();
            }
        }
    }
    var names = Category_TableInputs(tables[0], "CatName_TXT_");
    var seen = {};
    for (var n = 0; n < names.length; n++) {
        var name = names[n].value.replace(/[;|]/g, "").replace(/^\s+|\s+$/g, "");
        if (name.length == 0 || seen["_" + name]) {
            names[n].className += " Category_Invalid";
            message = message || (name.length == 0 ? "Give each category a name." : "Give each category a name of its own.");
        }
        seen["_" + name] = true;
    }
    if (message) {
        alert(message);
        return false;
    }
    return true;
}

function Category_SetDisabled(element, disabled) {
    element.disabled = disabled;
    var tags = ["input", "select", "textarea"];
    for (var t = 0; t < tags.length; t++) {
        var inner = element.getElementsByTagName(tags[t]);
        for (var i = 0; i < inner.length; i++) {
            inner[i].disabled = disabled;
        }
    }
}

// The tooltip options: a click on a tooltip radio button disables these containers when the button
// is checked (disableOnChecked) or else enables them.
function CategoryToolTip_CheckChanged(radio, ids, disableOnChecked) {
    var disabled = disableOnChecked ? radio.checked : !radio.checked;
    for (var i = 0; i < ids.length; i++) {
        var element = ids[i] ? document.getElementById(ids[i]) : null;
        if (element) {
            Category_SetDisabled(element, disabled);
        }
    }
}

// The value of the checked edit format radio button (0 drop-down, 1 radio buttons, 2 check boxes).
function Category_EditFormat(listId) {
    var list = document.getElementById(listId);
    var inputs = list ? list.getElementsByTagName("input") : [];
    for (var i = 0; i < inputs.length; i++) {
        if (inputs[i].checked) {
            return inputs[i].value;
        }
    }
    return null;
}

// The empty item is offered only for a column that needs no value, edited with radio buttons or a
// drop-down.
function Category_updateShowEmtyItemControl(checkBoxId, requiredTrueId, editFormatListId) {
    var checkBox = document.getElementById(checkBoxId);
    var required = document.getElementById(requiredTrueId);
    if (!checkBox) {
        return;
    }
    var disabled = (required && required.checked) || Category_EditFormat(editFormatListId) == "2";
    checkBox.disabled = disabled;
    if (disabled) {
        checkBox.checked = false;
    }
}

// A column of several values (check boxes) cannot enforce unique values: the column page's
// "Enforce unique values" option is set to No and disabled.
function Category_DisableUniquenessIfMultiChoice(editFormatListId) {
    var multi = Category_EditFormat(editFormatListId) == "2";
    var inputs = document.getElementsByTagName("input");
    for (var i = 0; i < inputs.length; i++) {
        if (/EnforceUniqueValues/i.test(inputs[i].id)) {
            inputs[i].disabled = multi;
            if (multi) {
                inputs[i].checked = inputs[i].type == "radio" ? /No|False/.test(inputs[i].id) : false;
            }
        }
    }
}

// The values of a stored text: ";#a;#b;#" (several) or "a".
function Category_SplitValue(value) {
    if (value.indexOf(";#") < 0) {
        return value.length > 0 ? [value] : [];
    }
    var parts = value.split(";#");
    var values = [];
    for (var i = 0; i < parts.length; i++) {
        if (parts[i].length > 0) {
            values.push(parts[i]);
        }
    }
    return values;
}

// True when the element stands in an item form (a form's field cell) rather than a list view.
function Category_InItemForm(element) {
    for (var e = element; e; e = e.parentNode) {
        if (Category_HasClass(e, "ms-formbody")) {
            return true;
        }
    }
    return false;
}

// A value in a list view or a display form: each category with its colour marker and/or its name,
// as the column's view format (in an item form, its item form format) says, and its tooltip.
function Category_RenderValue(img) {
    var item = img.parentNode;
    img.onload = null;
    var get = function (name) { return item.getAttribute("data-" + name) || ""; };
    var values = Category_SplitValue(get("value"));
    var format = get("format") || "0";
    if (Category_InItemForm(item) && get("formformat").length > 0 && get("formformat") != "3") {
        format = get("formformat");
    }
    var width = get("width") || "14";
    var height = get("height") || "14";
    var look = get("look") || "1";
    var spans = item.getElementsByTagName("span");
    for (var s = spans.length - 1; s >= 0; s--) {
        if (Category_HasClass(spans[s], "Category_Text")) {
            spans[s].parentNode.removeChild(spans[s]);
        }
    }
    for (var i = 0; i < values.length; i++) {
        var box = document.createElement("span");
        box.className = "Category_Value";
        if (format != "2") {
            box.appendChild(Category_CreateMarker(Category_ColorOf(values[i], get("settings"), get("fillin")), width, height, look));
        }
        if (format != "0") {
            box.appendChild(document.createTextNode(values[i]));
        }
        item.insertBefore(box, img);
    }
    item.removeChild(img);
    if (typeof Category_AttachToolTip == "function") {
        Category_AttachToolTip(item, values);
    }
}
