// Stand-in for SharePoint's content types: a list's content types (Item, Document, Folder, Event)
// whose fields are the list's fields, linked by name.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public struct SPContentTypeId : IComparable
    {
        private readonly string _id;

        public SPContentTypeId(string id)
        {
            _id = (id ?? string.Empty).ToUpperInvariant();
        }

        public static readonly SPContentTypeId Empty = new SPContentTypeId(string.Empty);

        public SPContentTypeId Parent
        {
            get { return new SPContentTypeId(_id.Length > 2 ? _id.Substring(0, _id.Length - 2) : _id); }
        }

        public bool IsChildOf(SPContentTypeId id)
        {
            return (_id ?? string.Empty).StartsWith(id._id ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }

        public int CompareTo(object obj)
        {
            return string.CompareOrdinal(_id, ((SPContentTypeId)obj)._id);
        }

        public override bool Equals(object obj)
        {
            return obj is SPContentTypeId && string.Equals(_id, ((SPContentTypeId)obj)._id, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return (_id ?? string.Empty).GetHashCode();
        }

        public static bool operator ==(SPContentTypeId a, SPContentTypeId b) { return a.Equals(b); }

        public static bool operator !=(SPContentTypeId a, SPContentTypeId b) { return !a.Equals(b); }

        public override string ToString()
        {
            return _id ?? string.Empty;
        }
    }

    public class SPContentType
    {
        private readonly SPList _list;

        internal SPContentType(SPList list, SPContentTypeId id, string name)
        {
            _list = list;
            Id = id;
            Name = name;
            Group = "List Content Types";
        }

        public SPContentTypeId Id { get; private set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Group { get; set; }

        public bool Hidden { get; set; }

        public bool ReadOnly { get; set; }

        public bool Sealed { get; set; }

        public string DocumentTemplate { get; set; }

        public SPList ParentList { get { return _list; } }

        public string NewFormUrl { get; set; }

        public string EditFormUrl { get; set; }

        public string DisplayFormUrl { get; set; }

        /// <summary>The list's fields that items of this content type show (a folder shows its name only).</summary>
        public SPFieldCollection Fields
        {
            get
            {
                if (_list == null)
                {
                    return new SPFieldCollection(null, null);
                }
                SPFieldCollection fields = new SPFieldCollection(_list, _list.ParentWeb);
                foreach (SPField field in _list.Fields)
                {
                    if (FieldLinks.Contains(field))
                    {
                        fields.Attach(field.Schema);
                    }
                }
                return fields;
            }
        }

        public SPFieldLinkCollection FieldLinks { get { return new SPFieldLinkCollection(this); } }

        public void Update()
        {
            Administration.SPFarm.Local.Save();
        }

        /// <summary>
        /// The argument is ignored in this stub. In SharePoint, when it is true, the changes are
        /// also pushed down to the child content types.
        /// </summary>
        public void Update(bool updateChildren)
        {
            Update();
        }
    }

    public class SPFieldLink
    {
        public SPFieldLink(SPField field)
        {
            Id = field.Id;
            Name = field.InternalName;
            DisplayName = field.Title;
        }

        public Guid Id { get; private set; }

        public string Name { get; private set; }

        public string DisplayName { get; set; }

        public bool Hidden { get; set; }

        public bool Required { get; set; }
    }

    public class SPFieldLinkCollection : IEnumerable<SPFieldLink>, IEnumerable
    {
        private readonly SPContentType _contentType;

        internal SPFieldLinkCollection(SPContentType contentType)
        {
            _contentType = contentType;
        }

        internal bool Contains(SPField field)
        {
            if (_contentType.Id.IsChildOf(SPListContentTypeIds.Folder))
            {
                return field.InternalName == "Title" || field.InternalName == "ContentType";
            }
            return !field.Hidden || field.InternalName == "ContentType";
        }

        private List<SPFieldLink> Links
        {
            get
            {
                List<SPFieldLink> links = new List<SPFieldLink>();
                if (_contentType.ParentList == null)
                {
                    return links;
                }
                foreach (SPField field in _contentType.ParentList.Fields)
                {
                    if (Contains(field))
                    {
                        links.Add(new SPFieldLink(field));
                    }
                }
                return links;
            }
        }

        public int Count { get { return Links.Count; } }

        public SPFieldLink this[Guid id] { get { return Links.Find(l => l.Id == id); } }

        public SPFieldLink this[string name] { get { return Links.Find(l => l.Name == name); } }

        /// <summary>
        /// Does nothing in this stub, unlike SharePoint, where it adds the link to the content
        /// type. Here the links are always worked out from the list's fields, so an added link
        /// never shows up.
        /// </summary>
        public void Add(SPFieldLink fieldLink)
        {
        }

        /// <summary>
        /// Does nothing in this stub, unlike SharePoint, where it removes the link from the content
        /// type. Here the link stays as long as the field meets the rule in Contains.
        /// </summary>
        public void Delete(Guid id)
        {
        }

        public IEnumerator<SPFieldLink> GetEnumerator() { return Links.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPContentTypeCollection : IEnumerable<SPContentType>, IEnumerable
    {
        private readonly SPList _list;
        private readonly List<SPContentType> _types = new List<SPContentType>();

        internal SPContentTypeCollection(SPList list)
        {
            _list = list;
        }

        /// <summary>A web's content types: the standard ones.</summary>
        internal SPContentTypeCollection(SPWeb web)
        {
            Add(SPListContentTypeIds.Item, "Item");
            Add(SPListContentTypeIds.Document, "Document");
            Add(SPListContentTypeIds.Event, "Event");
            Add(SPListContentTypeIds.Folder, "Folder");
        }

        public int Count { get { return _types.Count; } }

        public SPContentType this[int index] { get { return _types[index]; } }

        public SPContentType this[string name] { get { return _types.Find(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)); } }

        public SPContentType this[SPContentTypeId id] { get { return _types.Find(t => t.Id == id) ?? _types.Find(t => id.IsChildOf(t.Id)); } }

        internal SPContentType Default { get { return _types.Find(t => !t.Id.IsChildOf(SPListContentTypeIds.Folder)); } }

        internal SPContentType FolderContentType { get { return _types.Find(t => t.Id.IsChildOf(SPListContentTypeIds.Folder)); } }

        internal SPContentType Add(SPContentTypeId id, string name)
        {
            SPContentType contentType = new SPContentType(_list, id, name);
            _types.Add(contentType);
            return contentType;
        }

        public SPContentTypeId BestMatch(SPContentTypeId id)
        {
            SPContentType match = this[id];
            return match == null ? SPContentTypeId.Empty : match.Id;
        }

        public IEnumerator<SPContentType> GetEnumerator() { return _types.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>Stand-in only: the ids of the content types lists are created with.</summary>
    internal static class SPListContentTypeIds
    {
        internal static readonly SPContentTypeId Item = new SPContentTypeId("0x01");
        internal static readonly SPContentTypeId Document = new SPContentTypeId("0x0101");
        internal static readonly SPContentTypeId Event = new SPContentTypeId("0x0102");
        internal static readonly SPContentTypeId Folder = new SPContentTypeId("0x0120");
    }
}
