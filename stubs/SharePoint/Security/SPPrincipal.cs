// Stand-in for SharePoint's users and groups: each site collection keeps its users (added from
// the directory when first resolved or when they first sign in) and its SharePoint groups; the
// objects are canonical, one per user or group of a site collection.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public abstract class SPMember
    {
        public int ID { get; internal set; }
    }

    public abstract class SPPrincipal : SPMember
    {
        public string Name { get; internal set; }

        public virtual string LoginName { get; internal set; }

        /// <summary>The root web of the principal's site collection.</summary>
        public SPWeb ParentWeb { get; internal set; }
    }

    public sealed class SPUser : SPPrincipal
    {
        internal const int SystemAccountId = 1073741823;
        internal const string SystemAccountLogin = "SHAREPOINT\\system";

        public string Email { get; set; }

        public string Notes { get; set; }

        public bool IsSiteAdmin { get; set; }

        /// <summary>
        /// Always false in this stub, whereas SharePoint returns true for a user entry that stands
        /// for a directory group.
        /// </summary>
        public bool IsDomainGroup { get { return false; } }

        internal bool IsSystemAccount { get { return ID == SystemAccountId; } }

        /// <summary>The site collection's groups this user is a member of.</summary>
        public SPGroupCollection Groups
        {
            get { return new SPGroupCollection(ParentWeb, ParentWeb._siteGroups.FindAll(g => g._members.Contains(this))); }
        }

        public void Update()
        {
            Administration.SPFarm.Local.Save();
        }

        public override string ToString()
        {
            return LoginName;
        }
    }

    public sealed class SPGroup : SPPrincipal
    {
        internal readonly List<SPUser> _members = new List<SPUser>();

        public string Description { get; set; }

        public SPPrincipal Owner { get; set; }

        /// <summary>When true only the group's members (and site administrators) may see who is in it.</summary>
        public bool OnlyAllowMembersViewMembership { get; set; }

        public override string LoginName
        {
            get { return Name; }
            internal set { Name = value; }
        }

        public SPUserCollection Users { get { return new SPUserCollection(ParentWeb, new List<SPUser>(_members)); } }

        public bool ContainsCurrentUser
        {
            get
            {
                SPUser user = ParentWeb.CurrentUser;
                return user != null && _members.Contains(user);
            }
        }

        public bool CanCurrentUserViewMembership
        {
            get
            {
                SPUser user = ParentWeb.CurrentUser;
                return !OnlyAllowMembersViewMembership || (user != null && (user.IsSiteAdmin || user.IsSystemAccount || _members.Contains(user)));
            }
        }

        public void AddUser(SPUser user)
        {
            if (!_members.Contains(user))
            {
                _members.Add(user);
            }
        }

        public void RemoveUser(SPUser user)
        {
            _members.Remove(user);
        }

        public void Update()
        {
            Administration.SPFarm.Local.Save();
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public sealed class SPUserCollection : IEnumerable
    {
        private readonly SPWeb _rootWeb;
        private readonly List<SPUser> _users;

        internal SPUserCollection(SPWeb rootWeb, List<SPUser> users)
        {
            _rootWeb = rootWeb;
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
            SPUser user = id == SPUser.SystemAccountId ? _rootWeb.SystemAccount : _users.Find(u => u.ID == id);
            if (user == null)
            {
                throw new SPException("User cannot be found.");
            }
            return user;
        }

        public SPUser GetByEmail(string emailAddress)
        {
            SPUser user = _users.Find(u => string.Equals(u.Email, emailAddress, StringComparison.OrdinalIgnoreCase));
            if (user == null)
            {
                throw new SPException("User cannot be found.");
            }
            return user;
        }

        public IEnumerator GetEnumerator() { return _users.GetEnumerator(); }
    }

    public sealed class SPGroupCollection : IEnumerable
    {
        private readonly SPWeb _rootWeb;
        private readonly List<SPGroup> _groups;

        internal SPGroupCollection(SPWeb rootWeb, List<SPGroup> groups)
        {
            _rootWeb = rootWeb;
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

        public SPGroup GetByID(int id)
        {
            SPGroup group = _groups.Find(g => g.ID == id);
            if (group == null)
            {
                throw new SPException("Group cannot be found.");
            }
            return group;
        }

        /// <summary>Creates a SharePoint group in the site collection.</summary>
        public void Add(string name, SPMember owner, SPUser defaultUser, string description)
        {
            if (_rootWeb._siteGroups.Exists(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new SPException("The specified name is already in use.");
            }
            SPGroup group = new SPGroup
            {
                ID = _rootWeb._nextPrincipalId++,
                Name = name,
                Description = description,
                Owner = owner as SPPrincipal,
                ParentWeb = _rootWeb
            };
            if (defaultUser != null)
            {
                group.AddUser(defaultUser);
            }
            _rootWeb._siteGroups.Add(group);
            _groups.Add(group);
            Administration.SPFarm.Local.Save();
        }

        public IEnumerator GetEnumerator() { return _groups.GetEnumerator(); }
    }
}
