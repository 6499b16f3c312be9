// Stand-in for SharePoint 2010's AJAX calendar script: CalendarContainerFactory.create draws the
// month, week or day grid of a calendar view (AjaxCalendarView) from the items it is handed, with
// the navigation to the previous, next and today's period and to the other views. Items can be
// dragged to another day or time slot and resized at their lower edge; a click in an empty slot
// asks to add an item there. What these do is left to the container's handlers (navigate,
// onItemDropped, onItemResized, onSlotClick, createItemElement), which a page's own scripts may
// replace on CalendarContainer.prototype; by default navigation reloads the page on the new
// period (CalendarDate, CalendarPeriod) and the others do nothing.
window.SP = window.SP || {};
SP.UI = SP.UI || {};
SP.UI.ApplicationPages = SP.UI.ApplicationPages || {};

(function (NS) {
    var SLOT_MINUTES = 30, SLOT_HEIGHT = 20;

    function pad(n) { return (n < 10 ? "0" : "") + n; }

    // "yyyy-MM-ddTHH:mm:ss" (the server's local time) to a Date.
    function parseIso(text) {
        var m = /^(\d{4})-(\d{2})-(\d{2})(?:T(\d{2}):(\d{2})(?::(\d{2}))?)?/.exec(text || "");
        return m ? new Date(+m[1], +m[2] - 1, +m[3], +(m[4] || 0), +(m[5] || 0), +(m[6] || 0)) : null;
    }

    function isoDate(d) { return d.getFullYear() + "-" + pad(d.getMonth() + 1) + "-" + pad(d.getDate()); }

    function addDays(d, n) { return new Date(d.getFullYear(), d.getMonth(), d.getDate() + n, d.getHours(), d.getMinutes()); }

    function dayStart(d) { return new Date(d.getFullYear(), d.getMonth(), d.getDate()); }

    function el(tag, className, parent, text) {
        var e = document.createElement(tag);
        if (className) { e.className = className; }
        if (text !== undefined && text !== null) { e.appendChild(document.createTextNode(text)); }
        if (parent) { parent.appendChild(e); }
        return e;
    }

    // The short date of the web's locale (its pattern from the context, e.g. "M/d/yyyy").
    function shortDate(d, pattern) {
        return (pattern || "M/d/yyyy").replace(/yyyy|MM|M|dd|d/g, function (t) {
            switch (t) {
                case "yyyy": return d.getFullYear();
                case "MM": return pad(d.getMonth() + 1);
                case "M": return d.getMonth() + 1;
                case "dd": return pad(d.getDate());
                default: return d.getDate();
            }
        });
    }

    var CalendarContainer = NS.CalendarContainer = function (element, ctx, viewType, date, data) {
        this.element = element;
        this.ctx = ctx || {};
        this.viewType = (viewType || data.ViewType || "month").toLowerCase();
        this.date = date;
        this.data = data || {};
        this.selected = parseIso(this.data.Selected) || dayStart(new Date());
        this.firstDate = parseIso(this.data.FirstDate) || this.selected;
        this.lastDate = parseIso(this.data.LastDate) || this.selected;
        this.items = [];
        var items = this.data.Items || [];
        for (var i = 0; i < items.length; i++) {
            var item = items[i];
            item.StartDate = parseIso(item.Start);
            item.EndDate = parseIso(item.End);
            this.items.push(item);
        }
    };

    CalendarContainer.instances = {};

    CalendarContainer.prototype = {
        // The date as the page's CalendarDate parameter writes it.
        formatDate: function (d) { return shortDate(d, this.ctx.dateFormat); },

        dayName: function (d) { return (this.ctx.abbreviatedDayNames || ["Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat"])[d.getDay()]; },

        timeText: function (minutes) {
            var h = Math.floor(minutes / 60), m = minutes % 60;
            if (this.ctx.time24) { return pad(h) + ":" + pad(m); }
            return ((h + 11) % 12 + 1) + ":" + pad(m) + " " + (h < 12 ? "AM" : "PM");
        },

        // Shows the view of another period or type; by default the page again with it in the URL.
        navigate: function (date, viewType) {
            var url = window.location.href.replace(/[?&](CalendarDate|CalendarPeriod)=[^&]*/g, "").replace(/#.*$/, "");
            url += (url.indexOf("?") < 0 ? "?" : "&") + "CalendarDate=" + encodeURIComponent(this.formatDate(date)) + "&CalendarPeriod=" + viewType;
            window.location.href = url;
        },

        move: function (direction) {
            var d = this.selected;
            if (this.viewType === "month") { d = new Date(d.getFullYear(), d.getMonth() + direction, 1); }
            else { d = addDays(d, direction * (this.viewType === "week" ? 7 : 1)); }
            this.navigate(d, this.viewType);
        },

        // Handlers the page's scripts may replace.
        onItemDropped: function (item, from, to) { },
        onItemResized: function (item, from, to) { },
        onSlotClick: function (slot) { },
        onRendered: function () { },

        // The element of one item: its title linking to its display form.
        createItemElement: function (item) {
            var div = el("div", "ms-acal-item" + (item.CssClass ? " " + item.CssClass : ""));
            div.title = item.Title + (item.Location ? " (" + item.Location + ")" : "");
            var a = el("a", null, div, item.Title);
            a.href = item.DisplayFormUrl ? item.DisplayFormUrl + (item.DisplayFormUrl.indexOf("?") < 0 ? "?" : "&") + "ID=" + encodeURIComponent(String(item.ItemID).split(".")[0]) : "javascript:void(0)";
            if (item.Location) { el("div", "ms-acal-location", div, item.Location); }
            return div;
        },

        render: function () {
            var root = this.element;
            root.innerHTML = "";
            root.calendarContainer = this;
            this.renderHeader(el("div", "ms-acal-header", root));
            if (this.viewType === "month") { this.renderMonth(el("table", "ms-acal-month", root)); }
            else { this.renderDays(el("table", "ms-acal-" + this.viewType, root), this.viewType === "week" ? 7 : 1); }
            this.onRendered();
        },

        renderHeader: function (header) {
            var self = this;
            function link(text, className, action) {
                var a = el("a", className, header, text);
                a.href = "javascript:void(0)";
                a.onclick = function () { action(); return false; };
                return a;
            }
            link("\u25c4", "ms-acal-prev", function () { self.move(-1); });
            link("\u25ba", "ms-acal-next", function () { self.move(1); });
            link("Today", "ms-acal-today", function () { self.navigate(dayStart(new Date()), self.viewType); });
            var names = this.ctx.monthNames || [];
            var title = this.viewType === "month"
                ? (names[this.selected.getMonth()] || (this.selected.getMonth() + 1)) + " " + this.selected.getFullYear()
                : this.viewType === "week" ? this.formatDate(this.firstDate) + " - " + this.formatDate(this.lastDate) : this.formatDate(this.selected);
            el("span", "ms-acal-title", header, title);
            var types = ["day", "week", "month"];
            for (var i = 0; i < types.length; i++) {
                (function (type) {
                    link(type.charAt(0).toUpperCase() + type.substring(1), "ms-acal-view" + (type === self.viewType ? " ms-acal-view-selected" : ""),
                        function () { self.navigate(self.selected, type); });
                })(types[i]);
            }
        },

        // Items whose time overlaps the day.
        itemsOn: function (day, allDayOnly) {
            var from = dayStart(day), to = addDays(from, 1), found = [];
            for (var i = 0; i < this.items.length; i++) {
                var item = this.items[i];
                var multiDay = dayStart(item.EndDate) > dayStart(item.StartDate);
                if (item.StartDate < to && (item.EndDate > from || +item.StartDate === +from) && (allDayOnly === undefined || allDayOnly === (item.AllDay || multiDay))) {
                    found.push(item);
                }
            }
            return found;
        },

        renderMonth: function (table) {
            var row = el("tr", null, el("thead", null, table)), d, i;
            for (i = 0; i < 7; i++) { el("th", null, row, this.dayName(addDays(this.firstDate, i))); }
            var body = el("tbody", null, table), week = 0;
            for (d = this.firstDate; d <= this.lastDate; week++) {
                row = el("tr", null, body);
                for (i = 0; i < 7; i++, d = addDays(d, 1)) {
                    var cell = el("td", "ms-acal-month-cell" + (d.getMonth() !== this.selected.getMonth() ? " ms-acal-outday" : ""), row);
                    cell.setAttribute("data-date", isoDate(d));
                    cell.setAttribute("data-row", week);
                    cell.setAttribute("data-col", i);
                    el("div", "ms-acal-date", cell, d.getDate());
                    var items = this.itemsOn(d);
                    for (var j = 0; j < items.length; j++) { this.placeItem(items[j], cell, d); }
                    this.attachSlot(cell, { date: dayStart(d), allDay: true, row: week, col: i });
                }
            }
        },

        renderDays: function (table, days) {
            var head = el("tr", null, el("thead", null, table)), i, d, cell;
            el("th", null, head);
            for (i = 0; i < days; i++) {
                d = addDays(this.firstDate, i);
                el("th", null, head, this.dayName(d) + " " + this.formatDate(d));
            }
            var body = el("tbody", null, table);
            var row = el("tr", "ms-acal-alldayrow", body);
            el("td", "ms-acal-hour", row, "");
            for (i = 0; i < days; i++) {
                d = addDays(this.firstDate, i);
                cell = el("td", "ms-acal-allday", row);
                cell.setAttribute("data-date", isoDate(d));
                cell.setAttribute("data-col", i);
                var allDay = this.itemsOn(d, true);
                for (var j = 0; j < allDay.length; j++) { this.placeItem(allDay[j], cell, d); }
                this.attachSlot(cell, { date: dayStart(d), allDay: true, col: i, slot: -1 });
            }
            for (var slot = 0; slot < 24 * 60 / SLOT_MINUTES; slot++) {
                row = el("tr", null, body);
                el("td", "ms-acal-hour", row, slot % 2 === 0 ? this.timeText(slot * SLOT_MINUTES) : "");
                for (i = 0; i < days; i++) {
                    d = addDays(this.firstDate, i);
                    cell = el("td", "ms-acal-slot", row);
                    cell.style.height = SLOT_HEIGHT + "px";
                    cell.setAttribute("data-date", isoDate(d));
                    cell.setAttribute("data-col", i);
                    cell.setAttribute("data-slot", slot);
                    var start = new Date(d.getFullYear(), d.getMonth(), d.getDate(), 0, slot * SLOT_MINUTES);
                    var timed = this.itemsOn(d, false);
                    for (var k = 0; k < timed.length; k++) {
                        var s = timed[k].StartDate;
                        if (Math.floor((s.getHours() * 60 + s.getMinutes()) / SLOT_MINUTES) === slot) {
                            var e = this.placeItem(timed[k], cell, d);
                            var minutes = Math.max(SLOT_MINUTES, (timed[k].EndDate - s) / 60000);
                            e.style.height = (Math.ceil(minutes / SLOT_MINUTES) * SLOT_HEIGHT - 2) + "px";
                            this.attachResize(timed[k], e, cell);
                        }
                    }
                    this.attachSlot(cell, { date: start, allDay: false, col: i, slot: slot });
                }
            }
        },

        placeItem: function (item, cell, day) {
            var e = this.createItemElement(item, day);
            e.calendarItem = item;
            cell.appendChild(e);
            this.attachDrag(item, e, cell);
            return e;
        },

        // The cell under the pointer.
        cellAt: function (x, y) {
            var target = document.elementFromPoint(x, y);
            while (target && target !== this.element && !(target.getAttribute && target.getAttribute("data-date"))) { target = target.parentNode; }
            return target && target !== this.element ? target : null;
        },

        position: function (cell) {
            return {
                date: parseIso(cell.getAttribute("data-date")),
                row: +(cell.getAttribute("data-row") || 0),
                col: +(cell.getAttribute("data-col") || 0),
                slot: cell.hasAttribute("data-slot") ? +cell.getAttribute("data-slot") : -1,
                allDay: !cell.hasAttribute("data-slot")
            };
        },

        track: function (e, move, up) {
            function stop(ev) {
                document.removeEventListener("mousemove", move, false);
                document.removeEventListener("mouseup", stop, false);
                up(ev);
            }
            document.addEventListener("mousemove", move, false);
            document.addEventListener("mouseup", stop, false);
            if (e.preventDefault) { e.preventDefault(); }
        },

        attachDrag: function (item, element, cell) {
            var self = this;
            element.onmousedown = function (e) {
                e = e || window.event;
                if (element.getAttribute("data-nodrag") || e.target.tagName === "A" || e.target.tagName === "INPUT" || e.target.className === "ms-acal-resize") { return; }
                var from = self.position(cell), moved = false;
                self.track(e, function () { moved = true; element.className += " ms-acal-dragging"; }, function (ev) {
                    element.className = element.className.replace(/ ms-acal-dragging/g, "");
                    var to = moved ? self.cellAt(ev.clientX, ev.clientY) : null;
                    if (to && to !== cell) { self.onItemDropped(item, from, self.position(to)); }
                });
            };
        },

        attachResize: function (item, element, cell) {
            var self = this, grip = el("div", "ms-acal-resize", element);
            grip.onmousedown = function (e) {
                e = e || window.event;
                if (element.getAttribute("data-noresize")) { return; }
                var from = self.position(cell);
                self.track(e, function () { }, function (ev) {
                    var to = self.cellAt(ev.clientX, ev.clientY);
                    if (to && to.hasAttribute("data-slot")) { self.onItemResized(item, from, self.position(to)); }
                });
            };
        },

        attachSlot: function (cell, slot) {
            var self = this;
            cell.ondblclick = function (e) {
                e = e || window.event;
                if (e.target === cell) { self.onSlotClick(slot); }
            };
        }
    };

    NS.CalendarContainerFactory = {
        create: function (element, ctx, viewType, date, data) {
            if (!element) { return null; }
            var container = new CalendarContainer(element, ctx, viewType, date, data);
            CalendarContainer.instances[(ctx && ctx.ctxId) || element.id] = container;
            container.render();
            return container;
        }
    };

    NS.CalendarUtility = { parseIso: parseIso, isoDate: isoDate, addDays: addDays, dayStart: dayStart, shortDate: shortDate };
})(SP.UI.ApplicationPages);

if (typeof NotifyScriptLoadedAndExecuteWaitingJobs === "function") {
    NotifyScriptLoadedAndExecuteWaitingJobs("SP.UI.ApplicationPages.Calendar.js");
}
