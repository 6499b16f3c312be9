/* calendarfilter.js: the calendar's source filter. CysaRix.WebParts.FlagsArray holds one flag per
   calendar source of the web part, in their order ("1" shown, "0" hidden; a source past the end
   is shown), as the container writes it (window.CalendarFilter_Flags) and reads it back from the
   "filter" command or the CalendarFilter parameter. CalendarFilter_Show shows or hides a source. */

window.CysaRix = window.CysaRix || {};
CysaRix.WebParts = CysaRix.WebParts || {};

CysaRix.WebParts.FlagsArray = function (flags) {
    this.flags = flags || [];
};

CysaRix.WebParts.FlagsArray.parse = function (text) {
    var flags = [];
    text = (text || "").replace(/\s+/g, "");
    for (var i = 0; i < text.length; i++) { flags.push(text.charAt(i) !== "0"); }
    return new CysaRix.WebParts.FlagsArray(flags);
};

CysaRix.WebParts.FlagsArray.prototype = {
    get: function (index) {
        return index >= this.flags.length || this.flags[index];
    },

    set: function (index, value) {
        while (this.flags.length <= index) { this.flags.push(true); }
        this.flags[index] = !!value;
    },

    toString: function () {
        var text = "";
        for (var i = 0; i < this.flags.length; i++) { text += this.flags[i] ? "1" : "0"; }
        return text;
    }
};

/* Shows or hides the calendar source at this position (0 for the first) in the calendar. */
function CalendarFilter_Show(index, visible, calendar) {
    calendar = calendar || window.Calendar_Current;
    var flags = window.CalendarFilter_Flags || new CysaRix.WebParts.FlagsArray();
    flags.set(index, visible);
    window.CalendarFilter_Flags = flags;
    if (calendar) { calendar.setFilter(flags.toString()); }
}

if (typeof (Sys) !== "undefined" && Sys.Application) { Sys.Application.notifyScriptLoaded(); }
