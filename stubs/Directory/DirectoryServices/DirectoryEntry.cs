// Stand-in for System.DirectoryServices' DirectoryEntry (ADSI) over the WinNT and LDAP providers,
// on the directory file (DirectoryStore.cs). Paths:
//   WinNT://DOMAIN[/account][,class]      the domain, a user or a group by account name
//   LDAP://[server/][distinguished name]  an object by DN; a server (the domain's NetBIOS or DNS
//                                         name) alone is the domain root
// An entry binds when first used, with its credentials (none: the process's own account), and
// keeps its property cache until RefreshCache. Children.Find takes an account name under WinNT and
// a relative distinguished name ("CN=...") under LDAP, as ADSI does. Invoke runs IADsGroup's
// IsMember (a direct member, given by its ADsPath).
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace System.DirectoryServices
{
    public class DirectoryEntry : Component
    {
        private readonly string _username;
        private readonly string _password;
        private DirectoryNode _node;
        private PropertyCollection _properties;

        public DirectoryEntry(string path) : this(path, null, null)
        {
        }

        /// <summary>
        /// This constructor is internal in this stub, while the public DirectoryEntry class exposes
        /// its path, username and password constructor publicly.
        /// </summary>
        internal DirectoryEntry(string path, string username, string password)
        {
            Path = path;
            _username = username;
            _password = password;
        }

        public string Path { get; private set; }

        public DirectoryEntries Children { get { return new DirectoryEntries(this); } }

        public PropertyCollection Properties
        {
            get
            {
                if (_properties == null)
                {
                    DirectoryNode node = Bind();
                    _properties = new PropertyCollection(IsWinNT ? node.WinNTProperties() : node.LdapProperties());
                }
                return _properties;
            }
        }

        private bool IsWinNT { get { return Path.StartsWith("WinNT://", StringComparison.OrdinalIgnoreCase); } }

        /// <summary>An LDAP path's server ("LDAP://server/dn" or "LDAP://server"; null if none) and distinguished name.</summary>
        internal static string LdapServer(string path, out string dn)
        {
            string rest = path.Substring("LDAP://".Length);
            int slash = rest.IndexOf('/');
            string server = slash >= 0 ? rest.Substring(0, slash) : (rest.IndexOf('=') >= 0 ? null : rest);
            dn = slash >= 0 ? rest.Substring(slash + 1) : (server == null ? rest : string.Empty);
            return server;
        }

        /// <summary>The object the path names, bound with the entry's credentials.</summary>
        internal DirectoryNode Bind()
        {
            if (_node == null)
            {
                _node = Resolve(Path);
            }
            return _node;
        }

        private DirectoryNode Resolve(string path)
        {
            if (path.StartsWith("WinNT://", StringComparison.OrdinalIgnoreCase))
            {
                string rest = path.Substring("WinNT://".Length);
                int comma = rest.IndexOf(',');
                string schemaClass = comma >= 0 ? rest.Substring(comma + 1) : null;
                string[] parts = (comma >= 0 ? rest.Substring(0, comma) : rest).Split('/');
                DirectoryStore store = DirectoryStore.Bind(parts[0], _username, _password);
                DirectoryNode node = parts.Length == 1 ? store.Root : parts.Length == 2 ? store.FindBySam(parts[1], schemaClass) : null;
                if (node == null)
                {
                    throw DirectoryStore.Error(DirectoryStore.NoSuchObject, "There is no such object on the server.");
                }
                return node;
            }
            if (path.StartsWith("LDAP://", StringComparison.OrdinalIgnoreCase))
            {
                string dn;
                string server = LdapServer(path, out dn);
                DirectoryStore store = DirectoryStore.Bind(server, _username, _password);
                DirectoryNode node = dn.Length == 0 ? store.Root : store.FindByDN(dn);
                if (node == null)
                {
                    throw DirectoryStore.Error(DirectoryStore.NoSuchObject, "There is no such object on the server.");
                }
                return node;
            }
            throw DirectoryStore.Error(DirectoryStore.BadPathname, "Unknown error.");
        }

        /// <summary>The child entry of this object with this name (WinNT: an account name; LDAP: "CN=...") and schema class (null: any).</summary>
        internal DirectoryEntry FindChild(string name, string schemaClassName)
        {
            DirectoryNode parent = Bind();
            DirectoryNode child;
            string path;
            if (IsWinNT)
            {
                child = parent == parent.Store.Root ? parent.Store.FindBySam(name, schemaClassName) : null;
                path = Path.TrimEnd('/') + "/" + name;
            }
            else
            {
                if (name.IndexOf('=') < 0)
                {
                    throw DirectoryStore.Error(DirectoryStore.InvalidDnSyntax, "An invalid dn syntax has been specified.");
                }
                string dn = name + "," + parent.DistinguishedName;
                child = parent.Store.Children(parent).Find(n => string.Equals(n.DistinguishedName, dn, StringComparison.OrdinalIgnoreCase)
                    && (schemaClassName == null || string.Equals(n.ObjectClass, schemaClassName, StringComparison.OrdinalIgnoreCase)));
                string parentDn;
                string server = LdapServer(Path, out parentDn);
                path = "LDAP://" + (server == null ? string.Empty : server + "/") + dn;
            }
            if (child == null)
            {
                throw DirectoryStore.Error(DirectoryStore.NoSuchObject, "There is no such object on the server.");
            }
            return new DirectoryEntry(path, _username, _password) { _node = child };
        }

        /// <summary>
        /// Only IsMember on a group with one argument is handled, and any other method name or
        /// argument count throws; the real Invoke passes the named method and its arguments on to
        /// the underlying ADSI object.
        /// </summary>
        public object Invoke(string methodName, params object[] args)
        {
            DirectoryNode node = Bind();
            if (node.ObjectClass == "group" && string.Equals(methodName, "IsMember", StringComparison.OrdinalIgnoreCase) && args != null && args.Length == 1)
            {
                DirectoryNode member = Resolve(Convert.ToString(args[0]));
                return node.Store.Members(node).Exists(m => m.DistinguishedName == member.DistinguishedName);
            }
            throw DirectoryStore.Error(DirectoryStore.UnknownName, "Unknown name.");
        }

        /// <summary>Reads these properties again from the directory, computed ones included.</summary>
        public void RefreshCache(string[] propertyNames)
        {
            _node = null;
            DirectoryNode node = Bind();
            Dictionary<string, List<object>> fresh = IsWinNT ? node.WinNTProperties() : node.LdapProperties(propertyNames);
            PropertyCollection properties = Properties;
            foreach (string name in propertyNames)
            {
                List<object> values;
                properties.Set(name, fresh.TryGetValue(name, out values) ? values : new List<object>());
            }
        }
    }

    public class DirectoryEntries
    {
        private readonly DirectoryEntry _parent;

        internal DirectoryEntries(DirectoryEntry parent)
        {
            _parent = parent;
        }

        public DirectoryEntry Find(string name, string schemaClassName)
        {
            return _parent.FindChild(name, schemaClassName);
        }
    }

    public class PropertyCollection
    {
        private readonly Dictionary<string, List<object>> _values;

        internal PropertyCollection(Dictionary<string, List<object>> values)
        {
            _values = values;
        }

        public PropertyValueCollection this[string propertyName]
        {
            get
            {
                List<object> values;
                return new PropertyValueCollection(_values.TryGetValue(propertyName, out values) ? values : new List<object>());
            }
        }

        public bool Contains(string propertyName)
        {
            return _values.ContainsKey(propertyName);
        }

        internal void Set(string propertyName, List<object> values)
        {
            if (values.Count == 0)
            {
                _values.Remove(propertyName);
            }
            else
            {
                _values[propertyName] = values;
            }
        }
    }

    public class PropertyValueCollection : IEnumerable
    {
        private readonly List<object> _values;

        internal PropertyValueCollection(List<object> values)
        {
            _values = values;
        }

        public int Count { get { return _values.Count; } }

        /// <summary>Null without values, the value itself with one, an array of them with more.</summary>
        public object Value
        {
            get { return _values.Count == 0 ? null : _values.Count == 1 ? _values[0] : _values.ToArray(); }
        }

        public IEnumerator GetEnumerator()
        {
            return _values.GetEnumerator();
        }
    }
}
