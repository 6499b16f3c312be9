// Stand-in only: writes and reads the versions kept of an item (see SPListItemVersion.cs) in the
// farm's data file.
using System.Collections.Generic;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration
{
    internal static partial class SPFarmStore
    {
        private static void SaveVersions(SPItemData item, XElement itemNode)
        {
            foreach (Dictionary<string, string> version in item.Versions)
            {
                XElement versionNode = new XElement("Version");
                foreach (KeyValuePair<string, string> value in version)
                {
                    versionNode.Add(new XElement("Value", new XAttribute("Name", value.Key), value.Value));
                }
                itemNode.Add(versionNode);
            }
        }

        private static void LoadVersions(SPItemData item, XElement itemNode)
        {
            foreach (XElement versionNode in itemNode.Elements("Version"))
            {
                Dictionary<string, string> version = new Dictionary<string, string>();
                foreach (XElement value in versionNode.Elements("Value"))
                {
                    version[(string)value.Attribute("Name")] = value.Value;
                }
                item.Versions.Add(version);
            }
        }
    }
}
