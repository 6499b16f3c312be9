/* calendar.js: the client side of Calendar, which calls jQuery("#<text box>").datepicker({...}).
   The build puts the jQuery UI datepicker from npm in front of this part (see the csproj).
   Provides: the global DP_jQuery (Calendar's footer link calls DP_jQuery.datepicker._gotoToday),
   and the options Calendar passes beyond the datepicker's own: mainDivId (the id the popup takes
   while it is shown for that calendar), showTodayButtonAsLink with currentNavigateHTML (the
   button panel shows that HTML instead of the Today and Done buttons). */

window.DP_jQuery = jQuery;

(function ($) {
    $.datepicker.setDefaults({
        beforeShow: function (input, inst) {
            var id = $.datepicker._get(inst, "mainDivId");
            if (id) {
                $.datepicker._mainDivId = id;
                inst.dpDiv.attr("id", id);
            }
            return {};
        }
    });

    var generateHTML = $.datepicker._generateHTML;
    $.datepicker._generateHTML = function (inst) {
        var html = generateHTML.call(this, inst);
        if (this._get(inst, "showButtonPanel") && this._get(inst, "showTodayButtonAsLink")) {
            html = html.replace(/<div class='ui-datepicker-buttonpane[^']*'>[\s\S]*?<\/div>/,
                "<div class='ui-datepicker-buttonpane ui-widget-content'>" + (this._get(inst, "currentNavigateHTML") || "") + "</div>");
        }
        return html;
    };
})(jQuery);
