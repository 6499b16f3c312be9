// Script of the common lookup column editor (CommonLookupFieldEditor): moves the picker dialog's
// chosen columns up and down in their list (the two-list picker's selection, kept by
// groupeditempicker.js), and enables the Up/Down buttons for the selection.
function CrossSiteLookup_Move(selectId, upId, downId, picker, step) {
  var select = document.getElementById(selectId), index = select.selectedIndex, target = index + step, option;
  if (index < 0 || target < 0 || target >= select.options.length) { return; }
  option = select.options[index];
  select.remove(index);
  select.add(option, target < select.options.length ? select.options[target] : null);
  select.selectedIndex = target;
  if (picker && window.GipUpdateCurrent) { GipUpdateCurrent(picker); }
  CrossSiteLookup_BeforeSelectionChanged(selectId, upId, downId);
}

function CrossSiteLookup_Up(selectId, upId, downId, picker) {
  CrossSiteLookup_Move(selectId, upId, downId, picker, -1);
}

function CrossSiteLookup_Down(selectId, upId, downId, picker) {
  CrossSiteLookup_Move(selectId, upId, downId, picker, 1);
}

// Called before the selection of the chosen columns changes: Up and Down follow the new selection.
function CrossSiteLookup_BeforeSelectionChanged(selectId, upId, downId) {
  setTimeout(function () {
    var select = document.getElementById(selectId), up = document.getElementById(upId), down = document.getElementById(downId);
    if (!select || !up || !down) { return; }
    up.disabled = select.selectedIndex <= 0;
    down.disabled = select.selectedIndex < 0 || select.selectedIndex >= select.options.length - 1;
  }, 0);
}
