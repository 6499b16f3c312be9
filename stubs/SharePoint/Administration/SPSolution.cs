// Stand-in for SharePoint's solution store: the solutions added to the farm, whether each is
// deployed and when its last operation (deployment) ended. Kept in the farm's data file.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public sealed class SPSolution : SPPersistedObject
    {
        internal SPSolution(Guid solutionId, string name) : base(name, solutionId)
        {
        }

        public Guid SolutionId { get { return Id; } }

        public bool Deployed { get; internal set; }

        public DateTime LastOperationEndTime { get; internal set; }

        /// <summary>Deploys the solution now; the time is recorded and kept in the farm's data file.</summary>
        public void Deploy()
        {
            Deployed = true;
            LastOperationEndTime = DateTime.Now;
            Update();
        }

        public void Retract()
        {
            Deployed = false;
            LastOperationEndTime = DateTime.Now;
            Update();
        }
    }

    public sealed class SPSolutionCollection : IEnumerable<SPSolution>
    {
        private readonly List<SPSolution> _items = new List<SPSolution>();

        public int Count { get { return _items.Count; } }

        /// <summary>The solution with this id, or null when the farm has none.</summary>
        public SPSolution this[Guid id]
        {
            get { return _items.Find(s => s.SolutionId == id); }
        }

        public SPSolution this[string name]
        {
            get { return _items.Find(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        /// <summary>Adds a solution package to the store, as stsadm -o addsolution does.</summary>
        public SPSolution Add(Guid solutionId, string name)
        {
            SPSolution solution = this[solutionId];
            if (solution == null)
            {
                solution = new SPSolution(solutionId, name);
                _items.Add(solution);
                SPFarm.Local.Save();
            }
            return solution;
        }

        internal void Load(SPSolution solution)
        {
            _items.Add(solution);
        }

        public IEnumerator<SPSolution> GetEnumerator() { return _items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
