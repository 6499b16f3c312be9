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
    }
}
