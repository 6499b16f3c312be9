// Stand-in for SharePoint's page script: the status bar functions that server code emits
// (addStatus, setStatusPriColor), the functions run once the page has loaded
// (_spBodyOnLoadFunctionNames), the choice controls' helpers (SetChoiceOption, SetFocusOnControl),
// the opener of a web part's tool pane, and the list views' item menus (CAMOpt and the
// Custom_Add*MenuItems hooks).
var g_statusCount = 0;

// The names of the functions to call once the page has loaded (controls push theirs).
var _spBodyOnLoadFunctionNames = [];
window.addEventListener("load", function () {
    for (var i = 0; i < _spBodyOnLoadFunctionNames.length; i++) {
        var f = window[_spBodyOnLoadFunctionNames[i]];
        if (typeof f === "function") {
            f();
        }
    }
});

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

// Checks the option (radio button or check box) of a choice control with this id.
function SetChoiceOption(id) {
    var option = document.getElementById(id);
    if (option) {
        option.checked = true;
    }
}

// Gives the focus to the control with this id.
function SetFocusOnControl(id) {
    var control = document.getElementById(id);
    if (control && control.focus) {
        control.focus();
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

// Called by the picker dialog with the row chosen: the editor's input takes its text (after any others), its hidden keys the text's key.
function EntityEditorPick(inputId, key, text, multiple) {
    var input = document.getElementById(inputId), keys = document.getElementById(inputId.replace(/hiddenSpanData$/, "hiddenEntityKeys"));
    if (!input) { return; }
    input.value = multiple && input.value ? input.value + "; " + text : text;
    var pair = encodeURIComponent(text) + "=" + encodeURIComponent(key);
    if (keys) { keys.value = multiple && keys.value ? keys.value + "&" + pair : pair; }
}

// The list views' context objects (g_ctxDict["ctxN"], written by each view) and the item of the open item menu.
var g_ctxDict = window.g_ctxDict || {};
var currentItemID = null;

// Adds an option to a menu being built (the Custom_Add*MenuItems hooks call it): its text and the script it runs.
function CAMOpt(m, wzText, wzAct, wzISrc, wzIAlt, wzISeq, wzDesc) {
    var option = { text: wzText, action: wzAct };
    m.options.push(option);
    return option;
}

// Opens the menu of an item of a list view: the options that scripts add through
// Custom_AddDocLibMenuItems (libraries) or Custom_AddListMenuItems (other lists).
function OpenItemMenu(link, ctxId, itemId) {
    var old = document.getElementById("ECBItems");
    if (old) { old.parentNode.removeChild(old); }
    var ctx = g_ctxDict["ctx" + ctxId];
    currentItemID = String(itemId);
    var m = { options: [] };
    var hook = ctx.listBaseType == 1 ? window.Custom_AddDocLibMenuItems : window.Custom_AddListMenuItems;
    if (typeof hook == "function") { hook(m, ctx); }
    var menu = document.createElement("div");
    menu.id = "ECBItems";
    menu.className = "ms-MenuUI";
    for (var i = 0; i < m.options.length; i++) {
        var a = document.createElement("a");
        a.href = "#";
        a.style.display = "block";
        a.appendChild(document.createTextNode(m.options[i].text));
        a.onclick = (function (action) {
            return function () { menu.parentNode.removeChild(menu); eval(action.replace(/^javascript:/i, "")); return false; };
        })(m.options[i].action);
        menu.appendChild(a);
    }
    if (m.options.length == 0) { menu.appendChild(document.createTextNode("(no actions)")); }
    link.parentNode.appendChild(menu);
    return false;
}

// Opens a page in a dialog (an inline frame over the page, with IsDlg=1); when the page closes
// the dialog (window.frameElement.commonModalDialogClose), the callback gets its result and value.
function OpenPopUpPageWithTitle(url, callback, width, height, title) {
    var overlay = document.createElement("div"), frame = document.createElement("iframe");
    overlay.className = "ms-dlgOverlay";
    overlay.style.cssText = "position:fixed;left:0;top:0;right:0;bottom:0;background:rgba(0,0,0,0.3);z-index:1000";
    frame.style.cssText = "position:absolute;left:10%;top:10%;width:" + (width ? width + "px" : "80%") + ";height:" + (height ? height + "px" : "80%") + ";background:#fff;border:1px solid #999";
    frame.title = title || "";
    frame.src = url + (url.indexOf("?") < 0 ? "?" : "&") + "IsDlg=1";
    frame.commonModalDialogClose = function (result, value) {
        document.body.removeChild(overlay);
        if (callback) {
            callback(result, value);
        }
    };
    overlay.appendChild(frame);
    document.body.appendChild(overlay);
}
