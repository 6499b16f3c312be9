// The style sheet the web part and the list e-mail settings page register as an ASP.NET web
// resource (WebResourceManager.RegisterCSSResource); the csproj embeds the file under this name.
using System.Web.UI;

[assembly: WebResource("CysaRix.WebParts.CSS.email_base.css", "text/css")]
