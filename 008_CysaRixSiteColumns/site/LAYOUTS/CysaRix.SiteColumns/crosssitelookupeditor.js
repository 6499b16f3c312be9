// Script of the cross-site lookup column's editor (CrossSiteLookupFieldEditor.ascx).

// Shows the text box of the adding chosen: none (0), the new-form link's text (1), or the button's
// text for adding online (2).
function UpdateButtonTextEnabling(linkTableId, buttonTableId, adding) {
    var link = document.getElementById(linkTableId), button = document.getElementById(buttonTableId);
    if (link) {
        link.style.display = adding == 1 ? "" : "none";
    }
    if (button) {
        button.style.display = adding == 2 ? "" : "none";
    }
}
