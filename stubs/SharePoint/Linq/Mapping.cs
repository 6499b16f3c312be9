// Stand-in for LINQ to SharePoint's mapping types (Microsoft.SharePoint.Linq): the attributes
// SPMetal writes on entity classes, the entity interfaces, and the mapping of an entity class
// read from those attributes (SPItemMappingInfo, cached per class as SharePoint does).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Microsoft.SharePoint.Linq
{
    /// <summary>
    /// Entity attributes, interfaces and enums are declared here, and SPItemMappingInfo turns an
    /// entity type into lists of mapped columns and associations. It scans the type's public and
    /// non-public instance properties, including attributes inherited through overrides. Each
    /// Storage name is looked up as an instance field, public or not, on the type and then on each
    /// base type, and a name found nowhere throws InvalidOperationException. A column named "ID" is
    /// also kept as Id. An association's Target is the first generic argument of its storage
    /// field's type. Get builds each mapping once per type under a lock and creates the cache again
    /// whenever it is null.
    /// </summary>
    public enum AssociationType { Single, Multi, Backward }

    public enum EntityState { Unchanged, ToBeInserted, ToBeUpdated, ToBeDeleted, Deleted, ToBeRecycled, Recycled }

    public enum RefreshMode { KeepChanges, KeepCurrentValues, OverwriteCurrentValues }

    public enum AssociationChangedState { Added, Removed }

    public interface ITrackEntityState
    {
        EntityState EntityState { get; set; }
    }

    public interface ITrackOriginalValues
    {
        IDictionary<string, object> OriginalValues { get; }
    }

    public interface ICustomMapping
    {
        void MapFrom(object listItem);

        void MapTo(object listItem);

        void Resolve(RefreshMode mode, object originalListItem, object databaseListItem);
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ListAttribute : Attribute
    {
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = false)]
    public sealed class ContentTypeAttribute : Attribute
    {
        public string Name { get; set; }

        public string Id { get; set; }

        public string List { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true, Inherited = false)]
    public sealed class DerivedEntityClassAttribute : Attribute
    {
        public Type Type { get; set; }
    }

    /// <summary>A list column mapped to a property, its value kept in the Storage field.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ColumnAttribute : Attribute
    {
        public string Name { get; set; }

        public string Storage { get; set; }

        public bool ReadOnly { get; set; }

        public string FieldType { get; set; }

        public bool Required { get; set; }

        public bool IsLookupId { get; set; }

        public bool IsLookupValue { get; set; }

        public bool IsVersion { get; set; }
    }

    /// <summary>A lookup column (Single) or the lookups of another list pointing here (Backward).</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class AssociationAttribute : Attribute
    {
        public string Name { get; set; }

        public string Storage { get; set; }

        public AssociationType MultivalueType { get; set; }

        public string List { get; set; }

        public bool ReadOnly { get; set; }
    }

    /// <summary>The columns an entity's ICustomMapping.MapFrom reads itself.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CustomMappingAttribute : Attribute
    {
        public string[] Columns { get; set; }
    }

    public sealed class AssociationChangedEventArgs<T> : EventArgs
    {
        public AssociationChangedEventArgs(T item, AssociationChangedState state)
        {
            Item = item;
            State = state;
        }

        public T Item { get; private set; }

        public AssociationChangedState State { get; private set; }
    }

    /// <summary>The columns and associations of an entity class, read from its attributes.</summary>
    internal sealed class SPItemMappingInfo
    {
        // Rebuilt when set to null (as callers that reset LINQ to SharePoint's caches do).
        private static Dictionary<Type, SPItemMappingInfo> cachedMappings;
        private static readonly object s_lock = new object();

        internal sealed class Column
        {
            internal ColumnAttribute Attribute;
            internal FieldInfo Storage;
        }

        internal sealed class Association
        {
            internal AssociationAttribute Attribute;
            internal FieldInfo Storage;
            internal Type Target;
        }

        internal readonly List<Column> Columns = new List<Column>();
        internal readonly List<Association> Associations = new List<Association>();
        internal Column Id;

        internal static SPItemMappingInfo Get(Type type)
        {
            lock (s_lock)
            {
                if (cachedMappings == null)
                {
                    cachedMappings = new Dictionary<Type, SPItemMappingInfo>();
                }
                SPItemMappingInfo info;
                if (!cachedMappings.TryGetValue(type, out info))
                {
                    info = new SPItemMappingInfo(type);
                    cachedMappings[type] = info;
                }
                return info;
            }
        }

        private SPItemMappingInfo(Type type)
        {
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                ColumnAttribute column = (ColumnAttribute)Attribute.GetCustomAttribute(property, typeof(ColumnAttribute), true);
                if (column != null)
                {
                    Column mapped = new Column { Attribute = column, Storage = FindField(type, column.Storage) };
                    Columns.Add(mapped);
                    if (column.Name == "ID")
                    {
                        Id = mapped;
                    }
                }
                AssociationAttribute association = (AssociationAttribute)Attribute.GetCustomAttribute(property, typeof(AssociationAttribute), true);
                if (association != null)
                {
                    FieldInfo storage = FindField(type, association.Storage);
                    Associations.Add(new Association { Attribute = association, Storage = storage, Target = storage.FieldType.GetGenericArguments()[0] });
                }
            }
        }

        private static FieldInfo FindField(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    return field;
                }
            }
            throw new InvalidOperationException("The storage field '" + name + "' of " + type.FullName + " does not exist.");
        }
    }
}
