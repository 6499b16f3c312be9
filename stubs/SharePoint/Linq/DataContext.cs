// Stand-in for LINQ to SharePoint's data context: the lists of the web at its URL as entity lists.
// An entity list's items are mapped to entities by the entity class's attributes (columns,
// lookups, custom mappings), one tracked entity per item; a query over it is answered by LINQ to
// Objects over those entities (SPLinqProvider), with lookups and member calls on empty values
// giving no match as a CAML query would. SubmitChanges writes inserted, changed and deleted
// entities back to the list items.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Microsoft.SharePoint.Linq
{
    public class DataContext : IDisposable
    {
        private readonly Dictionary<string, IEntityListCore> _lists = new Dictionary<string, IEntityListCore>(StringComparer.OrdinalIgnoreCase);
        private readonly List<object> _inserts = new List<object>();
        private readonly List<object> _deletes = new List<object>();
        private readonly List<object> _changed = new List<object>();
        private readonly Dictionary<object, IEntityListCore> _owners = new Dictionary<object, IEntityListCore>(ReferenceComparer.Instance);
        private SPSite _site;
        private SPWeb _web;

        public DataContext(string requestUrl)
        {
            Web = requestUrl;
            ObjectTrackingEnabled = true;
        }

        /// <summary>The URL of the web the context reads.</summary>
        public string Web { get; private set; }

        /// <summary>
        /// This stub stores the value but never reads it. In LINQ to SharePoint, setting it to
        /// false makes the context read-only and refuses inserts, deletes and SubmitChanges. Here,
        /// entities are still tracked and written.
        /// </summary>
        public bool ObjectTrackingEnabled { get; set; }

        /// <summary>
        /// This stub never writes to it. LINQ to SharePoint writes the CAML of each query it runs
        /// to this writer.
        /// </summary>
        public System.IO.TextWriter Log { get; set; }

        internal SPWeb SPWeb
        {
            get
            {
                if (_web == null)
                {
                    _site = new SPSite(Web);
                    _web = _site.OpenWeb();
                }
                return _web;
            }
        }

        public virtual EntityList<T> GetList<T>(string listName)
        {
            IEntityListCore list;
            if (!_lists.TryGetValue(listName, out list))
            {
                list = new EntityList<T>(this, SPWeb.Lists[listName]);
                _lists[listName] = list;
            }
            return (EntityList<T>)list;
        }

        /// <summary>The entity list of a list named in an association, made for its entity class.</summary>
        internal IEntityListCore ListFor(string listName, Type entityType)
        {
            IEntityListCore list;
            if (!_lists.TryGetValue(listName, out list))
            {
                list = (IEntityListCore)typeof(DataContext).GetMethod("GetList").MakeGenericMethod(entityType).Invoke(this, new object[] { listName });
            }
            return list;
        }

        internal void Track(object entity, IEntityListCore owner)
        {
            _owners[entity] = owner;
            INotifyPropertyChanged notifying = entity as INotifyPropertyChanged;
            if (notifying != null)
            {
                notifying.PropertyChanged += OnEntityChanged;
            }
        }

        private void OnEntityChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!_changed.Contains(sender) && !_inserts.Contains(sender))
            {
                _changed.Add(sender);
                SetState(sender, EntityState.ToBeUpdated);
            }
        }

        internal void Insert(object entity, IEntityListCore owner)
        {
            if (!_inserts.Contains(entity))
            {
                _inserts.Add(entity);
                _owners[entity] = owner;
                SetState(entity, EntityState.ToBeInserted);
            }
        }

        internal void Delete(object entity, IEntityListCore owner)
        {
            if (_inserts.Remove(entity))
            {
                SetState(entity, EntityState.Deleted);
                return;
            }
            if (!_deletes.Contains(entity))
            {
                _deletes.Add(entity);
                _owners[entity] = owner;
                SetState(entity, EntityState.ToBeDeleted);
            }
        }

        internal static void SetState(object entity, EntityState state)
        {
            ITrackEntityState tracked = entity as ITrackEntityState;
            if (tracked != null)
            {
                tracked.EntityState = state;
            }
        }

        public void SubmitChanges()
        {
            SubmitChanges(ConflictMode.FailOnFirstConflict);
        }

        public void SubmitChanges(ConflictMode failureMode)
        {
            // The conflict mode is ignored and no item version is compared before writing. LINQ to
            // SharePoint detects items changed since they were read and reports them as change
            // conflicts.
            SPWeb web = SPWeb;
            bool unsafeUpdates = web.AllowUnsafeUpdates;
            web.AllowUnsafeUpdates = true;
            try
            {
                while (_inserts.Count > 0)
                {
                    InsertNow(_inserts[0]);
                }
                foreach (object entity in _changed.ToArray())
                {
                    _changed.Remove(entity);
                    if (!_deletes.Contains(entity))
                    {
                        _owners[entity].Write(entity, false);
                        SetState(entity, EntityState.Unchanged);
                    }
                }
                foreach (object entity in _deletes.ToArray())
                {
                    _deletes.Remove(entity);
                    _owners[entity].Remove(entity);
                    _owners.Remove(entity);
                    SetState(entity, EntityState.Deleted);
                }
            }
            finally
            {
                web.AllowUnsafeUpdates = unsafeUpdates;
            }
        }

        /// <summary>Adds a pending entity's item now (before an entity that looks it up is written).</summary>
        internal void InsertNow(object entity)
        {
            if (_inserts.Remove(entity))
            {
                _owners[entity].Write(entity, true);
                Track(entity, _owners[entity]);
                SetState(entity, EntityState.Unchanged);
            }
        }

        internal bool IsPendingInsert(object entity)
        {
            return _inserts.Contains(entity);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_site != null)
            {
                _site.Dispose();
            }
        }

        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            internal static readonly ReferenceComparer Instance = new ReferenceComparer();

            public new bool Equals(object x, object y) { return ReferenceEquals(x, y); }

            public int GetHashCode(object obj) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj); }
        }
    }

    public enum ConflictMode { ContinueOnConflict, FailOnFirstConflict }

    /// <summary>Stand-in only: the non-generic side of an entity list, used by the context.</summary>
    internal interface IEntityListCore
    {
        /// <summary>The tracked entity of the list's item with this id, mapped when first asked for.</summary>
        object EntityById(int id);

        /// <summary>The entities whose lookup column (by internal name) holds this id.</summary>
        IEnumerable EntitiesLookingUp(string column, int id);

        /// <summary>Writes an entity to its item (a new item when inserting).</summary>
        void Write(object entity, bool insert);

        void Remove(object entity);

        /// <summary>The whole list as tracked entities.</summary>
        IQueryable Snapshot();
    }

    public sealed class EntityList<T> : IOrderedQueryable<T>, IEntityListCore
    {
        private readonly DataContext _context;
        private readonly SPList _list;
        private readonly Dictionary<int, T> _tracked = new Dictionary<int, T>();

        internal EntityList(DataContext context, SPList list)
        {
            _context = context;
            _list = list;
        }

        public DataContext DataContext { get { return _context; } }

        public Type ElementType { get { return typeof(T); } }

        public Expression Expression { get { return Expression.Constant(this); } }

        public IQueryProvider Provider { get { return SPLinqProvider.Singleton; } }

        public void InsertOnSubmit(T entity)
        {
            _context.Insert(entity, this);
        }

        public void InsertAllOnSubmit(IEnumerable<T> entities)
        {
            foreach (T entity in entities.ToList())
            {
                InsertOnSubmit(entity);
            }
        }

        public void DeleteOnSubmit(T entity)
        {
            _context.Delete(entity, this);
        }

        public void DeleteAllOnSubmit(IEnumerable<T> entities)
        {
            foreach (T entity in entities.ToList())
            {
                DeleteOnSubmit(entity);
            }
        }

        public void RecycleOnSubmit(T entity)
        {
            // In this stub the item is deleted for good. LINQ to SharePoint's RecycleOnSubmit
            // moves it to the recycle bin instead.
            DeleteOnSubmit(entity);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Entities().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        private List<T> Entities()
        {
            List<T> entities = new List<T>();
            foreach (SPListItem item in _list.Items)
            {
                entities.Add(Map(item));
            }
            return entities;
        }

        IQueryable IEntityListCore.Snapshot()
        {
            return Entities().AsQueryable();
        }

        object IEntityListCore.EntityById(int id)
        {
            T entity;
            if (_tracked.TryGetValue(id, out entity))
            {
                return entity;
            }
            SPItemData data = _list.FindData(id);
            return data == null ? null : (object)Map(new SPListItem(_list, data));
        }

        IEnumerable IEntityListCore.EntitiesLookingUp(string column, int id)
        {
            List<T> entities = new List<T>();
            foreach (SPListItem item in _list.Items)
            {
                if (LookupId(Read(item, column)) == id)
                {
                    entities.Add(Map(item));
                }
            }
            return entities;
        }

        /// <summary>The item's tracked entity, or a new one with the item's values.</summary>
        private T Map(SPListItem item)
        {
            T entity;
            if (_tracked.TryGetValue(item.ID, out entity))
            {
                return entity;
            }
            entity = (T)Activator.CreateInstance(typeof(T), true);
            _tracked[item.ID] = entity;
            SPItemMappingInfo mapping = SPItemMappingInfo.Get(typeof(T));
            ReadColumns(entity, item, mapping, false);
            foreach (SPItemMappingInfo.Association association in mapping.Associations)
            {
                AttachLoader(entity, item, association);
            }
            ICustomMapping custom = entity as ICustomMapping;
            if (custom != null)
            {
                custom.MapFrom(item);
            }
            _context.Track(entity, this);
            DataContext.SetState(entity, EntityState.Unchanged);
            return entity;
        }

        private static void ReadColumns(object entity, SPListItem item, SPItemMappingInfo mapping, bool readOnlyOnly)
        {
            foreach (SPItemMappingInfo.Column column in mapping.Columns)
            {
                if (readOnlyOnly && !column.Attribute.ReadOnly)
                {
                    continue;
                }
                object value = Read(item, column.Attribute.Name);
                if (column.Attribute.IsLookupId)
                {
                    int id = LookupId(value);
                    value = id > 0 ? (object)id : null;
                }
                else if (column.Attribute.IsLookupValue && value is string && ((string)value).Contains(";#"))
                {
                    value = new SPFieldLookupValue((string)value).LookupValue;
                }
                column.Storage.SetValue(entity, Convert(value, column.Storage.FieldType));
            }
        }

        private void AttachLoader(object entity, SPListItem item, SPItemMappingInfo.Association association)
        {
            object holder = association.Storage.GetValue(entity);
            if (holder == null)
            {
                return;
            }
            DataContext context = _context;
            AssociationAttribute attribute = association.Attribute;
            Type target = association.Target;
            if (attribute.MultivalueType == AssociationType.Backward)
            {
                int id = item.ID;
                Func<IEnumerable> load = () => context.ListFor(attribute.List, target).EntitiesLookingUp(attribute.Name, id);
                holder.GetType().GetField("Loader", BindingFlags.NonPublic | BindingFlags.Instance)
                    .SetValue(holder, typeof(EntityList<T>).GetMethod("TypedLoader", BindingFlags.NonPublic | BindingFlags.Static)
                        .MakeGenericMethod(target).Invoke(null, new object[] { load }));
            }
            else
            {
                int id = LookupId(Read(item, attribute.Name));
                if (id <= 0)
                {
                    holder.GetType().GetField("Loader", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(holder, null);
                    return;
                }
                Func<object> load = () => context.ListFor(attribute.List, target).EntityById(id);
                holder.GetType().GetField("Loader", BindingFlags.NonPublic | BindingFlags.Instance)
                    .SetValue(holder, typeof(EntityList<T>).GetMethod("TypedRefLoader", BindingFlags.NonPublic | BindingFlags.Static)
                        .MakeGenericMethod(target).Invoke(null, new object[] { load }));
            }
        }

        private static Func<IEnumerable<TTarget>> TypedLoader<TTarget>(Func<IEnumerable> load)
        {
            return () => load().Cast<TTarget>();
        }

        private static Func<TTarget> TypedRefLoader<TTarget>(Func<object> load) where TTarget : class
        {
            return () => (TTarget)load();
        }

        void IEntityListCore.Write(object entity, bool insert)
        {
            SPItemMappingInfo mapping = SPItemMappingInfo.Get(entity.GetType());
            SPListItem item = insert ? _list.AddItem() : _list.GetItemById((int)mapping.Id.Storage.GetValue(entity));
            foreach (SPItemMappingInfo.Column column in mapping.Columns)
            {
                ColumnAttribute attribute = column.Attribute;
                if (attribute.ReadOnly || attribute.IsLookupValue)
                {
                    continue;
                }
                object value = column.Storage.GetValue(entity);
                item[attribute.Name] = value;
            }
            foreach (SPItemMappingInfo.Association association in mapping.Associations)
            {
                if (association.Attribute.MultivalueType == AssociationType.Backward || association.Attribute.ReadOnly)
                {
                    continue;
                }
                object holder = association.Storage.GetValue(entity);
                if (holder == null || !(bool)holder.GetType().GetProperty("IsLoaded", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(holder, null))
                {
                    continue;
                }
                object target = holder.GetType().GetMethod("GetEntity").Invoke(holder, null);
                if (target != null && _context.IsPendingInsert(target))
                {
                    _context.InsertNow(target);
                }
                item[association.Attribute.Name] = target == null ? null : (object)IdOf(target);
            }
            ICustomMapping custom = entity as ICustomMapping;
            if (custom != null)
            {
                custom.MapTo(item);
            }
            item.Update();
            if (insert)
            {
                _tracked[item.ID] = (T)entity;
            }
            ReadColumns(entity, _list.GetItemById(item.ID), mapping, true);
            if (insert)
            {
                foreach (SPItemMappingInfo.Association association in mapping.Associations)
                {
                    if (association.Attribute.MultivalueType == AssociationType.Backward)
                    {
                        AttachLoader(entity, item, association);
                    }
                }
            }
        }

        void IEntityListCore.Remove(object entity)
        {
            int id = IdOf(entity);
            _tracked.Remove(id);
            if (_list.FindData(id) != null)
            {
                _list.GetItemById(id).Delete();
            }
        }

        private static int IdOf(object entity)
        {
            SPItemMappingInfo mapping = SPItemMappingInfo.Get(entity.GetType());
            object id = mapping.Id == null ? null : mapping.Id.Storage.GetValue(entity);
            if (id == null)
            {
                throw new InvalidOperationException("The entity has no item yet: submit it first.");
            }
            return System.Convert.ToInt32(id, CultureInfo.InvariantCulture);
        }

        /// <summary>A column's value, or null for a column the list does not have.</summary>
        private static object Read(SPListItem item, string column)
        {
            try
            {
                return item[column];
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        private static int LookupId(object value)
        {
            if (value == null)
            {
                return 0;
            }
            if (value is int)
            {
                return (int)value;
            }
            SPFieldLookupValue lookup = value as SPFieldLookupValue;
            if (lookup == null)
            {
                string text = System.Convert.ToString(value, CultureInfo.InvariantCulture);
                if (text.Length == 0)
                {
                    return 0;
                }
                lookup = new SPFieldLookupValue(text);
            }
            return lookup.LookupId;
        }

        private static object Convert(object value, Type type)
        {
            if (value == null)
            {
                return null;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(string))
            {
                return System.Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (value is string && ((string)value).Length == 0)
            {
                return null;
            }
            if (target == typeof(bool) && value is string)
            {
                return (string)value == "1" || string.Equals((string)value, "true", StringComparison.OrdinalIgnoreCase);
            }
            return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Answers queries over entity lists: each entity list in the expression is replaced by its
    /// entities, and the query runs through LINQ to Objects (a text's Contains ignoring case, as
    /// CAML's does).
    /// </summary>
    internal sealed class SPLinqProvider : IQueryProvider
    {
        public static SPLinqProvider Singleton = new SPLinqProvider();

        public IQueryable CreateQuery(Expression expression)
        {
            Type element = expression.Type.GetInterfaces().Concat(new[] { expression.Type })
                .First(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>)).GetGenericArguments()[0];
            return (IQueryable)Activator.CreateInstance(typeof(SPQueryable<>).MakeGenericType(element), this, expression);
        }

        public IQueryable<TElement> CreateQuery<TElement>(Expression expression)
        {
            return new SPQueryable<TElement>(this, expression);
        }

        public object Execute(Expression expression)
        {
            // No CAML is built. Each entity list in the query becomes a snapshot of all its items'
            // entities, and the whole query is compiled and run in memory. Query shapes that LINQ
            // to SharePoint rejects or splits into a second in-memory stage, such as joins across
            // lists or methods it cannot translate, therefore run here without error.
            return Expression.Lambda(new ListReplacer().Visit(expression)).Compile().DynamicInvoke();
        }

        public TResult Execute<TResult>(Expression expression)
        {
            return (TResult)Execute(expression);
        }

        /// <summary>Puts each entity list's entities in its place; member reads and calls on null give the default.</summary>
        private sealed class ListReplacer : ExpressionVisitor
        {
            private static readonly MethodInfo StringContains = typeof(string).GetMethod("Contains", new[] { typeof(string) });
            private static readonly MethodInfo StringIndexOf = typeof(string).GetMethod("IndexOf", new[] { typeof(string), typeof(StringComparison) });

            protected override Expression VisitConstant(ConstantExpression node)
            {
                IEntityListCore list = node.Value as IEntityListCore;
                return list == null ? node : Expression.Constant(list.Snapshot());
            }

            protected override Expression VisitMember(MemberExpression node)
            {
                Expression inner = Visit(node.Expression);
                Expression access = node.Update(inner);
                return NeedsGuard(inner) ? Guard(inner, access) : access;
            }

            protected override Expression VisitMethodCall(MethodCallExpression node)
            {
                Expression instance = Visit(node.Object);
                Expression call = node.Update(instance, Visit(node.Arguments));
                if (node.Method == StringContains)
                {
                    // CAML's Contains ignores case.
                    call = Expression.GreaterThanOrEqual(Expression.Call(instance, StringIndexOf, ((MethodCallExpression)call).Arguments[0],
                        Expression.Constant(StringComparison.OrdinalIgnoreCase)), Expression.Constant(0));
                }
                return NeedsGuard(instance) ? Guard(instance, call) : call;
            }

            private static bool NeedsGuard(Expression inner)
            {
                return inner != null && !inner.Type.IsValueType && inner.NodeType != ExpressionType.Constant && inner.NodeType != ExpressionType.Parameter;
            }

            private static Expression Guard(Expression inner, Expression access)
            {
                return Expression.Condition(Expression.ReferenceEqual(inner, Expression.Constant(null, inner.Type)), Expression.Default(access.Type), access);
            }
        }
    }

    internal sealed class SPQueryable<T> : IOrderedQueryable<T>
    {
        private readonly SPLinqProvider _provider;

        public SPQueryable(SPLinqProvider provider, Expression expression)
        {
            _provider = provider;
            Expression = expression;
        }

        public Type ElementType { get { return typeof(T); } }

        public Expression Expression { get; private set; }

        public IQueryProvider Provider { get { return _provider; } }

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)_provider.Execute(Expression)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
