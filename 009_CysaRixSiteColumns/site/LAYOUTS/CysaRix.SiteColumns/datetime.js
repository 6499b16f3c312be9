/* datetime.js: the Date and Time column editor's script. A mouse or key press in the fixed default
   date (its calendar) chooses the "fixed date" default option, so that the date typed or picked
   there is the one saved. */

function DateTime_CheckRadioButton(radioId, e) {
    var radio = document.getElementById(radioId);
    if (radio && !radio.checked && !radio.disabled) {
        radio.checked = true;
    }
    return true;
}
