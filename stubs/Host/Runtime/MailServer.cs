// Stand-in only: the farm's outgoing mail server. The host runs Debian's aiosmtpd (a real SMTP
// server) on 127.0.0.1 and the SmtpPort setting, keeping each message in the MailFolder Maildir,
// and points the site's mail settings (web.config) at it.
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace CysaRix.Host.Runtime
{
    internal static class MailServer
    {
        private static Process s_process;

        internal static void Start(HostSettings settings)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(settings.MailFolder)));
            s_process = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                "-m aiosmtpd -n -l 127.0.0.1:" + settings.SmtpPort + " -c aiosmtpd.handlers.Mailbox \"" + settings.MailFolder + "\"")
            {
                UseShellExecute = false
            });
            AppDomain.CurrentDomain.ProcessExit += delegate { Stop(); };
            Console.CancelKeyPress += delegate { Stop(); };
        }

        internal static void Stop()
        {
            if (s_process != null && !s_process.HasExited)
            {
                s_process.Kill();
            }
        }

        /// <summary>Points the site's outgoing mail (system.net/mailSettings) at the server.</summary>
        internal static void Configure(string siteFolder, int port)
        {
            string file = Path.Combine(siteFolder, "web.config");
            XmlDocument config = new XmlDocument();
            config.Load(file);
            XmlElement root = config.DocumentElement;
            XmlElement network = Ensure(Ensure(Ensure(Ensure(root, "system.net"), "mailSettings"), "smtp"), "network");
            network.SetAttribute("host", "127.0.0.1");
            network.SetAttribute("port", port.ToString(System.Globalization.CultureInfo.InvariantCulture));
            config.Save(file);
        }

        private static XmlElement Ensure(XmlElement parent, string name)
        {
            return parent[name] ?? (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name));
        }
    }
}
