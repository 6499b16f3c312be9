/* calendarwebpart2010.js: CysaRix.WebParts.Calendar, the calendar control on SharePoint 2010's
   calendar view: it turns a drop or a resize in the 2010 view into the container's drag and resize
   commands (as CalendarContainer reads them: drag,<item>,<source>,<rows>,<days>,<to all day>,<month
   view>; resize,<item>,<source>,<half hours>,<edge>) and a click in an empty slot into adding an
   item. */

CysaRix.WebParts.Calendar = function (element) {
    CysaRix.WebParts.Calendar.initializeBase(this, [element]);
};

CysaRix.WebParts.Calendar.prototype = {
    initialize: function () {
        CysaRix.WebParts.Calendar.callBaseMethod(this, "initialize");
        window.Calendar_Current = window.Calendar_Current || this;
    },

    /* A dragged item was dropped on another cell of the view (positions: row, col, slot, allDay). */
    dropItem: function (found, item, from, to, viewType) {
        var rows = 0, days = to.col - from.col, toAllDay = 0, month = viewType === "month" ? 1 : 0;
        if (month) {
            rows = to.row - from.row;
        } else if (to.allDay) {
            toAllDay = 1;
        } else if (item.AllDay) {
            rows = to.slot + 1;
        } else {
            rows = to.slot - from.slot;
        }
        this.sendCommand(["drag", found.key.itemId, found.key.aggregationId, rows, days, toAllDay, month], true);
    },

    /* An item's lower edge was dropped on a time slot: it ends with that slot. */
    resizeItem: function (found, item, to) {
        var end = item.EndDate, endSlots = Math.ceil((end.getHours() * 60 + end.getMinutes()) / 30);
        var delta = to.slot + 1 - endSlots;
        if (delta !== 0) {
            this.sendCommand(["resize", found.key.itemId, found.key.aggregationId, delta, "bottom"], true);
        }
    }
};

CysaRix.WebParts.Calendar.registerClass("CysaRix.WebParts.Calendar", CysaRix.WebParts.CalendarBase);

if (typeof (Sys) !== "undefined" && Sys.Application) { Sys.Application.notifyScriptLoaded(); }
