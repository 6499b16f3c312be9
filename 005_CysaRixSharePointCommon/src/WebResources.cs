// The scripts, style sheets and images the controls register by name as ASP.NET web resources
// (ClientScript.GetWebResourceUrl, RegisterClientScriptResource, WebResourceManager). The csproj
// embeds each file under the same name.
using System.Web.UI;

[assembly: WebResource("CysaRix.SharePoint.Common.Controls.UrlPicker.Script.pickerbase.js", "text/javascript")]
[assembly: WebResource("CysaRix.SharePoint.Common.Controls.UrlPicker.Script.urlpicker.js", "text/javascript")]
[assembly: WebResource("CysaRix.SharePoint.Common.Controls.UrlPicker.Images.UrlPickerButton.GIF", "image/gif")]
[assembly: WebResource("CysaRix.SharePoint.Common.Controls.FileUploader.Scripts.fileuploader.js", "text/javascript")]
[assembly: WebResource("CysaRix.SharePoint.Common.Controls.FileUploader.CSS.fileuploader.css", "text/css")]
[assembly: WebResource("CysaRix.SharePoint.Common.Controls.Common.Scripts.abmovemgr.js", "text/javascript")]
[assembly: WebResource("CysaRix.SharePoint.Common.Controls.Common.Scripts.util.js", "text/javascript")]
[assembly: WebResource("CysaRix.SharePoint.Common.Controls.Common.Scripts.controlcallback.js", "text/javascript")]
[assembly: WebResource("CysaRix.SharePoint.Common.Controls.Common.Scripts.jquery-1.3.2.min.js", "text/javascript")]
[assembly: WebResource("CysaRix.SharePoint.Common.Controls.ConditionEditor.Images.action_up.gif", "image/gif")]
[assembly: WebResource("CysaRix.SharePoint.Common.Controls.ConditionEditor.Images.action_down.gif", "image/gif")]
[assembly: WebResource("CysaRix.SharePoint.Common.Controls.ConditionEditor.Images.action_delete.gif", "image/gif")]
[assembly: WebResource("CysaRix.SharePoint.Common.Controls.ConditionEditor.Script.conditioneditor.js", "text/javascript")]
[assembly: WebResource("CysaRix.SharePoint.Common.Controls.Calendar.Scripts.calendar.js", "text/javascript")]
[assembly: WebResource("CysaRix.SharePoint.Common.Controls.Calendar.CSS.calendar_base.css", "text/css")]
[assembly: WebResource("CysaRix.SharePoint.Common.Controls.ColorDropDown.Scripts.colordropdown.js", "text/javascript")]
[assembly: WebResource("CysaRix.SharePoint.Common.Resources.lookupeditor.js", "text/javascript")]
[assembly: WebResource("CysaRix.SharePoint.Common.CommonLookup.Scripts.editlookup.js", "text/javascript")]
