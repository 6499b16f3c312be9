/* calendarview2010.js: CysaRix.WebParts.CalendarView, what the calendar adds to SharePoint 2010's
   calendar view: a month day with more items than fit shows the first ones and a link to the others
   (unless the web part expands events by default), the title of the view opens the date picker,
   empty slots tell how to add an item, and extended tooltips (the columns a source names, with the
   item's values) show while the pointer is over an item. */

window.CysaRix = window.CysaRix || {};
CysaRix.WebParts = CysaRix.WebParts || {};

CysaRix.WebParts.CalendarView = {
    visibleInDay: 3,

    prepare: function (container, calendar) {
        var root = container.element, i;
        var title = root.getElementsByTagName("span");
        for (i = 0; i < title.length; i++) {
            if (title[i].className === "ms-acal-title" && title[i].parentNode.className === "ms-acal-header") {
                title[i].style.cursor = "pointer";
                title[i].onclick = function () { calendar.showDatePicker(this); };
            }
        }
        var cells = root.getElementsByTagName("td");
        for (i = 0; i < cells.length; i++) {
            var cell = cells[i];
            if (calendar.get_allowAddItem() && cell.getAttribute("data-date")) {
                cell.title = cell.hasAttribute("data-slot") ? calendar.get__clickToAddAppointment() || "" : calendar.get__clickToAddAllDayAppointment() || "";
            }
            if (container.viewType === "month" && !calendar.get__expandByDefault()) {
                this.collapse(cell);
            }
        }
    },

    /* Hides the items of a month day after the first few behind a "more" link. */
    collapse: function (cell) {
        var items = [], i;
        for (i = 0; i < cell.childNodes.length; i++) {
            if (/\bms-acal-item\b/.test(cell.childNodes[i].className)) { items.push(cell.childNodes[i]); }
        }
        if (items.length <= this.visibleInDay) { return; }
        for (i = this.visibleInDay; i < items.length; i++) { items[i].style.display = "none"; }
        var more = document.createElement("a");
        more.href = "javascript:void(0)";
        more.className = "ms-acal-more";
        more.appendChild(document.createTextNode((items.length - this.visibleInDay) + " more items"));
        more.onclick = function () {
            for (var j = 0; j < items.length; j++) { items[j].style.display = ""; }
            more.parentNode.removeChild(more);
            return false;
        };
        cell.appendChild(more);
    },

    /* Shows the item's values of the tooltip columns (titles in their order) below the item and what
       overflows its box (a short item's wrapped buttons), which stays free to click. */
    attachTooltip: function (element, titles, values) {
        var tip = null;
        element.onmouseover = function () {
            if (tip) { return; }
            tip = document.createElement("table");
            tip.className = "ms-acal-tooltip ms-formtable";
            for (var i = 0; i < titles.length; i++) {
                if (values[titles[i]] === undefined) { continue; }
                var row = tip.insertRow(-1);
                var name = row.insertCell(-1), value = row.insertCell(-1);
                name.className = "ms-formlabel";
                name.appendChild(document.createTextNode(titles[i]));
                value.className = "ms-formbody";
                value.innerHTML = values[titles[i]];
            }
            tip.style.top = element.scrollHeight + "px";
            element.appendChild(tip);
        };
        element.onmouseout = function (e) {
            e = e || window.event;
            var to = e.relatedTarget || e.toElement;
            while (to && to !== element) { to = to.parentNode; }
            if (!to && tip) { element.removeChild(tip); tip = null; }
        };
    }
};
