// Stand-in only: the host's object inside the ASP.NET application domain. It opens the farm
// (setting it up on the first start) and runs each request through HttpRuntime.
using System;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace CysaRix.Host.Runtime
{
    public sealed class AppBridge : MarshalByRefObject
    {
        private int _running;

        /// <summary>Opens the farm, sets it up when new, and returns the two addresses to listen on.</summary>
        public string[] Start(HostSettings settings, bool siteAssembled)
        {
            return Setup.FarmSetup.Start(settings, siteAssembled);
        }

        public HostResponse Process(HostRequest request)
        {
            Interlocked.Increment(ref _running);
            try
            {
                WorkerRequest worker = new WorkerRequest(request);
                HttpRuntime.ProcessRequest(worker);
                worker.WaitForEnd();
                return worker.Response;
            }
            finally
            {
                Interlocked.Decrement(ref _running);
            }
        }

        /// <summary>Unloads this domain if no request runs in it; true when it did.</summary>
        public bool UnloadIfIdle()
        {
            if (_running != 0)
            {
                return false;
            }
            HttpRuntime.UnloadAppDomain();
            return true;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
