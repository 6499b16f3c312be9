// Stand-in for LINQ to SharePoint's association holders: EntityRef<T> (a lookup to one entity) and
// EntitySet<T> (the entities whose lookups point at an entity). Each is loaded from its list when
// first read; changes raise Changing/Changed and Sync (Added/Removed) so that the entity on the
// other side follows. A change made from inside a holder's own Sync handlers is the echo of that
// change coming back and is ignored.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Linq
{
    public sealed class EntityRef<T> : ICloneable where T : class
    {
        private T _entity;
        private bool _loaded;
        private bool _syncing;

        /// <summary>Stand-in only: reads the looked-up entity from its list (set by the data context).</summary>
        internal Func<T> Loader;

        public event EventHandler<AssociationChangedEventArgs<T>> OnSync;

        public event EventHandler OnChanged;

        public event EventHandler OnChanging;

        internal bool IsLoaded { get { return _loaded; } }

        public T GetEntity()
        {
            if (!_loaded)
            {
                _loaded = true;
                _entity = Loader == null ? null : Loader();
            }
            return _entity;
        }

        public void SetEntity(T entity)
        {
            if (_syncing)
            {
                return;
            }
            T old = GetEntity();
            if (ReferenceEquals(old, entity))
            {
                return;
            }
            if (OnChanging != null)
            {
                OnChanging(this, EventArgs.Empty);
            }
            _entity = entity;
            _syncing = true;
            try
            {
                if (OnSync != null && old != null)
                {
                    OnSync(this, new AssociationChangedEventArgs<T>(old, AssociationChangedState.Removed));
                }
                if (OnSync != null && entity != null)
                {
                    OnSync(this, new AssociationChangedEventArgs<T>(entity, AssociationChangedState.Added));
                }
            }
            finally
            {
                _syncing = false;
            }
            if (OnChanged != null)
            {
                OnChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>The entity referred to now, kept as the original value before a change.</summary>
        public object Clone()
        {
            return GetEntity();
        }
    }

    public sealed class EntitySet<T> : ICollection<T>, IList, ICloneable where T : class
    {
        private readonly List<T> _items = new List<T>();
        private bool _loaded;
        private bool _syncing;

        /// <summary>Stand-in only: reads the entities from their list (set by the data context).</summary>
        internal Func<IEnumerable<T>> Loader;

        public event EventHandler<AssociationChangedEventArgs<T>> OnSync;

        public event EventHandler OnChanged;

        public event EventHandler OnChanging;

        private List<T> Items
        {
            get
            {
                if (!_loaded)
                {
                    _loaded = true;
                    if (Loader != null)
                    {
                        foreach (T item in Loader())
                        {
                            if (!_items.Contains(item))
                            {
                                _items.Add(item);
                            }
                        }
                    }
                }
                return _items;
            }
        }

        public int Count { get { return Items.Count; } }

        public bool IsReadOnly { get { return false; } }

        public T this[int index] { get { return Items[index]; } }

        public void Add(T item)
        {
            if (_syncing || item == null || Items.Contains(item))
            {
                return;
            }
            Change(() => _items.Add(item), item, AssociationChangedState.Added);
        }

        public bool Remove(T item)
        {
            if (_syncing || item == null || !Items.Contains(item))
            {
                return false;
            }
            Change(() => _items.Remove(item), item, AssociationChangedState.Removed);
            return true;
        }

        /// <summary>Replaces the set's entities with these.</summary>
        public void Assign(IEnumerable<T> entities)
        {
            List<T> wanted = new List<T>(entities ?? new T[0]);
            foreach (T item in Items.ToArray())
            {
                if (!wanted.Contains(item))
                {
                    Remove(item);
                }
            }
            foreach (T item in wanted)
            {
                Add(item);
            }
        }

        private void Change(Action change, T item, AssociationChangedState state)
        {
            if (OnChanging != null)
            {
                OnChanging(this, EventArgs.Empty);
            }
            change();
            _syncing = true;
            try
            {
                if (OnSync != null)
                {
                    OnSync(this, new AssociationChangedEventArgs<T>(item, state));
                }
            }
            finally
            {
                _syncing = false;
            }
            if (OnChanged != null)
            {
                OnChanged(this, EventArgs.Empty);
            }
        }

        public void Clear()
        {
            Assign(new T[0]);
        }

        public bool Contains(T item)
        {
            return Items.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            Items.CopyTo(array, arrayIndex);
        }

        /// <summary>A copy of the set (its entities as they are now), kept as the original value before a change.</summary>
        public object Clone()
        {
            EntitySet<T> copy = new EntitySet<T>();
            copy._items.AddRange(Items);
            copy._loaded = true;
            return copy;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)Items.ToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        #region IList (non-generic)

        bool IList.IsFixedSize { get { return false; } }

        object IList.this[int index] { get { return Items[index]; } set { throw new NotSupportedException(); } }

        int IList.Add(object value) { Add((T)value); return Items.IndexOf((T)value); }

        bool IList.Contains(object value) { return Contains(value as T); }

        int IList.IndexOf(object value) { return Items.IndexOf(value as T); }

        void IList.Insert(int index, object value) { Add((T)value); }

        void IList.Remove(object value) { Remove(value as T); }

        void IList.RemoveAt(int index) { Remove(Items[index]); }

        bool ICollection.IsSynchronized { get { return false; } }

        object ICollection.SyncRoot { get { return _items; } }

        void ICollection.CopyTo(Array array, int index) { ((ICollection)Items).CopyTo(array, index); }

        #endregion
    }
}
