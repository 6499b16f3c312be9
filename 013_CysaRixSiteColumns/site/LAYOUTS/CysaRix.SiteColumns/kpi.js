// The KPI column's page script. In a list view, KPIField.GetFieldValue writes this script into the
// first cell of a KPI column, followed by the column's settings (pushed to KPI_Columns_Settings),
// and each cell of the column holds the item's hidden "ITEMID=n"; once the page has loaded, each
// cell's indicator is asked from KPIProxyPage.aspx ("s" and the HTML, or "e" and a message); a KPI
// that is the same for every item (KPIPerEachListItem FALSE) is asked once. On the column pages it
// switches the editor's inputs.

// The cell holding this script: the next settings pushed belong to its column.
window.KPI_Columns_Cells = window.KPI_Columns_Cells || [];
window.KPI_Columns_Cells.push(document.currentScript ? document.currentScript.parentNode : null);

if (!window.KPI_Loaded) {
    window.KPI_Loaded = true;
    window.addEventListener("load", function () { KPI_LoadColumns(); });
}

// Asks the proxy page for the indicators of every KPI column of the page.
function KPI_LoadColumns() {
    var settings = window.KPI_Columns_Settings || [];
    for (var i = 0; i < settings.length; i++) {
        var cell = window.KPI_Columns_Cells[i];
        while (cell && cell.tagName != "TD") {
            cell = cell.parentNode;
        }
        if (!cell) {
            continue;
        }
        var table = cell.parentNode;
        while (table && table.tagName != "TABLE") {
            table = table.parentNode;
        }
        var spans = [];
        for (var r = 0; table && r < table.rows.length; r++) {
            var other = table.rows[r].cells[cell.cellIndex];
            var span = other ? KPI_FindItemSpan(other) : null;
            if (span) {
                spans.push(span);
            }
        }
        if (settings[i].KPIPerEachListItem == "TRUE") {
            for (var s = 0; s < spans.length; s++) {
                KPI_Request(settings[i], [spans[s]]);
            }
        } else if (spans.length > 0) {
            KPI_Request(settings[i], spans);
        }
    }
}

// The hidden "ITEMID=n" span of a cell.
function KPI_FindItemSpan(cell) {
    var spans = cell.getElementsByTagName("span");
    for (var i = 0; i < spans.length; i++) {
        if (spans[i].style.display == "none" && /^ITEMID=\d+$/.test(spans[i].innerHTML)) {
            return spans[i];
        }
    }
    return null;
}

// Asks the proxy page for the indicator of the first span's item, and shows it in place of each span.
function KPI_Request(settings, spans) {
    var itemId = spans[0].innerHTML.substring("ITEMID=".length);
    var request = new XMLHttpRequest();
    request.open("POST", settings.SiteUrl.replace(/\/$/, "") + "/_layouts/CysaRix.SiteColumns/KPIProxyPage.aspx", true);
    request.setRequestHeader("Content-Type", "application/x-www-form-urlencoded");
    request.onreadystatechange = function () {
        if (request.readyState != 4) {
            return;
        }
        var text = request.status == 200 ? request.responseText : "e" + request.statusText;
        var html = text.charAt(0) == "s" ? text.substring(1) : "<span class='ms-formvalidation'>" + KPI_Encode(text.substring(1)) + "</span>";
        for (var i = 0; i < spans.length; i++) {
            var box = document.createElement("span");
            box.innerHTML = html;
            spans[i].parentNode.replaceChild(box, spans[i]);
        }
    };
    request.send("ListId=" + encodeURIComponent(settings.ListId) + "&DefaultViewUrl=" + encodeURIComponent(settings.DefaultViewUrl)
        + "&FieldName=" + encodeURIComponent(settings.FieldName) + "&ItemId=" + encodeURIComponent(itemId));
}

function KPI_Encode(text) {
    return text.replace(/&/g, "&amp;").replace(/</g, "&lt;").replace(/>/g, "&gt;");
}

// Display rules: a goal or warning level is a fixed number (its box enabled) or a column (its list enabled).
function KPI_ChangedGoalOrWarningValueType(isFixed, textBoxId, listId) {
    var text = document.getElementById(textBoxId);
    var list = document.getElementById(listId);
    if (text) {
        text.disabled = !isFixed;
    }
    if (list) {
        list.disabled = isFixed;
    }
}

// Calculation: enables the inputs of the calculation chosen (1: a second view, 2: a function of a
// column, 3: a column of the first or last item).
function KPI_CalculationTypeChanged(type, viewId, valueTypeId, fieldId, aggregationTypeId, aggregationFieldId) {
    var enable = function (id, on) {
        var control = document.getElementById(id);
        if (control) {
            control.disabled = !on;
        }
    };
    enable(viewId, type == 1);
    enable(valueTypeId, type == 2);
    enable(fieldId, type == 2);
    enable(aggregationTypeId, type == 3);
    enable(aggregationFieldId, type == 3);
}

// Leaving the user-defined source drops every item's own settings: asks first, and keeps it chosen when refused.
function KPI_Confirm(userDefinedRadioId, message) {
    if (confirm(message)) {
        return true;
    }
    var radio = document.getElementById(userDefinedRadioId);
    if (radio) {
        radio.checked = true;
    }
    return false;
}

// The icon set chosen: the OK, warning and problem images (each an array of image ids) show its icons.
function KPI_StausIconChanged(dropDown, okIds, warningIds, problemIds) {
    var names = ["flag", "trafficlight", "dot", "dotflag", "shape", "mark", "ball", "cloud", "sun"];
    var name = names[dropDown.selectedIndex];
    var set = function (ids, suffix) {
        for (var i = 0; i < ids.length; i++) {
            var image = document.getElementById(ids[i]);
            if (image) {
                image.src = "/_layouts/images/CysaRix.SiteColumns/KPI/" + name + "_" + suffix + ".png";
            }
        }
    };
    set(okIds, "g");
    set(warningIds, "y");
    set(problemIds, "r");
}

// Opens the details page typed in the box, to try it.
function KPI_TestURL(textBoxId) {
    var text = document.getElementById(textBoxId);
    if (text && text.value) {
        window.open(text.value, "_blank");
    }
}

// Adds the column chosen in the list ("[Title]") to the formula.
function KPI_AddFormula(formulaId, listId) {
    var formula = document.getElementById(formulaId);
    var list = document.getElementById(listId);
    if (formula && list && list.selectedIndex >= 0) {
        formula.value += list.options[list.selectedIndex].value;
        formula.focus();
    }
}
