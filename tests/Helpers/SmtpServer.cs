using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace CysaRix.Tests.Helpers
{
    /// <summary>Debian's aiosmtpd on loopback, keeping each message it receives in a Maildir.</summary>
    public sealed class SmtpServer : IDisposable
    {
        private readonly Process _process;

        public SmtpServer(int port)
        {
            Port = port;
            // Each instance gets a random folder name, so servers never share mail.
            Maildir = Path.Combine(Path.GetTempPath(), "cysarix-mail-" + Guid.NewGuid().ToString("N"));
            _process = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                "-m aiosmtpd -n -l 127.0.0.1:" + port + " -c aiosmtpd.handlers.Mailbox " + Maildir)
            {
                UseShellExecute = false,
                RedirectStandardError = true
            });
            // Tries to connect up to 100 times, 100 ms apart (about ten seconds). The first
            // connection that succeeds is closed, and the constructor returns.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                    {
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            // Reached only when every attempt failed; the server's error output goes into the
            // exception.
            throw new InvalidOperationException("aiosmtpd did not start: " + _process.StandardError.ReadToEnd());
        }

        public int Port { get; private set; }

        public string Maildir { get; private set; }

        /// <summary>The raw texts of the messages received so far.</summary>
        public string[] Messages
        {
            get
            {
                string folder = Path.Combine(Maildir, "new");
                // The Mailbox handler delivers into the new subfolder. Before the first message
                // that folder may not exist, so an empty array is returned.
                return Directory.Exists(folder) ? Array.ConvertAll(Directory.GetFiles(folder), File.ReadAllText) : new string[0];
            }
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                _process.Kill();
            }
            _process.WaitForExit();
            if (Directory.Exists(Maildir))
            {
                Directory.Delete(Maildir, true);
            }
        }
    }
}
