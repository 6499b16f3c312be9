// Stand-in for SharePoint's page script core.js, the functions server code calls or emits: modal
// dialogs and their return value, and on-demand scripts (run a function once a named script has
// loaded). The functions run when the page's body has loaded are init.js's.

// Opens a dialog page; the callback gets the value the dialog returns (null when it is cancelled).
function commonShowModalDialog(url, features, callback, args) {
    if (window.showModalDialog && features.indexOf(":") >= 0) {
        var value = window.showModalDialog(url, args, features);
        if (callback) { callback(value === undefined ? null : value); }
        return value;
    }
    window.commonModalDialogCallback = callback;
    var dialog = window.open(url, "_blank", features.replace(/px/g, "").replace(/:/g, "=").replace(/;/g, ","));
    if (dialog) { dialog.dialogArguments = args; }
    return dialog;
}

// Called by the dialog page with the value it returns to its opener.
function setModalDialogReturnValue(wnd, returnValue) {
    var opener = wnd.opener;
    if (opener && opener.commonModalDialogCallback) {
        var callback = opener.commonModalDialogCallback;
        opener.commonModalDialogCallback = null;
        callback(returnValue);
    } else {
        wnd.returnValue = returnValue;
    }
}

var g_spLoadedScripts = {}, g_spWaitingJobs = {};

// Runs the function now when the named script has loaded, else once it has.
function ExecuteOrDelayUntilScriptLoaded(func, scriptName) {
    var key = scriptName.toLowerCase();
    if (g_spLoadedScripts[key]) { func(); return true; }
    (g_spWaitingJobs[key] = g_spWaitingJobs[key] || []).push(func);
    return false;
}

// Called by a script at its end: runs the functions waiting for it.
function NotifyScriptLoadedAndExecuteWaitingJobs(scriptName) {
    var key = scriptName.toLowerCase(), jobs = g_spWaitingJobs[key] || [];
    g_spLoadedScripts[key] = true;
    g_spWaitingJobs[key] = [];
    for (var i = 0; i < jobs.length; i++) { jobs[i](); }
}
