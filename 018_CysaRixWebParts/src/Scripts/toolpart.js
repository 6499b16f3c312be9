/* toolpart.js: the calendar tool part's client side. CalendarToolPart_CheckChanged shows or hides
   the parts that belong to a check box or radio button as it changes; CalendarToolPart_AddCalendarChanged
   offers only the add modes the chosen target calendar supports (its option's addInline and
   addViaNewForm attributes) in the add mode list (window.CalendarToolPart_RadioAddModeID). */

function CalendarToolPart_CheckChanged(check, ids, hideOnChecked) {
    var show = hideOnChecked ? !check.checked : check.checked;
    for (var i = 0; i < ids.length; i++) {
        var element = document.getElementById(ids[i]);
        if (element) { element.style.display = show ? "" : "none"; }
    }
}

function CalendarToolPart_AddCalendarChanged(select) {
    var option = select.options[select.selectedIndex];
    var list = document.getElementById(window.CalendarToolPart_RadioAddModeID);
    if (!option || !list) { return; }
    var allowed = { "0": option.getAttribute("addInline") === "1", "1": option.getAttribute("addViaNewForm") === "1" };
    var inputs = list.getElementsByTagName("input"), checked = null, i;
    for (i = 0; i < inputs.length; i++) {
        inputs[i].disabled = option.value !== "" && !allowed[inputs[i].value];
        if (inputs[i].checked && !inputs[i].disabled) { checked = inputs[i]; }
    }
    for (i = 0; !checked && i < inputs.length; i++) {
        if (!inputs[i].disabled) { inputs[i].checked = true; checked = inputs[i]; }
    }
}

if (typeof (Sys) !== "undefined" && Sys.Application) { Sys.Application.notifyScriptLoaded(); }
