// Stand-in for SharePoint's permission levels and role assignments: the base permissions, the
// site collection's permission levels (Full Control, Design, Contribute, Read, Limited Access)
// and the assignments of those levels to users and groups on a web.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    [Flags]
    public enum SPBasePermissions : ulong
    {
        EmptyMask = 0, ViewListItems = 1, AddListItems = 2, EditListItems = 4, DeleteListItems = 8, ApproveItems = 16,
        OpenItems = 32, ViewVersions = 64, DeleteVersions = 128, CancelCheckout = 256, ManagePersonalViews = 512,
        ManageLists = 2048, ViewFormPages = 4096, Open = 65536, ViewPages = 131072, AddAndCustomizePages = 262144,
        ApplyThemeAndBorder = 524288, ApplyStyleSheets = 1048576, ViewUsageData = 2097152, CreateSSCSite = 4194304,
        ManageSubwebs = 8388608, CreateGroups = 16777216, ManagePermissions = 33554432, BrowseDirectories = 67108864,
        BrowseUserInfo = 134217728, AddDelPrivateWebParts = 268435456, UpdatePersonalWebParts = 536870912,
        ManageWeb = 1073741824, UseClientIntegration = 68719476736, UseRemoteAPIs = 137438953472, ManageAlerts = 274877906944,
        CreateAlerts = 549755813888, EditMyUserInfo = 1099511627776, EnumeratePermissions = 4611686018427387904, FullMask = 9223372036854775807
    }

    public enum SPRoleType
    {
        None = 0,
        Guest = 1,
        Reader = 2,
        Contributor = 3,
        WebDesigner = 4,
        Administrator = 5
    }

    public sealed class SPRoleDefinition
    {
        private const SPBasePermissions LimitedAccess = SPBasePermissions.ViewFormPages | SPBasePermissions.Open
            | SPBasePermissions.BrowseUserInfo | SPBasePermissions.UseClientIntegration | SPBasePermissions.UseRemoteAPIs;

        private const SPBasePermissions Read = LimitedAccess | SPBasePermissions.ViewListItems | SPBasePermissions.OpenItems
            | SPBasePermissions.ViewVersions | SPBasePermissions.ViewPages | SPBasePermissions.CreateAlerts;

        private const SPBasePermissions Contribute = Read | SPBasePermissions.AddListItems | SPBasePermissions.EditListItems
            | SPBasePermissions.DeleteListItems | SPBasePermissions.DeleteVersions | SPBasePermissions.ManagePersonalViews
            | SPBasePermissions.BrowseDirectories | SPBasePermissions.AddDelPrivateWebParts
            | SPBasePermissions.UpdatePersonalWebParts | SPBasePermissions.EditMyUserInfo;

        private const SPBasePermissions Design = Contribute | SPBasePermissions.ApproveItems | SPBasePermissions.CancelCheckout
            | SPBasePermissions.ManageLists | SPBasePermissions.AddAndCustomizePages
            | SPBasePermissions.ApplyThemeAndBorder | SPBasePermissions.ApplyStyleSheets;

        /// <summary>The permission levels every site collection has.</summary>
        internal static readonly SPRoleDefinition[] Standard =
        {
            new SPRoleDefinition(1073741829, "Full Control", SPRoleType.Administrator, SPBasePermissions.FullMask),
            new SPRoleDefinition(1073741828, "Design", SPRoleType.WebDesigner, Design),
            new SPRoleDefinition(1073741827, "Contribute", SPRoleType.Contributor, Contribute),
            new SPRoleDefinition(1073741826, "Read", SPRoleType.Reader, Read),
            new SPRoleDefinition(1073741825, "Limited Access", SPRoleType.Guest, LimitedAccess)
        };

        private SPRoleDefinition(int id, string name, SPRoleType type, SPBasePermissions permissions)
        {
            Id = id;
            Name = name;
            Type = type;
            BasePermissions = permissions;
        }

        public int Id { get; private set; }

        public string Name { get; private set; }

        public SPRoleType Type { get; private set; }

        public SPBasePermissions BasePermissions { get; private set; }
    }

    public sealed class SPRoleDefinitionCollection : IEnumerable<SPRoleDefinition>
    {
        /// <summary>
        /// This stub has one fixed set of five levels shared by every site, whereas SharePoint
        /// keeps permission levels per site collection and lets custom ones be added.
        /// </summary>
        internal static readonly SPRoleDefinitionCollection Instance = new SPRoleDefinitionCollection();

        public int Count { get { return SPRoleDefinition.Standard.Length; } }

        public SPRoleDefinition this[string name]
        {
            get
            {
                SPRoleDefinition definition = Array.Find(SPRoleDefinition.Standard, d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
                if (definition == null)
                {
                    throw new SPException("Permission level cannot be found: " + name);
                }
                return definition;
            }
        }

        public SPRoleDefinition GetByType(SPRoleType roleType)
        {
            SPRoleDefinition definition = Array.Find(SPRoleDefinition.Standard, d => d.Type == roleType);
            if (definition == null)
            {
                throw new SPException("Permission level cannot be found: " + roleType);
            }
            return definition;
        }

        public IEnumerator<SPRoleDefinition> GetEnumerator() { return ((IEnumerable<SPRoleDefinition>)SPRoleDefinition.Standard).GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public sealed class SPRoleDefinitionBindingCollection : IEnumerable<SPRoleDefinition>
    {
        private readonly List<SPRoleDefinition> _items = new List<SPRoleDefinition>();

        public int Count { get { return _items.Count; } }

        public void Add(SPRoleDefinition roleDefinition)
        {
            if (!_items.Contains(roleDefinition))
            {
                _items.Add(roleDefinition);
            }
        }

        public IEnumerator<SPRoleDefinition> GetEnumerator() { return _items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>A user or group and the permission levels it holds on a web.</summary>
    public sealed class SPRoleAssignment
    {
        private readonly SPRoleDefinitionBindingCollection _bindings = new SPRoleDefinitionBindingCollection();

        public SPRoleAssignment(SPPrincipal principal)
        {
            Member = principal;
        }

        public SPPrincipal Member { get; private set; }

        public SPRoleDefinitionBindingCollection RoleDefinitionBindings { get { return _bindings; } }
    }

    public sealed class SPRoleAssignmentCollection : IEnumerable<SPRoleAssignment>
    {
        private readonly SPWeb _web;

        internal SPRoleAssignmentCollection(SPWeb web)
        {
            _web = web;
        }

        public int Count { get { return _web._roleAssignments.Count; } }

        /// <summary>Grants the assignment's permission levels to its member on the web (added to what it holds).</summary>
        public void Add(SPRoleAssignment roleAssignment)
        {
            if (!_web.HasUniqueRoleAssignments)
            {
                throw new SPException("This operation is not allowed on an object that inherits permissions.");
            }
            SPRoleAssignment existing = _web._roleAssignments.Find(a => a.Member.ID == roleAssignment.Member.ID);
            if (existing == null)
            {
                _web._roleAssignments.Add(roleAssignment);
            }
            else
            {
                foreach (SPRoleDefinition definition in roleAssignment.RoleDefinitionBindings)
                {
                    existing.RoleDefinitionBindings.Add(definition);
                }
            }
            Administration.SPFarm.Local.Save();
        }

        public void Remove(SPPrincipal principal)
        {
            _web._roleAssignments.RemoveAll(a => a.Member.ID == principal.ID);
            Administration.SPFarm.Local.Save();
        }

        public IEnumerator<SPRoleAssignment> GetEnumerator() { return _web._roleAssignments.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
