// Stand-in for SharePoint's two-list picker script (groupeditempicker.js): a list of candidates, an
// optional group filter, and a list of the selected items with Add and Remove. The choices come
// from the picker's "_data" input (id, name, description, group per choice) and its first
// selection from "_initial" (id, name); the selection is written to the picker's own input (id,
// name per item). Values are joined by "|t", with "|" written as "||".
function GipTokens(s) {
  var tokens = [], current = "", i;
  if (!s) { return tokens; }
  for (i = 0; i < s.length; i++) {
    if (s.charAt(i) === "|" && s.charAt(i + 1) === "t") { tokens.push(current); current = ""; i++; }
    else if (s.charAt(i) === "|" && s.charAt(i + 1) === "|") { current += "|"; i++; }
    else { current += s.charAt(i); }
  }
  tokens.push(current);
  return tokens;
}

function GipJoin(tokens) {
  var parts = [], i;
  for (i = 0; i < tokens.length; i++) { parts.push(String(tokens[i]).replace(/\|/g, "||")); }
  return parts.join("|t");
}

function GipInitializeGroup(m, groupId, candidateId, resultId, descriptionId, addId, removeId, dataId, initialId, currentId, minimumWidth, sort, applyInitial) {
  var data = GipTokens(document.getElementById(dataId).value), i, selected;
  m.group = groupId ? document.getElementById(groupId) : null;
  m.candidate = document.getElementById(candidateId);
  m.result = document.getElementById(resultId);
  m.description = descriptionId ? document.getElementById(descriptionId) : null;
  m.add = document.getElementById(addId);
  m.remove = document.getElementById(removeId);
  m.current = document.getElementById(currentId);
  m.items = [];
  for (i = 0; i + 3 < data.length; i += 4) {
    m.items.push({ id: data[i], name: data[i + 1], description: data[i + 2], group: data[i + 3] });
  }
  selected = GipTokens(applyInitial ? document.getElementById(initialId).value : m.current.value);
  m.result.options.length = 0;
  for (i = 0; i + 1 < selected.length; i += 2) {
    m.result.options[m.result.options.length] = new Option(selected[i + 1], selected[i]);
  }
  if (m.group) {
    m.group.options.length = 0;
    m.group.options[0] = new Option("All", "");
    for (i = 0; i < m.items.length; i++) {
      if (m.items[i].group && !GipHasOption(m.group, m.items[i].group)) {
        m.group.options[m.group.options.length] = new Option(m.items[i].group, m.items[i].group);
      }
    }
  }
  GipUpdateCurrent(m);
  GipRefreshGroup(m);
}

function GipHasOption(select, value) {
  for (var i = 0; i < select.options.length; i++) { if (select.options[i].value === value) { return true; } }
  return false;
}

// Lists the candidates of the chosen group that are not selected.
function GipRefreshGroup(m) {
  var group = m.group ? m.group.value : "", i, item;
  m.candidate.options.length = 0;
  for (i = 0; i < m.items.length; i++) {
    item = m.items[i];
    if ((group === "" || item.group === group) && !GipHasOption(m.result, item.id)) {
      m.candidate.options[m.candidate.options.length] = new Option(item.name, item.id);
    }
  }
  GipSelectCandidateItems(m);
}

function GipSelectCandidateItems(m) {
  m.add.disabled = m.candidate.selectedIndex < 0;
  if (m.description) {
    var option = m.candidate.options[m.candidate.selectedIndex], i;
    for (i = 0; option && i < m.items.length; i++) {
      if (m.items[i].id === option.value) { m.description.innerHTML = m.items[i].description || " "; }
    }
  }
}

function GipSelectResultItems(m) {
  m.remove.disabled = m.result.selectedIndex < 0;
}

function GipAddSelectedItems(m) {
  for (var i = 0; i < m.candidate.options.length; i++) {
    var option = m.candidate.options[i];
    if (option.selected) { m.result.options[m.result.options.length] = new Option(option.text, option.value); }
  }
  GipUpdateCurrent(m);
  GipRefreshGroup(m);
}

function GipRemoveSelectedItems(m) {
  for (var i = m.result.options.length - 1; i >= 0; i--) {
    if (m.result.options[i].selected) { m.result.remove(i); }
  }
  GipUpdateCurrent(m);
  GipRefreshGroup(m);
  GipSelectResultItems(m);
}

// Writes the selected items, in their order, to the picker's input.
function GipUpdateCurrent(m) {
  var tokens = [], i;
  for (i = 0; i < m.result.options.length; i++) { tokens.push(m.result.options[i].value, m.result.options[i].text); }
  m.current.value = GipJoin(tokens);
}
