// Stand-in for the people picker's resolution of the domain's groups: a distribution list (DL) or
// a security group (SecGroup) of the directory file, by its account name, DOMAIN\account, display
// name or e-mail address, when the selection set allows that kind.
using System;
using System.IO;
using System.Xml.Linq;

namespace Microsoft.SharePoint.WebControls
{
    public partial class PeopleEditor
    {
        private PickerEntity ResolveDirectoryGroup(string key)
        {
            // Groups resolve only from the XML file at SPDirectory.FilePath in this stub.
            // SharePoint's people picker looks domain groups up in the directory service instead.
            string file = SPDirectory.FilePath;
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return null;
            }
            XElement root = XDocument.Load(file).Root;
            string domain = (string)root.Attribute("Domain");
            foreach (XElement group in root.Elements("Group"))
            {
                string name = (string)group.Attribute("Name");
                string displayName = (string)group.Attribute("DisplayName") ?? name;
                string email = (string)group.Attribute("Email");
                bool distribution = string.Equals((string)group.Attribute("Type"), "Distribution", StringComparison.OrdinalIgnoreCase);
                if (!Allows(distribution ? "DL" : "SecGroup"))
                {
                    continue;
                }
                if (string.Equals(key, name, StringComparison.OrdinalIgnoreCase) || string.Equals(key, domain + "\\" + name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(key, displayName, StringComparison.OrdinalIgnoreCase) || (!string.IsNullOrEmpty(email) && string.Equals(key, email, StringComparison.OrdinalIgnoreCase)))
                {
                    PickerEntity entity = new PickerEntity { Key = domain + "\\" + name, DisplayText = displayName, Description = domain + "\\" + name, EntityType = distribution ? "DL" : "SecGroup", IsResolved = true };
                    entity.EntityData["Email"] = email;
                    entity.EntityData["AccountName"] = domain + "\\" + name;
                    entity.EntityData["PrincipalType"] = distribution ? "DistributionList" : "SecurityGroup";
                    return entity;
                }
            }
            return null;
        }
    }
}
