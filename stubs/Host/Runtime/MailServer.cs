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
            // A shell watches the host and stops the server when the host ends, however it ends.
            string server = "/usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:" + settings.SmtpPort + " -c aiosmtpd.handlers.Mailbox '" + settings.MailFolder + "'";
            s_process = Process.Start(new ProcessStartInfo("/bin/sh",
                "-c \"" + server + " & while kill -0 " + Process.GetCurrentProcess().Id + " 2>/dev/null; do sleep 1; done; kill $!\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            s_process.OutputDataReceived += delegate { };
            s_process.ErrorDataReceived += delegate { };
            s_process.BeginOutputReadLine();
            s_process.BeginErrorReadLine();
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
