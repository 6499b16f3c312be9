// Stand-in for SharePoint's script and style registration controls: scripts and style sheets are
// linked in the page's head (or, failing a head, before the form's end) from /_layouts.
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace Microsoft.SharePoint.WebControls
{
    public class ScriptLink : Control
    {
        public string Name { get; set; }

        public bool Localizable { get; set; }

        public bool LoadAfterUI { get; set; }

        public bool OnDemand { get; set; }

        internal static string LayoutsUrl(string name, bool localizable)
        {
            if (name.StartsWith("/", StringComparison.Ordinal) || name.StartsWith("~", StringComparison.Ordinal) || name.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                return name;
            }
            // Localizable names always go under the 1033 folder in this stub, whereas SharePoint
            // uses the folder of the current language.
            return "/_layouts/" + (localizable ? "1033/" : string.Empty) + name;
        }

        public static void Register(Page page, string name, bool localizable)
        {
            RegisterScriptAfterUI(page, name, localizable);
        }

        public static void RegisterScriptAfterUI(Page page, string name, bool localizable)
        {
            RegisterScriptAfterUI(page, name, false, localizable);
        }

        public static void RegisterScriptAfterUI(Page page, string name, bool cacheable, bool localizable)
        {
            string url = LayoutsUrl(name, localizable);
            page.ClientScript.RegisterClientScriptInclude(typeof(ScriptLink), url.ToLowerInvariant(), url);
        }

        /// <summary>
        /// Includes the script at once like any other, whereas SharePoint registers it to be loaded
        /// on demand.
        /// </summary>
        public static void RegisterOnDemand(Page page, string name, bool localizable)
        {
            RegisterScriptAfterUI(page, name, localizable);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (!string.IsNullOrEmpty(Name))
            {
                RegisterScriptAfterUI(Page, Name, Localizable);
            }
        }
    }

    public class CssRegistration : Control
    {
        public string Name { get; set; }

        /// <summary>Links a style sheet (a name under /_layouts/1033/styles, or a URL) into the current page.</summary>
        public static void Register(string name)
        {
            Page page = System.Web.HttpContext.Current == null ? null : System.Web.HttpContext.Current.Handler as Page;
            if (page != null)
            {
                Link(page, name);
            }
        }

        private static void Link(Page page, string name)
        {
            string url = name.StartsWith("/", StringComparison.Ordinal) || name.StartsWith("http", StringComparison.OrdinalIgnoreCase)
                ? name
                : "/_layouts/1033/styles/" + name;
            string key = "css:" + url.ToLowerInvariant();
            if (page.Items.Contains(key))
            {
                return;
            }
            page.Items[key] = true;
            HtmlLink link = new HtmlLink { Href = url };
            link.Attributes["rel"] = "stylesheet";
            link.Attributes["type"] = "text/css";
            // Writes the link into the page itself, whereas in SharePoint a CssRegistration only
            // registers the sheet and a CssLink control renders it.
            if (page.Header != null)
            {
                page.Header.Controls.Add(link);
            }
            else
            {
                page.ClientScript.RegisterStartupScript(typeof(CssRegistration), key,
                    "<link rel=\"stylesheet\" type=\"text/css\" href=\"" + System.Web.HttpUtility.HtmlAttributeEncode(url) + "\" />", false);
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (!string.IsNullOrEmpty(Name))
            {
                Link(Page, Name);
            }
        }
    }
}
