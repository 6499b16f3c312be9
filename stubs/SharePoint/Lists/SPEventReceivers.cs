// Stand-in for SharePoint's event receivers: the receivers bound to a list (or web) are created
// by reflection from their assembly and class names and called synchronously when items are added,
// updated or deleted, before ("-ing", with AfterProperties and Cancel) and after ("-ed").
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Microsoft.SharePoint
{
    public enum SPEventReceiverType
    {
        InvalidReceiver = -1,
        ItemAdding = 1, ItemUpdating = 2, ItemDeleting = 3, ItemCheckingIn = 4, ItemCheckingOut = 5,
        ItemUncheckingOut = 6, ItemAttachmentAdding = 7, ItemAttachmentDeleting = 8, ItemFileMoving = 9,
        FieldAdding = 101, FieldUpdating = 102, FieldDeleting = 103,
        SiteDeleting = 201, WebDeleting = 202, WebMoving = 203,
        ItemAdded = 10001, ItemUpdated = 10002, ItemDeleted = 10003, ItemCheckedIn = 10004, ItemCheckedOut = 10005,
        ItemUncheckedOut = 10006, ItemAttachmentAdded = 10007, ItemAttachmentDeleted = 10008, ItemFileMoved = 10009,
        FieldAdded = 10101, FieldUpdated = 10102, FieldDeleted = 10103,
        SiteDeleted = 10201, WebDeleted = 10202, WebMoved = 10203
    }

    public enum SPEventReceiverStatus { Continue = 0, CancelNoError = 1, CancelWithError = 2, CancelWithRedirectUrl = 3 }

    public class SPEventReceiverDefinition
    {
        internal SPEventReceiverDefinition(SPEventReceiverDefinitionCollection owner, SPEventReceiverType type, string assembly, string className)
        {
            Owner = owner;
            Id = Guid.NewGuid();
            Type = type;
            Assembly = assembly;
            Class = className;
        }

        internal SPEventReceiverDefinitionCollection Owner { get; private set; }

        public Guid Id { get; internal set; }

        public string Name { get; set; }

        public SPEventReceiverType Type { get; set; }

        public string Assembly { get; set; }

        public string Class { get; set; }

        public int SequenceNumber { get; set; }

        public string Data { get; set; }

        public void Update()
        {
            Administration.SPFarm.Local.Save();
        }

        public void Delete()
        {
            Owner.Remove(this);
        }
    }

    public class SPEventReceiverDefinitionCollection : IEnumerable<SPEventReceiverDefinition>, IEnumerable
    {
        private readonly List<SPEventReceiverDefinition> _definitions = new List<SPEventReceiverDefinition>();
        private readonly SPList _list;
        private readonly SPWeb _web;

        internal SPEventReceiverDefinitionCollection(SPList list)
        {
            _list = list;
            _web = list.ParentWeb;
        }

        internal SPEventReceiverDefinitionCollection(SPWeb web)
        {
            _web = web;
        }

        public int Count { get { return _definitions.Count; } }

        public SPEventReceiverDefinition this[int index] { get { return _definitions[index]; } }

        public SPEventReceiverDefinition this[Guid eventReceiverId] { get { return _definitions.Find(d => d.Id == eventReceiverId); } }

        public void Add(SPEventReceiverType receiverType, string assembly, string className)
        {
            _definitions.Add(new SPEventReceiverDefinition(this, receiverType, assembly, className));
            Administration.SPFarm.Local.Save();
        }

        /// <summary>
        /// In SharePoint a definition made this way joins the collection only when its Update is
        /// called. Here it joins at once, before Type, Assembly and Class are set.
        /// </summary>
        public SPEventReceiverDefinition Add()
        {
            SPEventReceiverDefinition definition = new SPEventReceiverDefinition(this, SPEventReceiverType.InvalidReceiver, null, null);
            _definitions.Add(definition);
            return definition;
        }

        internal void Load(SPEventReceiverDefinition definition)
        {
            _definitions.Add(definition);
        }

        internal void Remove(SPEventReceiverDefinition definition)
        {
            _definitions.Remove(definition);
            Administration.SPFarm.Local.Save();
        }

        /// <summary>Calls each receiver bound to this event; for "-ing" events returns the properties (a receiver may cancel).</summary>
        internal SPItemEventProperties Fire(SPEventReceiverType type, SPListItem item, string attachment)
        {
            if (SPEventReceiverBase.FiringDisabled)
            {
                return null;
            }
            // Receivers run in the order they were added, unlike SharePoint, which orders them by
            // SequenceNumber. The "-ed" events also run here within the same call, while
            // SharePoint runs them asynchronously unless the definition is made synchronous.
            List<SPEventReceiverDefinition> bound = _definitions.FindAll(d => d.Type == type);
            if (bound.Count == 0)
            {
                return null;
            }
            SPItemEventProperties properties = new SPItemEventProperties(type, item);
            foreach (SPEventReceiverDefinition definition in bound)
            {
                SPItemEventReceiver receiver = Create(definition) as SPItemEventReceiver;
                if (receiver == null)
                {
                    continue;
                }
                properties.ReceiverData = definition.Data;
                receiver.Dispatch(type, properties);
                if (properties.Cancel || properties.Status != SPEventReceiverStatus.Continue)
                {
                    throw new SPException(string.IsNullOrEmpty(properties.ErrorMessage) ? "An event receiver has canceled the request." : properties.ErrorMessage);
                }
            }
            return properties;
        }

        private static object Create(SPEventReceiverDefinition definition)
        {
            Type type = System.Type.GetType(definition.Class + ", " + definition.Assembly, false);
            if (type == null)
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = assembly.GetType(definition.Class, false);
                    if (type != null)
                    {
                        break;
                    }
                }
            }
            return type == null ? null : Activator.CreateInstance(type);
        }

        public IEnumerator<SPEventReceiverDefinition> GetEnumerator() { return new List<SPEventReceiverDefinition>(_definitions).GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPEventReceiverBase
    {
        [ThreadStatic]
        private static int s_disabled;

        internal static bool FiringDisabled { get { return s_disabled > 0; } }

        public bool EventFiringEnabled
        {
            get { return s_disabled == 0; }
            set { s_disabled = value ? 0 : 1; }
        }

        protected void DisableEventFiring()
        {
            s_disabled = 1;
        }

        protected void EnableEventFiring()
        {
            s_disabled = 0;
        }
    }

    public class SPItemEventReceiver : SPEventReceiverBase
    {
        internal void Dispatch(SPEventReceiverType type, SPItemEventProperties properties)
        {
            // Other types, such as ItemCheckingIn, ItemCheckedOut, ItemFileMoving or
            // ItemAttachmentAdding, call no handler in this stub, while SharePoint's item receiver
            // has handlers for them.
            switch (type)
            {
                case SPEventReceiverType.ItemAdding: ItemAdding(properties); break;
                case SPEventReceiverType.ItemAdded: ItemAdded(properties); break;
                case SPEventReceiverType.ItemUpdating: ItemUpdating(properties); break;
                case SPEventReceiverType.ItemUpdated: ItemUpdated(properties); break;
                case SPEventReceiverType.ItemDeleting: ItemDeleting(properties); break;
                case SPEventReceiverType.ItemDeleted: ItemDeleted(properties); break;
                case SPEventReceiverType.ItemAttachmentAdded: ItemAttachmentAdded(properties); break;
                case SPEventReceiverType.ItemAttachmentDeleted: ItemAttachmentDeleted(properties); break;
            }
        }

        public virtual void ItemAdding(SPItemEventProperties properties) { }

        public virtual void ItemAdded(SPItemEventProperties properties) { }

        public virtual void ItemUpdating(SPItemEventProperties properties) { }

        public virtual void ItemUpdated(SPItemEventProperties properties) { }

        public virtual void ItemDeleting(SPItemEventProperties properties) { }

        public virtual void ItemDeleted(SPItemEventProperties properties) { }

        public virtual void ItemAttachmentAdded(SPItemEventProperties properties) { }

        public virtual void ItemAttachmentDeleted(SPItemEventProperties properties) { }
    }

    public class SPItemEventDataCollection : IEnumerable
    {
        private readonly Hashtable _values = new Hashtable(StringComparer.OrdinalIgnoreCase);
        private readonly Hashtable _changes = new Hashtable(StringComparer.OrdinalIgnoreCase);

        internal void Load(string name, string value)
        {
            _values[name] = value;
        }

        /// <summary>The values a receiver set, to be written to the item.</summary>
        internal Hashtable Changes { get { return _changes; } }

        public object this[string key]
        {
            get { return _values[key]; }
            set
            {
                _values[key] = value;
                _changes[key] = value;
            }
        }

        public void ChangedProperties()
        {
        }

        public IEnumerator GetEnumerator() { return _values.GetEnumerator(); }
    }

    public class SPItemEventProperties : IDisposable
    {
        private readonly SPListItem _item;

        internal SPItemEventProperties(SPEventReceiverType type, SPListItem item)
        {
            EventType = type;
            _item = item;
            AfterProperties = new SPItemEventDataCollection();
            BeforeProperties = new SPItemEventDataCollection();
            foreach (SPField field in item.ParentList.Fields)
            {
                string value = item.GetStored(field.InternalName);
                if (value != null)
                {
                    AfterProperties.Load(field.InternalName, value);
                }
                if (item.Data != null && item.Data.Values.TryGetValue(field.InternalName, out value))
                {
                    BeforeProperties.Load(field.InternalName, value);
                }
            }
            SPUser user = item.ParentList.ParentWeb.CurrentUser;
            UserLoginName = user == null ? "SHAREPOINT\\system" : user.LoginName;
            UserDisplayName = user == null ? "System Account" : user.Name;
        }

        public SPEventReceiverType EventType { get; private set; }

        public SPItemEventDataCollection AfterProperties { get; private set; }

        public SPItemEventDataCollection BeforeProperties { get; private set; }

        public SPListItem ListItem { get { return _item.ID == 0 ? null : _item; } }

        public int ListItemId { get { return _item.ID; } }

        public SPList List { get { return _item.ParentList; } }

        public Guid ListId { get { return _item.ParentList.ID; } }

        public string ListTitle { get { return _item.ParentList.Title; } }

        public SPWeb Web { get { return _item.ParentList.ParentWeb; } }

        public Guid WebId { get { return Web.ID; } }

        public Guid SiteId { get { return Web.Site.ID; } }

        public string WebUrl { get { return Web.Url; } }

        public string RelativeWebUrl { get { return Web.ServerRelativeUrl; } }

        public string UserLoginName { get; private set; }

        public string UserDisplayName { get; private set; }

        public string ReceiverData { get; internal set; }

        public bool Cancel { get; set; }

        public string ErrorMessage { get; set; }

        public SPEventReceiverStatus Status { get; set; }

        public string RedirectUrl { get; set; }

        /// <summary>
        /// Returns the list's own web in this stub, unlike SharePoint, which opens a new SPWeb that
        /// the caller must dispose.
        /// </summary>
        public SPWeb OpenWeb()
        {
            return Web;
        }

        public SPSite OpenSite()
        {
            return new SPSite(SiteId);
        }

        public void Dispose()
        {
        }
    }

    public class SPWebEventReceiver : SPEventReceiverBase
    {
        public virtual void WebMoved(SPWebEventProperties properties) { }

        public virtual void WebDeleting(SPWebEventProperties properties) { }

        public virtual void WebDeleted(SPWebEventProperties properties) { }
    }

    public class SPWebEventProperties
    {
        internal SPWebEventProperties(SPWeb web)
        {
            Web = web;
        }

        public SPWeb Web { get; private set; }

        public Guid WebId { get { return Web.ID; } }

        public Guid SiteId { get { return Web.Site.ID; } }
    }

    public partial class SPWeb
    {
        private SPEventReceiverDefinitionCollection _eventReceivers;

        public SPEventReceiverDefinitionCollection EventReceivers
        {
            get { return _eventReceivers ?? (_eventReceivers = new SPEventReceiverDefinitionCollection(this)); }
        }
    }
}
