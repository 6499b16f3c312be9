// Stand-in for SharePoint's page script: the status bar functions that server code emits
// (addStatus, setStatusPriColor) and the opener of a web part's tool pane.
var g_statusCount = 0;

// Adds a message to the page's status bar and shows the bar; returns the message's id.
function addStatus(strTitle, strHtml, atBeginning) {
    var bar = document.getElementById("pageStatusBar");
    var status = document.createElement("div");
    status.id = "status_" + (++g_statusCount);
    status.innerHTML = (strTitle ? "<b>" + strTitle + "</b> " : "") + strHtml;
    if (atBeginning && bar.firstChild) {
        bar.insertBefore(status, bar.firstChild);
    } else {
        bar.appendChild(status);
    }
    bar.style.display = "block";
    return status.id;
}

// Gives the status bar holding this message its priority colour (red, yellow, green or blue).
function setStatusPriColor(sid, strColor) {
    var colors = { red: "#f9d0d0", yellow: "#fff3c4", green: "#d9f2cc", blue: "#d6e6f7" };
    var status = document.getElementById(sid);
    if (status) {
        status.parentNode.style.backgroundColor = colors[strColor] || strColor;
    }
}

// Opens the tool pane of a web part of this page (mode "Edit").
function MSOTlPn_ShowToolPane2Wrapper(mode, view, webPartId) {
    window.location.href = window.location.pathname + "?DisplayMode=" + encodeURIComponent(mode) + "&WebPartID=" + encodeURIComponent(webPartId);
}

// Opens SharePoint's picker dialog page for an entity editor (people or lookup picker).
function EntityEditorBrowse(inputId, pickerUrl) {
    window.open(pickerUrl + "&EntityEditor=" + encodeURIComponent(inputId), "picker", "width=640,height=480,resizable=yes,scrollbars=yes");
    return false;
}

// Called by the picker dialog with the key chosen: the editor's input takes it (after any others).
function EntityEditorPick(inputId, key, multiple) {
    var input = document.getElementById(inputId);
    if (!input) { return; }
    input.value = multiple && input.value ? input.value + "; " + key : key;
}

// SharePoint's modal dialog of the pickers: opens the page in a window; the page hands its value
// back with setModalDialogReturnValue, which calls the opener's callback.
function commonShowModalDialog(url, features, callback) {
    window.g_modalDialogCallback = callback;
    window.open(url, "modaldialog", "width=500,height=550,resizable=yes,scrollbars=yes");
}

function setModalDialogReturnValue(wnd, returnValue) {
    var opener = wnd.opener;
    if (opener && opener.g_modalDialogCallback) {
        opener.g_modalDialogCallback(returnValue);
        opener.g_modalDialogCallback = null;
    }
}
