// Stand-in for SharePoint's diagnostics (ULS) logging: traces are written to System.Diagnostics.Trace.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Microsoft.SharePoint.Administration
{
    public enum TraceSeverity { None = 0, Unexpected = 10, Monitorable = 15, High = 20, Medium = 50, Verbose = 100, VerboseEx = 200 }

    public enum EventSeverity { None = 0, ErrorCritical = 1, Error = 10, Warning = 30, Information = 40, Verbose = 100 }

    public class SPDiagnosticsCategory
    {
        public SPDiagnosticsCategory(string name, TraceSeverity traceDefault, EventSeverity eventDefault)
        {
            Name = name;
            TraceSeverity = traceDefault;
            EventSeverity = eventDefault;
        }

        public string Name { get; private set; }

        public TraceSeverity TraceSeverity { get; set; }

        public EventSeverity EventSeverity { get; set; }

        public SPDiagnosticsArea Area { get; internal set; }
    }

    public class SPDiagnosticsArea
    {
        private readonly SPDiagnosticsCategoryCollection _categories;

        public SPDiagnosticsArea(string name, IEnumerable<SPDiagnosticsCategory> categories)
        {
            Name = name;
            _categories = new SPDiagnosticsCategoryCollection(categories);
            foreach (SPDiagnosticsCategory category in _categories)
            {
                category.Area = this;
            }
        }

        public string Name { get; private set; }

        public SPDiagnosticsCategoryCollection Categories { get { return _categories; } }
    }

    public class SPDiagnosticsCategoryCollection : List<SPDiagnosticsCategory>
    {
        internal SPDiagnosticsCategoryCollection(IEnumerable<SPDiagnosticsCategory> categories) : base(categories)
        {
        }

        public SPDiagnosticsCategory this[string name] { get { return Find(c => c.Name == name); } }
    }

    public class SPDiagnosticsAreaCollection : List<SPDiagnosticsArea>
    {
        internal SPDiagnosticsAreaCollection(IEnumerable<SPDiagnosticsArea> areas) : base(areas)
        {
        }

        public SPDiagnosticsArea this[string name] { get { return Find(a => a.Name == name); } }
    }

    public abstract class SPDiagnosticsServiceBase : SPService
    {
        private SPDiagnosticsAreaCollection _areas;

        protected SPDiagnosticsServiceBase(string name, SPFarm farm) : base(name, farm)
        {
        }

        public SPDiagnosticsAreaCollection Areas
        {
            get { return _areas ?? (_areas = new SPDiagnosticsAreaCollection(ProvideAreas())); }
        }

        protected virtual IEnumerable<SPDiagnosticsArea> ProvideAreas()
        {
            return new List<SPDiagnosticsArea>();
        }

        public void WriteTrace(uint id, SPDiagnosticsCategory category, TraceSeverity severity, string output, params object[] data)
        {
            string text = data == null || data.Length == 0 ? output : string.Format(output, data);
            // The id is not written and the category's level is not checked, so every call is
            // written to the trace. SharePoint's ULS, by contrast, leaves out traces below the
            // category's configured level.
            Trace.WriteLine(string.Format("{0} [{1}/{2}] {3}", DateTime.Now.ToString("s"), category == null || category.Area == null ? Name : category.Area.Name, severity, text));
        }

        public void WriteEvent(ushort id, SPDiagnosticsCategory category, EventSeverity severity, string output, params object[] data)
        {
            // Writes only a High trace and drops the event severity, whereas SharePoint's
            // WriteEvent also writes an entry to the Windows event log.
            WriteTrace(id, category, TraceSeverity.High, output, data);
        }
    }
}
