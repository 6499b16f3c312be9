/* calendarwebpartbase.js: the client side of the calendar container (CalendarContainerBase): the
   control CysaRix.WebParts.CalendarBase, created with the properties the container describes
   (the items of each source with their permissions and tooltips, what the web part allows), which
   sends the calendar's commands to the container (moveview, filter, add, drag, resize, delete,
   edit; a partial update unless the web part's AJAX type says otherwise), reads back the items the
   container marked in the calendar view, and builds their title, edit and delete elements. Also
   Calendar_OnDateSelect, called by the container's date picker. */

Type.registerNamespace("CysaRix.WebParts");

CysaRix.WebParts.ItemKey = "{9F2D7CB9-B9D1-41b2-BCCE-B54BDF76E703}";

/* The AJAX types of the web part (CalendarAJAXType). */
CysaRix.WebParts.AjaxType = { Full: 0, ActionsOnly: 1, None: 2 };

CysaRix.WebParts.CalendarBase = function (element) {
    CysaRix.WebParts.CalendarBase.initializeBase(this, [element]);
};

CysaRix.WebParts.CalendarBase.properties = ["name", "viewType", "firstDate", "showProfTooltip", "_filterStr",
    "allowEditItemTitle", "_editItemMode", "allowDragItem", "allowResizeItem", "allowDeleteItem", "allowAddItem",
    "_addItemMode", "newItemUrl", "_clickToAddAppointment", "_clickToAddAllDayAppointment", "_ajaxType",
    "_parentCalendarName", "items", "_confirmDeleteMesage", "_titleEditItem", "_titleDeleteItem", "qualifier",
    "pickerId", "_loadingText", "_expandByDefault", "_pickerHTML", "_dateString"];

CysaRix.WebParts.CalendarBase.prototype = {
    initialize: function () {
        CysaRix.WebParts.CalendarBase.callBaseMethod(this, "initialize");
        this.get_element().calendarControl = this;
    },

    dispose: function () {
        var element = this.get_element();
        if (element) { element.calendarControl = null; }
        CysaRix.WebParts.CalendarBase.callBaseMethod(this, "dispose");
    },

    /* Sends a command (its parts joined by commas) to the container; item actions go by partial
       update unless the AJAX type is None, the others only with the Full type. */
    sendCommand: function (parts, itemAction) {
        var ajaxType = this.get__ajaxType() || 0;
        var async = ajaxType === CysaRix.WebParts.AjaxType.Full || (itemAction && ajaxType === CysaRix.WebParts.AjaxType.ActionsOnly);
        this.showLoading();
        AB_ControlCallback(this.get_name(), parts.join(","), async);
    },

    showLoading: function () {
        var text = this.get__loadingText();
        if (text) {
            var div = document.createElement("div");
            div.className = "ms-acal-loading";
            div.appendChild(document.createTextNode(text));
            this.get_element().appendChild(div);
        }
    },

    /* The source, item and title a marked title carries (null for a title not marked). */
    decodeTitle: function (title) {
        var key = CysaRix.WebParts.ItemKey;
        if (!title || title.indexOf(key) !== 0) { return null; }
        var text = title.substring(key.length), parts = [], pos = 0;
        for (var i = 0; i < 2; i++) {
            var bar = text.indexOf("|", pos + 1);
            var length = parseInt(text.substring(pos + 1, bar), 10);
            parts.push(text.substr(bar + 1, length));
            pos = bar + 1 + length;
        }
        return { aggregationId: parts[0], itemId: parts[1], title: text.substring(pos) };
    },

    /* The source's data and the item's (as the container described them) for a marked title. */
    findItem: function (title) {
        var key = this.decodeTitle(title);
        if (!key) { return null; }
        var aggregations = this.get_items() || {}, aggregation = aggregations[key.aggregationId];
        var item = aggregation && aggregation.Items ? aggregation.Items[key.itemId] : null;
        return { key: key, aggregation: aggregation || {}, item: item || { Title: key.title } };
    },

    canEdit: function (found) {
        return !!this.get_allowEditItemTitle() && !found.aggregation.DisableTitleEditing && !found.item.EditDisabled;
    },

    canDelete: function (found) {
        return !!this.get_allowDeleteItem() && !found.item.DeleteDisabled;
    },

    canDrag: function (found) {
        return !!this.get_allowDragItem() && !found.aggregation.DisableDrag && !found.item.EditDisabled;
    },

    canResize: function (found) {
        return !!this.get_allowResizeItem() && !found.aggregation.DisableResize && !found.item.EditDisabled;
    },

    /* The list item's id in an item id ("12", "12.0.<date>" for an occurrence, "12.1.<series>"). */
    listItemId: function (itemId) {
        return String(itemId).split(".")[0];
    },

    /* The URL of a source's form page for the item (empty when there is none). */
    formUrl: function (url, itemId) {
        return url ? url + (url.indexOf("?") < 0 ? "?" : "&") + "ID=" + encodeURIComponent(this.listItemId(itemId)) : "";
    },

    /* Fills the element of a marked item: its own title (a link to its display form unless the
       source disables navigation), its colour classes, its tooltip, the edit and delete buttons
       it is allowed, and the location the calendar view gave it. */
    decorateItem: function (element, found, displayFormUrl) {
        var self = this, key = found.key, data = found.item, aggregation = found.aggregation;
        var location = element.querySelector(".ms-acal-location");
        element.innerHTML = "";
        if (data.CssClass) { element.className += " " + data.CssClass; }
        var url = aggregation.DisableNavigation ? "" : this.formUrl(aggregation.DisplayUrl || displayFormUrl, key.itemId);
        var title = document.createElement(url ? "a" : "span");
        title.className = "ms-acal-title";
        if (url) { title.href = url; }
        title.appendChild(document.createTextNode(data.Title || ""));
        element.appendChild(title);
        element.title = data.Tooltip || data.Title || "";
        if (data.Tooltips && this.get_showProfTooltip() && CysaRix.WebParts.CalendarView) {
            CysaRix.WebParts.CalendarView.attachTooltip(element, aggregation.Tooltips || [], data.Tooltips);
        }
        if (this.canEdit(found)) {
            this.addButton(element, "/_layouts/images/EDITITEM.GIF", this.get__titleEditItem(), function () { self.editItem(element, title, found); });
        }
        if (this.canDelete(found)) {
            this.addButton(element, "/_layouts/images/DELITEM.GIF", this.get__titleDeleteItem(), function () { self.deleteItem(found); });
        }
        if (location) { element.appendChild(location); }
        if (!this.canDrag(found)) { element.setAttribute("data-nodrag", "1"); }
        if (!this.canResize(found)) { element.setAttribute("data-noresize", "1"); }
    },

    addButton: function (element, image, text, action) {
        var a = document.createElement("a");
        a.href = "javascript:void(0)";
        a.className = "ms-acal-action";
        a.title = text || "";
        a.onclick = function () { action(); return false; };
        var img = document.createElement("img");
        img.src = image;
        img.alt = text || "";
        img.border = 0;
        a.appendChild(img);
        element.appendChild(a);
    },

    deleteItem: function (found) {
        if (confirm(String.format(this.get__confirmDeleteMesage() || "", found.item.Title || ""))) {
            this.sendCommand(["delete", found.key.itemId, found.key.aggregationId], true);
        }
    },

    /* The edit form (edit mode 1) or an input in place of the title (inline). */
    editItem: function (element, title, found) {
        var self = this;
        if (this.get__editItemMode() === 1) {
            var url = this.formUrl(found.aggregation.EditUrl, found.key.itemId);
            if (url) { window.location.href = url + "&Source=" + encodeURIComponent(window.location.href); }
            return;
        }
        var input = document.createElement("input");
        input.type = "text";
        input.className = "ms-acal-edit";
        input.value = found.item.Title || "";
        element.replaceChild(input, title);
        element.setAttribute("data-nodrag", "1");
        input.focus();
        input.onkeydown = function (e) {
            e = e || window.event;
            if (e.keyCode === 13) {
                var text = input.value;
                if (text.length > 0 || found.aggregation.AllowClearTitle) {
                    self.sendCommand(["edit", found.key.itemId, found.key.aggregationId, text], true);
                }
                return false;
            }
            if (e.keyCode === 27) { element.replaceChild(title, input); }
            return true;
        };
    },

    /* Adds an item at the time (or, all day, on the day): the new form of the target calendar, or
       a title asked for in place. */
    addItem: function (date, allDay) {
        if (!this.get_allowAddItem()) { return; }
        if (this.get__addItemMode() === 1) {
            var url = this.get_newItemUrl();
            if (url) { window.location.href = url + (url.indexOf("?") < 0 ? "?" : "&") + "Source=" + encodeURIComponent(window.location.href); }
            return;
        }
        var text = window.prompt(allDay ? this.get__clickToAddAllDayAppointment() : this.get__clickToAddAppointment(), "");
        if (text) {
            this.sendCommand(["add", date.getFullYear(), date.getMonth() + 1, date.getDate(), date.getHours(), date.getMinutes(), allDay ? 1 : 0, text], true);
        }
    },

    /* Shows another period (a short date of the web's locale) or view type. */
    moveView: function (date, viewType) {
        this.sendCommand(["moveview", date || "", viewType || ""], false);
    },

    /* Shows or hides the calendar source at this position. */
    setFilter: function (flags) {
        this.sendCommand(["filter", flags], false);
    },

    /* Opens the container's date picker below the view's title (anchor): the picker's own input is
       hidden, so the datepicker could not place itself by it. */
    showDatePicker: function (anchor) {
        var id = this.get_pickerId();
        if (id && window.DP_jQuery) {
            window.Calendar_Current = this;
            var at = DP_jQuery(anchor).offset();
            DP_jQuery.datepicker._pos = [at.left, at.top + anchor.offsetHeight];
            DP_jQuery("#" + id + "_Text").datepicker("show");
        }
    }
};

(function (type) {
    var names = type.properties;
    for (var i = 0; i < names.length; i++) {
        (function (name) {
            type.prototype["get_" + name] = function () { return this["_p_" + name]; };
            type.prototype["set_" + name] = function (value) { this["_p_" + name] = value; };
        })(names[i]);
    }
})(CysaRix.WebParts.CalendarBase);

CysaRix.WebParts.CalendarBase.registerClass("CysaRix.WebParts.CalendarBase", Sys.UI.Control);

/* The calendar control of the container element holding this element (null when there is none). */
CysaRix.WebParts.CalendarBase.find = function (element) {
    for (var e = element; e; e = e.parentNode) {
        if (e.getAttribute && e.getAttribute("CalendarContainer") === "true") {
            return e.calendarControl || (window.$find ? $find(e.id) : null);
        }
    }
    return null;
};

/* The container's date picker chose a date: the calendar shows it. */
function Calendar_OnDateSelect(dateText) {
    var calendar = window.Calendar_Current;
    if (calendar) { calendar.moveView(dateText, ""); }
}

if (typeof (Sys) !== "undefined" && Sys.Application) { Sys.Application.notifyScriptLoaded(); }
