// Stand-in for the security members of SharePoint's web and site collection: the current user
// (the user signed in on the request; the system account for code outside a request, such as
// timer jobs, and for elevated code on any web but the request's own), the site collection's
// users and groups, and permission checks by the role assignments of the web (or of the nearest
// parent web with assignments of its own).
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Web;

namespace Microsoft.SharePoint
{
    public partial class SPWeb
    {
        // Kept on the root web only: the site collection's users and groups.
        internal readonly List<SPUser> _siteUsers = new List<SPUser>();
        internal readonly List<SPGroup> _siteGroups = new List<SPGroup>();
        internal int _nextPrincipalId = 1;
        private SPUser _systemAccount;

        internal readonly List<SPRoleAssignment> _roleAssignments = new List<SPRoleAssignment>();
        internal bool _hasUniqueRoleAssignments;

        internal SPWeb SiteRootWeb { get { return _site.Webs[0]; } }

        internal SPUser SystemAccount
        {
            get
            {
                SPWeb root = SiteRootWeb;
                if (root._systemAccount == null)
                {
                    root._systemAccount = new SPUser
                    {
                        ID = SPUser.SystemAccountId,
                        LoginName = SPUser.SystemAccountLogin,
                        Name = "System Account",
                        ParentWeb = root
                    };
                }
                return root._systemAccount;
            }
        }

        public SPUser CurrentUser
        {
            get
            {
                HttpContext context = HttpContext.Current;
                // Elevated code runs as the system account on the webs it opens; the request's own
                // web (SPContext's), opened with the user's token before, still answers the user.
                // Webs are shared objects here, so the request's web reopened elevated does too.
                SPContext current = context == null ? null : context.Items[SPContext.ItemsKey] as SPContext;
                if (context == null || (SPSecurity.IsElevated && (current == null || current.Web != this)))
                {
                    return SystemAccount;
                }
                IPrincipal principal = context.User;
                if (principal == null || !principal.Identity.IsAuthenticated)
                {
                    return SPSecurity.IsElevated ? SystemAccount : null;
                }
                return FindUser(principal.Identity.Name) ?? AddUser(principal.Identity.Name);
            }
        }

        public SPUserCollection SiteUsers
        {
            get { return new SPUserCollection(SiteRootWeb, new List<SPUser>(SiteRootWeb._siteUsers)); }
        }

        public SPUserCollection AllUsers { get { return SiteUsers; } }

        /// <summary>The users given permissions on this web directly.</summary>
        public SPUserCollection Users
        {
            get
            {
                List<SPUser> users = new List<SPUser>();
                foreach (SPRoleAssignment assignment in EffectiveWeb._roleAssignments)
                {
                    SPUser user = assignment.Member as SPUser;
                    if (user != null)
                    {
                        users.Add(user);
                    }
                }
                return new SPUserCollection(SiteRootWeb, users);
            }
        }

        public SPGroupCollection SiteGroups
        {
            get { return new SPGroupCollection(SiteRootWeb, new List<SPGroup>(SiteRootWeb._siteGroups)); }
        }

        /// <summary>The groups given permissions on this web.</summary>
        public SPGroupCollection Groups
        {
            get
            {
                List<SPGroup> groups = new List<SPGroup>();
                foreach (SPRoleAssignment assignment in EffectiveWeb._roleAssignments)
                {
                    SPGroup group = assignment.Member as SPGroup;
                    if (group != null)
                    {
                        groups.Add(group);
                    }
                }
                return new SPGroupCollection(SiteRootWeb, groups);
            }
        }

        public SPRoleDefinitionCollection RoleDefinitions { get { return SPRoleDefinitionCollection.Instance; } }

        public SPRoleAssignmentCollection RoleAssignments { get { return new SPRoleAssignmentCollection(EffectiveWeb); } }

        public bool HasUniqueRoleAssignments { get { return IsRootWeb || _hasUniqueRoleAssignments; } }

        /// <summary>The web whose role assignments apply here: this one or the nearest parent with its own.</summary>
        private SPWeb EffectiveWeb
        {
            get
            {
                SPWeb web = this;
                while (!web.HasUniqueRoleAssignments)
                {
                    web = web.ParentWeb;
                }
                return web;
            }
        }

        /// <summary>The site collection's user for this login (or the display name of one of its users, as the forms show it), added from the directory when it is not there yet.</summary>
        public SPUser EnsureUser(string logonName)
        {
            if (string.Equals(logonName, SPUser.SystemAccountLogin, StringComparison.OrdinalIgnoreCase))
            {
                return SystemAccount;
            }
            SPUser user = FindUser(logonName) ?? SiteRootWeb._siteUsers.Find(u => string.Equals(u.Name, logonName, StringComparison.OrdinalIgnoreCase));
            if (user != null)
            {
                return user;
            }
            SPDirectoryEntry entry = SPDirectory.Find(logonName);
            if (entry == null)
            {
                throw new SPException("The user does not exist or is not unique.");
            }
            return FindUser(entry.Account) ?? AddUser(entry.Account);
        }

        private SPUser FindUser(string loginName)
        {
            return SiteRootWeb._siteUsers.Find(u => string.Equals(u.LoginName, loginName, StringComparison.OrdinalIgnoreCase));
        }

        private SPUser AddUser(string loginName)
        {
            SPWeb root = SiteRootWeb;
            SPDirectoryEntry entry = SPDirectory.Find(loginName);
            SPUser user = new SPUser
            {
                ID = root._nextPrincipalId++,
                LoginName = entry == null ? loginName : entry.Account,
                Name = entry == null ? loginName : entry.DisplayName,
                Email = entry == null ? string.Empty : entry.Email,
                ParentWeb = root
            };
            root._siteUsers.Add(user);
            Administration.SPFarm.Local.Save();
            return user;
        }

        public bool DoesUserHavePermissions(SPBasePermissions permissionMask)
        {
            return HasPermissions(CurrentUser, permissionMask);
        }

        public bool DoesUserHavePermissions(string login, SPBasePermissions permissionMask)
        {
            if (string.Equals(login, SPUser.SystemAccountLogin, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return HasPermissions(FindUser(login), permissionMask);
        }

        /// <summary>
        /// Refuses an update of this web's (or its lists') settings by a user without the permission,
        /// as SharePoint does, unless the code runs elevated; the refused change is put back as saved.
        /// </summary>
        internal void DemandUpdate(SPBasePermissions permission)
        {
            if (SPSecurity.IsElevated || DoesUserHavePermissions(permission))
            {
                return;
            }
            Administration.SPFarm.Local.Revert(this);
            throw new UnauthorizedAccessException("Access denied. You do not have permission to perform this action or access this resource.");
        }

        /// <summary>True when the user holds every permission of the mask here (site administrators and the system account hold all).</summary>
        internal bool HasPermissions(SPUser user, SPBasePermissions permissionMask)
        {
            if (user == null)
            {
                return false;
            }
            if (user.IsSystemAccount || user.IsSiteAdmin)
            {
                return true;
            }
            SPBasePermissions granted = SPBasePermissions.EmptyMask;
            foreach (SPRoleAssignment assignment in EffectiveWeb._roleAssignments)
            {
                SPGroup group = assignment.Member as SPGroup;
                if (assignment.Member.ID == user.ID || (group != null && group._members.Contains(user)))
                {
                    foreach (SPRoleDefinition definition in assignment.RoleDefinitionBindings)
                    {
                        granted |= definition.BasePermissions;
                    }
                }
            }
            return (granted & permissionMask) == permissionMask;
        }
    }

    public partial class SPSite
    {
        public SPUser SystemAccount { get { return RootWeb.SystemAccount; } }
    }
}
