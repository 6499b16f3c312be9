// Script of the lookup field control (EditLinkImpl): an "Edit" link beside the lookup's drop-down
// or text box that opens the chosen item's edit form (in a dialog when the page says so:
// window.Lookup_OpenInDialog), kept pointing at the current choice.
var Lookup_EditControls = {};

function Lookup_RegisterItemEditMode(controlId, editUrl, showLink) {
  var control = document.getElementById(controlId), link;
  if (!control) { return; }
  link = document.createElement("a");
  link.id = controlId + "_editlink";
  link.href = "#";
  link.appendChild(document.createTextNode("Edit"));
  link.style.marginLeft = "4px";
  link.onclick = function () {
    var url = link.getAttribute("data-url");
    if (!url) { return false; }
    if (window.Lookup_OpenInDialog && window.SP && SP.UI && SP.UI.ModalDialog) {
      SP.UI.ModalDialog.showModalDialog({ url: url + "&IsDlg=1" });
    } else {
      window.location.href = url + "&Source=" + encodeURIComponent(window.location.pathname + window.location.search);
    }
    return false;
  };
  control.parentNode.insertBefore(link, control.nextSibling);
  Lookup_EditControls[controlId] = { url: editUrl, link: link, show: showLink };
  Lookup_UpdateEditLink(control);
}

// Points the edit link at the item now chosen, and hides it when none is.
function Lookup_UpdateEditLink(control) {
  var entry = Lookup_EditControls[control.id], id;
  if (!entry) { return; }
  id = parseInt(control.value, 10);
  if (entry.show && id > 0) {
    entry.link.setAttribute("data-url", entry.url + (entry.url.indexOf("?") > 0 ? "&" : "?") + "ID=" + id);
    entry.link.style.display = "";
  } else {
    entry.link.removeAttribute("data-url");
    entry.link.style.display = "none";
  }
}
