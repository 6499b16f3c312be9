/* categorytooltip.js: the tooltips of the Category column's values (see Category_RenderValue in
   categoryindicator.js). A value's element carries the column's tooltip settings: data-tooltip
   (TRUE: an advanced tooltip, FALSE: the value's names as its title), data-tooltipcolumn (the column
   whose value the tooltip shows; none: all the categories with their colours), data-tooltipstyle
   (0: SharePoint's look, window.Category_TooltipCSSClass; 1: simple), data-tooltipid and, for the
   column's value, data-list, data-viewurl and data-item, which the tooltip proxy page takes. */

var Category_ProxyPageUrl = "/_layouts/CysaRix.SiteColumns/CategoryProxyPage.aspx";

function Category_AttachToolTip(item, values) {
    if (item.getAttribute("data-tooltip") != "TRUE") {
        item.title = values.join("; ");
        return;
    }
    item.onmouseover = function () { Category_ShowToolTip(item, values); };
    item.onmouseout = function () { Category_HideToolTip(item); };
}

function Category_ToolTipClass(item) {
    return item.getAttribute("data-tooltipstyle") == "0" ? (window.Category_TooltipCSSClass || "ms-ratingPopup") : "Category_ToolTip";
}

// The tooltip of a value: made on its first showing, then shown again as it is.
function Category_ShowToolTip(item, values) {
    var id = (item.getAttribute("data-tooltipid") || "Category_ToolTip") + "_" + (item.getAttribute("data-item") || "");
    var tip = document.getElementById(id);
    if (!tip) {
        tip = document.createElement("div");
        tip.id = id;
        tip.className = Category_ToolTipClass(item);
        var column = item.getAttribute("data-tooltipcolumn") || "";
        if (column.length == 0) {
            Category_FillAllCategories(tip, item, values);
        } else {
            tip.appendChild(document.createTextNode("..."));
            Category_RequestToolTip(tip, item, column);
        }
        document.body.appendChild(tip);
    }
    var box = item.getBoundingClientRect();
    var scrollX = window.pageXOffset || document.documentElement.scrollLeft;
    var scrollY = window.pageYOffset || document.documentElement.scrollTop;
    tip.style.left = (box.left + scrollX) + "px";
    tip.style.top = (box.bottom + scrollY + 2) + "px";
    tip.style.display = "block";
}

function Category_HideToolTip(item) {
    var id = (item.getAttribute("data-tooltipid") || "Category_ToolTip") + "_" + (item.getAttribute("data-item") || "");
    var tip = document.getElementById(id);
    if (tip) {
        tip.style.display = "none";
    }
}

// All the column's categories with their colours, those of the value in bold.
function Category_FillAllCategories(tip, item, values) {
    var categories = Category_ParseSettings(item.getAttribute("data-settings"));
    var current = "|" + values.join("|") + "|";
    for (var i = 0; i < categories.length; i++) {
        var row = document.createElement("div");
        row.className = "Category_ToolTipRow";
        row.appendChild(Category_CreateMarker(categories[i].color, 10, 10, item.getAttribute("data-look") || "1"));
        var name = document.createElement("span");
        name.appendChild(document.createTextNode(" " + categories[i].name));
        if (current.indexOf("|" + categories[i].name + "|") >= 0) {
            name.style.fontWeight = "bold";
        }
        row.appendChild(name);
        tip.appendChild(row);
    }
}

// The value of the tooltip column for the item, from the proxy page: "s" and its HTML, or "e" and
// the message of what went wrong.
function Category_RequestToolTip(tip, item, column) {
    var request = window.XMLHttpRequest ? new XMLHttpRequest() : new ActiveXObject("Microsoft.XMLHTTP");
    var body = "DefaultViewUrl=" + encodeURIComponent(item.getAttribute("data-viewurl") || "")
        + "&ListId=" + encodeURIComponent(item.getAttribute("data-list") || "")
        + "&TooltipColumn=" + encodeURIComponent(column)
        + "&ItemId=" + encodeURIComponent(item.getAttribute("data-item") || "");
    request.open("POST", Category_ProxyPageUrl, true);
    request.setRequestHeader("Content-Type", "application/x-www-form-urlencoded");
    request.onreadystatechange = function () {
        if (request.readyState != 4) {
            return;
        }
        var answer = request.status == 200 ? request.responseText : "e" + request.status + " " + request.statusText;
        if (answer.charAt(0) == "s") {
            tip.innerHTML = answer.substring(1);
        } else {
            tip.innerHTML = "";
            tip.appendChild(document.createTextNode(answer.substring(1)));
        }
    };
    request.send(body);
}
