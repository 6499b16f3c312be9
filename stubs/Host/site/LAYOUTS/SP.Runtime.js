// Stand-in for SharePoint's client runtime script (SP.Runtime.js, registered by 005's
// RichTextEditor with SP.js): no page calls its client object model, so it only declares the SP
// namespace and tells the scripts waiting for it that it has loaded.
window.SP = window.SP || {};

if (typeof NotifyScriptLoadedAndExecuteWaitingJobs === "function") {
    NotifyScriptLoadedAndExecuteWaitingJobs("sp.runtime.js");
}
