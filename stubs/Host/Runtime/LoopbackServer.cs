// Stand-in only: the host's small loopback endpoints (the feedback receiver, the PayPal stand-in):
// an HttpListener on 127.0.0.1 and a port, its requests served one after another on a background thread.
using System;
using System.Globalization;
using System.Net;
using System.Threading;

namespace CysaRix.Host.Runtime
{
    internal static class LoopbackServer
    {
        /// <summary>Listens on the port; each request goes to serve, and one that fails is aborted with its error written out.</summary>
        internal static void Start(int port, string name, Action<HttpListenerContext> serve)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port.ToString(CultureInfo.InvariantCulture) + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = listener.GetContext();
                    try
                    {
                        serve(context);
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine(name + ": " + e.Message);
                        context.Response.Abort();
                    }
                }
            }) { IsBackground = true, Name = name }.Start();
        }
    }
}
