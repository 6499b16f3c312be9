/* selectpicker.js: the column chooser's ordering (CalendarSelectPicker). SelectPicker_Up and
   SelectPicker_Down move the chosen column in the list of selected columns and keep the picker's
   value (m, the grouped item picker's client object) in that order; SelectPicker_BeforeSelectionChanged
   enables the two buttons when a column is chosen that can move that way. */

function SelectPicker_Move(resultId, upId, downId, m, step) {
    var select = document.getElementById(resultId), index = select.selectedIndex, to = index + step;
    if (index < 0 || to < 0 || to >= select.options.length) { return; }
    var option = select.options[index], other = select.options[to];
    var text = option.text, value = option.value;
    option.text = other.text; option.value = other.value;
    other.text = text; other.value = value;
    select.selectedIndex = to;
    if (m && typeof GipUpdateCurrent === "function") { GipUpdateCurrent(m); }
    SelectPicker_UpdateButtons(resultId, upId, downId);
}

function SelectPicker_Up(resultId, upId, downId, m) {
    SelectPicker_Move(resultId, upId, downId, m, -1);
}

function SelectPicker_Down(resultId, upId, downId, m) {
    SelectPicker_Move(resultId, upId, downId, m, 1);
}

function SelectPicker_UpdateButtons(resultId, upId, downId) {
    var select = document.getElementById(resultId), index = select ? select.selectedIndex : -1;
    var up = document.getElementById(upId), down = document.getElementById(downId);
    if (up) { up.disabled = index <= 0; }
    if (down) { down.disabled = index < 0 || index >= select.options.length - 1; }
}

/* Runs before the picker changes the lists: the buttons follow once it has. */
function SelectPicker_BeforeSelectionChanged(resultId, upId, downId) {
    window.setTimeout(function () { SelectPicker_UpdateButtons(resultId, upId, downId); }, 0);
}
if (typeof (Sys) !== "undefined" && Sys.Application) { Sys.Application.notifyScriptLoaded(); }
