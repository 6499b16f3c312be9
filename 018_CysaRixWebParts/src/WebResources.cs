// The scripts and style sheet the calendar registers by name as ASP.NET web resources
// (ScriptManager references, ClientScript.GetWebResourceUrl, WebResourceManager). The csproj
// embeds each file under the same name.
using System.Web.UI;

[assembly: WebResource("CysaRix.WebParts.Scripts.calendarwebpartbase.js", "text/javascript")]
[assembly: WebResource("CysaRix.WebParts.Scripts.calendarwebpart2010.js", "text/javascript")]
[assembly: WebResource("CysaRix.WebParts.Scripts.overridecalendarscript2010.js", "text/javascript")]
[assembly: WebResource("CysaRix.WebParts.Scripts.calendarview2010.js", "text/javascript")]
[assembly: WebResource("CysaRix.WebParts.Scripts.calendarfilter.js", "text/javascript")]
[assembly: WebResource("CysaRix.WebParts.Scripts.selectpicker.js", "text/javascript")]
[assembly: WebResource("CysaRix.WebParts.Scripts.toolpart.js", "text/javascript")]
[assembly: WebResource("CysaRix.WebParts.CSS.base2010.css", "text/css")]
