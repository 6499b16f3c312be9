// Stand-in for SharePoint's rich text editor script (SP.UI.Rte.js, registered by 005's
// RichTextEditor): an editor's region is a contentEditable element naming, in its InputFieldId
// attribute, the hidden input that carries its HTML; the page calls
// RTE.RichTextEditor.transferContentsToInputField with the region's id when its form is submitted.
window.RTE = window.RTE || {};
RTE.RichTextEditor = RTE.RichTextEditor || {};

// Copies the HTML of the editable region into its input field.
RTE.RichTextEditor.transferContentsToInputField = function (clientId) {
    var region = document.getElementById(clientId);
    document.getElementById(region.getAttribute("InputFieldId")).value = region.innerHTML;
};

if (typeof NotifyScriptLoadedAndExecuteWaitingJobs === "function") {
    NotifyScriptLoadedAndExecuteWaitingJobs("sp.ui.rte.js");
}
