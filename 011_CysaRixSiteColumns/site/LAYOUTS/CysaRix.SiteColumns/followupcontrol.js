// The Follow-up column's item form script: FollowUp_Refresh(field, dropDownId, checkBoxId, imageId)
// shows the flag of the period chosen in the drop-down (or the "complete" flag when the check box
// is ticked), and the date input only for a custom date. Periods are the drop-down's values:
// 0 none, 1 overdue, 2 today, 3 tomorrow, 4 this week, 5 next week, 6 custom.
var FollowUp_Images = ["clear.png", "expired.png", "today.png", "tomorrow.png", "thisweek.png", "nextweek.png", "custom.png"];

function FollowUp_Refresh(field, dropDownId, checkBoxId, imageId) {
    var dropDown = document.getElementById(dropDownId);
    var checkBox = checkBoxId ? document.getElementById(checkBoxId) : null;
    var image = document.getElementById(imageId);
    if (!dropDown) {
        return;
    }
    var period = parseInt(dropDown.value, 10);
    if (image) {
        var name = checkBox && checkBox.checked ? "complete.png" : FollowUp_Images[period];
        image.src = name ? "/_layouts/images/CysaRix.SiteColumns/FollowUpFlags/" + name : "/_layouts/images/blank.gif";
    }
    // The date input of the field's control: the element whose id ends with "DateTimeField" within
    // the control (the drop-down's id is the control's id followed by "_DropDown").
    var prefix = dropDownId.substring(0, dropDownId.length - "DropDown".length);
    var elements = document.getElementsByTagName("*");
    for (var i = 0; i < elements.length; i++) {
        var id = elements[i].id;
        if (id && id.indexOf(prefix) === 0 && /DateTimeField$/.test(id)) {
            elements[i].style.display = period === 6 ? "" : "none";
        }
    }
}
