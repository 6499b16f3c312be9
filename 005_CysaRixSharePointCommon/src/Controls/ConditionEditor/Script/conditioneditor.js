/* conditioneditor.js: the client side of ConditionEditor, an MS AJAX control
   (CysaRix.Controls.ConditionEditor, created by $create on the editor's div with the property
   _operands: [{internalName, displayName}] of the list's filterable fields). It edits the list of
   ConditionEntry {LogicOperator, OperandKey, CompareOperator, ComparisonValue} held as JSON in the
   editor's hidden input, one row per entry with up, down and delete actions whose images are
   ConditionActionsUrls [up, down, delete]; localization may override the texts below. */

Type.registerNamespace("CysaRix.Controls");

CysaRix.Controls.ConditionEditor = function (element) {
    CysaRix.Controls.ConditionEditor.initializeBase(this, [element]);
    this._operands = [];
    this._conditions = [];
    this._input = null;
    this._table = null;
};

CysaRix.Controls.ConditionEditor.prototype = {
    initialize: function () {
        CysaRix.Controls.ConditionEditor.callBaseMethod(this, "initialize");
        var element = this.get_element();
        var inputs = element.getElementsByTagName("input");
        for (var i = 0; i < inputs.length && !this._input; i++) {
            if (inputs[i].type === "hidden") {
                this._input = inputs[i];
            }
        }
        if (this._input && this._input.value) {
            this._conditions = Sys.Serialization.JavaScriptSerializer.deserialize(this._input.value) || [];
        }

        this._table = document.createElement("table");
        element.appendChild(this._table);
        var add = document.createElement("a");
        add.href = "javascript://";
        add.appendChild(document.createTextNode(this._text("add")));
        var editor = this;
        add.onclick = function () {
            editor._conditions.push({ LogicOperator: 1, OperandKey: editor._operands.length ? editor._operands[0].internalName : "", CompareOperator: 0, ComparisonValue: "" });
            editor._changed();
            return false;
        };
        element.appendChild(add);
        this._render();
    },

    dispose: function () {
        this._table = null;
        this._input = null;
        CysaRix.Controls.ConditionEditor.callBaseMethod(this, "dispose");
    },

    get__operands: function () {
        return this._operands;
    },

    set__operands: function (value) {
        this._operands = value || [];
    },

    _text: function (key) {
        var texts = CysaRix.Controls.ConditionEditor.localization || {};
        return texts[key] || CysaRix.Controls.ConditionEditor.defaultTexts[key];
    },

    _changed: function () {
        if (this._input) {
            this._input.value = Sys.Serialization.JavaScriptSerializer.serialize(this._conditions);
        }
        this._render();
    },

    _render: function () {
        while (this._table.rows.length) {
            this._table.deleteRow(0);
        }
        for (var i = 0; i < this._conditions.length; i++) {
            this._renderRow(i);
        }
    },

    _renderRow: function (index) {
        var editor = this;
        var entry = this._conditions[index];
        var row = this._table.insertRow(-1);

        var logic = this._select(row, [[0, this._text("or")], [1, this._text("and")]], entry.LogicOperator);
        logic.onchange = function () { entry.LogicOperator = parseInt(logic.value, 10); editor._changed(); };

        var operands = [];
        var known = false;
        for (var i = 0; i < this._operands.length; i++) {
            operands.push([this._operands[i].internalName, this._operands[i].displayName]);
            known = known || this._operands[i].internalName === entry.OperandKey;
        }
        if (!known) {
            operands.push([entry.OperandKey, entry.OperandKey]);
        }
        var operand = this._select(row, operands, entry.OperandKey);
        operand.onchange = function () { entry.OperandKey = operand.value; editor._changed(); };

        var compares = [];
        for (var c = 0; c < CysaRix.Controls.ConditionEditor.compareOperators.length; c++) {
            compares.push([c, this._text(CysaRix.Controls.ConditionEditor.compareOperators[c])]);
        }
        var compare = this._select(row, compares, entry.CompareOperator);
        compare.onchange = function () { entry.CompareOperator = parseInt(compare.value, 10); editor._changed(); };

        var value = document.createElement("input");
        value.type = "text";
        value.value = entry.ComparisonValue || "";
        value.onchange = function () { entry.ComparisonValue = value.value; editor._changed(); };
        row.insertCell(-1).appendChild(value);

        this._action(row, 0, "up", function () { editor._move(index, index - 1); });
        this._action(row, 1, "down", function () { editor._move(index, index + 1); });
        this._action(row, 2, "remove", function () { editor._conditions.splice(index, 1); editor._changed(); });
    },

    _select: function (row, options, selected) {
        var select = document.createElement("select");
        for (var i = 0; i < options.length; i++) {
            var option = new Option(options[i][1], options[i][0]);
            option.selected = String(options[i][0]) === String(selected);
            select.options[select.options.length] = option;
        }
        row.insertCell(-1).appendChild(select);
        return select;
    },

    _action: function (row, imageIndex, textKey, handler) {
        var image = document.createElement("img");
        image.src = (CysaRix.Controls.ConditionEditor.ConditionActionsUrls || [])[imageIndex] || "";
        image.alt = image.title = this._text(textKey);
        image.style.cursor = "pointer";
        image.onclick = handler;
        row.insertCell(-1).appendChild(image);
    },

    _move: function (from, to) {
        if (to < 0 || to >= this._conditions.length) {
            return;
        }
        var entry = this._conditions[from];
        this._conditions[from] = this._conditions[to];
        this._conditions[to] = entry;
        this._changed();
    }
};

CysaRix.Controls.ConditionEditor.registerClass("CysaRix.Controls.ConditionEditor", Sys.UI.Control);

/* ECompareOperator, in the order of its values (Equal = 0 ... Contains = 7). */
CysaRix.Controls.ConditionEditor.compareOperators = ["equal", "notEqual", "greater", "less", "greaterOrEqual", "lessOrEqual", "beginsWith", "contains"];

CysaRix.Controls.ConditionEditor.defaultTexts = {
    or: "Or", and: "And", add: "Add condition", up: "Move up", down: "Move down", remove: "Delete",
    equal: "=", notEqual: "<>", greater: ">", less: "<", greaterOrEqual: ">=", lessOrEqual: "<=",
    beginsWith: "begins with", contains: "contains"
};

/* Set by the server's startup script on each page. */
CysaRix.Controls.ConditionEditor.ConditionActionsUrls = [];
CysaRix.Controls.ConditionEditor.localization = {};
