// Stand-in for SharePoint's ribbon script (SP.Ribbon.js, linked by the code that shows ribbon
// buttons): the list view selection the ribbon's commands act on, and the enabling of the ribbon's
// buttons by their EnabledScript, on load and whenever the selection changes.
// The list view selection (SP.ListOperation.Selection): the list of the checked items (else of the
// page's first view) and the checked items ({ id, fsObjType }).
var SP = window.SP || {};
SP.ListOperation = SP.ListOperation || {};
SP.ListOperation.Selection = {
    getSelectedList: function () {
        var boxes = document.querySelectorAll("input.s4-itm-cbx:checked");
        var table = boxes.length > 0 ? boxes[0].parentNode.parentNode.parentNode : document.querySelector("table[ctxid]");
        while (table && !table.getAttribute("ctxid")) { table = table.parentNode; }
        return table ? g_ctxDict["ctx" + table.getAttribute("ctxid")].listName : null;
    },
    getSelectedItems: function () {
        var items = [];
        var boxes = document.querySelectorAll("input.s4-itm-cbx:checked");
        for (var i = 0; i < boxes.length; i++) {
            items.push({ id: boxes[i].value, fsObjType: boxes[i].getAttribute("data-fsobjtype") });
        }
        return items;
    }
};

// Enables each ribbon button whose EnabledScript answers true.
function RefreshCommandUI() {
    var buttons = document.querySelectorAll("#s4-ribbonrow button[data-enabled]");
    for (var i = 0; i < buttons.length; i++) {
        var script = buttons[i].getAttribute("data-enabled");
        var enabled = true;
        if (script) {
            try { enabled = !!eval(script); } catch (e) { enabled = false; }
        }
        buttons[i].disabled = !enabled;
    }
}
if (window.addEventListener) { window.addEventListener("load", RefreshCommandUI, false); }
