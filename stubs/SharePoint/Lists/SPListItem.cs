// Stand-in for SharePoint's list item: a copy of the item's stored values; Update writes them back
// to the list, stamps the system columns and fires the list's event receivers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.SharePoint
{
    public partial class SPListItem
    {
        private readonly SPList _list;
        private SPItemData _data;
        private readonly Dictionary<string, string> _values;
        private readonly Hashtable _properties;
        private readonly string _folderUrl;
        private readonly SPFileSystemObjectType _type;
        private string _leafName;
        private SPAttachmentCollection _attachments;
        private readonly HashSet<string> _assigned = new HashSet<string>();

        internal SPListItem(SPList list, SPItemData data)
        {
            _list = list;
            _data = data;
            _values = new Dictionary<string, string>(data.Values);
            _properties = (Hashtable)data.Properties.Clone();
            _folderUrl = data.FolderUrl;
            _type = data.IsFolder ? SPFileSystemObjectType.Folder : SPFileSystemObjectType.File;
            _leafName = data.LeafName;
        }

        internal SPListItem(SPList list, string folderUrl, SPFileSystemObjectType type, string leafName)
        {
            _list = list;
            _values = new Dictionary<string, string>();
            _properties = new Hashtable();
            _folderUrl = list.ParentWeb.ToServerRelative(folderUrl);
            _type = type;
            _leafName = leafName;
            SPContentType contentType = type == SPFileSystemObjectType.Folder ? list.ContentTypes.FolderContentType : list.ContentTypes.Default;
            if (contentType != null)
            {
                _values["ContentTypeId"] = contentType.Id.ToString();
            }
            foreach (SPField field in list.Fields)
            {
                if (!string.IsNullOrEmpty(field.DefaultValue) && field.Type != SPFieldType.Calculated)
                {
                    _values[field.InternalName] = field.DefaultValue;
                }
            }
            if (type == SPFileSystemObjectType.Folder && leafName != null)
            {
                _values["Title"] = leafName;
            }
        }

        internal SPItemData Data { get { return _data; } }

        /// <summary>The file content a new library item is created with.</summary>
        internal byte[] PendingContent;

        public SPList ParentList { get { return _list; } }

        public SPWeb Web { get { return _list.ParentWeb; } }

        public SPFieldCollection Fields { get { return _list.Fields; } }

        public int ID { get { return _data == null ? 0 : _data.Id; } }

        public Guid UniqueId { get { return _data == null ? Guid.Empty : _data.UniqueId; } }

        public SPFileSystemObjectType FileSystemObjectType { get { return _type; } }

        public string Title
        {
            get { return this["Title"] as string; }
        }

        public string Name
        {
            get { return _leafName ?? (ID.ToString(CultureInfo.InvariantCulture) + "_.000"); }
        }

        public string DisplayName
        {
            get
            {
                string title = Title;
                if (!string.IsNullOrEmpty(title))
                {
                    return title;
                }
                string name = Name;
                int dot = name.LastIndexOf('.');
                return _leafName != null && dot > 0 && _type == SPFileSystemObjectType.File ? name.Substring(0, dot) : name;
            }
        }

        /// <summary>Server-relative URL of the item's file, folder or entry.</summary>
        internal string ServerRelativeUrl { get { return _folderUrl.TrimEnd('/') + "/" + Name; } }

        /// <summary>Web-relative URL, as SharePoint gives it.</summary>
        public string Url
        {
            get
            {
                string web = _list.ParentWeb.ServerRelativeUrl.TrimEnd('/');
                string url = ServerRelativeUrl;
                return url.StartsWith(web + "/", StringComparison.OrdinalIgnoreCase) ? url.Substring(web.Length + 1) : url.TrimStart('/');
            }
        }

        public SPFile File
        {
            get { return _type == SPFileSystemObjectType.File && _list.BaseType == SPBaseType.DocumentLibrary && _data != null ? new SPFile(_list.ParentWeb, _list, _data.Url) : null; }
        }

        public SPFolder Folder
        {
            get { return _type == SPFileSystemObjectType.Folder && _data != null ? new SPFolder(_list.ParentWeb, _list, _data.Url) : null; }
        }

        public Hashtable Properties { get { return _properties; } }

        public SPAttachmentCollection Attachments
        {
            get { return _attachments ?? (_attachments = new SPAttachmentCollection(this)); }
        }

        public SPContentType ContentType
        {
            get
            {
                string id;
                SPContentType contentType = null;
                if (_values.TryGetValue("ContentTypeId", out id))
                {
                    contentType = _list.ContentTypes[new SPContentTypeId(id)];
                }
                return contentType ?? _list.ContentTypes.Default;
            }
        }

        /// <summary>
        /// Always false in this stub. SharePoint gives true for an item whose permission
        /// inheritance has been broken.
        /// </summary>
        public bool HasUniqueRoleAssignments { get { return false; } }

        public object this[int index]
        {
            get { return this[_list.Fields[index].InternalName]; }
            set { this[_list.Fields[index].InternalName] = value; }
        }

        public object this[Guid fieldId]
        {
            get { return GetValue(_list.Fields[fieldId]); }
            set { SetValue(_list.Fields[fieldId], value); }
        }

        /// <summary>A value by internal name or display name; an unknown name throws ArgumentException.</summary>
        public object this[string fieldName]
        {
            get
            {
                object builtIn;
                if (TryGetBuiltIn(fieldName, out builtIn))
                {
                    return builtIn;
                }
                return GetValue(_list.Fields.GetField(fieldName) ?? _list.Fields[fieldName]);
            }
            set
            {
                SPField field = _list.Fields.GetField(fieldName);
                if (field == null)
                {
                    if (fieldName == "FileLeafRef" || fieldName == "BaseName")
                    {
                        _leafName = value as string;
                        return;
                    }
                    if (fieldName == "ContentTypeId")
                    {
                        _values["ContentTypeId"] = Convert.ToString(value, CultureInfo.InvariantCulture);
                        return;
                    }
                    throw new ArgumentException("Value does not fall within the expected range.");
                }
                SetValue(field, value);
            }
        }

        private bool TryGetBuiltIn(string name, out object value)
        {
            value = null;
            switch (name)
            {
                case "ID":
                case "Id":
                    value = ID;
                    return true;
                case "FileLeafRef":
                case "LinkFilename":
                case "LinkFilenameNoMenu":
                    value = Name;
                    return true;
                case "BaseName":
                    value = DisplayName;
                    return true;
                case "FileRef":
                    value = ServerRelativeUrl;
                    return true;
                case "FileDirRef":
                    value = _folderUrl;
                    return true;
                case "FSObjType":
                    value = _type == SPFileSystemObjectType.Folder ? "1" : "0";
                    return true;
                case "UniqueId":
                case "GUID":
                    value = UniqueId;
                    return true;
                case "ContentTypeId":
                    value = ContentType == null ? null : ContentType.Id.ToString();
                    return true;
                case "ContentType":
                    value = ContentType == null ? null : ContentType.Name;
                    return true;
                case "EncodedAbsUrl":
                    value = _list.ParentWeb.Site.MakeFullUrl(ServerRelativeUrl);
                    return true;
                case "File_x0020_Size":
                    value = _data != null && _data.Content != null ? _data.Content.Length.ToString(CultureInfo.InvariantCulture) : null;
                    return true;
                case "Attachments":
                    value = _data != null && _data.Attachments.Count > 0;
                    return true;
                case "_UIVersionString":
                    // This stub always gives "1.0", whatever updates have been made. SharePoint
                    // gives the item's current version label.
                    value = "1.0";
                    return true;
            }
            return false;
        }

        private object GetValue(SPField field)
        {
            object builtIn;
            if (TryGetBuiltIn(field.InternalName, out builtIn))
            {
                return builtIn;
            }
            if (field is SPFieldCalculated)
            {
                return SPCalculatedFormula.Value((SPFieldCalculated)field, this);
            }
            string stored;
            if (!_values.TryGetValue(field.InternalName, out stored) && !TryGetDependentLookup(field, out stored))
            {
                return null;
            }
            // A custom field type gives its own value object for the stored text, as in SharePoint.
            if (SPFieldTypeDefinitionCollection.Instance[field.TypeAsString] != null)
            {
                return field.GetFieldValue(stored);
            }
            return FromStorage(field.Type, stored);
        }

        private void SetValue(SPField field, object value)
        {
            if (field.InternalName == "FileLeafRef")
            {
                _leafName = value as string;
                return;
            }
            _assigned.Add(field.InternalName);
            if (value == null || (value is string && ((string)value).Length == 0))
            {
                _values.Remove(field.InternalName);
            }
            else
            {
                SPFieldLookup lookup = field as SPFieldLookup;
                _values[field.InternalName] = lookup != null ? lookup.ToStorage(value) : ToStorage(value);
            }
        }

        /// <summary>The text a value is stored as.</summary>
        internal static string ToStorage(object value)
        {
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
            }
            if (value is bool)
            {
                return (bool)value ? "1" : "0";
            }
            if (value is IFormattable)
            {
                return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            }
            return value.ToString();
        }

        /// <summary>The value of a stored text, typed by the field's base type as SharePoint returns it.</summary>
        internal static object FromStorage(SPFieldType type, string stored)
        {
            if (stored == null)
            {
                return null;
            }
            switch (type)
            {
                case SPFieldType.Integer:
                case SPFieldType.Counter:
                    int integer;
                    return int.TryParse(stored, NumberStyles.Integer, CultureInfo.InvariantCulture, out integer) ? (object)integer : stored;
                case SPFieldType.Number:
                case SPFieldType.Currency:
                    double number;
                    return double.TryParse(stored, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? (object)number : stored;
                case SPFieldType.DateTime:
                    DateTime date;
                    // A date written in the ISO form with "Z" (as SharePoint's own helpers write it) is the web's local time.
                    return DateTime.TryParse(stored.TrimEnd('Z'), CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? (object)date : stored;
                case SPFieldType.Boolean:
                case SPFieldType.AllDayEvent:
                case SPFieldType.Recurrence:
                case SPFieldType.Attachments:
                    return stored == "1" || string.Equals(stored, "true", StringComparison.OrdinalIgnoreCase);
                default:
                    return stored;
            }
        }

        internal string GetStored(string internalName)
        {
            object builtIn;
            if (TryGetBuiltIn(internalName, out builtIn))
            {
                return builtIn == null ? null : ToStorage(builtIn);
            }
            string stored;
            return _values.TryGetValue(internalName, out stored) ? stored : null;
        }

        public string GetFormattedValue(string fieldName)
        {
            SPField field = _list.Fields.GetField(fieldName);
            object value = this[fieldName];
            return field == null ? Convert.ToString(value, CultureInfo.CurrentCulture) : field.GetFieldValueAsText(value);
        }

        public void Update()
        {
            Save(true);
        }

        public void SystemUpdate()
        {
            Save(false);
        }

        public void SystemUpdate(bool incrementListItemVersion)
        {
            _incrementVersion = incrementListItemVersion;
            Save(false);
        }

        public void UpdateOverwriteVersion()
        {
            Save(true);
        }

        private void Save(bool stamp)
        {
            bool isNew = _data == null;
            _list.DemandWrite(_data);
            SPItemEventProperties properties = _list.EventReceivers.Fire(isNew ? SPEventReceiverType.ItemAdding : SPEventReceiverType.ItemUpdating, this, null);
            if (properties != null)
            {
                foreach (DictionaryEntry entry in properties.AfterProperties.Changes)
                {
                    SPField field = _list.Fields.GetField((string)entry.Key);
                    if (field != null)
                    {
                        SetValue(field, entry.Value);
                    }
                }
            }
            SPValidationFormula.Check(this);
            if (isNew)
            {
                _data = new SPItemData { Id = _list._nextId++, FolderUrl = _folderUrl, IsFolder = _type == SPFileSystemObjectType.Folder };
                _list._items.Add(_data);
                _data.Content = PendingContent;
                PendingContent = null;
            }
            string user = CurrentUserValue();
            DateTime now = DateTime.Now;
            if (isNew)
            {
                if (!_values.ContainsKey("Created") || stamp) _values["Created"] = ToStorage(now);
                if (!_values.ContainsKey("Author") || stamp && !_assigned.Contains("Author")) _values["Author"] = user;
            }
            if (stamp || isNew)
            {
                _values["Modified"] = ToStorage(now);
                if (!_assigned.Contains("Editor")) _values["Editor"] = user;
            }
            if (_leafName != null)
            {
                _data.LeafName = _leafName;
            }
            else if (isNew)
            {
                _data.LeafName = _data.Id.ToString(CultureInfo.InvariantCulture) + "_.000";
                _leafName = _data.LeafName;
            }
            KeepVersion(isNew, stamp);
            _data.Values = new Dictionary<string, string>(_values);
            _data.Properties = (Hashtable)_properties.Clone();
            List<string> attached = _attachments == null ? null : _attachments.Commit(_data);
            _list.LastItemModifiedDate = now;
            Administration.SPFarm.Local.Save();
            _list.EventReceivers.Fire(isNew ? SPEventReceiverType.ItemAdded : SPEventReceiverType.ItemUpdated, this, null);
            if (attached != null)
            {
                foreach (string name in attached)
                {
                    _list.EventReceivers.Fire(SPEventReceiverType.ItemAttachmentAdded, this, name);
                }
            }
        }

        private string CurrentUserValue()
        {
            SPUser user = _list.ParentWeb.CurrentUser;
            return user == null ? "1;#System Account" : user.ID.ToString(CultureInfo.InvariantCulture) + ";#" + user.Name;
        }

        public void Delete()
        {
            if (_data == null)
            {
                return;
            }
            _list.DemandWrite(_data);
            _list.EventReceivers.Fire(SPEventReceiverType.ItemDeleting, this, null);
            string url = _data.Url;
            _list._items.Remove(_data);
            if (_data.IsFolder)
            {
                _list._items.RemoveAll(i => SPUtility.IsUrlPrefix(url, i.FolderUrl));
            }
            Administration.SPFarm.Local.Save();
            _list.EventReceivers.Fire(SPEventReceiverType.ItemDeleted, this, null);
        }

        /// <summary>
        /// In this stub the item is deleted for good, with the deleting and deleted events fired,
        /// and the returned Guid is new and names nothing. SharePoint instead moves the item to the
        /// recycle bin and returns the ID of that recycle bin entry.
        /// </summary>
        public Guid Recycle()
        {
            Delete();
            return Guid.NewGuid();
        }

        /// <summary>
        /// This stub checks the mask against the parent web's permissions only. SharePoint
        /// evaluates the item's own effective permissions, which can differ from the web's.
        /// </summary>
        public bool DoesUserHavePermissions(SPBasePermissions permissionMask)
        {
            return _list.ParentWeb.DoesUserHavePermissions(permissionMask);
        }
    }

    public class SPAttachmentCollection : IEnumerable
    {
        private readonly SPListItem _item;
        private readonly Dictionary<string, byte[]> _files;

        internal SPAttachmentCollection(SPListItem item)
        {
            _item = item;
            _files = item.Data == null
                ? new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase)
                : new Dictionary<string, byte[]>(item.Data.Attachments, StringComparer.OrdinalIgnoreCase);
        }

        public int Count { get { return _files.Count; } }

        public string this[int index] { get { return new List<string>(_files.Keys)[index]; } }

        public string UrlPrefix
        {
            get { return _item.ParentList.ParentWeb.Site.MakeFullUrl(_item.ParentList.RootFolderUrl + "/Attachments/" + _item.ID + "/"); }
        }

        public void Add(string leafName, byte[] data)
        {
            _files[leafName] = data;
        }

        public void AddNow(string leafName, byte[] data)
        {
            Add(leafName, data);
            if (_item.Data != null)
            {
                Commit(_item.Data);
                Administration.SPFarm.Local.Save();
            }
        }

        public void Delete(string leafName)
        {
            _files.Remove(leafName);
        }

        public void DeleteNow(string leafName)
        {
            Delete(leafName);
            if (_item.Data != null)
            {
                Commit(_item.Data);
                Administration.SPFarm.Local.Save();
            }
        }

        /// <summary>Writes the attachments to the stored item; returns the names added.</summary>
        internal List<string> Commit(SPItemData data)
        {
            List<string> added = new List<string>();
            foreach (string name in _files.Keys)
            {
                if (!data.Attachments.ContainsKey(name))
                {
                    added.Add(name);
                }
            }
            data.Attachments = new Dictionary<string, byte[]>(_files, StringComparer.OrdinalIgnoreCase);
            return added;
        }

        public IEnumerator GetEnumerator()
        {
            return new List<string>(_files.Keys).GetEnumerator();
        }
    }
}
