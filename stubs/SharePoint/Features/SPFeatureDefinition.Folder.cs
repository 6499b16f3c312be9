// Stand-in for SharePoint's installed feature definitions, read from the feature folders
// (TEMPLATE\FEATURES\<name>\feature.xml and the element manifests it lists) as SharePoint reads
// them. The TEMPLATE folder is the appSetting or environment variable SPTemplateFolder, else the
// site's App_Data/TEMPLATE (where the host's build puts each part's site/FEATURES folders).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Web;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public enum SPFeatureScope
    {
        Farm = 0,
        WebApplication = 1,
        Site = 2,
        Web = 3,
        ScopeInvalid = 4
    }

    public partial class SPFeatureDefinition
    {
        private readonly List<XElement> _elements = new List<XElement>();
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private string _title;
        private string _description;

        /// <summary>The feature's folder name.</summary>
        public string DisplayName { get; private set; }

        public SPFeatureScope Scope { get; private set; }

        public string ReceiverAssembly { get; private set; }

        public string ReceiverClass { get; private set; }

        public bool Hidden { get; private set; }

        public bool ActivateOnDefault { get; private set; }

        public string RootDirectory { get; private set; }

        public string GetTitle(CultureInfo culture)
        {
            // The culture is ignored and the Title attribute comes back exactly as written, so a
            // $Resources: token is returned unresolved. SharePoint's GetTitle resolves such a
            // token from the feature's resources for the given culture.
            return _title;
        }

        public string GetDescription(CultureInfo culture)
        {
            // As with GetTitle, the culture is ignored here and resource tokens in Description are
            // not resolved, unlike SharePoint.
            return _description;
        }

        /// <summary>The elements of the feature's element manifests (Control, CustomAction, Module, ...).</summary>
        internal List<XElement> ElementNodes { get { return _elements; } }

        internal Dictionary<string, string> DefaultProperties { get { return _properties; } }

        /// <summary>The TEMPLATE folder holding FEATURES and XML.</summary>
        internal static string TemplateFolder
        {
            get
            {
                string folder = ConfigurationManager.AppSettings["SPTemplateFolder"];
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Environment.GetEnvironmentVariable("SPTemplateFolder");
                }
                if (string.IsNullOrEmpty(folder) && HttpRuntime.AppDomainAppId != null)
                {
                    folder = Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data", "TEMPLATE");
                }
                return folder;
            }
        }

        internal static SPFeatureDefinition Read(string folder)
        {
            string file = Path.Combine(folder, "feature.xml");
            if (!File.Exists(file))
            {
                file = Path.Combine(folder, "Feature.xml");
            }
            XElement root = XDocument.Load(file).Root;
            SPFeatureDefinition definition = new SPFeatureDefinition
            {
                Id = new Guid((string)root.Attribute("Id")),
                DisplayName = Path.GetFileName(folder),
                RootDirectory = folder,
                Scope = (SPFeatureScope)Enum.Parse(typeof(SPFeatureScope), (string)root.Attribute("Scope"), true),
                ReceiverAssembly = (string)root.Attribute("ReceiverAssembly"),
                ReceiverClass = (string)root.Attribute("ReceiverClass"),
                Hidden = IsTrue((string)root.Attribute("Hidden"), false),
                ActivateOnDefault = IsTrue((string)root.Attribute("ActivateOnDefault"), true),
                _title = (string)root.Attribute("Title") ?? Path.GetFileName(folder),
                _description = (string)root.Attribute("Description") ?? string.Empty
            };
            foreach (XElement node in root.Elements())
            {
                if (node.Name.LocalName == "ElementManifests")
                {
                    foreach (XElement manifest in node.Elements())
                    {
                        if (manifest.Name.LocalName == "ElementManifest")
                        {
                            XElement elements = XDocument.Load(Path.Combine(folder, (string)manifest.Attribute("Location"))).Root;
                            definition._elements.AddRange(elements.Elements());
                        }
                    }
                }
                else if (node.Name.LocalName == "Properties")
                {
                    foreach (XElement property in node.Elements())
                    {
                        definition._properties[(string)property.Attribute("Key")] = (string)property.Attribute("Value");
                    }
                }
            }
            return definition;
        }

        private static bool IsTrue(string value, bool otherwise)
        {
            return string.IsNullOrEmpty(value) ? otherwise : string.Equals(value, "TRUE", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The feature's receiver, or null when it names none.</summary>
        internal SPFeatureReceiver CreateReceiver()
        {
            if (string.IsNullOrEmpty(ReceiverClass))
            {
                return null;
            }
            return (SPFeatureReceiver)Activator.CreateInstance(SPTypeResolver.Resolve(ReceiverClass, ReceiverAssembly));
        }
    }

    public sealed class SPFeatureDefinitionCollection : IEnumerable<SPFeatureDefinition>
    {
        private readonly List<SPFeatureDefinition> _items = new List<SPFeatureDefinition>();

        internal SPFeatureDefinitionCollection()
        {
            string template = SPFeatureDefinition.TemplateFolder;
            string features = template == null ? null : Path.Combine(template, "FEATURES");
            if (features != null && Directory.Exists(features))
            {
                string[] folders = Directory.GetDirectories(features);
                Array.Sort(folders, StringComparer.Ordinal);
                foreach (string folder in folders)
                {
                    _items.Add(SPFeatureDefinition.Read(folder));
                }
            }
        }

        public int Count { get { return _items.Count; } }

        public SPFeatureDefinition this[Guid featureId] { get { return _items.Find(d => d.Id == featureId); } }

        public SPFeatureDefinition this[string displayName]
        {
            get { return _items.Find(d => string.Equals(d.DisplayName, displayName, StringComparison.OrdinalIgnoreCase)); }
        }

        public IEnumerator<SPFeatureDefinition> GetEnumerator() { return _items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>Stand-in only: finds the classes that feature, web part and page XML name by type and assembly.</summary>
    internal static class SPTypeResolver
    {
        /// <summary>
        /// The type of this name in this assembly. The parts' assemblies are not strong-named, so when the
        /// full assembly name (with version and key) does not load, the assembly is loaded by its simple name.
        /// </summary>
        internal static Type Resolve(string typeName, string assemblyName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName, false);
            if (type != null)
            {
                return type;
            }
            Assembly assembly = Assembly.Load(new AssemblyName(assemblyName).Name);
            return assembly.GetType(typeName, true);
        }

        /// <summary>The type of an assembly-qualified name ("Namespace.Class, Assembly, Version=...").</summary>
        internal static Type Resolve(string assemblyQualifiedName)
        {
            int comma = assemblyQualifiedName.IndexOf(',');
            if (comma < 0)
            {
                return Type.GetType(assemblyQualifiedName, true);
            }
            return Resolve(assemblyQualifiedName.Substring(0, comma).Trim(), assemblyQualifiedName.Substring(comma + 1).Trim());
        }
    }
}
