// Stand-in for SharePoint's folders and files: handles onto a list's stored folder and file items
// (or onto the web's root folder), found by server-relative URL.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.SharePoint
{
    /// <summary>What a folder and a file have in common: a handle onto a stored entry of a list (its
    /// list item, or the loose entry of a list that keeps them) by server-relative URL.</summary>
    public abstract class SPFileSystemObject
    {
        internal readonly SPWeb _web;
        internal readonly SPList _list;
        internal readonly string _url;

        internal SPFileSystemObject(SPWeb web, SPList list, string serverRelativeUrl)
        {
            _web = web;
            _list = list;
            _url = serverRelativeUrl;
        }

        private protected abstract SPItemData Data { get; }

        public string Name { get { return _url.Substring(_url.LastIndexOf('/') + 1); } }

        public string ServerRelativeUrl { get { return _url; } }

        public string Url
        {
            get
            {
                string web = _web.ServerRelativeUrl.TrimEnd('/');
                return _url.StartsWith(web + "/", StringComparison.OrdinalIgnoreCase) ? _url.Substring(web.Length + 1) : (_url == web ? string.Empty : _url.TrimStart('/'));
            }
        }

        public SPListItem Item
        {
            get
            {
                SPItemData data = Data;
                return data == null || _list.IsLoose(data) ? null : new SPListItem(_list, data);
            }
        }

        public void Delete()
        {
            SPListItem item = Item;
            if (item != null)
            {
                item.Delete();
            }
            else if (_list != null && _list.IsLoose(Data))
            {
                _list.DeleteLoose(Data);
            }
        }
    }

    public partial class SPFolder : SPFileSystemObject
    {
        internal SPFolder(SPWeb web, SPList list, string serverRelativeUrl) : base(web, list, SPUtility.TrimEndSlash(serverRelativeUrl))
        {
        }

        private bool IsListRoot { get { return _list != null && string.Equals(_list.RootFolderUrl, _url, StringComparison.OrdinalIgnoreCase); } }

        private bool IsWebRoot { get { return _list == null && string.Equals(SPUtility.TrimEndSlash(_web.ServerRelativeUrl), _url, StringComparison.OrdinalIgnoreCase); } }

        private protected override SPItemData Data { get { return _list == null || IsListRoot ? null : _list.FindByUrl(_url); } }

        public bool Exists
        {
            get
            {
                if (IsListRoot || IsWebRoot)
                {
                    return true;
                }
                SPItemData data = Data;
                return data != null && data.IsFolder;
            }
        }

        public Guid UniqueId
        {
            get
            {
                SPItemData data = Data;
                return data != null ? data.UniqueId : (_list != null ? _list.ID : _web.ID);
            }
        }

        public Guid ParentListId { get { return _list == null ? Guid.Empty : _list.ID; } }

        public SPWeb ParentWeb { get { return _web; } }

        public SPFolder ParentFolder
        {
            get
            {
                if (IsWebRoot)
                {
                    return null;
                }
                string parent = _url.Substring(0, Math.Max(_url.LastIndexOf('/'), 0));
                return _web.GetFolder(parent.Length == 0 ? "/" : parent);
            }
        }

        public Guid ContainingDocumentLibrary
        {
            get { return _list != null && _list.BaseType == SPBaseType.DocumentLibrary ? _list.ID : Guid.Empty; }
        }

        public int ItemCount
        {
            get { return _list == null ? 0 : _list._items.FindAll(i => string.Equals(SPUtility.TrimEndSlash(i.FolderUrl), _url, StringComparison.OrdinalIgnoreCase)).Count; }
        }

        public Hashtable Properties { get { return WithItemCounts(StoredProperties); } }

        private Hashtable StoredProperties
        {
            get
            {
                if (IsListRoot)
                {
                    return _list.RootFolderProperties;
                }
                if (IsWebRoot)
                {
                    return _web.RootFolderProperties;
                }
                SPItemData data = Data;
                return data == null ? new Hashtable() : data.Properties;
            }
        }

        public string WelcomePage
        {
            get { return Properties["vti_welcomepage"] as string ?? string.Empty; }
            set { Properties["vti_welcomepage"] = value; }
        }

        public SPFolderCollection SubFolders { get { return new SPFolderCollection(this); } }

        public SPFileCollection Files { get { return new SPFileCollection(this); } }

        internal IEnumerable<SPItemData> Children(bool folders)
        {
            if (_list != null)
            {
                foreach (SPItemData data in _list._items.Concat(_list._looseItems).ToArray())
                {
                    if (data.IsFolder == folders && string.Equals(SPUtility.TrimEndSlash(data.FolderUrl), _url, StringComparison.OrdinalIgnoreCase))
                    {
                        yield return data;
                    }
                }
            }
        }

        internal SPList List { get { return _list; } }

        public void Update()
        {
            if (IsListRoot)
            {
                _web.DemandUpdate(SPBasePermissions.ManageLists);
            }
            Administration.SPFarm.Local.Save();
        }
    }

    /// <summary>The folders or the files directly in a folder, found by index, name or URL.</summary>
    public abstract class SPFileSystemObjectCollection<T> : IEnumerable<T>, IEnumerable where T : SPFileSystemObject
    {
        internal readonly SPFolder _folder;
        internal readonly SPWeb _web;
        internal readonly SPList _list;

        internal SPFileSystemObjectCollection(SPFolder folder)
        {
            _folder = folder;
            _web = folder._web;
            _list = folder._list;
        }

        private protected abstract List<T> Items { get; }

        public int Count { get { return Items.Count; } }

        public T this[int index] { get { return Items[index]; } }

        public T this[string url]
        {
            get
            {
                T found = Items.Find(f => string.Equals(f.Name, url, StringComparison.OrdinalIgnoreCase) || string.Equals(f.Url, url, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(f.ServerRelativeUrl, url, StringComparison.OrdinalIgnoreCase));
                if (found == null)
                {
                    throw new ArgumentException("Value does not fall within the expected range.");
                }
                return found;
            }
        }

        public void Delete(string url)
        {
            this[url].Delete();
        }

        public IEnumerator<T> GetEnumerator() { return Items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPFolderCollection : SPFileSystemObjectCollection<SPFolder>
    {
        internal SPFolderCollection(SPFolder parent) : base(parent)
        {
        }

        private protected override List<SPFolder> Items
        {
            get
            {
                List<SPFolder> folders = new List<SPFolder>();
                if (_list == null)
                {
                    foreach (SPList list in _web.Lists)
                    {
                        folders.Add(list.RootFolder);
                    }
                    return folders;
                }
                foreach (SPItemData data in _folder.Children(true))
                {
                    folders.Add(new SPFolder(_web, _list, data.Url));
                }
                return folders;
            }
        }

        /// <summary>Creates a folder (its parents too) in the list under this folder.</summary>
        public SPFolder Add(string strUrl)
        {
            string url = strUrl.StartsWith("/", StringComparison.Ordinal) ? strUrl : SPUrlUtility.CombineUrl(_folder.ServerRelativeUrl, strUrl);
            SPList list = _list ?? _web.FindListByUrl(url);
            if (list == null)
            {
                throw new SPException("Cannot create a folder outside a list: " + strUrl);
            }
            string parent = url.Substring(0, url.LastIndexOf('/'));
            if (!_web.GetFolder(parent).Exists)
            {
                new SPFolderCollection(_web.GetFolder(parent.Substring(0, parent.LastIndexOf('/')))).Add(parent);
            }
            SPFolder existing = new SPFolder(_web, list, url);
            if (!existing.Exists && list.KeepsLooseFiles)
            {
                list.AddLoose(parent, url.Substring(url.LastIndexOf('/') + 1), true, null);
            }
            else if (!existing.Exists)
            {
                SPListItem item = list.AddItem(parent, SPFileSystemObjectType.Folder, url.Substring(url.LastIndexOf('/') + 1));
                item.Update();
            }
            return existing;
        }
    }

    public class SPFile : SPFileSystemObject
    {
        internal SPFile(SPWeb web, SPList list, string serverRelativeUrl) : base(web, list, serverRelativeUrl)
        {
        }

        private protected override SPItemData Data
        {
            get
            {
                SPItemData data = _list == null ? null : _list.FindByUrl(_url);
                return data != null && !data.IsFolder ? data : null;
            }
        }

        /// <summary>An item attachment ("{list}/Attachments/{id}/{name}") as a file.</summary>
        private byte[] Attachment
        {
            get
            {
                if (_list == null)
                {
                    return null;
                }
                string prefix = _list.RootFolderUrl + "/Attachments/";
                if (!_url.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
                string[] parts = _url.Substring(prefix.Length).Split(new[] { '/' }, 2);
                int id;
                SPItemData item = parts.Length == 2 && int.TryParse(parts[0], out id) ? _list.FindData(id) : null;
                byte[] content;
                return item != null && item.Attachments.TryGetValue(parts[1], out content) ? content : null;
            }
        }

        public bool Exists { get { return Data != null || Attachment != null; } }

        public string Title
        {
            get { SPListItem item = Item; return item == null ? null : item.Title; }
        }

        public Guid UniqueId { get { SPItemData data = Data; return data == null ? Guid.Empty : data.UniqueId; } }

        public long Length
        {
            get
            {
                byte[] content = Content;
                return content == null ? 0 : content.Length;
            }
        }

        private byte[] Content
        {
            get
            {
                SPItemData data = Data;
                return data != null ? (data.Content ?? new byte[0]) : Attachment;
            }
        }

        public SPWeb Web { get { return _web; } }

        public SPListItem ListItemAllFields { get { return Item; } }

        public SPFolder ParentFolder { get { return _web.GetFolder(_url.Substring(0, _url.LastIndexOf('/'))); } }

        public Hashtable Properties { get { SPItemData data = Data; return data == null ? new Hashtable() : data.Properties; } }

        public DateTime TimeCreated { get { return ItemDate("Created"); } }

        public DateTime TimeLastModified { get { return ItemDate("Modified"); } }

        private DateTime ItemDate(string name)
        {
            SPListItem item = Item;
            object value = item == null ? null : item[name];
            return value is DateTime ? (DateTime)value : DateTime.MinValue;
        }

        public SPUser Author { get { return ItemUser("Author"); } }

        public SPUser ModifiedBy { get { return ItemUser("Editor"); } }

        private SPUser ItemUser(string name)
        {
            SPListItem item = Item;
            string value = item == null ? null : item[name] as string;
            return string.IsNullOrEmpty(value) ? null : new SPFieldUserValue(_web, value).User;
        }

        /// <summary>
        /// Always an empty string in this stub, whereas SharePoint returns the ProgID recorded for
        /// the file, which names the application the file is meant to open in.
        /// </summary>
        public string ProgID { get { return string.Empty; } }

        public string IconUrl { get { return "/_layouts/images/" + Utilities.SPUtility.MapToIcon(_web, Name, string.Empty); } }

        public byte[] OpenBinary()
        {
            byte[] content = Content;
            if (content == null)
            {
                throw new FileNotFoundException("File Not Found.", _url);
            }
            return (byte[])content.Clone();
        }

        public Stream OpenBinaryStream()
        {
            return new MemoryStream(OpenBinary(), false);
        }

        public void SaveBinary(byte[] file)
        {
            SPItemData data = Data;
            if (data == null)
            {
                throw new FileNotFoundException("File Not Found.", _url);
            }
            data.Content = (byte[])file.Clone();
            Administration.SPFarm.Local.Save();
        }

        public void SaveBinary(Stream file)
        {
            MemoryStream buffer = new MemoryStream();
            file.CopyTo(buffer);
            SaveBinary(buffer.ToArray());
        }

        public void Update()
        {
            Administration.SPFarm.Local.Save();
        }
    }

    public class SPFileCollection : SPFileSystemObjectCollection<SPFile>
    {
        internal SPFileCollection(SPFolder folder) : base(folder)
        {
        }

        private protected override List<SPFile> Items
        {
            get
            {
                List<SPFile> files = new List<SPFile>();
                foreach (SPItemData data in _folder.Children(false))
                {
                    files.Add(new SPFile(_web, _list, data.Url));
                }
                return files;
            }
        }

        public SPFile Add(string urlOfFile, byte[] file)
        {
            return Add(urlOfFile, file, false);
        }

        public SPFile Add(string urlOfFile, Stream file, bool overwrite)
        {
            MemoryStream buffer = new MemoryStream();
            file.CopyTo(buffer);
            return Add(urlOfFile, buffer.ToArray(), overwrite);
        }

        /// <summary>Adds a document to the library folder (a name, or a URL in the library).</summary>
        public SPFile Add(string urlOfFile, byte[] file, bool overwrite)
        {
            if (_list == null)
            {
                throw new SPException("Files can be added to lists only.");
            }
            string url = urlOfFile.Contains("/") ? _web.ToServerRelative(urlOfFile) : _folder.ServerRelativeUrl + "/" + urlOfFile;
            SPItemData existing = _list.FindByUrl(url);
            if (existing != null)
            {
                if (!overwrite)
                {
                    throw new SPException("A file with the name " + url + " already exists.");
                }
                existing.Content = (byte[])file.Clone();
                if (_list.IsLoose(existing))
                {
                    Administration.SPFarm.Local.Save();
                    return new SPFile(_web, _list, url);
                }
                SPListItem updated = new SPListItem(_list, existing);
                updated.Update();
                return new SPFile(_web, _list, url);
            }
            int slash = url.LastIndexOf('/');
            if (_list.KeepsLooseFiles)
            {
                _list.AddLoose(url.Substring(0, slash), url.Substring(slash + 1), false, (byte[])file.Clone());
                return new SPFile(_web, _list, url);
            }
            SPListItem item = _list.AddItem(url.Substring(0, slash), SPFileSystemObjectType.File, url.Substring(slash + 1));
            item.PendingContent = (byte[])file.Clone();
            item.Update();
            return new SPFile(_web, _list, url);
        }
    }
}
