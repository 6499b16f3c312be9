// Stand-in for IIS: listens on 127.0.0.1 (the content web application's port and Central
// Administration's) and hands each request to the ASP.NET application serving the site folder.
// Debian's xsp4 does not start under this Mono, so the host drives System.Web itself:
// ApplicationHost.CreateApplicationHost makes the application domain (its assemblies come from
// the site's bin/ folder), and a HttpWorkerRequest of our own carries each request into it.
// Like IIS, it recycles the application when the site's web.config changes (a feature receiver
// may edit it during a request): later requests go to a new domain, and the old one is unloaded
// once its requests have ended. Mono's own file watchers, which would unload the domain under a
// running request, are turned off.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Web.Hosting;
using CysaRix.Host.Runtime;

namespace CysaRix.Host
{
    public static class Program
    {
        private static readonly object s_lock = new object();
        private static HostSettings s_settings;
        private static AppBridge s_bridge;
        private static string s_config;
        private static readonly List<AppBridge> s_retired = new List<AppBridge>();

        public static int Main(string[] args)
        {
            s_settings = HostSettings.Load(args);
            SiteFolder.Assemble(s_settings.Repository, s_settings.SiteFolder, AppDomain.CurrentDomain.BaseDirectory);
            MailServer.Configure(s_settings.SiteFolder, s_settings.SmtpPort);
            MailServer.Start(s_settings);
            FeedbackReceiver.Configure(s_settings.SiteFolder, s_settings.FeedbackPort);
            FeedbackReceiver.Start(s_settings);
            PayPalStandIn.Configure(s_settings.SiteFolder, s_settings.PayPalPort);
            PayPalStandIn.Start(s_settings.PayPalPort);
            CysaRix.SqlServer.TdsServer.Start(s_settings.SqlServerPort, s_settings.SqlTablesFile);
            // The ASP.NET domain's SharePoint stand-in reads these (SPFarm, the directory).
            Environment.SetEnvironmentVariable("SPFarmDataFile", s_settings.SPFarmDataFile);
            Environment.SetEnvironmentVariable("DirectoryFile", s_settings.DirectoryFile);
            Environment.SetEnvironmentVariable("MONO_MANAGED_WATCHER", "disabled");

            string[] urls = Bridge(null).Start(s_settings, true);
            HttpListener listener = new HttpListener();
            foreach (string url in urls)
            {
                listener.Prefixes.Add(url);
            }
            listener.Start();
            Console.WriteLine("Site: " + urls[0]);
            Console.WriteLine("Central Administration: " + urls[1]);
            Console.Out.Flush();
            while (listener.IsListening)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(Serve, context);
            }
            return 0;
        }

        /// <summary>The bridge into the ASP.NET domain; a new domain when the last one was unloaded or web.config changed.</summary>
        private static AppBridge Bridge(AppBridge failed)
        {
            lock (s_lock)
            {
                string config = File.ReadAllText(Path.Combine(s_settings.SiteFolder, "web.config"));
                if (s_bridge == null || s_bridge == failed || config != s_config)
                {
                    bool restart = s_bridge != null;
                    if (restart && s_bridge != failed)
                    {
                        s_retired.Add(s_bridge);
                    }
                    s_config = config;
                    s_bridge = (AppBridge)ApplicationHost.CreateApplicationHost(typeof(AppBridge), "/", s_settings.SiteFolder);
                    if (restart)
                    {
                        s_bridge.Start(s_settings, false);
                    }
                }
                return s_bridge;
            }
        }

        /// <summary>Unloads each retired domain whose requests have ended.</summary>
        private static void UnloadRetired()
        {
            lock (s_lock)
            {
                s_retired.RemoveAll(bridge =>
                {
                    try
                    {
                        return bridge.UnloadIfIdle();
                    }
                    catch (AppDomainUnloadedException)
                    {
                        return true;
                    }
                });
            }
        }

        private static void Serve(object state)
        {
            HttpListenerContext context = (HttpListenerContext)state;
            try
            {
                HostRequest request = Read(context.Request);
                HostResponse response;
                AppBridge bridge = Bridge(null);
                try
                {
                    response = bridge.Process(request);
                }
                catch (AppDomainUnloadedException)
                {
                    response = Bridge(bridge).Process(request);
                }
                Write(response, context.Response);
                UnloadRetired();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                try
                {
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        private static HostRequest Read(HttpListenerRequest source)
        {
            HostRequest request = new HostRequest
            {
                Method = source.HttpMethod,
                RawUrl = source.RawUrl,
                Protocol = "HTTP/" + source.ProtocolVersion,
                RemoteAddress = source.RemoteEndPoint.Address.ToString(),
                RemotePort = source.RemoteEndPoint.Port,
                LocalAddress = source.LocalEndPoint.Address.ToString(),
                LocalPort = source.LocalEndPoint.Port
            };
            foreach (string name in source.Headers.AllKeys)
            {
                foreach (string value in source.Headers.GetValues(name))
                {
                    request.Headers.Add(new System.Collections.Generic.KeyValuePair<string, string>(name, value));
                }
            }
            if (source.HasEntityBody)
            {
                using (MemoryStream body = new MemoryStream())
                {
                    source.InputStream.CopyTo(body);
                    request.Body = body.ToArray();
                }
            }
            return request;
        }

        private static void Write(HostResponse source, HttpListenerResponse target)
        {
            target.StatusCode = source.Status;
            target.StatusDescription = source.StatusDescription ?? string.Empty;
            foreach (System.Collections.Generic.KeyValuePair<string, string> header in source.Headers)
            {
                switch (header.Key.ToLowerInvariant())
                {
                    case "content-length":
                    case "transfer-encoding":
                    case "connection":
                    case "keep-alive":
                        break;
                    case "content-type":
                        target.ContentType = header.Value;
                        break;
                    case "location":
                        target.RedirectLocation = header.Value;
                        break;
                    default:
                        target.Headers.Add(header.Key, header.Value);
                        break;
                }
            }
            byte[] body = ChunkedBody.IsChunked(source) ? ChunkedBody.Decode(source.Body) : source.Body;
            target.ContentLength64 = body.Length;
            target.OutputStream.Write(body, 0, body.Length);
            target.Close();
        }
    }
}
