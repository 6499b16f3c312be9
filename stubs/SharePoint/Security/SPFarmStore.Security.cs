// Stand-in only: writes and reads what a web holds of users, groups and permissions (the site
// collection's users and groups on its root web; each web's own role assignments).
using System;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration
{
    internal static partial class SPFarmStore
    {
        static partial void SaveWebSecurity(SPWeb web, XElement node)
        {
            XElement security = new XElement("Security", new XAttribute("UniqueRoles", web.HasUniqueRoleAssignments));
            if (web.IsRootWeb)
            {
                security.Add(new XAttribute("NextId", web._nextPrincipalId));
                foreach (SPUser user in web._siteUsers)
                {
                    security.Add(new XElement("User",
                        new XAttribute("Id", user.ID),
                        new XAttribute("Login", user.LoginName),
                        new XAttribute("Name", user.Name ?? string.Empty),
                        new XAttribute("Email", user.Email ?? string.Empty),
                        new XAttribute("SiteAdmin", user.IsSiteAdmin)));
                }
                foreach (SPGroup group in web._siteGroups)
                {
                    XElement groupNode = new XElement("Group",
                        new XAttribute("Id", group.ID),
                        new XAttribute("Name", group.Name),
                        new XAttribute("Description", group.Description ?? string.Empty),
                        new XAttribute("OnlyMembersView", group.OnlyAllowMembersViewMembership));
                    if (group.Owner != null)
                    {
                        groupNode.Add(new XAttribute("Owner", group.Owner.ID));
                    }
                    foreach (SPUser member in group._members)
                    {
                        groupNode.Add(new XElement("Member", new XAttribute("Id", member.ID)));
                    }
                    security.Add(groupNode);
                }
            }
            foreach (SPRoleAssignment assignment in web._roleAssignments)
            {
                XElement assignmentNode = new XElement("RoleAssignment", new XAttribute("Principal", assignment.Member.ID));
                foreach (SPRoleDefinition definition in assignment.RoleDefinitionBindings)
                {
                    assignmentNode.Add(new XElement("Role", definition.Name));
                }
                security.Add(assignmentNode);
            }
            node.Add(security);
        }

        static partial void LoadWebSecurity(SPWeb web, XElement node)
        {
            XElement security = node.Element("Security");
            if (security == null)
            {
                return;
            }
            web._hasUniqueRoleAssignments = (bool)security.Attribute("UniqueRoles");
            SPWeb root = web.SiteRootWeb;
            if (web.IsRootWeb)
            {
                web._nextPrincipalId = (int)security.Attribute("NextId");
                foreach (XElement userNode in security.Elements("User"))
                {
                    web._siteUsers.Add(new SPUser
                    {
                        ID = (int)userNode.Attribute("Id"),
                        LoginName = (string)userNode.Attribute("Login"),
                        Name = (string)userNode.Attribute("Name"),
                        Email = (string)userNode.Attribute("Email"),
                        IsSiteAdmin = (bool)userNode.Attribute("SiteAdmin"),
                        ParentWeb = web
                    });
                }
                foreach (XElement groupNode in security.Elements("Group"))
                {
                    SPGroup group = new SPGroup
                    {
                        ID = (int)groupNode.Attribute("Id"),
                        Name = (string)groupNode.Attribute("Name"),
                        Description = (string)groupNode.Attribute("Description"),
                        OnlyAllowMembersViewMembership = (bool)groupNode.Attribute("OnlyMembersView"),
                        ParentWeb = web
                    };
                    foreach (XElement member in groupNode.Elements("Member"))
                    {
                        int id = (int)member.Attribute("Id");
                        group._members.Add(web._siteUsers.Find(u => u.ID == id));
                    }
                    web._siteGroups.Add(group);
                }
                foreach (XElement groupNode in security.Elements("Group"))
                {
                    XAttribute owner = groupNode.Attribute("Owner");
                    if (owner != null)
                    {
                        int groupId = (int)groupNode.Attribute("Id");
                        web._siteGroups.Find(g => g.ID == groupId).Owner = FindPrincipal(web, (int)owner);
                    }
                }
            }
            foreach (XElement assignmentNode in security.Elements("RoleAssignment"))
            {
                SPRoleAssignment assignment = new SPRoleAssignment(FindPrincipal(root, (int)assignmentNode.Attribute("Principal")));
                foreach (XElement role in assignmentNode.Elements("Role"))
                {
                    assignment.RoleDefinitionBindings.Add(SPRoleDefinitionCollection.Instance[role.Value]);
                }
                web._roleAssignments.Add(assignment);
            }
        }

        private static SPPrincipal FindPrincipal(SPWeb root, int id)
        {
            return (SPPrincipal)root._siteUsers.Find(u => u.ID == id) ?? root._siteGroups.Find(g => g.ID == id);
        }
    }
}
