/* linktodocumenttooltip.js: the tooltip of the Link to document column's links. Hovering a link
   asks the tooltip service (window.ABLinkToDocument_ToolTipHandlerUrl, Proxy.aspx) for the link's
   path (web > library > folders > file; it answers "s" and the HTML, or an error text) and shows
   it in the tooltip element of the given id, made on first use. */

window.ABLinkToDocument_TooltipManager = {
    cache: {},
    current: null,

    element: function (toolTipId) {
        var tip = document.getElementById(toolTipId);
        if (!tip) {
            tip = document.createElement("div");
            tip.id = toolTipId;
            tip.className = "ab-linktodocument-tooltip";
            tip.style.position = "absolute";
            tip.style.display = "none";
            document.body.appendChild(tip);
        }
        return tip;
    },

    place: function (event, tip) {
        event = event || window.event;
        tip.style.left = (event.pageX || event.clientX) + 12 + "px";
        tip.style.top = (event.pageY || event.clientY) + 12 + "px";
    },

    Show: function (event, link, itemId, toolTipId) {
        var manager = this, tip = this.element(toolTipId);
        this.current = itemId;
        this.place(event, tip);
        if (this.cache[itemId] !== undefined) {
            tip.innerHTML = this.cache[itemId];
            tip.style.display = "block";
            return;
        }
        var request = new XMLHttpRequest();
        request.open("POST", window.ABLinkToDocument_ToolTipHandlerUrl, true);
        request.setRequestHeader("Content-Type", "application/x-www-form-urlencoded");
        request.onreadystatechange = function () {
            if (request.readyState != 4) {
                return;
            }
            var text = request.status == 200 ? request.responseText : "";
            var html = text.charAt(0) == "s" ? text.substring(1) : text;
            manager.cache[itemId] = html;
            if (manager.current == itemId && html) {
                tip.innerHTML = html;
                tip.style.display = "block";
            }
        };
        request.send("ItemId=" + encodeURIComponent(itemId));
    },

    Hide: function (event, link, toolTipId) {
        this.current = null;
        this.element(toolTipId).style.display = "none";
    },

    MouseMove: function (event, toolTipId) {
        this.place(event, this.element(toolTipId));
    }
};
