/* util.js: small DOM helpers for the common controls (WebResourceManager.EResourceScript.Util);
   FileUploader registers it before fileuploader.js, which uses them. */

/* Creates an element with the given attributes and, when parent is given, appends it there. */
function AB_Util_CreateElement(tagName, attributes, parent) {
    var element = document.createElement(tagName);
    for (var name in attributes) {
        element.setAttribute(name, attributes[name]);
    }
    if (parent) {
        parent.appendChild(element);
    }
    return element;
}

/* Attaches an event handler (eventName without "on"). */
function AB_Util_AddEvent(element, eventName, handler) {
    if (element.addEventListener) {
        element.addEventListener(eventName, handler, false);
    } else {
        element.attachEvent("on" + eventName, handler);
    }
}
