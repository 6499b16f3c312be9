// Client component of the cascaded lookup column (CysaRix.SiteColumns.CascadedLookup), created by
// ScriptControl.BuildScripts on the content of the lookup's update panel: when the control of the
// parent column changes (its inputs are those under the parent control's ClientID, or, without
// one, those titled with the parent column's title), it posts back to that content (name), so the
// server narrows the lookup's choices to the parent's value and redraws the update panel.
Type.registerNamespace("CysaRix.SiteColumns");

CysaRix.SiteColumns.CascadedLookup = function (element) {
    CysaRix.SiteColumns.CascadedLookup.initializeBase(this, [element]);
    this._name = null;
    this._parentColumn = null;
    this._handler = null;
};

CysaRix.SiteColumns.CascadedLookup.prototype = {
    get_name: function () { return this._name; },
    set_name: function (value) { this._name = value; },
    get_parentColumn: function () { return this._parentColumn; },
    set_parentColumn: function (value) { this._parentColumn = value; },

    initialize: function () {
        CysaRix.SiteColumns.CascadedLookup.callBaseMethod(this, "initialize");
        if (!this._parentColumn) {
            return;
        }
        // On the document, so that the parent's inputs are found again after its own update panel is redrawn.
        this._handler = Function.createDelegate(this, this._onParentEvent);
        document.addEventListener("change", this._handler, false);
        document.addEventListener("click", this._handler, false);
        document.addEventListener("dblclick", this._handler, false);
    },

    dispose: function () {
        if (this._handler) {
            document.removeEventListener("change", this._handler, false);
            document.removeEventListener("click", this._handler, false);
            document.removeEventListener("dblclick", this._handler, false);
            this._handler = null;
        }
        CysaRix.SiteColumns.CascadedLookup.callBaseMethod(this, "dispose");
    },

    // True for an input of the parent column's control.
    _isParentInput: function (element) {
        var parent = this._parentColumn;
        if (!element || !element.tagName) {
            return false;
        }
        if (parent.ClientID) {
            return !!element.id && element.id.indexOf(parent.ClientID + "_") === 0;
        }
        return !!parent.Title && element.title === parent.Title;
    },

    _onParentEvent: function (e) {
        var target = e.target, tag = (target && target.tagName || "").toLowerCase(), type = (target.type || "").toLowerCase();
        if (e.cascadedLookupPosted || !this._isParentInput(target)) {
            return;
        }
        // A value changes with "change"; the two-list picker's buttons and double clicks move its choices.
        if (e.type === "click" && !(tag === "button" || type === "button" || type === "checkbox" || type === "radio")) {
            return;
        }
        if (e.type === "dblclick" && tag !== "select") {
            return;
        }
        if (e.type === "change" && (type === "checkbox" || type === "radio")) {
            return;
        }
        // One postback refreshes every lookup of this parent (the server refreshes the siblings too).
        e.cascadedLookupPosted = true;
        var name = this._name;
        window.setTimeout(function () { __doPostBack(name, ""); }, 0);
    }
};

CysaRix.SiteColumns.CascadedLookup.registerClass("CysaRix.SiteColumns.CascadedLookup", Sys.UI.Control);

if (typeof (Sys) !== "undefined" && Sys.Application) {
    Sys.Application.notifyScriptLoaded();
}
