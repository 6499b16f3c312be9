// Stand-in for System.DirectoryServices.AccountManagement's principals (Mono has no such
// assembly), on the directory stand-in: users and groups of the directory file found by identity
// (DOMAIN\account, account@dnsname, distinguished name, account or common name), a user's password
// and lockout state, a group's members (direct ones, or recursively the users under its nested
// groups). Unlocking and password changes are written to the directory file at once; a password
// must meet the domain's policy (minimum length, complexity when pwdProperties has bit 1, and for
// a user's own change the minimum age), else a PasswordException with AD's HRESULT is thrown.
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace System.DirectoryServices.AccountManagement
{
    public abstract class Principal : IDisposable
    {
        internal Principal(PrincipalContext context, DirectoryNode node)
        {
            Context = context;
            Node = node;
        }

        internal PrincipalContext Context { get; private set; }

        internal DirectoryNode Node { get; private set; }

        public string Name { get { return Node.Name; } }

        public string SamAccountName { get { return Node.SamAccountName; } }

        /// <summary>The principal's LDAP entry, bound with the context's credentials.</summary>
        public object GetUnderlyingObject()
        {
            return new DirectoryEntry("LDAP://" + Node.Store.DnsName + "/" + Node.DistinguishedName, Context.UserName, Context.Password);
        }

        internal static Principal Create(PrincipalContext context, DirectoryNode node)
        {
            return node.ObjectClass == "group" ? (Principal)new GroupPrincipal(context, node) : new UserPrincipal(context, node);
        }

        public void Dispose()
        {
        }
    }

    public class UserPrincipal : Principal
    {
        private const string PolicyError = "The password does not meet the password policy requirements. Check the minimum password length, password complexity and password history requirements. (Exception from HRESULT: 0x800708C5)";

        internal UserPrincipal(PrincipalContext context, DirectoryNode node) : base(context, node)
        {
        }

        public static UserPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            DirectoryNode node = context.Find(identityValue, "user");
            return node == null ? null : new UserPrincipal(context, node);
        }

        public string EmailAddress { get { return Node.Attribute("Email"); } }

        public bool PasswordNeverExpires
        {
            get { return (Node.UserAccountControl & DirectoryStore.DontExpirePassword) != 0; }
        }

        /// <summary>When the password was last set (UTC); null when it must be set at the next logon.</summary>
        public DateTime? LastPasswordSet { get { return Node.Time("PasswordLastSet"); } }

        public DateTime? LastBadPasswordAttempt { get { return Node.Time("LastBadPasswordAttempt"); } }

        public int BadLogonCount { get { return Node.BadLogonCount; } }

        public bool IsAccountLockedOut()
        {
            return Node.IsLockedOut;
        }

        public void UnlockAccount()
        {
            Node.Store.Update(Node, user =>
            {
                user.SetAttributeValue("LockoutTime", null);
                user.SetAttributeValue("BadLogonCount", null);
            });
        }

        /// <summary>Sets a new password (an administrator's reset).</summary>
        public void SetPassword(string newPassword)
        {
            CheckPolicy(newPassword);
            WritePassword(newPassword);
        }

        /// <summary>The user's own change: the old password must be right and the present one old enough.</summary>
        public void ChangePassword(string oldPassword, string newPassword)
        {
            if (!string.Equals(Node.Attribute("Password"), oldPassword, StringComparison.Ordinal))
            {
                throw new PasswordException("The specified network password is not correct. (Exception from HRESULT: 0x80070056)");
            }
            DateTime? set = LastPasswordSet;
            long minAge = Node.Store.Interval("MinPwdAge", 1, TimeSpan.TicksPerDay);
            if (set.HasValue && DateTime.UtcNow < set.Value + TimeSpan.FromTicks(-minAge))
            {
                throw new PasswordException(PolicyError);
            }
            CheckPolicy(newPassword);
            WritePassword(newPassword);
        }

        /// <summary>Commits changed properties; the stand-in's principals have none that can be set (passwords and unlocking are written at once).</summary>
        public void Save()
        {
            Context.Bind();
        }

        private void CheckPolicy(string password)
        {
            DirectoryNode domain = Node.Store.Root;
            password = password ?? string.Empty;
            int minLength = (int)DirectoryStore.Number(domain.Attribute("MinPwdLength"), 7);
            bool complex = ((int)DirectoryStore.Number(domain.Attribute("PwdProperties"), 1) & 1) != 0;
            int kinds = 0;
            foreach (Predicate<char> kind in new Predicate<char>[] { char.IsUpper, char.IsLower, char.IsDigit, c => !char.IsLetterOrDigit(c) })
            {
                kinds += Array.Exists(password.ToCharArray(), kind) ? 1 : 0;
            }
            bool containsAccount = SamAccountName.Length > 2 && password.IndexOf(SamAccountName, StringComparison.OrdinalIgnoreCase) >= 0;
            if (password.Length < minLength || (complex && (kinds < 3 || containsAccount)))
            {
                throw new PasswordException(PolicyError);
            }
        }

        private void WritePassword(string password)
        {
            Node.Store.Update(Node, user =>
            {
                user.SetAttributeValue("Password", password);
                user.SetAttributeValue("PasswordLastSet", XmlConvert.ToString(DateTime.UtcNow, XmlDateTimeSerializationMode.Utc));
            });
        }
    }

    public class GroupPrincipal : Principal
    {
        internal GroupPrincipal(PrincipalContext context, DirectoryNode node) : base(context, node)
        {
        }

        public static GroupPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            DirectoryNode node = context.Find(identityValue, "group");
            return node == null ? null : new GroupPrincipal(context, node);
        }

        /// <summary>The direct members (users and groups), or with recursive the users of this group and of every group nested in it.</summary>
        public PrincipalSearchResult<Principal> GetMembers(bool recursive)
        {
            DirectoryStore store = Context.Bind();
            List<Principal> members = new List<Principal>();
            List<string> seen = new List<string>();
            Collect(store, store.FindBySam(SamAccountName, "group"), recursive, members, seen);
            return new PrincipalSearchResult<Principal>(members);
        }

        private void Collect(DirectoryStore store, DirectoryNode group, bool recursive, List<Principal> members, List<string> seen)
        {
            foreach (DirectoryNode member in store.Members(group))
            {
                if (seen.Contains(member.DistinguishedName))
                {
                    continue;
                }
                seen.Add(member.DistinguishedName);
                if (recursive && member.ObjectClass == "group")
                {
                    Collect(store, member, true, members, seen);
                }
                else
                {
                    members.Add(Create(Context, member));
                }
            }
        }
    }

    public class PrincipalSearchResult<T> : IEnumerable<T>, IDisposable
    {
        private readonly List<T> _items;

        internal PrincipalSearchResult(List<T> items)
        {
            _items = items;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class PasswordException : Exception
    {
        public PasswordException(string message) : base(message)
        {
        }
    }
}
