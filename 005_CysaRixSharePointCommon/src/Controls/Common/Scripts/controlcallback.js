/* controlcallback.js: sends a command to a server control that handles postback events
   (IPostBackEventHandler), by its unique name (WebResourceManager.EResourceScript.ControlCallback).
   An asynchronous command goes through the page's ScriptManager (a partial update of the update
   panel holding the control); any other posts the whole page back. */

function AB_ControlCallback(controlName, argument, async) {
    var form = document.forms[0];
    if (async && window.Sys && Sys.WebForms && Sys.WebForms.PageRequestManager) {
        __doPostBack(controlName, argument);
        return;
    }
    /* form.submit() bypasses the request manager, so the page is posted back whole. */
    form.__EVENTTARGET.value = controlName;
    form.__EVENTARGUMENT.value = argument;
    form.submit();
}
