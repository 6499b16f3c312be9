// Stand-in only: one HTTP request and its response as they cross from the listener to the
// ASP.NET application domain and back (IIS hands requests to ASP.NET the same way).
using System;
using System.Collections.Generic;

namespace CysaRix.Host.Runtime
{
    [Serializable]
    public sealed class HostRequest
    {
        public string Method;
        public string RawUrl;
        public string Protocol;
        public string RemoteAddress;
        public int RemotePort;
        public string LocalAddress;
        public int LocalPort;
        public List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();
        public byte[] Body = new byte[0];
    }

    [Serializable]
    public sealed class HostResponse
    {
        public int Status = 200;
        public string StatusDescription = "OK";
        public List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();
        public byte[] Body = new byte[0];
    }
}
