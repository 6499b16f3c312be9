// Stand-in for SharePoint's web part page framework: SPWebPartManager loads the web parts kept for
// the requested page (its URL relative to the context web), puts each into its WebPartZone with its
// personalized property values, switches to design or edit mode on request (for users who may
// customize pages), keeps the parts' properties after the tool pane's OK or Apply and when a part
// sets SaveProperties, and removes deleted parts. The gallery is the .webpart files that the
// active features' modules put into the web part catalog (_catalogs/wp).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint.WebPartPages
{
    public class SPWebPartManager : System.Web.UI.WebControls.WebParts.WebPartManager
    {
        private readonly List<WebPartZone> _zones = new List<WebPartZone>();
        private SPWebPartPageData _pageData;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Page.InitComplete += LoadWebParts;
            Page.SaveStateComplete += SaveRequested;
        }

        /// <summary>The page's URL relative to the context web, e.g. "SitePages/Home.aspx".</summary>
        internal static string PageUrl(HttpContext context, SPWeb web)
        {
            string path = context.Request.Path;
            string webUrl = web.ServerRelativeUrl == "/" ? string.Empty : web.ServerRelativeUrl;
            return path.Substring(Math.Min(webUrl.Length, path.Length)).TrimStart('/');
        }

        private void LoadWebParts(object sender, EventArgs e)
        {
            SPWeb web = SPContext.Current.Web;
            _pageData = web.GetWebPartPage(PageUrl(Context, web));
            if (_pageData == null)
            {
                throw new HttpException(404, "The web part page " + Context.Request.Path + " does not exist.");
            }
            FindZones(Page);
            string mode = Context.Request.QueryString["DisplayMode"];
            bool mayDesign = web.DoesUserHavePermissions(SPBasePermissions.AddAndCustomizePages);
            if (mayDesign && (mode == DesignDisplayMode.Name || mode == EditDisplayMode.Name))
            {
                DisplayMode = DesignDisplayMode;
            }
            List<SPWebPartData> parts = new List<SPWebPartData>(_pageData.Parts);
            parts.Sort((a, b) => a.ZoneIndex.CompareTo(b.ZoneIndex));
            int index = 0;
            foreach (SPWebPartData data in parts)
            {
                WebPartZone zone = _zones.Find(z => string.Equals(z.ID, data.ZoneId, StringComparison.OrdinalIgnoreCase))
                    ?? (_zones.Count > 0 ? _zones[0] : null);
                if (zone == null)
                {
                    continue;
                }
                WebPart part;
                try
                {
                    part = CreateWebPart(data);
                }
                catch (Exception ex)
                {
                    zone._errors.Add(new KeyValuePair<SPWebPartData, string>(data, (ex.InnerException ?? ex).Message));
                    continue;
                }
                part.ID = data.Id;
                part._manager = this;
                part._data = data;
                part._index = ++index;
                _webParts.Add(part);
                zone.Controls.Add(part);
            }
            WebPart selected = _webParts.Find(p => p.ID == Context.Request.QueryString["WebPartID"]) as WebPart;
            if (DisplayMode == DesignDisplayMode && mode == EditDisplayMode.Name && selected != null)
            {
                BeginWebPartEditing(selected);
                ToolPane pane = FindControl<ToolPane>(Page);
                if (pane != null)
                {
                    pane.Open(selected);
                }
            }
        }

        private void FindZones(Control control)
        {
            foreach (Control child in control.Controls)
            {
                WebPartZone zone = child as WebPartZone;
                if (zone != null)
                {
                    zone._manager = this;
                    _zones.Add(zone);
                }
                FindZones(child);
            }
        }

        private static T FindControl<T>(Control control) where T : Control
        {
            foreach (Control child in control.Controls)
            {
                T found = child as T ?? FindControl<T>(child);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        internal static WebPart CreateWebPart(SPWebPartData data)
        {
            WebPart part = (WebPart)Activator.CreateInstance(SPTypeResolver.Resolve(data.TypeName));
            SPWebPartProperties.Apply(part, data.Properties);
            return part;
        }

        /// <summary>Keeps the web part's personalizable property values for its page.</summary>
        internal void SaveWebPart(WebPart part)
        {
            part._data.Properties.Clear();
            foreach (KeyValuePair<string, string> value in SPWebPartProperties.Extract(part))
            {
                part._data.Properties[value.Key] = value.Value;
            }
            part.SaveProperties = false;
            // The stub keeps a page's parts with the web's data and persists them by saving the
            // local farm object, whereas SharePoint keeps them in the content database.
            SPFarm.Local.Save();
        }

        private void SaveRequested(object sender, EventArgs e)
        {
            foreach (System.Web.UI.WebControls.WebParts.WebPart part in _webParts.ToArray())
            {
                WebPart spPart = part as WebPart;
                if (spPart != null && spPart.SaveProperties)
                {
                    SaveWebPart(spPart);
                }
            }
        }

        protected override void RemoveWebPart(System.Web.UI.WebControls.WebParts.WebPart webPart)
        {
            base.RemoveWebPart(webPart);
            WebPart spPart = webPart as WebPart;
            if (spPart != null)
            {
                RemoveData(spPart._data);
            }
        }

        internal void RemoveData(SPWebPartData data)
        {
            _pageData.Parts.Remove(data);
            SPFarm.Local.Save();
        }
    }

    /// <summary>A zone of a web part page: renders its web parts with their title bars, and in design mode their edit and delete verbs.</summary>
    public class WebPartZone : WebControl, INamingContainer, IPostBackEventHandler
    {
        internal SPWebPartManager _manager;
        internal readonly List<KeyValuePair<SPWebPartData, string>> _errors = new List<KeyValuePair<SPWebPartData, string>>();

        public WebPartZone() : base(HtmlTextWriterTag.Div)
        {
        }

        public string HeaderText { get; set; }

        private bool Design { get { return _manager != null && _manager.DisplayMode.AllowPageDesign; } }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, Design ? "ms-WPZone ms-WPZone-design" : "ms-WPZone");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            if (Design)
            {
                writer.Write("<div class=\"ms-WPZoneHeader\">" + HttpUtility.HtmlEncode(HeaderText ?? ID) + "</div>");
            }
            foreach (Control child in Controls)
            {
                WebPart part = child as WebPart;
                if (part == null || (part.Hidden && !Design))
                {
                    continue;
                }
                writer.Write("<div class=\"ms-WPChrome\">");
                if (part.ChromeType != PartChromeType.None || Design)
                {
                    writer.Write("<div class=\"ms-WPHeader\"><h3 class=\"ms-WPTitle\">" + HttpUtility.HtmlEncode(part.Title) + "</h3>");
                    if (Design)
                    {
                        RenderVerbs(writer, part.ID);
                    }
                    writer.Write("</div>");
                }
                writer.Write("<div class=\"ms-WPBody\" id=\"WebPart" + part.Qualifier + "\">");
                part.RenderControl(writer);
                writer.Write("</div></div>");
            }
            foreach (KeyValuePair<SPWebPartData, string> error in _errors)
            {
                writer.Write("<div class=\"ms-WPChrome ms-error\">Web part " + HttpUtility.HtmlEncode(error.Key.TypeName) + " could not be shown: " + HttpUtility.HtmlEncode(error.Value));
                if (Design)
                {
                    RenderVerbs(writer, error.Key.Id);
                }
                writer.Write("</div>");
            }
            writer.RenderEndTag();
        }

        private void RenderVerbs(HtmlTextWriter writer, string partId)
        {
            string edit = Page.Request.Path + "?DisplayMode=Edit&WebPartID=" + HttpUtility.UrlEncode(partId);
            writer.Write(" <a class=\"ms-WPVerb\" href=\"" + HttpUtility.HtmlAttributeEncode(edit) + "\">Edit Web Part</a>");
            writer.Write(" <a class=\"ms-WPVerb\" href=\"" + HttpUtility.HtmlAttributeEncode(Page.ClientScript.GetPostBackClientHyperlink(this, "delete:" + partId, true)) + "\">Delete</a>");
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            if (_manager == null || !Design || !eventArgument.StartsWith("delete:", StringComparison.Ordinal))
            {
                return;
            }
            string id = eventArgument.Substring("delete:".Length);
            System.Web.UI.WebControls.WebParts.WebPart part = _manager._webParts.Find(p => p.ID == id);
            if (part != null)
            {
                _manager.DeleteWebPart(part);
            }
            else
            {
                KeyValuePair<SPWebPartData, string> error = _errors.Find(x => x.Key.Id == id);
                if (error.Key != null)
                {
                    _manager.RemoveData(error.Key);
                    _errors.Remove(error);
                }
            }
        }
    }

    /// <summary>Stand-in only: reads and writes a web part's kept property values (as invariant strings).</summary>
    internal static class SPWebPartProperties
    {
        private static readonly string[] s_baseProperties = { "Title", "Description", "Height", "Width", "ChromeType", "Hidden" };

        internal static bool IsPersonalizable(PropertyInfo property)
        {
            PersonalizableAttribute attribute = (PersonalizableAttribute)Attribute.GetCustomAttribute(property, typeof(PersonalizableAttribute));
            return (attribute != null && attribute.IsPersonalizable) || Array.IndexOf(s_baseProperties, property.Name) >= 0;
        }

        private static IEnumerable<PropertyInfo> Properties(Type type)
        {
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0 && IsPersonalizable(property)
                    && property.GetSetMethod() != null)
                {
                    yield return property;
                }
            }
        }

        internal static void Apply(WebPart part, IDictionary<string, string> values)
        {
            foreach (PropertyInfo property in Properties(part.GetType()))
            {
                string value;
                if (values.TryGetValue(property.Name, out value))
                {
                    property.SetValue(part, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(value), null);
                }
            }
        }

        internal static Dictionary<string, string> Extract(WebPart part)
        {
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (PropertyInfo property in Properties(part.GetType()))
            {
                TypeConverter converter = TypeDescriptor.GetConverter(property.PropertyType);
                object value = property.GetValue(part, null);
                if (value != null && converter.CanConvertTo(typeof(string)) && converter.CanConvertFrom(typeof(string)))
                {
                    values[property.Name] = converter.ConvertToInvariantString(value);
                }
            }
            return values;
        }
    }

    /// <summary>Stand-in only: one web part of the gallery, read from its .webpart (or older .dwp) file.</summary>
    internal sealed class SPWebPartGalleryItem
    {
        internal string FileName;
        internal string Title;
        internal string Description;
        internal string TypeName;
        internal readonly Dictionary<string, string> Properties = new Dictionary<string, string>(StringComparer.Ordinal);

        internal static SPWebPartGalleryItem Read(string file)
        {
            XElement root = XDocument.Load(file).Root;
            SPWebPartGalleryItem item = new SPWebPartGalleryItem { FileName = Path.GetFileName(file) };
            if (root.Name.LocalName == "webParts")
            {
                XNamespace ns = root.Elements().First().Name.Namespace;
                XElement webPart = root.Element(ns + "webPart");
                item.TypeName = (string)webPart.Element(ns + "metaData").Element(ns + "type").Attribute("name");
                foreach (XElement property in webPart.Element(ns + "data").Element(ns + "properties").Elements(ns + "property"))
                {
                    item.Properties[(string)property.Attribute("name")] = property.Value;
                }
            }
            else
            {
                XNamespace ns = root.Name.Namespace;
                item.TypeName = (string)root.Element(ns + "TypeName") + ", " + (string)root.Element(ns + "Assembly");
                foreach (XElement property in root.Elements())
                {
                    if (property.Name.LocalName != "TypeName" && property.Name.LocalName != "Assembly" && !property.HasElements)
                    {
                        item.Properties[property.Name.LocalName] = property.Value;
                    }
                }
            }
            string value;
            item.Title = item.Properties.TryGetValue("Title", out value) ? value : Path.GetFileNameWithoutExtension(file);
            item.Description = item.Properties.TryGetValue("Description", out value) ? value : string.Empty;
            return item;
        }
    }

    /// <summary>Stand-in only: the web part gallery and the web part pages of a web.</summary>
    internal static class SPWebPartGallery
    {
        private const string CatalogUrl = "_catalogs/wp";

        /// <summary>The .webpart files that the active features' modules put into the web part catalog.</summary>
        internal static List<SPWebPartGalleryItem> Items(SPWeb web)
        {
            // The stub reads the .webpart files from the feature folders on every call, whereas
            // SharePoint's gallery is a library at the site collection's _catalogs/wp whose files
            // are provisioned when the feature is activated.
            List<SPWebPartGalleryItem> items = new List<SPWebPartGalleryItem>();
            foreach (KeyValuePair<SPFeature, XElement> module in SPFeatureElements.Find(web, "Module"))
            {
                if (!string.Equals(((string)module.Value.Attribute("Url") ?? string.Empty).Trim('/'), CatalogUrl, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                string folder = Path.Combine(module.Key.Definition.RootDirectory, (string)module.Value.Attribute("Path") ?? string.Empty);
                foreach (XElement file in module.Value.Elements())
                {
                    string path = Path.Combine(folder, ((string)file.Attribute("Path") ?? string.Empty).Replace('\\', '/'));
                    if (file.Name.LocalName == "File" && File.Exists(path))
                    {
                        items.Add(SPWebPartGalleryItem.Read(path));
                    }
                }
            }
            return items;
        }

        /// <summary>Adds a gallery web part at the end of a zone of the page, with the .webpart file's property values.</summary>
        internal static void AddToPage(SPWebPartPageData page, SPWebPartGalleryItem item, string zoneId)
        {
            SPWebPartData data = new SPWebPartData
            {
                Id = "g_" + Guid.NewGuid().ToString().Replace('-', '_'),
                TypeName = item.TypeName,
                ZoneId = zoneId,
                ZoneIndex = MaxIndex(page) + 1
            };
            foreach (KeyValuePair<string, string> property in item.Properties)
            {
                data.Properties[property.Key] = property.Value;
            }
            page.Parts.Add(data);
            SPFarm.Local.Save();
        }

        private static int MaxIndex(SPWebPartPageData page)
        {
            int max = 0;
            foreach (SPWebPartData part in page.Parts)
            {
                max = Math.Max(max, part.ZoneIndex);
            }
            return max;
        }

        /// <summary>Creates an empty web part page SitePages/&lt;name&gt;.aspx in the web.</summary>
        internal static SPWebPartPageData AddPage(SPWeb web, string name)
        {
            if (string.IsNullOrEmpty(name) || !Regex.IsMatch(name, "^[A-Za-z0-9_-]+$"))
            {
                throw new SPException("A page name may hold only letters, digits, '-' and '_'.");
            }
            string url = "SitePages/" + name + ".aspx";
            if (web.GetWebPartPage(url) != null)
            {
                throw new SPException("The page " + url + " already exists.");
            }
            SPWebPartPageData page = new SPWebPartPageData { Url = url, Title = name };
            web._webPartPages.Add(page);
            SPFarm.Local.Save();
            return page;
        }
    }
}
