// Stand-in for a web's list collection, and the list-related members of SPWeb (lists, site
// columns, folders and files by URL).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.SharePoint
{
    public class SPListCollection : IEnumerable<SPList>, IEnumerable
    {
        private readonly SPWeb _web;
        internal readonly List<SPList> _lists = new List<SPList>();

        internal SPListCollection(SPWeb web)
        {
            _web = web;
        }

        public SPWeb Web { get { return _web; } }

        public int Count { get { return _lists.Count; } }

        /// <summary>
        /// Setting this has no effect on which lists the collection holds, unlike SharePoint, where
        /// it limits the collection to the lists the current user has rights to see.
        /// </summary>
        public bool IncludeRootFolder { get; set; }

        public bool ListsForCurrentUser { get; set; }

        public SPList this[int index] { get { return _lists[index]; } }

        public SPList this[Guid uniqueID]
        {
            get
            {
                SPList list = _lists.Find(l => l.ID == uniqueID);
                if (list == null)
                {
                    throw new SPException("List does not exist.");
                }
                return list;
            }
        }

        public SPList this[string strListName]
        {
            get
            {
                SPList list = TryGetList(strListName);
                if (list == null)
                {
                    throw new ArgumentException("List '" + strListName + "' does not exist at site with URL '" + _web.Url + "'.");
                }
                return list;
            }
        }

        public SPList TryGetList(string listTitle)
        {
            return _lists.Find(l => string.Equals(l.Title, listTitle, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// fetchMetadata is ignored in this stub, and so are bSecure and fetchViews in the
        /// overloads below. Every GetList overload is the same ID lookup, which throws SPException
        /// when no list has that ID.
        /// </summary>
        public SPList GetList(Guid uniqueID, bool fetchMetadata)
        {
            return this[uniqueID];
        }

        public SPList GetList(Guid uniqueID, bool fetchMetadata, bool bSecure)
        {
            return this[uniqueID];
        }

        public SPList GetList(Guid uniqueID, bool fetchMetadata, bool bSecure, bool fetchViews)
        {
            return this[uniqueID];
        }

        public Guid Add(string title, string description, SPListTemplateType templateType)
        {
            return Add(title, description, null, templateType);
        }

        public Guid Add(string title, string description, string url, SPListTemplateType templateType)
        {
            return Create(Guid.NewGuid(), title, description, url, templateType, true).ID;
        }

        /// <summary>Creates a list of a template, with the template's standard columns and view.</summary>
        internal SPList Create(Guid id, string title, string description, string url, SPListTemplateType templateType, bool provision)
        {
            if (TryGetList(title) != null && provision)
            {
                throw new SPException("A list, survey, discussion board, or document library with the specified title already exists in this Web site.");
            }
            bool library = templateType == SPListTemplateType.DocumentLibrary || templateType == SPListTemplateType.PictureLibrary
                || templateType == SPListTemplateType.WebPageLibrary || templateType == SPListTemplateType.XMLForm;
            if (string.IsNullOrEmpty(url))
            {
                StringBuilder name = new StringBuilder();
                foreach (char c in title)
                {
                    if ("~\"#%&*:<>?/\\{|}.".IndexOf(c) < 0)
                    {
                        name.Append(c);
                    }
                }
                url = (library ? string.Empty : "Lists/") + (name.ToString().Trim().Length == 0 ? "List" : name.ToString().Trim());
            }
            string rootFolderUrl = url.StartsWith("/", StringComparison.Ordinal) ? url : SPUrlUtility.CombineUrl(_web.ServerRelativeUrl, url);
            SPList list = library
                ? new SPDocumentLibrary(_web, id, title, rootFolderUrl, templateType)
                : new SPList(_web, id, title, rootFolderUrl, templateType);
            list.Description = description ?? string.Empty;
            list.Created = DateTime.Now;
            list.AuthorId = provision ? (_web.CurrentUser ?? _web.SystemAccount).ID : 0;
            _lists.Add(list);
            if (provision)
            {
                SPListTemplates.Provision(list);
                Administration.SPFarm.Local.Save();
            }
            return list;
        }

        public void Delete(Guid uniqueID)
        {
            _lists.Remove(this[uniqueID]);
            Administration.SPFarm.Local.Save();
        }

        public IEnumerator<SPList> GetEnumerator()
        {
            return new List<SPList>(_lists).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public partial class SPWeb
    {
        private SPListCollection _lists;
        private SPFieldCollection _siteFields;
        private Hashtable _rootFolderProperties;

        public SPListCollection Lists { get { return _lists ?? (_lists = new SPListCollection(this)); } }

        /// <summary>The web's site columns.</summary>
        public SPFieldCollection Fields { get { return _siteFields ?? (_siteFields = new SPFieldCollection(null, this)); } }

        /// <summary>The site columns of this web and of its parents.</summary>
        public SPFieldCollection AvailableFields
        {
            get
            {
                SPFieldCollection available = new SPFieldCollection(null, this);
                for (SPWeb web = this; web != null; web = web.ParentWeb)
                {
                    foreach (SPField field in web.Fields)
                    {
                        if (!available.ContainsField(field.InternalName))
                        {
                            available.Attach(field.Schema);
                        }
                    }
                }
                return available;
            }
        }

        internal Hashtable RootFolderProperties { get { return _rootFolderProperties ?? (_rootFolderProperties = new Hashtable()); } }

        public SPFolder RootFolder { get { return new SPFolder(this, null, ServerRelativeUrl); } }

        public SPList GetList(string strUrl)
        {
            SPList list = FindListByUrl(ToServerRelative(strUrl));
            if (list == null)
            {
                throw new System.IO.FileNotFoundException("The list " + strUrl + " does not exist.");
            }
            return list;
        }

        public SPList GetListFromUrl(string pageUrl)
        {
            return GetList(pageUrl);
        }

        public SPList GetListFromWebPartPageUrl(string pageUrl)
        {
            return GetList(pageUrl);
        }

        public SPFile GetFile(string strUrl)
        {
            string url = ToServerRelative(strUrl);
            return new SPFile(this, FindListByUrl(url), url);
        }

        public SPFile GetFile(Guid uniqueId)
        {
            foreach (SPList list in Lists)
            {
                SPItemData data = list._items.Find(i => i.UniqueId == uniqueId);
                if (data != null)
                {
                    return new SPFile(this, list, data.Url);
                }
            }
            throw new System.IO.FileNotFoundException("The file " + uniqueId + " does not exist.");
        }

        public SPFolder GetFolder(string strUrl)
        {
            string url = ToServerRelative(strUrl);
            return new SPFolder(this, FindListByUrl(url), url);
        }

        public SPFolder GetFolder(Guid uniqueId)
        {
            foreach (SPList list in Lists)
            {
                if (list.ID == uniqueId)
                {
                    return list.RootFolder;
                }
                SPItemData data = list._items.Find(i => i.UniqueId == uniqueId && i.IsFolder);
                if (data != null)
                {
                    return new SPFolder(this, list, data.Url);
                }
            }
            throw new SPException("The folder " + uniqueId + " does not exist.");
        }

        public string GetFileAsString(string strUrl)
        {
            SPFile file = GetFile(strUrl);
            return file.Exists ? Encoding.UTF8.GetString(file.OpenBinary()) : null;
        }

        public object GetFileOrFolderObject(string strUrl)
        {
            SPFolder folder = GetFolder(strUrl);
            if (folder.Exists)
            {
                return folder;
            }
            SPFile file = GetFile(strUrl);
            if (file.Exists)
            {
                return file;
            }
            throw new System.IO.FileNotFoundException("The file or folder " + strUrl + " does not exist.");
        }

        public SPFolderCollection Folders { get { return RootFolder.SubFolders; } }

        public SPFileCollection Files { get { return RootFolder.Files; } }

        /// <summary>A URL relative to the web, to the server or absolute, as a server-relative URL.</summary>
        internal string ToServerRelative(string url)
        {
            Uri absolute;
            if (Uri.TryCreate(url, UriKind.Absolute, out absolute) && (absolute.Scheme == "http" || absolute.Scheme == "https"))
            {
                url = Uri.UnescapeDataString(absolute.AbsolutePath);
            }
            int query = url.IndexOfAny(new[] { '?', '#' });
            if (query >= 0)
            {
                url = url.Substring(0, query);
            }
            if (!url.StartsWith("/", StringComparison.Ordinal))
            {
                url = SPUrlUtility.CombineUrl(ServerRelativeUrl, url);
            }
            return SPUtility.TrimEndSlash(url);
        }

        /// <summary>The list whose root folder holds this server-relative URL.</summary>
        internal SPList FindListByUrl(string serverRelativeUrl)
        {
            foreach (SPWeb web in _site.Webs)
            {
                foreach (SPList list in web.Lists)
                {
                    if (SPUtility.IsUrlPrefix(list.RootFolderUrl, serverRelativeUrl))
                    {
                        return list;
                    }
                }
            }
            return null;
        }
    }
}
