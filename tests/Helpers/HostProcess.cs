/*
 * Test helpers that start the host under mono on free loopback ports and drive its pages over
 * HTTP. HostProcess builds one argument string of Name=value settings and starts the process. It
 * gathers stdout and stderr into one locked buffer and blocks until a line starting "Central
 * Administration: " appears, then exposes the site and admin URLs; Dispose kills the process and
 * waits for it. FreePort gives out loopback ports that are unique within the run, both here and in
 * the tests. Browser keeps one cookie jar and remembers the URL of the last response, and Submit
 * and Upload post back to that URL.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace CysaRix.Tests.Helpers
{
    /// <summary>The host (stubs/Host) started as the README's start command does, on free loopback ports.</summary>
    public sealed class HostProcess : IDisposable
    {
        /// <summary>
        /// Every port FreePort has returned in this process. It is static, so all hosts and tests
        /// share it, and entries are never removed; it is also the lock object that serialises
        /// callers.
        /// </summary>
        private static readonly HashSet<int> s_givenPorts = new HashSet<int>();
        private readonly Process _process;
        /// <summary>
        /// Holds lines from both streams in arrival order. Output events arrive on pool threads, so
        /// every append and every read locks this builder.
        /// </summary>
        private readonly StringBuilder _output = new StringBuilder();

        /// <param name="settings">More of the host's Name=value settings (e.g. DirectoryFile=...).</param>
        public HostProcess(string dataFile, int contentPort, int adminPort, params string[] settings)
        {
            // Assigned first because the argument string below reads it back; the other helper
            // ports are taken inline and not kept.
            SqlServerPort = FreePort();
            // Resolved three directories above the test assembly's base directory, so it depends
            // on where the test build puts its output.
            string exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../stubs/Host/bin/Debug/CysaRix.Host.exe"));
            // Example: dataFile /tmp/a.xml, ports 5000 and 5001 give "... ContentPort=5000
            // AdminPort=5001 "SPFarmDataFile=/tmp/a.xml" ... "MailFolder=/tmp/a.xml.mail" ...".
            // Path settings and every extra setting are quoted whole as "Name=value". The mail and
            // feedback paths come from dataFile, so each data file gets its own.
            _process = new Process
            {
                StartInfo = new ProcessStartInfo("mono", "\"" + exe + "\" ContentPort=" + contentPort + " AdminPort=" + adminPort + " \"SPFarmDataFile=" + dataFile + "\" SmtpPort=" + FreePort() + " \"MailFolder=" + dataFile + ".mail\" FeedbackPort=" + FreePort() + " \"FeedbackFile=" + dataFile + ".feedback\" PayPalPort=" + FreePort() + " SqlServerPort=" + SqlServerPort + string.Concat(Array.ConvertAll(settings, x => " \"" + x + "\"")))
                {
                    // Redirecting the output streams requires UseShellExecute to be false.
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                }
            };
            // Set by the output handler when the ready line arrives; the constructor waits on it.
            ManualResetEvent started = new ManualResetEvent(false);
            // Once a stream closes, e.Data is null. That call still appends an empty line, but the
            // null check keeps it from signalling start.
            DataReceivedEventHandler collect = (sender, e) =>
            {
                lock (_output)
                {
                    _output.AppendLine(e.Data);
                }
                // The ready marker may come on either stream; it is compared ordinally as a
                // prefix.
                if (e.Data != null && e.Data.StartsWith("Central Administration: ", StringComparison.Ordinal))
                {
                    started.Set();
                }
            };
            // Both handlers are attached before Start so that no early line is missed once reading
            // begins.
            _process.OutputDataReceived += collect;
            _process.ErrorDataReceived += collect;
            _process.Start();
            // Asynchronous reading can only begin after Start. Without it no events are raised,
            // and an unread pipe could block the host when it fills.
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            // On timeout the process is killed, and everything it printed goes into the exception
            // so the failing test shows why.
            if (!started.WaitOne(TimeSpan.FromSeconds(180)))
            {
                Dispose();
                throw new InvalidOperationException("The host did not start:\n" + Output);
            }
            // Both URLs end in a slash, so callers append relative paths such as
            // "_layouts/create.aspx" directly.
            SiteUrl = "http://127.0.0.1:" + contentPort + "/";
            AdminUrl = "http://127.0.0.1:" + adminPort + "/";
        }

        public string SiteUrl { get; private set; }

        public string AdminUrl { get; private set; }

        /// <summary>The port of the host's SQL Server stand-in.</summary>
        public int SqlServerPort { get; private set; }

        /// <summary>
        /// Returns a snapshot taken under the same lock the output handler uses.
        /// </summary>
        public string Output { get { lock (_output) { return _output.ToString(); } } }

        /// <summary>A free loopback port, never one handed out before in this test run (the ports are bound later, by the host).</summary>
        public static int FreePort()
        {
            // Without the lock, two threads could both be given the same OS-chosen port.
            lock (s_givenPorts)
            {
                while (true)
                {
                    // Port 0 lets the OS choose an unused port. The listener stops at once so the
                    // host can bind that port later.
                    TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
                    listener.Start();
                    int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                    listener.Stop();
                    // Add returns false for a port already given out, since the OS may offer a
                    // just-released port again. The loop then asks again: if 41000 comes back a
                    // second time, it is skipped and the next offer is used.
                    if (s_givenPorts.Add(port))
                    {
                        return port;
                    }
                }
            }
        }

        /// <summary>
        /// Also called from the constructor when start times out. WaitForExit ensures the process
        /// has ended before callers delete its data file.
        /// </summary>
        public void Dispose()
        {
            if (!_process.HasExited)
            {
                _process.Kill();
            }
            _process.WaitForExit();
        }
    }

    /// <summary>A browser's part in the tests: keeps cookies, follows redirects, posts the pages' forms.</summary>
    public sealed partial class Browser
    {
        /// <summary>
        /// Shared by every request from this Browser, so cookies set by the host or by SignInAs go
        /// with later requests.
        /// </summary>
        private readonly CookieContainer _cookies = new CookieContainer();

        /// <summary>
        /// The final URL of the last successful response after any redirects, and the target of
        /// Submit and Upload. It is null until a first request succeeds.
        /// </summary>
        public Uri Url { get; private set; }

        public string Get(string url)
        {
            return Send(url, null, null);
        }

        /// <summary>Signs in as this account, as the sign-in page does (its cookie).</summary>
        public void SignInAs(string siteUrl, string account)
        {
            // Sets the cookie directly and skips the sign-in form; "CYSARIX\ada" is stored as
            // "CYSARIX%5Cada".
            _cookies.Add(new Uri(siteUrl), new Cookie("CysaRixUser", Uri.EscapeDataString(account)));
        }

        /// <summary>Posts the form of this page (its hidden fields and these name/value pairs) to the page's URL.</summary>
        public string Submit(string page, params string[] fields)
        {
            StringBuilder body = new StringBuilder();
            foreach (KeyValuePair<string, string> value in FormValues(page, fields))
            {
                // Each pair is percent-escaped and the pairs are joined by "&", with no separator
                // before the first. For example, "a b"="x&y" becomes "a%20b=x%26y".
                body.Append(body.Length == 0 ? string.Empty : "&").Append(Uri.EscapeDataString(value.Key)).Append('=').Append(Uri.EscapeDataString(value.Value));
            }
            // Posts to the last response's URL, so page must be the HTML from that same response.
            return Send(Url.ToString(), Encoding.UTF8.GetBytes(body.ToString()), "application/x-www-form-urlencoded");
        }

        /// <summary>Posts the form of this page with a file in the named file input.</summary>
        public string Upload(string page, string fileInput, string fileName, byte[] content, params string[] fields)
        {
            // A random GUID in the boundary keeps it from appearing in the field or file data.
            string boundary = "----cysarix" + Guid.NewGuid().ToString("N");
            MemoryStream body = new MemoryStream();
            foreach (KeyValuePair<string, string> value in FormValues(page, fields))
            {
                // Each form value becomes its own part, with name and value written unescaped.
                byte[] part = Encoding.UTF8.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + value.Key + "\"\r\n\r\n" + value.Value + "\r\n");
                body.Write(part, 0, part.Length);
            }
            // The file part comes after all fields, and its bytes are written unchanged.
            byte[] head = Encoding.UTF8.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fileInput + "\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
            body.Write(head, 0, head.Length);
            body.Write(content, 0, content.Length);
            // The leading CRLF ends the file content, and the trailing "--" closes the whole body.
            byte[] tail = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
            body.Write(tail, 0, tail.Length);
            return Send(Url.ToString(), body.ToArray(), "multipart/form-data; boundary=" + boundary);
        }

        /// <summary>
        /// Merges three sources in order: hidden inputs, then checked checkboxes, then the caller's
        /// pairs. A later source overwrites an earlier one with the same name.
        /// </summary>
        private static Dictionary<string, string> FormValues(string page, string[] fields)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            // Only matches hidden inputs whose attributes come exactly in the order type, name,
            // id, value. Values are HTML-decoded; names are not.
            foreach (Match input in Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
            {
                values[input.Groups[1].Value] = WebUtility.HtmlDecode(input.Groups[2].Value);
            }
            // A browser also posts the boxes checked on the page; a field given as null is left out (a box unchecked).
            foreach (Match box in Regex.Matches(page, "<input [^>]*type=\"checkbox\"[^>]*>"))
            {
                Match name = Regex.Match(box.Value, " name=\"([^\"]+)\""), value = Regex.Match(box.Value, " value=\"([^\"]*)\"");
                // A box counts only if it carries exactly checked="checked" and no disabled
                // attribute; a box without a value posts "on".
                if (name.Success && box.Value.Contains(" checked=\"checked\"") && !box.Value.Contains(" disabled="))
                {
                    values[WebUtility.HtmlDecode(name.Groups[1].Value)] = value.Success ? WebUtility.HtmlDecode(value.Groups[1].Value) : "on";
                }
            }
            // Fields are read as name/value pairs, so the array needs an even length. An odd
            // length reads past the end and throws. Example: "Users", "CYSARIX\bob",
            // "SignInButton", "Sign In" adds two entries on top of the page's own fields.
            for (int i = 0; i < fields.Length; i += 2)
            {
                if (fields[i + 1] == null)
                {
                    values.Remove(fields[i]);
                }
                else
                {
                    values[fields[i]] = fields[i + 1];
                }
            }
            return values;
        }

        /// <summary>
        /// Sends a GET when form is null; otherwise a POST of form with contentType. HttpWebRequest
        /// follows redirects by default, and the 120-second timeout covers slow host pages.
        /// </summary>
        public string Send(string url, byte[] form, string contentType)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.CookieContainer = _cookies;
            request.Timeout = 120000;
            if (form != null)
            {
                request.Method = "POST";
                request.ContentType = contentType;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(form, 0, form.Length);
                }
            }
            // Error statuses that carry a response become InvalidOperationException with the
            // status and body. Failures with no response, such as a timeout or a refused
            // connection, rethrow as WebException.
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    // Url changes only on success, so after an error it still points to the
                    // previous page.
                    Url = response.ResponseUri;
                    return reader.ReadToEnd();
                }
            }
            catch (WebException e) when (e.Response != null)
            {
                using (StreamReader reader = new StreamReader(e.Response.GetResponseStream()))
                {
                    throw new InvalidOperationException(url + " answered " + ((HttpWebResponse)e.Response).StatusCode + ":\n" + reader.ReadToEnd(), e);
                }
            }
        }
    }
}
