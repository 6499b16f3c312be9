// The script the cascaded lookup controls register by name as an ASP.NET AJAX script resource
// (ScriptReference with this assembly). The csproj embeds the file under the same name.
using System.Web.UI;

[assembly: WebResource("CysaRix.SiteColumns.Scripts.cascadedlookup.js", "text/javascript")]
