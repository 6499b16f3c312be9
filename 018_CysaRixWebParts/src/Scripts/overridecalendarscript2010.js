/* overridecalendarscript2010.js: joins SharePoint 2010's calendar view to the calendar control of
   the container holding it. Items whose title the container marked get their own title, colours,
   tooltip and edit and delete buttons; navigation, drops, resizes and clicks in empty slots become
   the container's commands. A calendar view outside a calendar container keeps SharePoint's own
   behaviour. */

(function (proto) {
    if (!proto || proto.__cysarixCalendar) { return; }
    proto.__cysarixCalendar = true;
    var base = {
        navigate: proto.navigate, createItemElement: proto.createItemElement, onItemDropped: proto.onItemDropped,
        onItemResized: proto.onItemResized, onSlotClick: proto.onSlotClick, onRendered: proto.onRendered
    };

    function control(container) {
        return CysaRix.WebParts.CalendarBase.find(container.element);
    }

    proto.navigate = function (date, viewType) {
        var calendar = control(this);
        if (!calendar) { return base.navigate.apply(this, arguments); }
        calendar.moveView(this.formatDate(date), viewType);
    };

    proto.createItemElement = function (item) {
        var element = base.createItemElement.apply(this, arguments);
        var calendar = control(this), found = calendar ? calendar.findItem(item.Title) : null;
        if (found) {
            item.found = found;
            calendar.decorateItem(element, found, item.DisplayFormUrl);
        }
        return element;
    };

    proto.onItemDropped = function (item, from, to) {
        var calendar = control(this);
        if (!calendar || !item.found) { return base.onItemDropped.apply(this, arguments); }
        if (calendar.canDrag(item.found)) { calendar.dropItem(item.found, item, from, to, this.viewType); }
    };

    proto.onItemResized = function (item, from, to) {
        var calendar = control(this);
        if (!calendar || !item.found) { return base.onItemResized.apply(this, arguments); }
        if (calendar.canResize(item.found)) { calendar.resizeItem(item.found, item, to); }
    };

    proto.onSlotClick = function (slot) {
        var calendar = control(this);
        if (!calendar) { return base.onSlotClick.apply(this, arguments); }
        calendar.addItem(slot.date, slot.allDay);
    };

    proto.onRendered = function () {
        base.onRendered.apply(this, arguments);
        var calendar = control(this);
        if (calendar && CysaRix.WebParts.CalendarView) {
            CysaRix.WebParts.CalendarView.prepare(this, calendar);
        }
    };
})(window.SP && SP.UI && SP.UI.ApplicationPages && SP.UI.ApplicationPages.CalendarContainer ? SP.UI.ApplicationPages.CalendarContainer.prototype : null);
