// Stand-in for SharePoint's persisted configuration objects: an id, a name, a property bag and
// Update(), which writes the whole farm to its data file (see SPFarm).
using System;
using System.Collections;

namespace Microsoft.SharePoint.Administration
{
    public abstract class SPPersistedObject
    {
        private readonly Hashtable _properties = new Hashtable();

        protected SPPersistedObject() : this(null, Guid.NewGuid())
        {
        }

        protected SPPersistedObject(string name, Guid id)
        {
            Name = name;
            Id = id;
        }

        public Guid Id { get; internal set; }

        public string Name { get; set; }

        public virtual string DisplayName { get { return Name; } }

        public Hashtable Properties { get { return _properties; } }

        public virtual SPFarm Farm { get { return SPFarm.Local; } }

        public virtual void Update()
        {
            SPFarm.Local.Save();
        }

        public virtual void Update(bool ensure)
        {
            Update();
        }
    }
}
