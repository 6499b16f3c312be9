// Stand-in for SharePoint's server object: this machine, the farm's only server (SPServer.Local).
// (Placeholder until merged with the list model's SPWebApplication.Config.cs, which has its own
// SPServer; then this file goes.)
using System;

namespace Microsoft.SharePoint.Administration
{
    public sealed class SPServer : SPPersistedObject
    {
        private static SPServer s_local;

        private SPServer(string name) : base(name, NameGuid(name))
        {
        }

        /// <summary>This machine, the farm's only server.</summary>
        public static SPServer Local
        {
            get { return s_local ?? (s_local = new SPServer(Environment.MachineName)); }
        }

        public string Address { get { return "127.0.0.1"; } }

        private static Guid NameGuid(string name)
        {
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                return new Guid(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(name.ToLowerInvariant())));
            }
        }
    }
}
