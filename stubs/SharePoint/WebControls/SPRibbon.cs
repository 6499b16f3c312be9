// Stand-in for SharePoint's ribbon (SPRibbon): the master page's ribbon of a page showing list views
// holds the buttons of the ribbon custom actions (Location "CommandUI.Ribbon...", a
// CommandUIExtension's Button elements and their CommandUIHandlers) of the features active for the
// web, for the lists those views show (RegistrationType "List" with the list's template as
// RegistrationId, or no registration); a button trimmed by TrimById is left out. A button runs its
// handler's CommandAction; the page script's RefreshCommandUI enables it by its EnabledScript.
// A Tab's title and buttons show only where the page made the tab available (MakeTabAvailable),
// also on a page without list views.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Xml.Linq;
using Microsoft.SharePoint.WebPartPages;

namespace Microsoft.SharePoint.WebControls
{
    public class SPRibbon : Control
    {
        private readonly HashSet<string> _trimmed = new HashSet<string>(StringComparer.Ordinal);
        private readonly HashSet<string> _availableTabs = new HashSet<string>(StringComparer.Ordinal);

        /// <summary>Whether the ribbon's commands are shown.</summary>
        public bool CommandUIVisible { get; set; }

        /// <summary>The ribbon of the page, or null on a page without one.</summary>
        public static SPRibbon GetCurrent(Page page)
        {
            return page == null ? null : page.Items[typeof(SPRibbon)] as SPRibbon;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Page.Items[typeof(SPRibbon)] = this;
        }

        /// <summary>Whether the ribbon shows only its tab titles.</summary>
        public bool Minimized { get; set; }

        /// <summary>The tab the ribbon opens on.</summary>
        public string InitialTabId { get; set; }

        public bool IsTabAvailable(string tabId)
        {
            return _availableTabs.Contains(tabId);
        }

        public void MakeTabAvailable(string tabId)
        {
            _availableTabs.Add(tabId);
        }

        /// <summary>Leaves the control of this id out of the ribbon.</summary>
        public void TrimById(string id)
        {
            _trimmed.Add(id);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            SPContext context = SPContext.Current;
            List<SPList> lists = new List<SPList>();
            FindListViews(Page, lists);
            if (context == null || lists.Count == 0 && _availableTabs.Count == 0)
            {
                return;
            }
            List<string> buttons = new List<string>();
            foreach (KeyValuePair<SPFeature, XElement> element in SPFeatureElements.Find(context.Web, "CustomAction"))
            {
                XElement action = element.Value;
                string location = (string)action.Attribute("Location") ?? string.Empty;
                if (!location.StartsWith("CommandUI.Ribbon", StringComparison.OrdinalIgnoreCase) || !AppliesTo(action, lists))
                {
                    continue;
                }
                Dictionary<string, XElement> handlers = new Dictionary<string, XElement>(StringComparer.Ordinal);
                foreach (XElement handler in action.Descendants())
                {
                    if (handler.Name.LocalName == "CommandUIHandler")
                    {
                        handlers[(string)handler.Attribute("Command") ?? string.Empty] = handler;
                    }
                }
                foreach (XElement button in action.Descendants())
                {
                    string id = (string)button.Attribute("Id");
                    XElement tab = button.AncestorsAndSelf().FirstOrDefault(a => a.Name.LocalName == "Tab");
                    if (tab != null ? !_availableTabs.Contains((string)tab.Attribute("Id")) : lists.Count == 0)
                    {
                        continue;
                    }
                    if (button == tab)
                    {
                        buttons.Add("<span class=\"ms-cui-tt\">" + HttpUtility.HtmlEncode((string)tab.Attribute("Title")) + "</span>");
                    }
                    if (button.Name.LocalName != "Button" || id == null || _trimmed.Contains(id))
                    {
                        continue;
                    }
                    XElement handler;
                    handlers.TryGetValue((string)button.Attribute("Command") ?? string.Empty, out handler);
                    string command = handler == null ? string.Empty : Script((string)handler.Attribute("CommandAction"));
                    string enabled = handler == null ? string.Empty : Script((string)handler.Attribute("EnabledScript"));
                    buttons.Add("<button type=\"button\" class=\"ms-cui-ctl\" id=\"" + HttpUtility.HtmlAttributeEncode(id)
                        + "\" data-enabled=\"" + HttpUtility.HtmlAttributeEncode(enabled)
                        + "\" onclick=\"" + HttpUtility.HtmlAttributeEncode(command) + "\">"
                        + HttpUtility.HtmlEncode((string)button.Attribute("LabelText") ?? id) + "</button>");
                }
            }
            if (buttons.Count > 0)
            {
                writer.Write("<div id=\"s4-ribbonrow\" class=\"ms-cui-ribbon\">" + string.Join(" ", buttons.ToArray()) + "</div>");
            }
        }

        private static string Script(string value)
        {
            value = value ?? string.Empty;
            return value.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase) ? value.Substring("javascript:".Length) : value;
        }

        private static bool AppliesTo(XElement action, List<SPList> lists)
        {
            string type = (string)action.Attribute("RegistrationType");
            if (!string.Equals(type, "List", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            string registration = (string)action.Attribute("RegistrationId");
            foreach (SPList list in lists)
            {
                if (((int)list.BaseTemplate).ToString(CultureInfo.InvariantCulture) == registration)
                {
                    return true;
                }
            }
            return false;
        }

        private static void FindListViews(Control parent, List<SPList> lists)
        {
            foreach (Control child in parent.Controls)
            {
                BaseXsltListWebPart view = child as BaseXsltListWebPart;
                if (view != null && view.ListId != Guid.Empty)
                {
                    SPWeb web = SPContext.Current.Web;
                    if (view.WebId != Guid.Empty && view.WebId != web.ID)
                    {
                        web = web.Site.OpenWeb(view.WebId);
                    }
                    lists.Add(web.Lists[view.ListId]);
                }
                FindListViews(child, lists);
            }
        }
    }
}
