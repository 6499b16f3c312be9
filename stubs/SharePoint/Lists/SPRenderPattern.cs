// Stand-in for SharePoint's CAML rendering of a field type: the render patterns of its field-type
// XML (<RenderPattern Name="DisplayPattern">). As in SharePoint 2010, a field's display in an item
// form goes through its type's DisplayPattern when it has one, and a list view uses that pattern
// for the types that ask for CAML rendering (<Field Name="CAMLRendering">TRUE</Field>) instead of
// the value's HTML: the cell is the field's value (GetFieldValue) of the pattern's HTML, which
// for most types is that HTML itself. The elements evaluated are those of CAML's view schema the shipped patterns
// use: HTML, Column, Property, ListProperty and Switch (with Expr, Case and Default).
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Xml;

namespace Microsoft.SharePoint
{
    internal static class SPRenderPattern
    {
        /// <summary>The HTML of the field's DisplayPattern for this item, or null when its type has none.</summary>
        internal static string Display(SPField field, SPListItem item)
        {
            SPFieldTypeDefinition type = SPFieldTypeDefinitionCollection.Instance[field.TypeAsString];
            XmlElement pattern;
            if (type == null || item == null || !type.RenderPatterns.TryGetValue("DisplayPattern", out pattern))
            {
                return null;
            }
            StringBuilder html = new StringBuilder();
            new Renderer(field, item).Children(pattern, html);
            return html.ToString();
        }

        /// <summary>The HTML a list view shows for the field of this item: its DisplayPattern when its type asks for CAML rendering.</summary>
        internal static string ViewCell(SPField field, SPListItem item)
        {
            SPFieldTypeDefinition type = SPFieldTypeDefinitionCollection.Instance[field.TypeAsString];
            return type != null && type.CAMLRendering ? Convert.ToString(field.GetFieldValue(Display(field, item)), System.Globalization.CultureInfo.InvariantCulture) : null;
        }

        private sealed class Renderer
        {
            private readonly SPField _field;
            private readonly SPListItem _item;

            internal Renderer(SPField field, SPListItem item)
            {
                _field = field;
                _item = item;
            }

            internal void Children(XmlElement element, StringBuilder html)
            {
                foreach (XmlNode child in element.ChildNodes)
                {
                    XmlElement e = child as XmlElement;
                    if (e != null)
                    {
                        Element(e, html);
                    }
                }
            }

            private string Evaluate(XmlElement element)
            {
                StringBuilder html = new StringBuilder();
                if (element != null)
                {
                    Children(element, html);
                }
                return html.ToString();
            }

            private void Element(XmlElement e, StringBuilder html)
            {
                switch (e.Name)
                {
                    case "HTML":
                        html.Append(e.InnerText);
                        break;
                    case "Column":
                        html.Append(Encode(e, Column(e)));
                        break;
                    case "Property":
                        html.Append(Encode(e, _field.GetProperty(e.GetAttribute("Select")) ?? string.Empty));
                        break;
                    case "ListProperty":
                        html.Append(Encode(e, ListProperty(e.GetAttribute("Select"))));
                        break;
                    case "Switch":
                        Switch(e, html);
                        break;
                    default:
                        throw new InvalidOperationException("The render pattern element " + e.Name + " is not supported.");
                }
            }

            private void Switch(XmlElement e, StringBuilder html)
            {
                string value = Evaluate(e["Expr"]);
                foreach (XmlNode child in e.ChildNodes)
                {
                    XmlElement option = child as XmlElement;
                    if (option != null && option.Name == "Case" && option.GetAttribute("Value") == value)
                    {
                        Children(option, html);
                        return;
                    }
                }
                XmlElement otherwise = e["Default"];
                if (otherwise != null)
                {
                    Children(otherwise, html);
                }
            }

            /// <summary>A column's stored text (this field's, or the one Name gives); Default when it is empty.</summary>
            private string Column(XmlElement e)
            {
                string name = e.HasAttribute("Name") ? e.GetAttribute("Name") : _field.InternalName;
                SPField field = _item.ParentList.Fields.GetField(name);
                string value = _item.GetStored(field == null ? name : field.InternalName) ?? string.Empty;
                return value.Length == 0 && e.HasAttribute("Default") ? e.GetAttribute("Default") : value;
            }

            private string ListProperty(string name)
            {
                SPList list = _item.ParentList;
                switch (name)
                {
                    case "Name":
                        return list.ID.ToString("B").ToUpperInvariant();
                    case "DefaultViewUrl":
                        return list.DefaultViewUrl;
                    default:
                        throw new InvalidOperationException("The list property " + name + " is not supported.");
                }
            }

            private static string Encode(XmlElement e, string value)
            {
                return e.GetAttribute("HTMLEncode") == "TRUE" ? HttpUtility.HtmlEncode(value) : value;
            }
        }
    }
}
