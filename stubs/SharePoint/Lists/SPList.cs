// Stand-in for SharePoint's lists and document libraries: one object per list, kept by its web.
// Items are kept as stored texts per field (as SharePoint keeps them in its content database),
// with the folder they are in and, in a library, their file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.SharePoint
{
    public enum SPBaseType { UnspecifiedBaseType = -1, GenericList = 0, DocumentLibrary = 1, Unused = 2, DiscussionBoard = 3, Survey = 4, Issue = 5 }

    public enum SPListTemplateType
    {
        InvalidType = -1, NoListTemplate = 0, GenericList = 100, DocumentLibrary = 101, Survey = 102, Links = 103,
        Announcements = 104, Contacts = 105, Events = 106, Tasks = 107, DiscussionBoard = 108, PictureLibrary = 109,
        DataSources = 110, WebTemplateCatalog = 111, UserInformation = 112, WebPartCatalog = 113, ListTemplateCatalog = 114,
        XMLForm = 115, MasterPageCatalog = 116, WebPageLibrary = 119, CustomGrid = 120, IssueTracking = 1100,
        GanttTasks = 150, HomePageLibrary = 212
    }

    public enum SPFileSystemObjectType { Invalid = -1, File = 0, Folder = 1, Web = 2 }

    /// <summary>Stand-in only: one stored item of a list.</summary>
    internal sealed class SPItemData
    {
        internal int Id;
        internal Guid UniqueId = Guid.NewGuid();
        internal string FolderUrl;
        internal bool IsFolder;
        internal string LeafName;
        internal byte[] Content;
        internal Dictionary<string, string> Values = new Dictionary<string, string>();
        internal Hashtable Properties = new Hashtable();
        internal Dictionary<string, byte[]> Attachments = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        internal string Url { get { return FolderUrl.TrimEnd('/') + "/" + LeafName; } }
    }

    public partial class SPList
    {
        internal readonly List<SPItemData> _items = new List<SPItemData>();
        internal int _nextId = 1;
        private readonly SPWeb _web;
        private readonly Hashtable _rootFolderProperties = new Hashtable();
        private readonly SPFieldCollection _fields;
        private readonly SPViewCollection _views;
        private readonly SPContentTypeCollection _contentTypes;
        private readonly SPEventReceiverDefinitionCollection _eventReceivers;

        internal SPList(SPWeb web, Guid id, string title, string rootFolderUrl, SPListTemplateType template)
        {
            _web = web;
            ID = id;
            Title = title;
            Description = string.Empty;
            RootFolderUrl = rootFolderUrl;
            BaseTemplate = template;
            _fields = new SPFieldCollection(this, web);
            _views = new SPViewCollection(this);
            _contentTypes = new SPContentTypeCollection(this);
            _eventReceivers = new SPEventReceiverDefinitionCollection(this);
            EnableAttachments = template != SPListTemplateType.DocumentLibrary && template != SPListTemplateType.PictureLibrary;
        }

        public Guid ID { get; private set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public SPListTemplateType BaseTemplate { get; private set; }

        public SPBaseType BaseType
        {
            get
            {
                switch (BaseTemplate)
                {
                    case SPListTemplateType.DocumentLibrary:
                    case SPListTemplateType.PictureLibrary:
                    case SPListTemplateType.XMLForm:
                    case SPListTemplateType.WebPageLibrary:
                    case SPListTemplateType.WebPartCatalog:
                    case SPListTemplateType.MasterPageCatalog:
                    case SPListTemplateType.ListTemplateCatalog:
                        return SPBaseType.DocumentLibrary;
                    case SPListTemplateType.DiscussionBoard:
                        return SPBaseType.DiscussionBoard;
                    case SPListTemplateType.Survey:
                        return SPBaseType.Survey;
                    case SPListTemplateType.IssueTracking:
                        return SPBaseType.Issue;
                    default:
                        return SPBaseType.GenericList;
                }
            }
        }

        /// <summary>Server-relative URL of the list's root folder.</summary>
        internal string RootFolderUrl { get; private set; }

        public SPWeb ParentWeb { get { return _web; } }

        public string ParentWebUrl { get { return _web.ServerRelativeUrl; } }

        public SPFieldCollection Fields { get { return _fields; } }

        public SPViewCollection Views { get { return _views; } }

        public SPView DefaultView { get { return _views.Default; } }

        public SPContentTypeCollection ContentTypes { get { return _contentTypes; } }

        public SPEventReceiverDefinitionCollection EventReceivers { get { return _eventReceivers; } }

        public SPFolder RootFolder { get { return new SPFolder(_web, this, RootFolderUrl); } }

        internal Hashtable RootFolderProperties { get { return _rootFolderProperties; } }

        public bool Hidden { get; set; }

        public bool OnQuickLaunch { get; set; }

        public bool EnableAttachments { get; set; }

        public bool EnableVersioning { get; set; }

        public bool EnableFolderCreation { get; set; }

        public bool ContentTypesEnabled { get; set; }

        public bool AllowContentTypes { get { return true; } }

        public bool HasExternalDataSource { get { return false; } }

        public bool NoCrawl { get; set; }

        public int ItemCount { get { return _items.FindAll(i => !i.IsFolder).Count; } }

        public DateTime Created { get; internal set; }

        /// <summary>The list's icon under /_layouts/images.</summary>
        public string ImageUrl
        {
            get
            {
                switch (BaseTemplate)
                {
                    case SPListTemplateType.DocumentLibrary: return "/_layouts/images/itdl.png";
                    case SPListTemplateType.PictureLibrary: return "/_layouts/images/itil.png";
                    case SPListTemplateType.Events: return "/_layouts/images/itevent.png";
                    default: return "/_layouts/images/itgen.png";
                }
            }
        }

        public DateTime LastItemModifiedDate { get; internal set; }

        public string DefaultViewUrl { get { return DefaultView == null ? RootFolderUrl : DefaultView.ServerRelativeUrl; } }

        public string DefaultDisplayFormUrl { get { return FormUrl(PAGETYPE.PAGE_DISPLAYFORM); } }

        public string DefaultEditFormUrl { get { return FormUrl(PAGETYPE.PAGE_EDITFORM); } }

        public string DefaultNewFormUrl { get { return FormUrl(PAGETYPE.PAGE_NEWFORM); } }

        public SPFormCollection Forms { get { return new SPFormCollection(this); } }

        internal string FormUrl(PAGETYPE type)
        {
            string folder = BaseType == SPBaseType.DocumentLibrary ? RootFolderUrl + "/Forms" : RootFolderUrl;
            switch (type)
            {
                case PAGETYPE.PAGE_DISPLAYFORM: return folder + "/DispForm.aspx";
                case PAGETYPE.PAGE_EDITFORM: return folder + "/EditForm.aspx";
                case PAGETYPE.PAGE_NEWFORM: return folder + (BaseType == SPBaseType.DocumentLibrary ? "/Upload.aspx" : "/NewForm.aspx");
                default: return DefaultViewUrl;
            }
        }

        public string SchemaXml
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture,
                    "<List ID=\"{0}\" Title=\"{1}\" BaseType=\"{2}\" ServerTemplate=\"{3}\" RootFolder=\"{4}\" WebId=\"{5}\">{6}</List>",
                    ID.ToString("B"), SecurityElementEscape(Title), (int)BaseType, (int)BaseTemplate, SecurityElementEscape(RootFolderUrl), _web.ID.ToString("B"), _fields.SchemaXml);
            }
        }

        public string SchemaXmlInCurrentUICulture { get { return SchemaXml; } }

        private static string SecurityElementEscape(string text)
        {
            return System.Security.SecurityElement.Escape(text ?? string.Empty);
        }

        /// <summary>Every item of the list (files and items in every folder; not the folders).</summary>
        public SPListItemCollection Items
        {
            get
            {
                SPQuery query = new SPQuery();
                query.ViewAttributes = "Scope=\"Recursive\"";
                return GetItems(query);
            }
        }

        public SPListItemCollection Folders
        {
            get
            {
                List<SPListItem> folders = new List<SPListItem>();
                foreach (SPItemData data in _items.ToArray())
                {
                    if (data.IsFolder)
                    {
                        folders.Add(new SPListItem(this, data));
                    }
                }
                return new SPListItemCollection(this, folders);
            }
        }

        public SPListItemCollection GetItems(SPQuery query)
        {
            return new SPListItemCollection(this, SPCamlQuery.Run(this, query));
        }

        public SPListItemCollection GetItems(SPView view)
        {
            SPQuery query = new SPQuery(view);
            return GetItems(query);
        }

        public SPListItemCollection GetItems(params string[] fields)
        {
            return Items;
        }

        public SPListItem GetItemById(int id)
        {
            SPItemData data = _items.Find(i => i.Id == id);
            if (data == null)
            {
                throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
            }
            return new SPListItem(this, data);
        }

        public SPListItem GetItemByUniqueId(Guid uniqueId)
        {
            SPItemData data = _items.Find(i => i.UniqueId == uniqueId);
            if (data == null)
            {
                throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
            }
            return new SPListItem(this, data);
        }

        public SPListItem AddItem()
        {
            return new SPListItem(this, RootFolderUrl, SPFileSystemObjectType.File, null);
        }

        public SPListItem AddItem(string folderUrl, SPFileSystemObjectType underlyingObjectType, string leafName)
        {
            return new SPListItem(this, string.IsNullOrEmpty(folderUrl) ? RootFolderUrl : folderUrl, underlyingObjectType, leafName);
        }

        internal SPItemData FindData(int id)
        {
            return _items.Find(i => i.Id == id);
        }

        /// <summary>The stored item whose file or folder has this server-relative URL.</summary>
        internal SPItemData FindByUrl(string serverRelativeUrl)
        {
            string url = SPUtility.TrimEndSlash(serverRelativeUrl);
            return _items.Find(i => string.Equals(i.Url, url, StringComparison.OrdinalIgnoreCase));
        }

        public bool DoesUserHavePermissions(SPBasePermissions permissionMask)
        {
            return _web.DoesUserHavePermissions(permissionMask);
        }

        public void Update()
        {
            Administration.SPFarm.Local.Save();
        }

        public void Update(bool bFromMigration)
        {
            Update();
        }

        public void Delete()
        {
            _web.Lists.Delete(ID);
        }
    }

    public enum PAGETYPE
    {
        PAGE_INVALID = -1, PAGE_DEFAULTVIEW = 0, PAGE_NORMALVIEW = 1, PAGE_DIALOGVIEW = 2, PAGE_VIEW = 3,
        PAGE_DISPLAYFORM = 4, PAGE_DISPLAYFORMDIALOG = 5, PAGE_EDITFORM = 6, PAGE_EDITFORMDIALOG = 7,
        PAGE_NEWFORM = 8, PAGE_NEWFORMDIALOG = 9, PAGE_SOLUTIONFORM = 10, PAGE_MAXITEMS = 11
    }

    public sealed class SPForm
    {
        private readonly SPWeb _web;

        internal SPForm(SPWeb web, string url, PAGETYPE type)
        {
            _web = web;
            ServerRelativeUrl = url;
            Type = type;
        }

        public string ServerRelativeUrl { get; private set; }

        /// <summary>The form's URL relative to its web.</summary>
        public string Url { get { return ServerRelativeUrl.Substring(_web.ServerRelativeUrl.TrimEnd('/').Length).TrimStart('/'); } }

        public PAGETYPE Type { get; private set; }
    }

    public sealed class SPFormCollection : IEnumerable<SPForm>
    {
        private readonly SPList _list;

        internal SPFormCollection(SPList list)
        {
            _list = list;
        }

        public SPForm this[PAGETYPE type] { get { return new SPForm(_list.ParentWeb, _list.FormUrl(type), type); } }

        public int Count { get { return 3; } }

        public IEnumerator<SPForm> GetEnumerator()
        {
            yield return this[PAGETYPE.PAGE_DISPLAYFORM];
            yield return this[PAGETYPE.PAGE_EDITFORM];
            yield return this[PAGETYPE.PAGE_NEWFORM];
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPDocumentLibrary : SPList
    {
        internal SPDocumentLibrary(SPWeb web, Guid id, string title, string rootFolderUrl, SPListTemplateType template)
            : base(web, id, title, rootFolderUrl, template)
        {
        }

        public string DocumentTemplateUrl { get { return RootFolderUrl + "/Forms/template.doc"; } }

        public bool IsCatalog { get { return false; } }
    }
}
