using System;
using System.Collections.Generic;
using System.Web.UI;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;

namespace CysaRix.SharePoint.Common
{
    /// <summary>
    /// Wrapper for one of the SharePoint object's types (SPWeb, SPFolder, SPList, SPFile)
    /// This class supports serialization (to allow easy transfer between client and server over AJAX call),
    /// also defines standard convention for IDisposable pattern (when dealing with SP objects)
    /// ObjectType, Web, List, Folder, File properties allow access to original SP wrapper objects
    /// </summary>
    public class SPObject :  IDisposable
    {
        // Keys used for JavaScript serialization
        private const string SP_WEB_KEY = "SPWeb";
        private const string SP_LIST_KEY = "SPList";
        private const string SP_FOLDER_KEY = "SPFolder";
        private const string SP_FILE_KEY = "SPFile";
        protected const string PARAMETERS_SEPARATOR = "?";
        protected const string KEY_VALUE_SEPARATOR = ":";

        /// <summary>
        /// Type detection walks this table in order and takes the first key that, followed by ":",
        /// starts the serialized value. No key plus ":" is a prefix of another, so the order does
        /// not change the result. The leading key always names the object's own type, because any
        /// "SPWeb:" part is appended after "?".
        /// </summary>
        static readonly KeyValuePair<string, ESPObjectType>[] Keys = new KeyValuePair<string, ESPObjectType>[]
        {
            new KeyValuePair<string, ESPObjectType>(SP_WEB_KEY, ESPObjectType.SPWeb),
            new KeyValuePair<string, ESPObjectType>(SP_LIST_KEY, ESPObjectType.SPList),
            new KeyValuePair<string, ESPObjectType>(SP_FOLDER_KEY, ESPObjectType.SPFolder),
            new KeyValuePair<string, ESPObjectType>(SP_FILE_KEY, ESPObjectType.SPFile)
        };

        /// <summary>
        /// Invalid ID, used to make sure we do not try to innitiate objects that do not contain valid Id's
        /// </summary>
        private static readonly Guid INVALID_ID = new Guid(uint.MaxValue, ushort.MaxValue, ushort.MaxValue, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff);

        #region Member variables

        private SPSite _site;
        private SPWeb _web;

        private SPList _list;
        private SPFolder _folder;
        private SPFile _file;

        private Guid _siteID = Guid.Empty;

        private Guid _webID = Guid.Empty;
        private Guid _listID = Guid.Empty;
        private Guid _folderID = Guid.Empty;
        private Guid _fileID = Guid.Empty;
        private Guid _listItemID = Guid.Empty;

        /// <summary>
        /// Objects built from a SharePoint object set this at once. Objects built from a string
        /// leave it null until ObjectType is first read.
        /// </summary>
        private ESPObjectType? _nodeType = null;        // null indicates dirty flag - the value needs to be deserialized

        private string _iconUrl = string.Empty;
        private string _iconToolTip = string.Empty;

        private string _serializedValue = string.Empty;

        private bool _isDisposed = false;
        /// <summary>
        /// Set only once Web has opened and checked a web itself, so Dispose never closes a web it
        /// was handed from elsewhere.
        /// </summary>
        private bool _webNeedsDisposal = false; //only need to call dispose if we opened the web ourselves using site.openweb()
        /// <summary>
        /// Stays false when the context site is reused. The context site belongs to the request and
        /// must not be disposed here.
        /// </summary>
        private bool _siteNeedDisposal = false; //only dispose if we created the instance - otherwise the object will be disposed before we use it
        #endregion

        #region Constructors & Disposers

        /// <summary>
        /// Initializes a new instance of SPObject, deserialization should be called separately
        /// </summary>
        /// <param name="serializedValue">serialized value of the SP object</param>
        protected SPObject(string serializedValue)
        {
            // Parsing is lazy. Nothing is read from the string until ObjectType or an ID property
            // is first requested.
            this._serializedValue = serializedValue;
        }

        /// <summary>
        /// Will initialize the object by the serialized value, providing a custom SiteID
        /// </summary>
        /// <param name="serializedValue">Initial serialized value of this instance</param>
        /// <param name="siteID">SiteID referenced by this instance</param>
        protected SPObject(string serializedValue, Guid siteID)
            : this(serializedValue)
        {
            this._siteID = siteID;
        }

        /// <summary>
        /// Will initialize the object by the serialized value, providing a custom SiteID
        /// </summary>
        /// <param name="serializedValue">Initial serialized value of this instance</param>
        /// <param name="site">Site referenced by this instance</param>
        protected SPObject(string serializedValue, SPSite site)
            : this(serializedValue)
        {
            this._site = site;
        }

        /// <summary>
        /// Initializes a new instance of SPObject, based on .Net wrapper
        /// </summary>
        /// <param name="web">wrapper for an SPWeb object</param>
        public SPObject(SPWeb web)
        {
            _nodeType = ESPObjectType.SPWeb;
            _webID = web.ID;

            // The site ID is stored so that a deserialized copy built on another site collection
            // can still open the right SPSite.
            _siteID = web.Site.ID;
        }
        /// <summary>
        /// Initializes a new instance of SPObject, based on .Net wrapper
        /// </summary>
        /// <param name="list">wrapper for an SPList object</param>
        public SPObject(SPList list)
        {
            _nodeType = ESPObjectType.SPList;
            _webID = list.ParentWeb.ID;
            _listID = list.ID;

            // Only the list and web IDs are kept. Serialize writes the list ID followed by the web
            // ID.
            _siteID = list.ParentWeb.Site.ID;
        }

        /// <summary>
        /// Initializes a new instance of SPObject, based on .Net wrapper
        /// </summary>
        /// <param name="folder">wrapper for an SPFolder object</param>
        public SPObject(SPFolder folder)
        {
            _nodeType = ESPObjectType.SPFolder;
            _webID = folder.ParentWeb.ID;
            // Folders are identified by UniqueId within their web. No list ID is stored; List
            // later recovers it through Folder.ParentListId.
            _folderID = folder.UniqueId;

            _siteID = folder.ParentWeb.Site.ID;
        }

        /// <summary>
        /// Initializes a new instance of SPObject, based on .Net wrapper
        /// </summary>
        /// <param name="file">wrapper for an SPFile object</param>
        public SPObject(SPFile file)
        {
            _nodeType = ESPObjectType.SPFile;
            _webID = file.ParentFolder.ParentWeb.ID;
            _fileID = file.UniqueId;

            _siteID = file.ParentFolder.ParentWeb.Site.ID;
        }
        #endregion
        /// <summary>
        /// Joins two URL parts with exactly one "/" between them. For example, "/_layouts/images/"
        /// + "/a.png" gives "/_layouts/images/a.png", and "x" + "y" gives "x/y". Only one trailing
        /// slash matters here, because TrimEnd runs only when the second part starts with "/".
        /// </summary>
        internal static string ConcatUrls(string firstPart, string secondPart)
        {
            if (firstPart.EndsWith("/", StringComparison.OrdinalIgnoreCase))
            {
                if (secondPart.StartsWith("/", StringComparison.OrdinalIgnoreCase))
                    firstPart = firstPart.TrimEnd("/".ToCharArray());
                return firstPart + secondPart;
            }
            else
            {
                if (secondPart.StartsWith("/", StringComparison.OrdinalIgnoreCase))
                    return firstPart + secondPart;
                return firstPart + "/" + secondPart;
            }
        }
        public static SPObject Deserialize(string serializedValue)
        {
            return new SPObject(serializedValue);
        }
        public static SPObject Deserialize(string serializedValue, Guid siteID)
        {
            return new SPObject(serializedValue, siteID);
        }
        public static SPObject Deserialize(string serializedValue, SPSite site)
        {
            return new SPObject(serializedValue, site);
        }
        #region Normalized SPObject ID access

        /// <summary>
        /// Guid.Empty means "not read yet". The value is looked up in the serialized string on
        /// first access. A key that is absent or does not parse yields INVALID_ID, not Empty, so
        /// the lookup is not repeated. For example, "SPList:g1?SPWeb:g2" gives WebID g2.
        /// </summary>
        protected Guid WebID
        {
            get
            {
                if (_webID == Guid.Empty)
                {
                    this._webID = DeserializeGuidParameter(SP_WEB_KEY);
                }
                return _webID;
            }
        }

        protected Guid ListID
        {
            get
            {
                if (_listID == Guid.Empty)
                {
                    this._listID = DeserializeGuidParameter(SP_LIST_KEY);
                }
                return _listID;
            }
        }

        protected Guid FolderID
        {
            get
            {
                if (_folderID == Guid.Empty)
                {
                    this._folderID = DeserializeGuidParameter(SP_FOLDER_KEY);
                }
                return _folderID;
            }
        }

        protected Guid FileID
        {
            get
            {
                if (_fileID == Guid.Empty)
                {
                    this._fileID = DeserializeGuidParameter(SP_FILE_KEY);
                }
                return _fileID;
            }
        }

        /// <summary>
        /// Will return the SPSite referenced by this object
        /// </summary>
        internal SPSite Site
        {
            get 
            {
                if (_site == null)
                {
                    // Empty or matching IDs reuse the request's site instead of opening a second
                    // SPSite for the same collection.
                    if (_siteID == Guid.Empty || _siteID == SPContext.Current.Site.ID)
                    {
                        _site = SPContext.Current.Site;
                    }
                    else
                    {
                        // If the site cannot be opened, _site stays null. A later OpenWeb call
                        // then fails inside the Web callback's catch, and Web returns null.
                        try
                        {
                            _site = new SPSite(_siteID);
                            _siteNeedDisposal = true;
                        }
                        catch
                        {
                            // no need to catch this error
                        }
                    }
                }

                return _site;
            }
        }

        /// <summary>
        /// Gets or Sets the identifier references by this object
        /// </summary>
        public Guid ID
        {
            get
            {
                Guid result = Guid.Empty;
                switch (this.ObjectType)
                {
                    case ESPObjectType.SPWeb:
                        result = this.WebID;
                        break;
                    case ESPObjectType.SPList:
                        result = this.ListID;
                        break;
                    case ESPObjectType.SPFolder:
                        result = this.FolderID;
                        break;
                    case ESPObjectType.SPFile:
                        result = this.FileID;
                        break;
                    default:
                        break;
                }
                return result;
            }
        }

        /// <summary>
        /// Url to the icon representing this object
        /// </summary>
        public string IconUrl
        {
            get
            {
                // lazy initialization
                if (string.IsNullOrEmpty(_iconUrl))
                    this.GetIconInfo();
                return _iconUrl;
            }
            set
            {
                _iconUrl = value;
            }
        }

        /// <summary>
        /// Object type for this node (SPFile, SPFolder, SPWeb, SPList)
        /// </summary>
        public ESPObjectType ObjectType
        {
            get
            {
                if (!_nodeType.HasValue)
                    DeserializeObjectType();
                return _nodeType.Value;
            }
        }

        /// <summary>
        /// Wrapper for SPWeb (based of serialized value). Will be null if this node isn't a web
        /// </summary>
        public SPWeb Web
        {
            get 
            {

                // The delegates are built lazily, so no closure is created when the web is already
                // cached or the ID is unusable.
                SPSecurity.CodeToRunElevated callback = null;
                SecurityUtility.CatchAccessDenied errorHandler = null;
                // lazy initialization
                if (_web == null && this.WebID != Guid.Empty && this.WebID != INVALID_ID)
                {
                    if (callback == null) callback = delegate
                    {
                        try
                        {
                            _web = Site.OpenWeb(this.WebID);
                        }
                        catch
                        {
                            _web = null;
                        }
                    };

                    if (errorHandler == null) errorHandler = delegate(UnauthorizedAccessException ex)
                    {
                        _web = null;
                    };

                    // Opens the web through SecurityUtility. An UnauthorizedAccessException during
                    // opening is handled by clearing _web, so the caller sees null, not an
                    // exception.
                    SecurityUtility.RunWithoutAccessDenied(callback, errorHandler);

                    if (_web != null)
                    {
                        // Opening can succeed for users who may not read the web. The permission
                        // check happens afterwards, and the web is disposed before the throw so it
                        // is not left open.
                        if (!_web.DoesUserHavePermissions(SPBasePermissions.ViewListItems))
                        {
                            _web.Dispose();
                            _web = null;

                            throw new UnauthorizedAccessException();
                        }

                        // Checked after permissions, so a user without rights gets
                        // UnauthorizedAccessException even when the web is also missing.
                        if (!_web.Exists)
                        {
                            _web.Dispose();
                            _web = null;

                            throw new System.IO.FileNotFoundException();
                        }
                        // Only set on the success path. The two throw paths above have already
                        // disposed their web.
                        _webNeedsDisposal = true;
                    }
                }
                return _web;
            }
        }

        /// <summary>
        /// Wrapper for SPList (based of serialized value). Will be null if this node isn't a list
        /// </summary>
        public SPList List
        {
            get
            {
                // Reading Web can itself throw UnauthorizedAccessException or
                // FileNotFoundException before any list lookup happens.
                if (this._list == null && this.Web != null)
                {
                    switch (ObjectType)
                    {
                        case ESPObjectType.SPList:
                            if (this.ListID != Guid.Empty && this.ListID != INVALID_ID)
                            {
                                // Due to performance reasons, we can not use the web.Lists.GetList directly,
                                // it will try to enumerate through all list, folders, files until we get required object (list)

                                // Access denied issue is also possible when we are trying to get access to list under Current Web (user has full access)
                                // but it has an unique permissions with a target user set to no access. SP considers this normal operation

                                // List reference will remain null still, and UnauthorisedAccessException will be thrown
                                _list = Utility.GetListById(Web.Lists, this.ListID);
                            }
                            break;
                        case ESPObjectType.SPFolder:
                            // For a folder or file the list is taken from the parent item, so the
                            // serialized form never needs to carry a list ID for these types.
                            if (this.Folder != null)
                            {
                                // ParentListID returns proper value even if our custom serialization didn't contain a ListId value
                                _list = Utility.GetListById(Web.Lists, this.Folder.ParentListId);
                            }
                            break;
                        case ESPObjectType.SPFile:
                            if (this.File != null)
                            {
                                // ParentListID returns proper value even if our custom serialization didn't contain a ListId value
                                _list = Utility.GetListById(this.Web.Lists, this.File.ParentFolder.ParentListId);
                            }
                            break;
                        default:
                            break;
                    }

                    // Any branch that leaves _list null ends here. This includes a web node, for
                    // which no case assigns a list.
                    if (this._list == null)
                    {
                        throw new System.IO.FileNotFoundException();
                    }

                    // A list can deny access even when its web allows it, so the check is repeated
                    // at list level.
                    if (this._list != null && !this._list.DoesUserHavePermissions(SPBasePermissions.ViewListItems))
                    {
                        this._list = null;
                        throw new UnauthorizedAccessException();
                    }
                }
                return this._list;
            }
        }

        /// <summary>
        /// Wrapper for SPFolder (based of serialized value). Will be null if this node isn't a folder
        /// </summary>
        public SPFolder Folder
        {
            get
            {
                SPSecurity.CodeToRunElevated callback = null;
                if (this._folder == null)
                {
                    // Web is read before FolderID, so a web access failure surfaces first.
                    if (ObjectType == ESPObjectType.SPFolder && this.Web != null && this.FolderID != Guid.Empty && this.FolderID != INVALID_ID)
                    {
                        if (callback == null) callback = delegate
                        {
                            try
                            {
                                this._folder = Web.GetFolder(this.FolderID);
                            }
                            catch (SPException)
                            {
                                // SPException is thrown in cases of: Missing Folder and Access Denied
                                // SPException has no inner exceptions explaining reasons. We could, as a work around generate
                                // exception and check exception message. But neither of those is 100% perfect

                                // As an option, may be we need to open the parent folder and enumerate
                                // but this is going to be a massive performance hit

                                // We can catch it (the only possible case that is important to us is "Access Denied", lets hope it will cover all cases)
                                // but we can't access the .ErrorCode is for some reason is returned as (general error),
                                // also, no internal Exception objects
                            }

                            // if object was returned, but SP "Object" is corrput
                            // this will throw exception
                            try
                            {
                                if (_folder != null)
                                {
                                    // Reading Name forces SharePoint to load the folder. A stale
                                    // handle fails here with FileNotFoundException, not later at
                                    // the caller.
                                    string tst = _folder.Name;
                                }
                            }
                            catch (System.IO.FileNotFoundException ex)
                            {
                                _folder = null;
                                throw ex;
                            }

                            // A missing folder is reported as UnauthorizedAccessException, the
                            // same as a denied one, so callers cannot tell the two apart.
                            if (_folder != null && !_folder.Exists)
                            {
                                _folder = null;

                                throw new UnauthorizedAccessException();
                            }
                        };
                        SecurityUtility.RunWithoutAccessDenied(callback);
                    }
                    else if (ObjectType == ESPObjectType.SPFile)
                    {
                        // For a file node the folder is the file's parent. Reading File performs
                        // the file's own access checks first.
                        if (this.File != null)
                        {
                            _folder = File.ParentFolder;
                        }
                    }
                }
                return _folder;
            }
        }

        /// <summary>
        /// Wrapper for SPFile (based of serialized value). Will be null if this node isn't a file
        /// </summary>
        public SPFile File
        {
            get
            {
                SPSecurity.CodeToRunElevated callback = null;
                if (this._file == null)
                {
                    if (ObjectType == ESPObjectType.SPFile && Web != null && this.FileID != Guid.Empty && this.FileID != INVALID_ID)
                    {
                        if (callback == null) callback = delegate
                        {
                            try
                            {
                                this._file = Web.GetFile(this.FileID);
                            }
                            catch (SPException)
                            {
                                // SPException is thrown in cases of: Missing Folder and Access Denied

                                // SPException has no inner exceptions explaining reasons. We could, as a work around generate
                                // exception and check exception message. But neither of those is 100% perfect

                                // As an option, may be we need to open the parent folder and enumerate
                                // but this is going to be a massive performance hit

                                // We can catch it (the only possible case that is important to us is "Access Denied", lets hope it will cover all cases)
                                // but we can't access the .ErrorCode is for some reason is returned as (general error),
                                // also, no internal Exception objects
                            }

                            // if object was returned, but SP Object is corrput
                            // this will throw exception
                            try
                            {
                                if (_file != null)
                                {
                                    // Reading Name forces the file to load, so a broken reference
                                    // is detected inside the elevated callback.
                                    string tst = _file.Name;
                                }
                            }
                            catch (System.IO.FileNotFoundException ex)
                            {
                                _file = null;
                                throw ex;
                            }

                            // Double Check
                            // http://msdn.microsoft.com/en-us/library/microsoft.sharepoint.spfile.exists.aspx
                            // As stated here, .Exists will always return true, until first accessing .Item property
                            if (_file != null && !_file.Exists)
                            {
                                _file = null;

                                throw new UnauthorizedAccessException();
                            }
                        };
                        SecurityUtility.RunWithoutAccessDenied(callback);
                    }
                }
                return _file;
            }
        }

        /// <summary>
        /// Gets SPObject serialized representation of a file
        /// (either instance of SPFile or SPFolder)
        /// </summary>
        /// <param name="fileUrl"></param>
        /// <param name="throwError"></param>
        /// <returns></returns>
        public static Object GetFileOrFolderByUrl(string fileUrl, bool throwError)
        {
            Object result = null;
            // The SPSite constructor needs an absolute URL to find the right site collection. The
            // relative form is still what GetFileOrFolderObject receives.
            string fullUrl = CysaRix.SharePoint.Common.Utility.Url.GetAbsoluteUrl(fileUrl, SPContext.Current.Site);
            SecurityUtility.RunWithoutAccessDenied(delegate()
            {
                SPSite site = null;
                SPWeb web = null;
                try
                {   //entire operation must be done under ElevatedPrivileges (you can only access a file/folder by fullUrl if you open the site with adminToken
                    // The site and web stay open while a file or folder is returned, because the
                    // returned SPFile or SPFolder depends on them. They are disposed when nothing is found.
                    site = new SPSite(fullUrl);
                    web = site.OpenWeb();
                    result = web.GetFileOrFolderObject(fileUrl);
                }
                catch (Exception)
                {
                    // Something wrong did happen
                }
                // With throwError false, a lookup failure simply returns null.
                if (result == null)
                {
                    if (web != null) web.Dispose();
                    if (site != null) site.Dispose();
                    if (throwError)
                        throw new System.IO.FileNotFoundException();
                }

                // Double Check
                // http://msdn.microsoft.com/en-us/library/microsoft.sharepoint.spfile.exists.aspx
                // As stated here, .Exists will always return true, until first accessing .Item property
                try
                {
                    // Reading Name forces the object to load, as in the File and Folder getters.
                    if (result is SPFile)
                    {
                        string tst = ((SPFile)result).Name;
                    }
                    else if (result is SPFolder)
                    {
                        string tst = ((SPFolder)result).Name;
                    }
                    else if (throwError)
                    {
                        result = null;
                        throw new System.IO.FileNotFoundException();
                    }
                }
                catch (System.IO.FileNotFoundException ex)
                {
                    // Clears the result so a failed load never leaves a half-valid object behind
                    // when throwError is false.
                    result = null;
                    if (throwError)
                        throw ex;
                }

            });
            return result;
        }
        #endregion

        #region SPObject Properties
        /// <summary>
        /// Friendly name for this object (Web.Title, List.Title, FileName, FolderName)
        /// </summary>
        public virtual string Title
        {
            get
            {
                string title = string.Empty;
                switch (ObjectType)
                {
                    case ESPObjectType.SPWeb:
                        if (Web != null) title = Web.Title;
                        break;
                    case ESPObjectType.SPList:
                        if (List != null) title = List.Title;
                        break;
                    case ESPObjectType.SPFolder:
                        if (Folder != null) title = Folder.Name;
                        break;
                    case ESPObjectType.SPFile:
                        if (File != null) title = File.Name;
                        break;
                    default:
                        // For a string that matched no key, the raw serialized text becomes the
                        // display title.
                        title = this._serializedValue;
                        break;
                }
                return title;
            }
            set
            {
                throw new NotSupportedException();
            }
        }
        /// <summary>
        /// Returns false for the Unknown type. For known types, reading the getter may throw
        /// instead of returning false, because Web, List, Folder and File raise access and
        /// not-found exceptions.
        /// </summary>
        public virtual bool IsValide
        {
            get
            {
                bool result = false;
                switch (ObjectType)
                {
                    case ESPObjectType.SPWeb:
                        result = (Web != null);
                        break;
                    case ESPObjectType.SPList:
                        result = (List != null);
                        break;
                    case ESPObjectType.SPFolder:
                        result = (Folder != null);
                        break;
                    case ESPObjectType.SPFile:
                        result = (File != null);
                        break;
                }
                return result;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        ///  ServerRelative URL for this object (web.url, list.url, folder.url, file.url)
        /// </summary>
        public virtual string Url
        {
            get
            {
                string url = string.Empty;
                switch (ObjectType)
                {
                    case ESPObjectType.SPWeb:
                        if (this.Web != null) url = Web.ServerRelativeUrl;
                        break;
                    case ESPObjectType.SPList:
                        // List and folder URLs are web-relative, so they are combined with the
                        // web's server-relative URL. For example, "/sites/a" + "Shared Documents"
                        // gives "/sites/a/Shared Documents".
                        if (this.List != null) url = SPUrlUtility.CombineUrl(Web.ServerRelativeUrl, List.RootFolder.Url);
                        break;
                    case ESPObjectType.SPFolder:
                        if (this.Folder != null) url = SPUrlUtility.CombineUrl(Web.ServerRelativeUrl, Folder.Url);
                        break;
                    case ESPObjectType.SPFile:
                        if (this.File != null) url = SPUrlUtility.CombineUrl(Web.ServerRelativeUrl, File.Url);
                        break;
                }
                return url;
            }
            set
            {
                throw new NotSupportedException();
            }
        }
        #endregion

        #region Serialization
        /// <summary>
        /// Serializes SPObject into a string that can be used later, see Deserialize() method
        /// </summary>
        /// <returns>Serialized SPObject</returns>
        public virtual string Serialize()
        {
            // Lazy initialization
            if (String.IsNullOrEmpty(this._serializedValue))
            {
                switch (this.ObjectType)
                {
                    case ESPObjectType.SPWeb:
                        this._serializedValue = this.SerializeWebID();
                        break;
                    case ESPObjectType.SPList:
                        this._serializedValue = this.SerializeListID();
                        break;
                    case ESPObjectType.SPFolder:
                        this._serializedValue = this.SerializeFolderID();
                        break;
                    case ESPObjectType.SPFile:
                        this._serializedValue = this.SerializeFileID();
                        break;
                    // Unknown leaves the value empty, so the next call tries again and still
                    // returns an empty string.
                    default:
                        // Unknown value is not allowed, we will just return empty string.
                        this._serializedValue = string.Empty;
                        break;
                }
            }
            return this._serializedValue;
        }
        #endregion

        #region IDisposable Pattern (http://msdn.microsoft.com/en-us/library/b1yfkh5e.aspx)

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool isDisposing)
        {
            if (!_isDisposed)
            {
                if (isDisposing)
                {
                    // Disposes only what this instance opened, according to the flags. References
                    // are cleared either way.
                    if (_webNeedsDisposal && _web != null)
                    {
                        _web.Dispose();
                        _webNeedsDisposal = false;
                    }

                    if (_siteNeedDisposal && _site != null)
                    {
                        _site.Dispose();
                        _siteNeedDisposal = false;        
                    }
                }

                // When run from the finalizer, these references are only dropped, not disposed.
                _web = null;
                _site = null;

                _isDisposed = true;
            }
        }

        ~SPObject()
        {
            Dispose(false);
        }
        #endregion

        #region Javascript Serialization
        /// <summary>
        /// Converts object into JavaScript (used for the client/server AJAX communication)
        /// </summary>
        /// <returns>JavaScript code that will result in a valid client DocItem object</returns>
        public virtual string ToJavaScript()
        {
            string result = string.Empty;

            if (this.IsValide)
            {
                // Title is read before IsValide's object is used in the script. Each getter may
                // throw, so a node that fails here produces an exception, not an empty entry.
                string n = this.Title;  // Must Call to set title
                // Every field is quoted, because titles and URLs can contain quotes or backslashes
                // that would break the generated script.
                result = string.Format("new DocItem(\"{0}\", \"{1}\", \"{2}\", \"{3}\")",
                    Common.JavaScriptSerializer.JavaScriptString.QuoteString(this.IconUrl),
                    Common.JavaScriptSerializer.JavaScriptString.QuoteString(this.Url),
                    Common.JavaScriptSerializer.JavaScriptString.QuoteString(this.Title),
                    Common.JavaScriptSerializer.JavaScriptString.QuoteString(this.Serialize()));
            }
            return result;
        }
        #endregion

        #region Object Overrides (Equals, GetHashCode, overloaded operators)

        /// <summary>
        /// Fixed version of SPObject.Equals (compares serialized values)
        /// </summary>
        /// <param name="obj">object to compare with </param>
        /// <returns>true if both objects hold the same underlying SPObject</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (Object.ReferenceEquals(this, obj))
                return true;

            SPObject rightValue = obj as SPObject;

            if (rightValue == null)
                return false;

            // Two objects are equal when their serialized strings match ordinally. A value built
            // from a web and a hand-written string for the same web compare equal only if the Guid
            // text, its casing and the order of the parts are identical.
            return (this.Serialize().Equals(rightValue.Serialize(), StringComparison.Ordinal));
        }

        public override int GetHashCode()
        {
            // Uses the same string as Equals, so equal objects always hash alike.
            return this.Serialize().GetHashCode();
        }

        public static bool operator ==(SPObject x, SPObject y)
        {
            // Both null gives true. A null left side with a non-null right side gives false, and
            // otherwise Equals decides.
            return (Object.Equals(x, null) && Object.Equals(y, null) || !Object.Equals(x, null) && x.Equals(y));
        }

        public static bool operator !=(SPObject x, SPObject y)
        {
            return (Object.Equals(x, null) && !Object.Equals(y, null) || !Object.Equals(x, null) && !x.Equals(y));
        }
        #endregion

        #region Protected helper methods
        protected virtual string SerializeWebID()
        {
            // Guid.ToString uses the hyphenated lower-case form, for example "SPWeb:" followed by
            // a 36-character Guid.
            return (SP_WEB_KEY + KEY_VALUE_SEPARATOR + this._webID.ToString());
        }

        protected virtual string SerializeListID()
        {
            // The own key comes first and the web part after "?". DeserializeObjectType relies on
            // this order, and the Web getter relies on the "SPWeb" part.
            return (SP_LIST_KEY + KEY_VALUE_SEPARATOR + this._listID.ToString() + PARAMETERS_SEPARATOR + SerializeWebID());
        }

        protected virtual string SerializeFolderID()
        {
            return (SP_FOLDER_KEY + KEY_VALUE_SEPARATOR + this._folderID.ToString() + PARAMETERS_SEPARATOR + SerializeWebID());
        }

        protected virtual string SerializeFileID()
        {
           return (SP_FILE_KEY + KEY_VALUE_SEPARATOR + this._fileID.ToString() + PARAMETERS_SEPARATOR + SerializeWebID());
        }

        protected virtual void DeserializeObjectType()
        {
            if (!string.IsNullOrEmpty(this._serializedValue))
            {
                // Try to deserialize based on defined KEYs (SPWeb, SPList, SPFolder, SPFile)
                for (int i = 0; i < Keys.Length; i++)
                {
                    // Matches at the start only. An "SPWeb:" that appears after "?" in a list
                    // value does not make it a web.
                    if (this._serializedValue.StartsWith(Keys[i].Key + KEY_VALUE_SEPARATOR))
                    {
                        this._nodeType = Keys[i].Value;
                        return;
                    }
                }
            }
            // An empty or unrecognized string becomes Unknown. The property getters then take
            // their default branches.
            this._nodeType = ESPObjectType.Unknown;
        }

        protected virtual Guid DeserializeGuidParameter(string paramName)
        {
            Guid result = Guid.Empty;

            string temp = DeserializeParameter(paramName);

            if (!string.IsNullOrEmpty(paramName))
            {
                try
                {
                    // Guid(string) throws on empty or malformed text. An absent key therefore ends
                    // up as INVALID_ID.
                    result = new Guid(temp);

                }
                catch (Exception)
                {
                    result = INVALID_ID;
                }
            }
            return result;
        }

        protected virtual string DeserializeParameter(string paramName)
        {
            string result = DeserializeParameter(this._serializedValue, paramName);
            return result;
        }

        /// <summary>
        /// Returns the text between "key:" and the next "?", or up to the end of the string. For
        /// example, in "SPFile:abc?SPWeb:def" the "SPWeb" value starts at index 17 and, with no "?"
        /// after it, is 3 characters long: "def". An absent key gives an empty string.
        /// </summary>
        public static string DeserializeParameter(string serializedValue, string paramName)
        {
            string result = string.Empty;
            if (!string.IsNullOrEmpty(serializedValue))
            {
                // IndexOf is a plain substring search, so it also matches the key inside a longer
                // name. The first occurrence wins.
                int parameterStart = serializedValue.IndexOf(paramName + KEY_VALUE_SEPARATOR);
                if (parameterStart > -1)
                {
                    parameterStart += (paramName.Length + KEY_VALUE_SEPARATOR.Length);

                    int parameterEnd = serializedValue.IndexOf(PARAMETERS_SEPARATOR, parameterStart);

                    int paramLength = 0;

                    if (parameterEnd > parameterStart)
                    {
                        paramLength = parameterEnd - parameterStart;
                    }
                    else
                    {
                        paramLength = serializedValue.Length - parameterStart;
                    }

                    result = serializedValue.Substring(parameterStart, paramLength);
                }
            }
            return result;
        }

        protected virtual void GetIconInfo()
        {
            if (Web != null)
            {
                switch (ObjectType)
                {
                    case ESPObjectType.SPWeb:
                        Pair iconPair = SPUtility.MapWebToIcon(Web);
                        // MapWebToIcon can return null. A fixed icon is used so the page never
                        // gets an empty URL.
                        if (iconPair == null)
                            this._iconUrl = "/_layouts/Images/SharePointFoundation16.png";
                        else
                            this._iconUrl = SPObject.ConcatUrls("/_layouts/images/", (string)iconPair.First);
                        break;
                    case ESPObjectType.SPList:
                        if (List != null)
                            this._iconUrl = List.ImageUrl;
                        break;
                    case ESPObjectType.SPFolder:
                        if (Folder != null)
                            this._iconUrl = "/_layouts/Images/folder.gif";
                        break;
                    case ESPObjectType.SPFile:
                        if (File != null)
                        {
                            SPWeb web = File.ParentFolder.ParentWeb;
                            string progID = string.Empty;
                            try
                            {
                                // ProgID can throw SPException for some files. An empty ProgID
                                // falls back to mapping by file extension alone.
                                progID = (File.ProgID == null ? string.Empty : File.ProgID);
                            }
                            catch (SPException)
                            {
                                progID = string.Empty;
                            }
                            this._iconUrl = SPObject.ConcatUrls("/_layouts/images/", SPUtility.MapToIcon(web, File.ServerRelativeUrl, progID));
                        }
                        break;
                    default:
                        // Reached only when Web is non-null but the type is Unknown. When Web is
                        // null, _iconUrl stays empty and the lookup is retried on the next read.
                        this._iconUrl = "/_layouts/Images/warn_lg.gif";
                        break;
                }
            }
        }
        #endregion

    }
}
