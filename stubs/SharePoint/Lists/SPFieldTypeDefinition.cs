// Stand-in for SharePoint's field type definitions: the standard types, and the custom types read
// from the field-type XML files (fldtypes*.xml) the parts ship, as SharePoint reads them from
// TEMPLATE\XML. Each custom type names its class (FieldTypeClass), parent type and editor control.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Microsoft.SharePoint
{
    public sealed partial class SPFieldTypeDefinition
    {
        internal SPFieldTypeDefinition()
        {
            Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        internal Dictionary<string, string> Properties { get; private set; }

        private string Get(string name)
        {
            string value;
            return Properties.TryGetValue(name, out value) ? value : null;
        }

        public string TypeName { get { return Get("TypeName"); } }

        public string ParentType { get { return Get("ParentType"); } }

        public string TypeDisplayName { get { return Get("TypeDisplayName") ?? TypeName; } }

        public string TypeShortDescription { get { return Get("TypeShortDescription") ?? TypeDisplayName; } }

        public string FieldTypeClass { get { return Get("FieldTypeClass"); } }

        public string FieldEditorUserControl { get { return Get("FieldEditorUserControl"); } }

        public bool UserCreatable { get { return !string.Equals(Get("UserCreatable"), "FALSE", StringComparison.OrdinalIgnoreCase); } }

        public bool Sortable { get { return !string.Equals(Get("Sortable"), "FALSE", StringComparison.OrdinalIgnoreCase); } }

        public bool Filterable { get { return !string.Equals(Get("Filterable"), "FALSE", StringComparison.OrdinalIgnoreCase); } }

        public XmlNode PropertySchema { get; internal set; }
    }

    public sealed class SPFieldTypeDefinitionCollection : IEnumerable<SPFieldTypeDefinition>
    {
        private static readonly List<SPFieldTypeDefinition> s_custom = new List<SPFieldTypeDefinition>();

        internal static readonly SPFieldTypeDefinitionCollection Instance = new SPFieldTypeDefinitionCollection();

        /// <summary>
        /// The collection holds only the definitions read by Load or LoadDirectory, so a type name
        /// that no loaded file defines gives null here; SharePoint's collection lists every field
        /// type installed on the farm, the standard ones included.
        /// </summary>
        public SPFieldTypeDefinition this[string typeName]
        {
            get { return s_custom.Find(d => string.Equals(d.TypeName, typeName, StringComparison.OrdinalIgnoreCase)); }
        }

        public int Count { get { return s_custom.Count; } }

        /// <summary>Stand-in only: reads every fldtypes*.xml file of this folder (and its subfolders).</summary>
        public static void LoadDirectory(string path)
        {
            foreach (string file in Directory.GetFiles(path, "fldtypes*.xml", SearchOption.AllDirectories))
            {
                Load(file);
            }
        }

        /// <summary>Stand-in only: reads the field types of one field-type XML file.</summary>
        public static void Load(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            foreach (XmlElement type in doc.GetElementsByTagName("FieldType"))
            {
                SPFieldTypeDefinition definition = new SPFieldTypeDefinition();
                foreach (XmlNode child in type.ChildNodes)
                {
                    XmlElement field = child as XmlElement;
                    if (field != null && field.Name == "Field")
                    {
                        definition.Properties[field.GetAttribute("Name")] = field.InnerText.Trim();
                    }
                    else if (field != null && field.Name == "PropertySchema")
                    {
                        definition.PropertySchema = field;
                    }
                    else if (field != null && field.Name == "RenderPattern")
                    {
                        definition.RenderPatterns[field.GetAttribute("Name")] = field;
                    }
                }
                lock (s_custom)
                {
                    s_custom.RemoveAll(d => string.Equals(d.TypeName, definition.TypeName, StringComparison.OrdinalIgnoreCase));
                    s_custom.Add(definition);
                }
            }
        }

        /// <summary>The standard type a type name stands on: itself, or a custom type's parent chain.</summary>
        internal static SPFieldType BaseTypeOf(string typeName)
        {
            for (int depth = 0; depth < 10 && !string.IsNullOrEmpty(typeName); depth++)
            {
                SPFieldType type;
                if (Enum.TryParse(typeName, true, out type) && !char.IsDigit(typeName[0]))
                {
                    return type;
                }
                if (typeName == "LookupMulti")
                {
                    return SPFieldType.Lookup;
                }
                if (typeName == "UserMulti")
                {
                    return SPFieldType.User;
                }
                SPFieldTypeDefinition definition = Instance[typeName];
                typeName = definition == null ? null : definition.ParentType;
            }
            return SPFieldType.Invalid;
        }

        /// <summary>The class that represents fields of this type name.</summary>
        internal static Type ClassOf(string typeName)
        {
            SPFieldTypeDefinition definition = Instance[typeName];
            if (definition != null && !string.IsNullOrEmpty(definition.FieldTypeClass))
            {
                Type custom = System.Type.GetType(definition.FieldTypeClass, false);
                if (custom == null)
                {
                    string[] parts = definition.FieldTypeClass.Split(new[] { ',' }, 2);
                    foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        custom = assembly.GetType(parts[0].Trim(), false);
                        if (custom != null)
                        {
                            break;
                        }
                    }
                }
                if (custom != null)
                {
                    return custom;
                }
            }
            switch (typeName)
            {
                case "LookupMulti": return typeof(SPFieldLookup);
                case "UserMulti": return typeof(SPFieldUser);
            }
            switch (BaseTypeOf(typeName))
            {
                case SPFieldType.Text: return typeof(SPFieldText);
                case SPFieldType.Note: return typeof(SPFieldMultiLineText);
                case SPFieldType.Integer: return typeof(SPFieldNumber);
                case SPFieldType.Number: return typeof(SPFieldNumber);
                case SPFieldType.Currency: return typeof(SPFieldCurrency);
                case SPFieldType.DateTime: return typeof(SPFieldDateTime);
                case SPFieldType.Boolean: return typeof(SPFieldBoolean);
                case SPFieldType.Choice: return typeof(SPFieldChoice);
                case SPFieldType.MultiChoice: return typeof(SPFieldMultiChoice);
                case SPFieldType.Lookup: return typeof(SPFieldLookup);
                case SPFieldType.User: return typeof(SPFieldUser);
                case SPFieldType.URL: return typeof(SPFieldUrl);
                case SPFieldType.Calculated: return typeof(SPFieldCalculated);
                case SPFieldType.Computed: return typeof(SPFieldComputed);
                case SPFieldType.AllDayEvent: return typeof(SPFieldAllDayEvent);
                case SPFieldType.Recurrence: return typeof(SPFieldRecurrence);
                default: return typeof(SPField);
            }
        }

        public IEnumerator<SPFieldTypeDefinition> GetEnumerator() { return s_custom.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
