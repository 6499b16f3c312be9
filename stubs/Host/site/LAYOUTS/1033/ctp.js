// Stand-in for SharePoint's content tool part script (ctp.js): MsoContentToolpartBasicEdit opens
// the HTML editor page (htmledit.aspx, rich text, or zoombldr.aspx, source) on the content of a
// tool part's hidden field, which the page writes back on OK.
function MsoContentToolpartBasicEdit(url, field) {
    if (typeof field === "string") {
        field = document.getElementById(field) || document.getElementsByName(field)[0];
    }
    window.g_ctpContentField = field;
    window.open(url, "ctpeditor", "width=640,height=480,resizable=yes,scrollbars=yes");
}
