<%@ Page Language="C#" %>
<%-- Stand-in for SharePoint's source editor dialog of the content tool part: edits the source of
     the opener's field (MsoContentToolpartBasicEdit in ctp.js) and writes it back on OK. --%>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>Text Entry</title></head>
<body>
  <textarea id="source" rows="20" cols="80"></textarea>
  <p><button type="button" onclick="save()">OK</button> <button type="button" onclick="window.close()">Cancel</button></p>
  <script type="text/javascript">
    var field = window.opener && window.opener.g_ctpContentField;
    document.getElementById("source").value = field ? field.value : "";
    function save() {
      if (field) { field.value = document.getElementById("source").value; }
      window.close();
    }
  </script>
</body>
</html>
