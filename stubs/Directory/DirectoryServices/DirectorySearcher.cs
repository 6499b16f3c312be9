// Stand-in for System.DirectoryServices' DirectorySearcher over LDAP, on the directory file
// (DirectoryStore.cs): the objects of the scope under the search root (Base: the root itself;
// OneLevel: its children; Subtree: it and everything under it) that match an LDAP filter, with
// the properties asked for (all when none is named) and "adspath". Filters: (&...), (|...),
// (!...), (attribute=value), presence (attribute=*) and substrings (attribute=a*b), compared
// without regard to case as AD compares strings.
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace System.DirectoryServices
{
    public enum SearchScope
    {
        Base = 0,
        OneLevel = 1,
        Subtree = 2
    }

    public class DirectorySearcher : Component
    {
        private readonly DirectoryEntry _searchRoot;
        private readonly string _filter;
        private readonly string[] _propertiesToLoad;
        private readonly SearchScope _scope;

        public DirectorySearcher(DirectoryEntry searchRoot, string filter, string[] propertiesToLoad, SearchScope scope)
        {
            _searchRoot = searchRoot;
            _filter = filter;
            _propertiesToLoad = propertiesToLoad ?? new string[0];
            _scope = scope;
        }

        /// <summary>The first object of the scope that matches the filter; null if none.</summary>
        public SearchResult FindOne()
        {
            if (!_searchRoot.Path.StartsWith("LDAP://", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("The " + _searchRoot.Path.Split(':')[0] + " provider does not support searching.");
            }
            DirectoryNode root = _searchRoot.Bind();
            List<DirectoryNode> scope = new List<DirectoryNode>();
            if (_scope != SearchScope.OneLevel)
            {
                scope.Add(root);
            }
            if (_scope != SearchScope.Base)
            {
                AddChildren(root, scope, _scope == SearchScope.Subtree);
            }
            foreach (DirectoryNode node in scope)
            {
                Dictionary<string, List<object>> properties = node.LdapProperties(_propertiesToLoad);
                int position = 0;
                if (Matches(_filter, ref position, properties))
                {
                    Dictionary<string, List<object>> loaded = new Dictionary<string, List<object>>(StringComparer.OrdinalIgnoreCase);
                    foreach (KeyValuePair<string, List<object>> property in properties)
                    {
                        if (_propertiesToLoad.Length == 0 || Array.Exists(_propertiesToLoad, p => string.Equals(p, property.Key, StringComparison.OrdinalIgnoreCase)))
                        {
                            loaded[property.Key] = property.Value;
                        }
                    }
                    string rootDn;
                    string server = DirectoryEntry.LdapServer(_searchRoot.Path, out rootDn);
                    loaded["adspath"] = new List<object> { "LDAP://" + (server == null ? string.Empty : server + "/") + node.DistinguishedName };
                    return new SearchResult(new ResultPropertyCollection(loaded));
                }
            }
            return null;
        }

        private static void AddChildren(DirectoryNode node, List<DirectoryNode> scope, bool deep)
        {
            foreach (DirectoryNode child in node.Store.Children(node))
            {
                scope.Add(child);
                if (deep)
                {
                    AddChildren(child, scope, true);
                }
            }
        }

        /// <summary>Evaluates the filter item starting at position (its opening parenthesis) and moves past it.</summary>
        private static bool Matches(string filter, ref int position, Dictionary<string, List<object>> properties)
        {
            if (position >= filter.Length || filter[position] != '(')
            {
                throw new ArgumentException("The (" + filter + ") search filter is invalid.");
            }
            position++;
            char kind = filter[position];
            bool result;
            if (kind == '&' || kind == '|' || kind == '!')
            {
                position++;
                List<bool> items = new List<bool>();
                while (position < filter.Length && filter[position] == '(')
                {
                    items.Add(Matches(filter, ref position, properties));
                }
                if (items.Count == 0 || (kind == '!' && items.Count != 1))
                {
                    throw new ArgumentException("The (" + filter + ") search filter is invalid.");
                }
                result = kind == '&' ? items.TrueForAll(i => i) : kind == '|' ? items.Exists(i => i) : !items[0];
            }
            else
            {
                int end = filter.IndexOf(')', position);
                int equals = filter.IndexOf('=', position);
                if (end < 0 || equals <= position || equals > end)
                {
                    throw new ArgumentException("The (" + filter + ") search filter is invalid.");
                }
                if ("<>~".IndexOf(filter[equals - 1]) >= 0)
                {
                    // Ranged (>=, <=) and approximate (~=) comparisons throw NotSupportedException
                    // in this stub, while LDAP filters allow them and a real DirectorySearcher
                    // hands them to the directory.
                    throw new NotSupportedException("The stand-in's filters compare by equality, presence and substrings: " + filter);
                }
                string attribute = filter.Substring(position, equals - position).Trim();
                string value = filter.Substring(equals + 1, end - equals - 1);
                List<object> values;
                properties.TryGetValue(attribute, out values);
                // The value enters the pattern as written, so the backslash escapes that LDAP
                // filters use in a value are not decoded here. Such escapes stand for parentheses,
                // asterisks and backslashes. A real LDAP search decodes them before comparing.
                Regex pattern = new Regex("^" + string.Join(".*", Array.ConvertAll(value.Split('*'), Regex.Escape)) + "$", RegexOptions.IgnoreCase);
                result = values != null && values.Exists(v => pattern.IsMatch(Convert.ToString(v)));
                position = end;
            }
            if (position >= filter.Length || filter[position] != ')')
            {
                throw new ArgumentException("The (" + filter + ") search filter is invalid.");
            }
            position++;
            return result;
        }
    }

    public class SearchResult
    {
        internal SearchResult(ResultPropertyCollection properties)
        {
            Properties = properties;
        }

        public ResultPropertyCollection Properties { get; private set; }
    }

    public class ResultPropertyCollection
    {
        private readonly Dictionary<string, List<object>> _values;

        internal ResultPropertyCollection(Dictionary<string, List<object>> values)
        {
            _values = values;
        }

        public ResultPropertyValueCollection this[string name]
        {
            get
            {
                List<object> values;
                return new ResultPropertyValueCollection(_values.TryGetValue(name, out values) ? values : new List<object>());
            }
        }

        public bool Contains(string propertyName)
        {
            return _values.ContainsKey(propertyName);
        }
    }

    public class ResultPropertyValueCollection
    {
        private readonly List<object> _values;

        internal ResultPropertyValueCollection(List<object> values)
        {
            _values = values;
        }

        public object this[int index] { get { return _values[index]; } }
    }
}
