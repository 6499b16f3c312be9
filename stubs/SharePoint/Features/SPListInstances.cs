// Stand-in for the ListInstance elements of SharePoint's features: when the feature is activated
// on a web (a site collection's: on its root web), each list it names that the web does not have
// yet is created from its template (TemplateType, Url, Description) with the columns of its
// schema (CustomSchema: a file of the feature's folder holding <List><MetaData><Fields>), each
// also in the default view. A lookup column's List may name a list of the web by its URL.
using System;
using System.IO;
using System.Xml.Linq;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.SharePoint
{
    internal static class SPListInstances
    {
        internal static void Provision(SPFeature feature)
        {
            SPWeb web = feature.Parent as SPWeb;
            if (web == null && feature.Parent is SPSite)
            {
                web = ((SPSite)feature.Parent).RootWeb;
            }
            if (web == null)
            {
                return;
            }
            foreach (XElement element in feature.Definition.ElementNodes)
            {
                if (element.Name.LocalName != "ListInstance" || web.Lists.TryGetList((string)element.Attribute("Title")) != null)
                {
                    continue;
                }
                Guid id = web.Lists.Add((string)element.Attribute("Title"), (string)element.Attribute("Description") ?? string.Empty,
                    (string)element.Attribute("Url"), (SPListTemplateType)int.Parse((string)element.Attribute("TemplateType")));
                SPList list = web.Lists[id];
                string schema = (string)element.Attribute("CustomSchema");
                if (schema == null)
                {
                    continue;
                }
                foreach (XElement field in XDocument.Load(Path.Combine(feature.Definition.RootDirectory, schema)).Root.Descendants(element.Name.Namespace + "Field"))
                {
                    XElement copy = new XElement(field);
                    copy.Name = "Field";
                    string lookupList = (string)copy.Attribute("List");
                    Guid lookupId;
                    if (lookupList != null && !Guid.TryParse(lookupList, out lookupId))
                    {
                        copy.SetAttributeValue("List", web.GetList(SPUrlUtility.CombineUrl(web.ServerRelativeUrl, lookupList)).ID.ToString("B"));
                    }
                    if (!list.Fields.ContainsField((string)copy.Attribute("Name")))
                    {
                        list.Fields.AddFieldAsXml(copy.ToString(SaveOptions.DisableFormatting), true, SPAddFieldOptions.Default);
                    }
                }
            }
        }
    }
}
