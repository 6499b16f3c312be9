// Stand-in for SharePoint's farm services: the content web service and the Central
// Administration web service, each with its web applications.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public abstract class SPService : SPPersistedObject
    {
        private readonly SPFarm _farm;

        /// <summary>
        /// Each instance gets a fresh Guid when it is built, and SPFarmStore saves services by name
        /// only, whereas a SharePoint persisted object keeps the same Id across processes.
        /// </summary>
        protected SPService(string name, SPFarm farm) : base(name, Guid.NewGuid())
        {
            _farm = farm;
        }

        public override SPFarm Farm { get { return _farm; } }
    }

    public sealed class SPServiceCollection : IEnumerable<SPService>
    {
        private readonly List<SPService> _items = new List<SPService>();

        internal void Add(SPService service)
        {
            _items.Add(service);
        }

        public T GetValue<T>() where T : SPService
        {
            return GetValue<T>(string.Empty);
        }

        public T GetValue<T>(string name) where T : SPService
        {
            foreach (SPService service in _items)
            {
                T typed = service as T;
                if (typed != null && string.Equals(service.Name ?? string.Empty, name ?? string.Empty, StringComparison.OrdinalIgnoreCase))
                {
                    return typed;
                }
            }
            return null;
        }

        public IEnumerator<SPService> GetEnumerator() { return _items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public sealed class SPWebService : SPService
    {
        internal const string AdministrationServiceName = "WSS_Administration";

        private readonly SPWebApplicationCollection _webApplications;

        internal SPWebService(string name, SPFarm farm) : base(name, farm)
        {
            _webApplications = new SPWebApplicationCollection(this);
        }

        public static SPWebService ContentService
        {
            get { return SPFarm.Local.Services.GetValue<SPWebService>(string.Empty); }
        }

        public static SPWebService AdministrationService
        {
            get { return SPFarm.Local.Services.GetValue<SPWebService>(AdministrationServiceName); }
        }

        public SPWebApplicationCollection WebApplications { get { return _webApplications; } }

        /// <summary>Writes each web application's web.config modifications into its site's web.config.</summary>
        public void ApplyWebConfigModifications()
        {
            foreach (SPWebApplication app in _webApplications)
            {
                foreach (SPIisSettings iis in app.IisSettings.Values)
                {
                    string file = System.IO.Path.Combine(iis.Path.FullName, "web.config");
                    if (!System.IO.File.Exists(file))
                    {
                        continue;
                    }
                    System.Xml.XmlDocument config = new System.Xml.XmlDocument();
                    config.Load(file);
                    bool changed = false;
                    // Modifications are only ever added or set here. One that is later removed
                    // from the collection stays in web.config, unlike SharePoint, which takes it
                    // out on the next apply. The file is also written straight away on this
                    // machine rather than by a timer job.
                    foreach (SPWebConfigModification modification in app.WebConfigModifications)
                    {
                        System.Xml.XmlElement parent = config.SelectSingleNode(modification.Path) as System.Xml.XmlElement;
                        if (parent == null)
                        {
                            continue;
                        }
                        if (modification.Type == SPWebConfigModification.SPWebConfigModificationType.EnsureAttribute)
                        {
                            if (parent.GetAttribute(modification.Name) != modification.Value)
                            {
                                parent.SetAttribute(modification.Name, modification.Value);
                                changed = true;
                            }
                        }
                        else if (parent.SelectSingleNode(modification.Name) == null)
                        {
                            System.Xml.XmlDocumentFragment fragment = config.CreateDocumentFragment();
                            fragment.InnerXml = modification.Value;
                            parent.AppendChild(fragment);
                            changed = true;
                        }
                    }
                    if (changed)
                    {
                        config.Save(file);
                    }
                }
            }
        }
    }
}
