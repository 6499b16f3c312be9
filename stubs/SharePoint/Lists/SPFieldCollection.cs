// Stand-in for SharePoint's field collections of a list or a web (site columns). Each field is
// kept as its schema XML; as in SharePoint, each request gets its own field objects, created from
// the type named there (by reflection for custom types, with the (SPFieldCollection, fieldName)
// constructor), and a field's changes are kept when it is updated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;

namespace Microsoft.SharePoint
{
    public class SPFieldCollection : IEnumerable<SPField>, IEnumerable
    {
        private readonly List<XmlElement> _schemas = new List<XmlElement>();
        private readonly Dictionary<string, XmlElement> _pending = new Dictionary<string, XmlElement>();
        private int _version;

        [ThreadStatic]
        private static Hashtable s_threadScope;

        /// <summary>The objects of this request (or, outside a request, of this thread) and the version they were made from.</summary>
        private sealed class Scope
        {
            internal int Version;
            internal List<SPField> Fields;
        }

        private Scope CurrentScope
        {
            get
            {
                System.Web.HttpContext context = System.Web.HttpContext.Current;
                IDictionary items = context != null ? context.Items : (s_threadScope ?? (s_threadScope = new Hashtable()));
                Scope scope = items[this] as Scope;
                if (scope == null || scope.Version != _version)
                {
                    scope = new Scope { Version = _version, Fields = new List<SPField>() };
                    items[this] = scope;
                    foreach (XmlElement schema in _schemas.ToArray())
                    {
                        scope.Fields.Add(CreateFieldObject(Copy(schema)));
                    }
                }
                return scope;
            }
        }

        private List<SPField> _fields { get { return CurrentScope.Fields; } }

        private static XmlElement Copy(XmlElement schema)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement copy = (XmlElement)doc.ImportNode(schema, true);
            doc.AppendChild(copy);
            return copy;
        }

        /// <summary>The stored schemas of the collection's fields.</summary>
        internal IEnumerable<XmlElement> Schemas { get { return _schemas; } }

        /// <summary>Keeps a field's changes (its Update): its schema replaces the stored one.</summary>
        internal void Commit(SPField field)
        {
            Scope scope = CurrentScope;
            int index = _schemas.FindIndex(schema => schema.GetAttribute("ID") == field._schema.GetAttribute("ID"));
            if (index < 0)
            {
                return;
            }
            string before = TitleOf(_schemas[index]);
            if (before != field.Title)
            {
                // As in SharePoint, the formulas of the collection (its own included) name a renamed column by its new name.
                List<XmlElement> schemas = new List<XmlElement>(_schemas) { field._schema };
                schemas.AddRange(_fields.ConvertAll(each => each._schema));
                foreach (XmlElement schema in schemas)
                {
                    foreach (XmlElement formula in new[] { schema["Formula"], schema["Validation"] })
                    {
                        if (formula != null)
                        {
                            formula.InnerText = SPCalculatedFormula.Rename(formula.InnerText, before, field.Title);
                        }
                    }
                }
            }
            _schemas[index] = Copy(field._schema);
            _version++;
            scope.Version = _version;
            Save();
        }

        /// <summary>The display name a field of the collection was last kept with (null for one not in it).</summary>
        internal string SavedTitle(SPField field)
        {
            XmlElement schema = _schemas.Find(each => each.GetAttribute("ID") == field._schema.GetAttribute("ID"));
            return schema == null ? null : TitleOf(schema);
        }

        internal static string TitleOf(XmlElement schema)
        {
            return schema.HasAttribute("DisplayName") ? schema.GetAttribute("DisplayName") : schema.GetAttribute("Name");
        }

        internal SPFieldCollection(SPList list, SPWeb web)
        {
            List = list;
            Web = web;
        }

        public SPList List { get; private set; }

        public SPWeb Web { get; private set; }

        public int Count { get { return _fields.Count; } }

        public string SchemaXml
        {
            get
            {
                StringBuilder xml = new StringBuilder("<Fields>");
                foreach (SPField field in _fields)
                {
                    xml.Append(field.SchemaXml);
                }
                return xml.Append("</Fields>").ToString();
            }
        }

        public SPField this[int index] { get { return _fields[index]; } }

        public SPField this[Guid id]
        {
            get
            {
                SPField field = _fields.Find(f => f.Id == id);
                if (field == null)
                {
                    throw new ArgumentException("Value does not fall within the expected range.");
                }
                return field;
            }
        }

        /// <summary>The field with this display name (or, failing that, internal name).</summary>
        public SPField this[string displayName]
        {
            get
            {
                SPField field = _fields.Find(f => f.Title == displayName) ?? GetField(displayName);
                if (field == null)
                {
                    throw new ArgumentException("Value does not fall within the expected range.");
                }
                return field;
            }
        }

        /// <summary>The field with this internal name (or, failing that, display name).</summary>
        public SPField GetField(string strName)
        {
            // No match gives null here, unlike SharePoint, whose GetField throws an
            // ArgumentException when no field has that name; ContainsField and the string indexer
            // above depend on this null.
            return _fields.Find(f => f.InternalName == strName) ?? _fields.Find(f => f.Title == strName)
                ?? _fields.Find(f => string.Equals(f.Title, strName, StringComparison.OrdinalIgnoreCase));
        }

        public SPField GetFieldByInternalName(string strName)
        {
            SPField field = _fields.Find(f => f.InternalName == strName);
            if (field == null)
            {
                throw new ArgumentException("Value does not fall within the expected range.");
            }
            return field;
        }

        public SPField TryGetFieldByStaticName(string staticName)
        {
            return _fields.Find(f => f.StaticName == staticName);
        }

        public bool ContainsField(string fieldName)
        {
            return GetField(fieldName) != null;
        }

        public bool Contains(Guid id)
        {
            return _fields.Exists(f => f.Id == id);
        }

        public bool ContainsFieldWithStaticName(string staticName)
        {
            return TryGetFieldByStaticName(staticName) != null;
        }

        /// <summary>A new field object of this type, not yet added to the collection.</summary>
        public SPField CreateNewField(string typeName, string displayName)
        {
            Type type = SPFieldTypeDefinitionCollection.ClassOf(typeName);
            XmlDocument doc = new XmlDocument();
            XmlElement schema = doc.CreateElement("Field");
            schema.SetAttribute("ID", Guid.NewGuid().ToString("B"));
            schema.SetAttribute("Type", typeName);
            schema.SetAttribute("DisplayName", displayName);
            doc.AppendChild(schema);
            _pending[displayName] = schema;
            try
            {
                return (SPField)Activator.CreateInstance(type, this, typeName, displayName);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
            finally
            {
                _pending.Remove(displayName);
            }
        }

        internal XmlElement TakePendingSchema(string name)
        {
            XmlElement schema;
            if (name != null && _pending.TryGetValue(name, out schema))
            {
                _pending.Remove(name);
                return schema;
            }
            return null;
        }

        /// <summary>Creates the field object for a schema, as SharePoint does when it loads a list.</summary>
        internal SPField CreateFieldObject(XmlElement schema)
        {
            string name = schema.GetAttribute("Name");
            Type type = SPFieldTypeDefinitionCollection.ClassOf(schema.GetAttribute("Type"));
            _pending[name] = schema;
            try
            {
                return (SPField)Activator.CreateInstance(type, this, name);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
            finally
            {
                _pending.Remove(name);
            }
        }

        /// <summary>Adds a field; its internal name comes from its display name, made unique.</summary>
        public string Add(SPField field)
        {
            field.WriteSettings();
            if (string.IsNullOrEmpty(field.Attr("Name")))
            {
                field.SetAttr("Name", UniqueInternalName(field.Title));
            }
            if (string.IsNullOrEmpty(field.Attr("StaticName")))
            {
                field.SetAttr("StaticName", field.InternalName);
            }
            if (string.IsNullOrEmpty(field.Attr("ID")) || Contains(field.Id))
            {
                field.SetAttr("ID", Guid.NewGuid().ToString("B"));
            }
            if (List != null && string.IsNullOrEmpty(field.Attr("SourceID")))
            {
                field.SetAttr("SourceID", List.ID.ToString("B"));
            }
            SPField added = field;
            if (field.Collection == this)
            {
                Scope scope = CurrentScope;
                _schemas.Add(Copy(field.Schema));
                _version++;
                scope.Version = _version;
                scope.Fields.Add(field);
            }
            else
            {
                added = AttachField(field.Schema);
            }
            try
            {
                added.OnAdded(SPAddFieldOptions.Default);
            }
            catch
            {
                // A column its own setup refuses is not left in the list.
                if (Contains(added.Id))
                {
                    Delete(added.InternalName);
                }
                throw;
            }
            Save();
            return added.InternalName;
        }

        public string Add(string strDisplayName, SPFieldType type, bool bRequired)
        {
            SPField field = CreateNewField(type.ToString(), strDisplayName);
            field.Required = bRequired;
            return Add(field);
        }

        /// <summary>
        /// bCompactName is ignored in this stub, so the internal name is always built by
        /// UniqueInternalName; in SharePoint this flag asks for a shortened internal name.
        /// </summary>
        public string Add(string strDisplayName, SPFieldType type, bool bRequired, bool bCompactName, StringCollection choices)
        {
            SPField field = CreateNewField(type.ToString(), strDisplayName);
            field.Required = bRequired;
            SPFieldMultiChoice choiceField = field as SPFieldMultiChoice;
            if (choiceField != null && choices != null)
            {
                foreach (string choice in choices)
                {
                    choiceField.Choices.Add(choice);
                }
            }
            return Add(field);
        }

        public string AddLookup(string displayName, Guid lookupListId, bool bRequired)
        {
            return AddLookup(displayName, lookupListId, List == null ? Web.ID : List.ParentWeb.ID, bRequired);
        }

        public string AddLookup(string displayName, Guid lookupListId, Guid lookupWebId, bool bRequired)
        {
            SPFieldLookup field = (SPFieldLookup)CreateNewField("Lookup", displayName);
            field.LookupList = lookupListId.ToString("B");
            field.LookupWebId = lookupWebId;
            field.Required = bRequired;
            return Add(field);
        }

        public string AddDependentLookup(string displayName, Guid primaryLookupFieldId)
        {
            SPFieldLookup primary = (SPFieldLookup)this[primaryLookupFieldId];
            SPFieldLookup field = (SPFieldLookup)CreateNewField("Lookup", displayName);
            field.LookupList = primary.LookupList;
            field.LookupWebId = primary.LookupWebId;
            field.PrimaryFieldId = primaryLookupFieldId.ToString("B");
            field.ReadOnlyField = true;
            return Add(field);
        }

        public string AddFieldAsXml(string strXml)
        {
            return AddFieldAsXml(strXml, false, SPAddFieldOptions.Default);
        }

        public string AddFieldAsXml(string schemaXml, bool addToDefaultView, SPAddFieldOptions op)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(schemaXml);
            XmlElement schema = doc.DocumentElement;
            string display = schema.GetAttribute("DisplayName");
            string name = schema.GetAttribute("Name");
            if (string.IsNullOrEmpty(display))
            {
                schema.SetAttribute("DisplayName", display = name);
            }
            if ((op & SPAddFieldOptions.AddFieldInternalNameHint) != 0 || string.IsNullOrEmpty(name) || ContainsInternalName(name))
            {
                schema.SetAttribute("Name", UniqueInternalName(string.IsNullOrEmpty(name) ? display : name));
            }
            if (string.IsNullOrEmpty(schema.GetAttribute("StaticName")))
            {
                schema.SetAttribute("StaticName", schema.GetAttribute("Name"));
            }
            if (string.IsNullOrEmpty(schema.GetAttribute("ID")) || Contains(new Guid(schema.GetAttribute("ID"))))
            {
                schema.SetAttribute("ID", Guid.NewGuid().ToString("B"));
            }
            SPField added = AttachField(schema);
            added.OnAdded(op);
            if ((addToDefaultView || (op & SPAddFieldOptions.AddFieldToDefaultView) != 0) && List != null && List.DefaultView != null)
            {
                List.DefaultView.ViewFields.Add(added);
                List.DefaultView.Update();
            }
            Save();
            return added.Title;
        }

        /// <summary>Adds a schema as it is (when a list is created or loaded); its object is made when asked for.</summary>
        internal void Attach(XmlElement schema)
        {
            _schemas.Add(Copy(schema));
            _version++;
        }

        /// <summary>Adds a schema and gives the object of this request for it.</summary>
        private SPField AttachField(XmlElement schema)
        {
            Attach(schema);
            string id = schema.GetAttribute("ID");
            return _fields.Find(f => f._schema.GetAttribute("ID") == id);
        }

        private bool ContainsInternalName(string name)
        {
            return _fields.Exists(f => f.InternalName == name);
        }

        private string UniqueInternalName(string displayName)
        {
            StringBuilder name = new StringBuilder();
            foreach (char c in displayName)
            {
                if (char.IsLetterOrDigit(c) && c < 128 || c == '_')
                {
                    name.Append(c);
                }
                else
                {
                    name.Append("_x").Append(((int)c).ToString("x4")).Append('_');
                }
            }
            string baseName = name.Length > 32 ? name.ToString(0, 32) : name.ToString();
            if (baseName.Length == 0)
            {
                baseName = "Field";
            }
            string unique = baseName;
            for (int i = 0; ContainsInternalName(unique); i++)
            {
                unique = baseName + i;
            }
            return unique;
        }

        public void Delete(string strName)
        {
            SPField field = GetField(strName);
            if (field == null)
            {
                throw new ArgumentException("Value does not fall within the expected range.");
            }
            field.OnDeleting();
            Scope scope = CurrentScope;
            _fields.Remove(field);
            _schemas.RemoveAll(schema => schema.GetAttribute("ID") == field._schema.GetAttribute("ID"));
            _version++;
            scope.Version = _version;
            if (List != null)
            {
                foreach (SPView view in List.Views)
                {
                    if (view.ViewFields.Exists(field.InternalName))
                    {
                        view.ViewFields.Delete(field.InternalName);
                    }
                }
                foreach (SPItemData item in List._items.Concat(List._looseItems))
                {
                    item.Values.Remove(field.InternalName);
                    item.Versions.ForEach(version => version.Remove(field.InternalName));
                }
            }
            Save();
        }

        internal void Save()
        {
            Administration.SPFarm.Local.Save();
        }

        public IEnumerator<SPField> GetEnumerator()
        {
            return new List<SPField>(_fields).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

namespace Microsoft.SharePoint
{
    public sealed class SPFieldIndexCollection
    {
        /// <summary>The most columns of a list that can be indexed.</summary>
        public const int Capacity = 20;
    }
}
