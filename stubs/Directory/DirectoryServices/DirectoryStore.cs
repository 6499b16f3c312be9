// Stand-in for Active Directory itself (the domain controller the client types talk to): the
// directory file, whose path comes from the appSetting or environment variable DirectoryFile (the
// file the host's sign-in page and SharePoint's stand-in read too; its format is in the README and
// in stubs/Directory/directory.xml). A bind names a domain (NetBIOS or DNS name) and an account;
// the account's password is checked against the file, and a disabled or locked-out account, or
// one whose password has expired, is refused. A bind without an account is the process's own,
// taken as the machine's account in the domain. The objects form AD's tree: the domain root
// (DC=...), its Users container, and in it the users and groups, with the attributes AD gives
// them (intervals and times in AD's 100-nanosecond units).
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Linq;

namespace System.DirectoryServices
{
    internal sealed class DirectoryStore
    {
        internal const int LogonFailure = unchecked((int)0x8007052E);
        internal const int ServerNotOperational = unchecked((int)0x8007203A);
        internal const int NoSuchObject = unchecked((int)0x80072030);
        internal const int InvalidDnSyntax = unchecked((int)0x80072032);
        internal const int BadPathname = unchecked((int)0x80005000);
        internal const int UnknownName = unchecked((int)0x80020006);

        internal const int AccountDisable = 0x0002;
        internal const int Lockout = 0x0010;
        internal const int NormalAccount = 0x0200;
        internal const int DontExpirePassword = 0x10000;
        internal const int PasswordExpired = 0x800000;

        private static readonly object s_lock = new object();

        private readonly string _file;
        private readonly XDocument _document;
        private readonly List<DirectoryNode> _nodes = new List<DirectoryNode>();

        private DirectoryStore(string file)
        {
            _file = file;
            _document = XDocument.Load(file);
            XElement root = _document.Root;
            NetBiosName = (string)root.Attribute("Domain");
            DnsName = (string)root.Attribute("DnsName") ?? NetBiosName;
            string label = DnsName.Split('.')[0];
            Root = new DirectoryNode(this, "domainDNS", root, label, label, "DC=" + DnsName.Replace(".", ",DC="));
            UsersContainer = new DirectoryNode(this, "container", null, "Users", "Users", "CN=Users," + Root.DistinguishedName);
            _nodes.Add(Root);
            _nodes.Add(UsersContainer);
            foreach (XElement user in root.Elements("User"))
            {
                string account = (string)user.Attribute("Account") ?? string.Empty;
                AddAccount("user", user, account.Substring(account.IndexOf('\\') + 1), (string)user.Attribute("DisplayName"));
            }
            foreach (XElement group in root.Elements("Group"))
            {
                AddAccount("group", group, (string)group.Attribute("Name"), (string)group.Attribute("DisplayName"));
            }
            // A group a member names but the file does not declare is a plain security group.
            foreach (DirectoryNode node in _nodes.ToArray())
            {
                foreach (string name in node.MemberOf)
                {
                    if (FindBySam(name, "group") == null)
                    {
                        AddAccount("group", null, name, null);
                    }
                }
            }
        }

        /// <summary>A user or group, in the Users container, named by its display name (else its account name).</summary>
        private void AddAccount(string objectClass, XElement element, string samAccountName, string displayName)
        {
            string cn = string.IsNullOrEmpty(displayName) ? samAccountName : displayName;
            _nodes.Add(new DirectoryNode(this, objectClass, element, samAccountName, cn, "CN=" + cn.Replace(",", "\\,") + "," + UsersContainer.DistinguishedName));
        }

        internal string NetBiosName { get; private set; }

        internal string DnsName { get; private set; }

        /// <summary>The domain root (objectClass domainDNS), whose attributes hold the password and lockout policy.</summary>
        internal DirectoryNode Root { get; private set; }

        internal DirectoryNode UsersContainer { get; private set; }

        internal static string FilePath
        {
            get
            {
                string file = ConfigurationManager.AppSettings["DirectoryFile"];
                return string.IsNullOrEmpty(file) ? Environment.GetEnvironmentVariable("DirectoryFile") : file;
            }
        }

        /// <summary>
        /// Binds to the domain named (a NetBIOS or DNS name, or a host under the DNS name; null: the
        /// account's domain, else the machine's) as the account given (null: the process's own).
        /// </summary>
        internal static DirectoryStore Bind(string domain, string userName, string password)
        {
            string file = FilePath;
            DirectoryStore store = string.IsNullOrEmpty(file) || !File.Exists(file) ? null : new DirectoryStore(file);
            if (store == null || (domain != null && !store.IsDomain(domain)))
            {
                throw Error(ServerNotOperational, "The server is not operational.");
            }
            if (userName != null)
            {
                DirectoryNode user = store.FindAccount(userName, "user");
                if (user == null || !string.Equals(user.Attribute("Password"), password, StringComparison.Ordinal)
                    || (user.UserAccountControl & AccountDisable) != 0 || user.IsLockedOut || user.IsPasswordExpired)
                {
                    throw Error(LogonFailure, "The user name or password is incorrect.");
                }
            }
            return store;
        }

        internal static COMException Error(int hresult, string message)
        {
            return new COMException(message + " (Exception from HRESULT: 0x" + hresult.ToString("X8") + ")", hresult);
        }

        internal bool IsDomain(string name)
        {
            return string.Equals(name, NetBiosName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, DnsName, StringComparison.OrdinalIgnoreCase)
                || name.EndsWith("." + DnsName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The user or group (objectClass; null: either) an identity names: "DOMAIN\account",
        /// a user principal name "account@dnsname", a distinguished name, an account name or a
        /// common name; null if none.
        /// </summary>
        internal DirectoryNode FindAccount(string identity, string objectClass)
        {
            if (string.IsNullOrEmpty(identity))
            {
                return null;
            }
            int slash = identity.IndexOf('\\');
            int at = identity.LastIndexOf('@');
            if (slash >= 0)
            {
                return IsDomain(identity.Substring(0, slash)) ? FindBySam(identity.Substring(slash + 1), objectClass) : null;
            }
            if (at >= 0)
            {
                return IsDomain(identity.Substring(at + 1)) ? FindBySam(identity.Substring(0, at), "user") : null;
            }
            if (identity.IndexOf('=') >= 0)
            {
                DirectoryNode node = FindByDN(identity);
                return node != null && (objectClass == null || node.ObjectClass == objectClass) ? node : null;
            }
            return FindBySam(identity, objectClass)
                ?? _nodes.Find(n => n.IsAccount && (objectClass == null || n.ObjectClass == objectClass) && string.Equals(n.Name, identity, StringComparison.OrdinalIgnoreCase));
        }

        internal DirectoryNode FindBySam(string name, string objectClass)
        {
            return _nodes.Find(n => n.IsAccount && (objectClass == null || n.ObjectClass == objectClass)
                && string.Equals(n.SamAccountName, name, StringComparison.OrdinalIgnoreCase));
        }

        internal DirectoryNode FindByDN(string dn)
        {
            string wanted = dn.Replace(", ", ",");
            return _nodes.Find(n => string.Equals(n.DistinguishedName, wanted, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The objects directly under this one in the tree.</summary>
        internal List<DirectoryNode> Children(DirectoryNode node)
        {
            if (node == Root)
            {
                return new List<DirectoryNode> { UsersContainer };
            }
            return node == UsersContainer ? _nodes.FindAll(n => n.IsAccount) : new List<DirectoryNode>();
        }

        /// <summary>The users and groups that name this group among their groups.</summary>
        internal List<DirectoryNode> Members(DirectoryNode group)
        {
            return _nodes.FindAll(n => n.IsAccount && n.MemberOf.Exists(g => string.Equals(g, group.SamAccountName, StringComparison.OrdinalIgnoreCase)));
        }

        internal List<DirectoryNode> Groups(DirectoryNode member)
        {
            List<DirectoryNode> groups = new List<DirectoryNode>();
            foreach (string name in member.MemberOf)
            {
                groups.Add(FindBySam(name, "group"));
            }
            return groups;
        }

        /// <summary>
        /// A policy interval of the domain (days or minutes in the file) in AD's form: a negative
        /// count of 100-ns intervals. A maximum password age or lockout duration of 0 is AD's
        /// "never" (long.MinValue): passwords do not expire, a lockout lasts until unlocked.
        /// </summary>
        internal long Interval(string attribute, double fallback, long unit)
        {
            double value = Number(Root.Attribute(attribute), fallback);
            bool never = value == 0 && (attribute == "MaxPwdAge" || attribute == "LockoutDuration");
            return never ? long.MinValue : -(long)(value * unit);
        }

        internal static double Number(string text, double fallback)
        {
            if (string.IsNullOrEmpty(text))
            {
                return fallback;
            }
            return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? long.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                : double.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>Changes a user's entry and writes the file.</summary>
        internal void Update(DirectoryNode node, Action<XElement> change)
        {
            lock (s_lock)
            {
                change(node.Element);
                _document.Save(_file);
            }
        }
    }

    /// <summary>An object of the directory: the domain root, the Users container, a user or a group.</summary>
    internal sealed class DirectoryNode
    {
        private readonly DirectoryStore _store;

        internal DirectoryNode(DirectoryStore store, string objectClass, XElement element, string samAccountName, string name, string distinguishedName)
        {
            _store = store;
            ObjectClass = objectClass;
            Element = element;
            SamAccountName = samAccountName;
            Name = name;
            DistinguishedName = distinguishedName;
            MemberOf = new List<string>();
            if (element != null && IsAccount)
            {
                foreach (XElement group in element.Elements("Group"))
                {
                    MemberOf.Add(group.Value.Substring(group.Value.IndexOf('\\') + 1));
                }
            }
        }

        internal string ObjectClass { get; private set; }

        /// <summary>The file's element (null for the Users container and for a group no element declares).</summary>
        internal XElement Element { get; private set; }

        internal DirectoryStore Store { get { return _store; } }

        internal string SamAccountName { get; private set; }

        /// <summary>The common name (cn): a user's display name, a group's name.</summary>
        internal string Name { get; private set; }

        internal string DistinguishedName { get; private set; }

        internal List<string> MemberOf { get; private set; }

        internal bool IsAccount { get { return ObjectClass == "user" || ObjectClass == "group"; } }

        internal string Attribute(string name)
        {
            return Element == null ? null : (string)Element.Attribute(name);
        }

        internal DateTime? Time(string name)
        {
            string value = Attribute(name);
            return string.IsNullOrEmpty(value) ? (DateTime?)null : XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.Utc);
        }

        internal int UserAccountControl
        {
            get { return (int)DirectoryStore.Number(Attribute("UserAccountControl"), DirectoryStore.NormalAccount); }
        }

        internal int BadLogonCount
        {
            get { return (int)DirectoryStore.Number(Attribute("BadLogonCount"), 0); }
        }

        /// <summary>Locked out since LockoutTime, for the domain's lockout duration (0: until unlocked).</summary>
        internal bool IsLockedOut
        {
            get
            {
                DateTime? since = Time("LockoutTime");
                long duration = _store.Interval("LockoutDuration", 30, TimeSpan.TicksPerMinute);
                return since.HasValue && (duration == long.MinValue || DateTime.UtcNow < since.Value + TimeSpan.FromTicks(-duration));
            }
        }

        /// <summary>Expired after the domain's maximum password age; a password never set must be changed at the next logon.</summary>
        internal bool IsPasswordExpired
        {
            get
            {
                if ((UserAccountControl & DirectoryStore.DontExpirePassword) != 0)
                {
                    return false;
                }
                DateTime? set = Time("PasswordLastSet");
                long maxAge = _store.Interval("MaxPwdAge", 42, TimeSpan.TicksPerDay);
                return !set.HasValue || (maxAge != long.MinValue && set.Value + TimeSpan.FromTicks(-maxAge) <= DateTime.UtcNow);
            }
        }

        /// <summary>The attributes AD gives this object over LDAP (computed ones only when named).</summary>
        internal Dictionary<string, List<object>> LdapProperties(params string[] computed)
        {
            Dictionary<string, List<object>> properties = new Dictionary<string, List<object>>(StringComparer.OrdinalIgnoreCase);
            Add(properties, "distinguishedName", DistinguishedName);
            Add(properties, "name", Name);
            switch (ObjectClass)
            {
                case "domainDNS":
                    Add(properties, "objectClass", "top", "domain", "domainDNS");
                    Add(properties, "dc", Name);
                    Add(properties, "maxPwdAge", _store.Interval("MaxPwdAge", 42, TimeSpan.TicksPerDay));
                    Add(properties, "minPwdAge", _store.Interval("MinPwdAge", 1, TimeSpan.TicksPerDay));
                    Add(properties, "minPwdLength", (int)DirectoryStore.Number(Attribute("MinPwdLength"), 7));
                    Add(properties, "pwdHistoryLength", (int)DirectoryStore.Number(Attribute("PwdHistoryLength"), 24));
                    Add(properties, "pwdProperties", (int)DirectoryStore.Number(Attribute("PwdProperties"), 1));
                    Add(properties, "lockoutThreshold", (int)DirectoryStore.Number(Attribute("LockoutThreshold"), 0));
                    Add(properties, "lockoutDuration", _store.Interval("LockoutDuration", 30, TimeSpan.TicksPerMinute));
                    Add(properties, "lockOutObservationWindow", _store.Interval("LockOutObservationWindow", 30, TimeSpan.TicksPerMinute));
                    break;
                case "container":
                    Add(properties, "objectClass", "top", "container");
                    Add(properties, "cn", Name);
                    break;
                default:
                    Add(properties, "objectClass", ObjectClass == "user" ? new object[] { "top", "person", "organizationalPerson", "user" } : new object[] { "top", "group" });
                    Add(properties, "cn", Name);
                    Add(properties, "sAMAccountName", SamAccountName);
                    Add(properties, "displayName", Attribute("DisplayName"));
                    Add(properties, "mail", Attribute("Email"));
                    List<object> groups = _store.Groups(this).ConvertAll(g => (object)g.DistinguishedName);
                    Add(properties, "memberOf", groups.ToArray());
                    break;
            }
            if (ObjectClass == "user")
            {
                Add(properties, "userPrincipalName", SamAccountName + "@" + _store.DnsName);
                List<object> proxies = new List<object>();
                foreach (XElement proxy in Element.Elements("ProxyAddress"))
                {
                    proxies.Add(proxy.Value);
                }
                Add(properties, "proxyAddresses", proxies.ToArray());
                Add(properties, "userAccountControl", UserAccountControl);
                Add(properties, "pwdLastSet", FileTime(Time("PasswordLastSet")));
                Add(properties, "badPwdCount", BadLogonCount);
                Add(properties, "badPasswordTime", FileTime(Time("LastBadPasswordAttempt")));
                Add(properties, "lockoutTime", FileTime(Time("LockoutTime")));
                if (Array.Exists(computed, c => string.Equals(c, "msDS-User-Account-Control-Computed", StringComparison.OrdinalIgnoreCase)))
                {
                    Add(properties, "msDS-User-Account-Control-Computed", (IsLockedOut ? DirectoryStore.Lockout : 0) | (IsPasswordExpired ? DirectoryStore.PasswordExpired : 0));
                }
            }
            else if (ObjectClass == "group")
            {
                // groupType: a global group, with the security bit unless the file says Distribution.
                bool distribution = string.Equals(Attribute("Type"), "Distribution", StringComparison.OrdinalIgnoreCase);
                Add(properties, "groupType", distribution ? 2 : unchecked((int)0x80000002));
                Add(properties, "member", _store.Members(this).ConvertAll(m => (object)m.DistinguishedName).ToArray());
            }
            return properties;
        }

        /// <summary>The properties the WinNT provider gives this object.</summary>
        internal Dictionary<string, List<object>> WinNTProperties()
        {
            Dictionary<string, List<object>> properties = new Dictionary<string, List<object>>(StringComparer.OrdinalIgnoreCase);
            Add(properties, "Name", ObjectClass == "domainDNS" ? _store.NetBiosName : SamAccountName);
            if (ObjectClass == "user")
            {
                Add(properties, "FullName", Attribute("DisplayName"));
                Add(properties, "UserFlags", UserAccountControl);
                Add(properties, "BadPasswordAttempts", BadLogonCount);
                Add(properties, "IsAccountLocked", IsLockedOut);
            }
            return properties;
        }

        private static long FileTime(DateTime? time)
        {
            return time.HasValue ? time.Value.ToFileTimeUtc() : 0;
        }

        private static void Add(Dictionary<string, List<object>> properties, string name, params object[] values)
        {
            List<object> list = new List<object>();
            foreach (object value in values)
            {
                if (value != null)
                {
                    list.Add(value);
                }
            }
            if (list.Count > 0)
            {
                properties[name] = list;
            }
        }
    }
}
