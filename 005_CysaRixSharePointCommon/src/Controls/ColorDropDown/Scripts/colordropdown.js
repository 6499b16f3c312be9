/* colordropdown.js: the client side of ColorDropDownList, whose onchange calls
   ColorDropDown_OnColorChanged(this). Option values are colours in hex without "#"; the list
   takes the chosen colour as its background, with white or black text as the server picks it
   (ColorUtility.IsColorDark: R+G+B under 382 is dark). An option with no value clears both. */

function ColorDropDown_OnColorChanged(select) {
    var option = select.options[select.selectedIndex];
    var hex = option ? option.value : "";
    if (!/^[0-9a-fA-F]{6}$/.test(hex)) {
        select.style.backgroundColor = "";
        select.style.color = "";
        return;
    }
    var total = parseInt(hex.substr(0, 2), 16) + parseInt(hex.substr(2, 2), 16) + parseInt(hex.substr(4, 2), 16);
    select.style.backgroundColor = "#" + hex;
    select.style.color = total < 382 ? "#FFFFFF" : "#000000";
}
