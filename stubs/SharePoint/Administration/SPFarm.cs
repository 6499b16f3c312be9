// Stand-in for SharePoint's farm (SPFarm.Local). The farm lives in memory and is written whole to
// a data file on every Update, so that its state (property bag, solutions and their deployment
// times, web applications, sites and their content) outlives a restart. The file comes from the
// appSetting or environment variable SPFarmDataFile; without one the farm is kept in memory only.
using System;
using System.Configuration;
using System.IO;

namespace Microsoft.SharePoint.Administration
{
    public sealed partial class SPFarm : SPPersistedObject
    {
        private static readonly object s_lock = new object();
        private static SPFarm s_local;

        private readonly SPSolutionCollection _solutions = new SPSolutionCollection();
        private readonly SPServiceCollection _services = new SPServiceCollection();
        private string _dataFile;
        private bool _loading;

        private SPFarm() : base("SharePoint_Config", Guid.NewGuid())
        {
        }

        public static SPFarm Local
        {
            get
            {
                lock (s_lock)
                {
                    if (s_local == null)
                    {
                        string file = ConfigurationManager.AppSettings["SPFarmDataFile"];
                        if (string.IsNullOrEmpty(file))
                        {
                            file = Environment.GetEnvironmentVariable("SPFarmDataFile");
                        }
                        Open(file);
                    }
                    return s_local;
                }
            }
        }

        /// <summary>
        /// Stand-in only: loads the farm kept in this data file (a new empty farm when the file
        /// does not exist yet, or in memory only for a null path) and makes it SPFarm.Local.
        /// </summary>
        public static SPFarm Open(string dataFile)
        {
            lock (s_lock)
            {
                SPFarm farm = new SPFarm();
                farm._dataFile = dataFile;
                farm._loading = true;
                s_local = farm;
                try
                {
                    farm._services.Add(new SPWebService(string.Empty, farm));
                    farm._services.Add(new SPWebService(SPWebService.AdministrationServiceName, farm));
                    if (!string.IsNullOrEmpty(dataFile) && File.Exists(dataFile))
                    {
                        SPFarmStore.Load(farm, dataFile);
                    }
                }
                finally
                {
                    farm._loading = false;
                }
                return farm;
            }
        }

        /// <summary>Stand-in only: true when the farm has just been created, with nothing saved yet.</summary>
        public bool IsNew
        {
            get { return string.IsNullOrEmpty(_dataFile) || !File.Exists(_dataFile); }
        }

        public SPSolutionCollection Solutions { get { return _solutions; } }

        public SPServiceCollection Services { get { return _services; } }

        public override SPFarm Farm { get { return this; } }

        public override void Update()
        {
            Save();
        }

        /// <summary>Stand-in only: puts back the web's settings as the data file holds them (a refused update).</summary>
        internal void Revert(SPWeb web)
        {
            lock (s_lock)
            {
                if (!IsNew)
                {
                    SPFarmStore.Revert(web, _dataFile);
                }
            }
        }

        internal void Save()
        {
            if (_loading || string.IsNullOrEmpty(_dataFile))
            {
                return;
            }
            lock (s_lock)
            {
                SPFarmStore.Save(this, _dataFile);
            }
        }
    }
}
