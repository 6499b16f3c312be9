<%@ Page Language="C#" %>
<%-- Stand-in for SharePoint's rich text editor dialog of the content tool part: edits the HTML of
     the opener's field (MsoContentToolpartBasicEdit in ctp.js) and writes it back on OK. --%>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>Rich Text Editor</title></head>
<body>
  <div id="editor" contenteditable="true" style="border:1px solid #ccc;min-height:300px;padding:4px"></div>
  <p><button type="button" onclick="save()">OK</button> <button type="button" onclick="window.close()">Cancel</button></p>
  <script type="text/javascript">
    var field = window.opener && window.opener.g_ctpContentField;
    document.getElementById("editor").innerHTML = field ? field.value : "";
    function save() {
      if (field) { field.value = document.getElementById("editor").innerHTML; }
      window.close();
    }
  </script>
</body>
</html>
