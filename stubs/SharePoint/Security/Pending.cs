// Stand-in for SharePoint's users, groups and permissions: the members the list model calls.
// (Placeholder until the host's security area lands; then this file goes.)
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

    public class SPPrincipal
    {
        public int ID { get; internal set; }

        public string Name { get; internal set; }

        public string LoginName { get; internal set; }
    }

    [Flags]
    public enum SPPrincipalType { None = 0, User = 1, DistributionList = 2, SecurityGroup = 4, SharePointGroup = 8, All = 15 }

    public class SPPrincipalInfo
    {
        public int PrincipalId { get; internal set; }

        public string LoginName { get; internal set; }

        public string DisplayName { get; internal set; }

        public string Email { get; internal set; }

        public bool IsSharePointGroup { get; internal set; }

        public SPPrincipalType PrincipalType { get; internal set; }
    }

    public class SPUser : SPPrincipal
    {
        public SPWeb ParentWeb { get; internal set; }

        public string Email { get; internal set; }

        public bool IsSiteAdmin { get; internal set; }

        public SPGroupCollection Groups { get { return new SPGroupCollection(new List<SPGroup>()); } }
    }

    public class SPGroup : SPPrincipal
    {
        public bool ContainsCurrentUser { get { return false; } }
    }

    public class SPUserCollection : IEnumerable
    {
        private readonly List<SPUser> _users;

        internal SPUserCollection(List<SPUser> users)
        {
            _users = users;
        }

        public int Count { get { return _users.Count; } }

        public SPUser this[int index] { get { return _users[index]; } }

        public SPUser this[string loginName]
        {
            get
            {
                SPUser user = _users.Find(u => string.Equals(u.LoginName, loginName, StringComparison.OrdinalIgnoreCase));
                if (user == null)
                {
                    throw new SPException("User cannot be found.");
                }
                return user;
            }
        }

        public SPUser GetByID(int id)
        {
            SPUser user = _users.Find(u => u.ID == id);
            if (user == null)
            {
                throw new SPException("User cannot be found.");
            }
            return user;
        }

        public IEnumerator GetEnumerator() { return _users.GetEnumerator(); }
    }

    public class SPGroupCollection : IEnumerable
    {
        private readonly List<SPGroup> _groups;

        internal SPGroupCollection(List<SPGroup> groups)
        {
            _groups = groups;
        }

        public int Count { get { return _groups.Count; } }

        public SPGroup this[int index] { get { return _groups[index]; } }

        public SPGroup this[string name]
        {
            get
            {
                SPGroup group = _groups.Find(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase));
                if (group == null)
                {
                    throw new SPException("Group cannot be found.");
                }
                return group;
            }
        }

        public IEnumerator GetEnumerator() { return _groups.GetEnumerator(); }
    }

    public partial class SPWeb
    {
        public SPUser CurrentUser { get { return null; } }

        public SPUserCollection SiteUsers { get { return new SPUserCollection(new List<SPUser>()); } }

        public SPUserCollection AllUsers { get { return SiteUsers; } }

        public bool DoesUserHavePermissions(string login, SPBasePermissions permissionMask)
        {
            return true;
        }

        public SPGroupCollection SiteGroups { get { return new SPGroupCollection(new List<SPGroup>()); } }

        public SPUser EnsureUser(string logonName)
        {
            throw new SPException("The user does not exist or is not unique.");
        }

        public bool DoesUserHavePermissions(SPBasePermissions permissionMask)
        {
            return true;
        }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    public static partial class SPUtility
    {
        /// <summary>The members of a group (a SharePoint group of the site), at most maxCount.</summary>
        public static SPPrincipalInfo[] GetPrincipalsInGroup(SPWeb web, string input, int maxCount, out bool reachedMaxCount)
        {
            reachedMaxCount = false;
            return new SPPrincipalInfo[0];
        }
    }
}
