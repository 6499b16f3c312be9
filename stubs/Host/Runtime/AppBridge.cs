// Stand-in only: the host's object inside the ASP.NET application domain. It opens the farm
// (setting it up on the first start) and runs each request through HttpRuntime.
using System;
using System.Web;
using System.Web.Hosting;

namespace CysaRix.Host.Runtime
{
    public sealed class AppBridge : MarshalByRefObject
    {
        /// <summary>Opens the farm, sets it up when new, and returns the two addresses to listen on.</summary>
        public string[] Start(HostSettings settings)
        {
            return Setup.FarmSetup.Start(settings);
        }

        public HostResponse Process(HostRequest request)
        {
            WorkerRequest worker = new WorkerRequest(request);
            HttpRuntime.ProcessRequest(worker);
            worker.WaitForEnd();
            return worker.Response;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
