// Stand-in only: writes and reads a web's site columns and lists (fields, views, content types,
// event receivers, items with their files and attachments) in the farm's data file.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration
{
    internal static partial class SPFarmStore
    {
        static partial void SaveWebLists(SPWeb web, XElement node)
        {
            node.Add(new XElement("RootFolder", SaveProperties(web.RootFolderProperties)));
            XElement bag = new XElement("PropertyBag");
            foreach (System.Collections.DictionaryEntry entry in web.Properties)
            {
                bag.Add(new XElement("Property", new XAttribute("Name", (string)entry.Key), (string)entry.Value ?? string.Empty));
            }
            node.Add(bag);
            node.Add(new XElement("Fields", SaveFields(web.Fields)));
            XElement webReceivers = new XElement("EventReceivers");
            SaveReceivers(web.EventReceivers, webReceivers);
            node.Add(webReceivers);
            XElement lists = new XElement("Lists");
            foreach (SPList list in web.Lists)
            {
                XElement listNode = new XElement("List",
                    new XAttribute("Id", list.ID),
                    new XAttribute("Title", list.Title ?? string.Empty),
                    new XAttribute("Description", list.Description ?? string.Empty),
                    new XAttribute("Url", list.RootFolderUrl),
                    new XAttribute("Template", (int)list.BaseTemplate),
                    new XAttribute("NextId", list._nextId),
                    new XAttribute("Hidden", list.Hidden),
                    new XAttribute("EnableAttachments", list.EnableAttachments),
                    new XAttribute("EnableVersioning", list.EnableVersioning),
                    new XAttribute("ContentTypesEnabled", list.ContentTypesEnabled),
                    new XAttribute("Created", list.Created.Ticks),
                    new XAttribute("Author", list.AuthorId),
                    new XElement("RootFolder", SaveProperties(list.RootFolderProperties)),
                    new XElement("Fields", SaveFields(list.Fields)));
                XElement contentTypes = new XElement("ContentTypes");
                foreach (SPContentType contentType in list.ContentTypes)
                {
                    contentTypes.Add(new XElement("ContentType", new XAttribute("Id", contentType.Id.ToString()), new XAttribute("Name", contentType.Name)));
                }
                listNode.Add(contentTypes);
                XElement views = new XElement("Views");
                foreach (SPView view in list.Views)
                {
                    XElement viewNode = new XElement("View",
                        new XAttribute("Id", view.ID),
                        new XAttribute("Title", view.Title ?? string.Empty),
                        new XAttribute("File", view.FileName),
                        new XAttribute("Default", view.DefaultView),
                        new XAttribute("Hidden", view.Hidden),
                        new XAttribute("RowLimit", view.RowLimit),
                        new XAttribute("Paged", view.Paged),
                        new XAttribute("Scope", view.Scope),
                        new XAttribute("Type", view.Type),
                        new XElement("Query", view.Query ?? string.Empty),
                        new XElement("ViewData", view.ViewData ?? string.Empty));
                    foreach (string field in view.ViewFields)
                    {
                        viewNode.Add(new XElement("ViewField", field));
                    }
                    views.Add(viewNode);
                }
                listNode.Add(views);
                XElement receivers = new XElement("EventReceivers");
                SaveReceivers(list.EventReceivers, receivers);
                listNode.Add(receivers);
                XElement items = new XElement("Items");
                foreach (SPItemData item in list._items.Concat(list._looseItems))
                {
                    XElement itemNode = new XElement("Item",
                        new XAttribute("Id", item.Id),
                        new XAttribute("UniqueId", item.UniqueId),
                        new XAttribute("Folder", item.FolderUrl),
                        new XAttribute("IsFolder", item.IsFolder),
                        new XAttribute("Leaf", item.LeafName ?? string.Empty),
                        list.IsLoose(item) ? new XAttribute("Loose", true) : null,
                        SaveProperties(item.Properties));
                    foreach (KeyValuePair<string, string> value in item.Values)
                    {
                        itemNode.Add(new XElement("Value", new XAttribute("Name", value.Key), value.Value));
                    }
                    if (item.Content != null)
                    {
                        itemNode.Add(new XElement("Content", Convert.ToBase64String(item.Content)));
                    }
                    foreach (KeyValuePair<string, byte[]> attachment in item.Attachments)
                    {
                        itemNode.Add(new XElement("Attachment", new XAttribute("Name", attachment.Key), Convert.ToBase64String(attachment.Value)));
                    }
                    SaveVersions(item, itemNode);
                    items.Add(itemNode);
                }
                listNode.Add(items);
                lists.Add(listNode);
            }
            node.Add(lists);
        }

        /// <summary>Puts back the web's property bags and its lists' root folder properties as this file holds them.</summary>
        internal static void Revert(SPWeb web, string file)
        {
            XElement node = XDocument.Load(file).Descendants("Web").FirstOrDefault(w => new Guid((string)w.Attribute("Id")) == web.ID);
            if (node == null)
            {
                return;
            }
            web.AllProperties.Clear();
            LoadProperties(node, web.AllProperties);
            web.Properties.Clear();
            foreach (XElement property in node.Elements("PropertyBag").Elements("Property"))
            {
                web.Properties[(string)property.Attribute("Name")] = property.Value;
            }
            foreach (SPList list in web.Lists)
            {
                XElement listNode = node.Elements("Lists").Elements("List").FirstOrDefault(l => new Guid((string)l.Attribute("Id")) == list.ID);
                if (listNode != null)
                {
                    list.RootFolderProperties.Clear();
                    LoadProperties(listNode.Element("RootFolder"), list.RootFolderProperties);
                }
            }
        }

        static partial void LoadWebLists(SPWeb web, XElement node)
        {
            XElement rootFolder = node.Element("RootFolder");
            if (rootFolder != null)
            {
                LoadProperties(rootFolder, web.RootFolderProperties);
            }
            XElement bag = node.Element("PropertyBag");
            if (bag != null)
            {
                foreach (XElement property in bag.Elements("Property"))
                {
                    web.Properties[(string)property.Attribute("Name")] = property.Value;
                }
            }
            LoadFields(web.Fields, node.Element("Fields"));
            LoadReceivers(web.EventReceivers, node.Element("EventReceivers"));
            XElement lists = node.Element("Lists");
            if (lists == null)
            {
                return;
            }
            foreach (XElement listNode in lists.Elements("List"))
            {
                SPList list = web.Lists.Create(new Guid((string)listNode.Attribute("Id")), (string)listNode.Attribute("Title"),
                    (string)listNode.Attribute("Description"), (string)listNode.Attribute("Url"),
                    (SPListTemplateType)(int)listNode.Attribute("Template"), false);
                list._nextId = (int)listNode.Attribute("NextId");
                list.Hidden = (bool)listNode.Attribute("Hidden");
                list.EnableAttachments = (bool)listNode.Attribute("EnableAttachments");
                list.EnableVersioning = (bool)listNode.Attribute("EnableVersioning");
                list.ContentTypesEnabled = (bool)listNode.Attribute("ContentTypesEnabled");
                list.Created = new DateTime((long)listNode.Attribute("Created"));
                list.AuthorId = (int?)listNode.Attribute("Author") ?? 0;
                LoadProperties(listNode.Element("RootFolder"), list.RootFolderProperties);
                LoadFields(list.Fields, listNode.Element("Fields"));
                foreach (XElement contentType in listNode.Element("ContentTypes").Elements("ContentType"))
                {
                    list.ContentTypes.Add(new SPContentTypeId((string)contentType.Attribute("Id")), (string)contentType.Attribute("Name"));
                }
                foreach (XElement viewNode in listNode.Element("Views").Elements("View"))
                {
                    StringCollection fields = new StringCollection();
                    foreach (XElement field in viewNode.Elements("ViewField"))
                    {
                        fields.Add(field.Value);
                    }
                    SPView view = list.Views.Add((string)viewNode.Attribute("Title"), fields, (string)viewNode.Element("Query"),
                        (uint)viewNode.Attribute("RowLimit"), (bool)viewNode.Attribute("Paged"), (bool)viewNode.Attribute("Default"),
                        new Guid((string)viewNode.Attribute("Id")), (string)viewNode.Attribute("File"));
                    view.Hidden = (bool)viewNode.Attribute("Hidden");
                    view.Scope = (SPViewScope)Enum.Parse(typeof(SPViewScope), (string)viewNode.Attribute("Scope"));
                    view.Type = (string)viewNode.Attribute("Type");
                    view.ViewData = (string)viewNode.Element("ViewData");
                }
                LoadReceivers(list.EventReceivers, listNode.Element("EventReceivers"));
                foreach (XElement itemNode in listNode.Element("Items").Elements("Item"))
                {
                    SPItemData item = new SPItemData
                    {
                        Id = (int)itemNode.Attribute("Id"),
                        UniqueId = new Guid((string)itemNode.Attribute("UniqueId")),
                        FolderUrl = (string)itemNode.Attribute("Folder"),
                        IsFolder = (bool)itemNode.Attribute("IsFolder"),
                        LeafName = (string)itemNode.Attribute("Leaf")
                    };
                    LoadProperties(itemNode, item.Properties);
                    foreach (XElement value in itemNode.Elements("Value"))
                    {
                        item.Values[(string)value.Attribute("Name")] = value.Value;
                    }
                    XElement content = itemNode.Element("Content");
                    if (content != null)
                    {
                        item.Content = Convert.FromBase64String(content.Value);
                    }
                    foreach (XElement attachment in itemNode.Elements("Attachment"))
                    {
                        item.Attachments[(string)attachment.Attribute("Name")] = Convert.FromBase64String(attachment.Value);
                    }
                    LoadVersions(item, itemNode);
                    ((bool?)itemNode.Attribute("Loose") == true ? list._looseItems : list._items).Add(item);
                }
            }
        }

        private static IEnumerable<XElement> SaveFields(SPFieldCollection fields)
        {
            foreach (XmlElement schema in fields.Schemas)
            {
                yield return XElement.Parse(schema.OuterXml);
            }
        }

        private static void LoadFields(SPFieldCollection fields, XElement node)
        {
            if (node == null)
            {
                return;
            }
            foreach (XElement field in node.Elements("Field"))
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(field.ToString(SaveOptions.DisableFormatting));
                fields.Attach(doc.DocumentElement);
            }
        }

        private static void SaveReceivers(SPEventReceiverDefinitionCollection receivers, XElement node)
        {
            foreach (SPEventReceiverDefinition receiver in receivers)
            {
                node.Add(new XElement("Receiver",
                    new XAttribute("Id", receiver.Id),
                    new XAttribute("Type", receiver.Type),
                    new XAttribute("Assembly", receiver.Assembly ?? string.Empty),
                    new XAttribute("Class", receiver.Class ?? string.Empty),
                    new XAttribute("Data", receiver.Data ?? string.Empty)));
            }
        }

        private static void LoadReceivers(SPEventReceiverDefinitionCollection receivers, XElement node)
        {
            if (node == null)
            {
                return;
            }
            foreach (XElement receiver in node.Elements("Receiver"))
            {
                SPEventReceiverDefinition definition = new SPEventReceiverDefinition(receivers,
                    (SPEventReceiverType)Enum.Parse(typeof(SPEventReceiverType), (string)receiver.Attribute("Type")),
                    (string)receiver.Attribute("Assembly"), (string)receiver.Attribute("Class"));
                definition.Id = new Guid((string)receiver.Attribute("Id"));
                definition.Data = (string)receiver.Attribute("Data");
                receivers.Load(definition);
            }
        }
    }
}
