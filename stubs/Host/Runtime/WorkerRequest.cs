// Stand-in for IIS's side of the ASP.NET request: hands ASP.NET one HostRequest (method, URL,
// headers, body) and collects status, headers and body into a HostResponse.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;

namespace CysaRix.Host.Runtime
{
    internal sealed class WorkerRequest : HttpWorkerRequest
    {
        private static readonly string[] s_dynamicExtensions = { ".aspx", ".asmx", ".ashx", ".axd", ".svc" };

        private readonly HostRequest _request;
        private readonly HostResponse _response = new HostResponse();
        private readonly MemoryStream _body = new MemoryStream();
        private readonly string _path;
        private readonly string _query;
        private readonly string _filePath;
        private readonly string _pathInfo;
        private readonly System.Threading.ManualResetEvent _ended = new System.Threading.ManualResetEvent(false);
        private bool _headersSent;

        internal WorkerRequest(HostRequest request)
        {
            _request = request;
            int q = request.RawUrl.IndexOf('?');
            _path = HttpUtility.UrlDecode(q < 0 ? request.RawUrl : request.RawUrl.Substring(0, q));
            _query = q < 0 ? string.Empty : request.RawUrl.Substring(q + 1);
            SplitPath(_path, out _filePath, out _pathInfo);
        }

        internal HostResponse Response
        {
            get
            {
                _response.Body = _body.ToArray();
                return _response;
            }
        }

        /// <summary>Splits "/a/page.aspx/Method" into the file path and the path info after it.</summary>
        private static void SplitPath(string path, out string filePath, out string pathInfo)
        {
            int start = 0;
            while (start < path.Length)
            {
                int slash = path.IndexOf('/', start + 1);
                string segment = slash < 0 ? path.Substring(start) : path.Substring(start, slash - start);
                foreach (string extension in s_dynamicExtensions)
                {
                    if (slash > 0 && segment.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                    {
                        filePath = path.Substring(0, slash);
                        pathInfo = path.Substring(slash);
                        return;
                    }
                }
                if (slash < 0)
                {
                    break;
                }
                start = slash;
            }
            filePath = path;
            pathInfo = string.Empty;
        }

        public override string GetUriPath() { return _path; }

        public override string GetFilePath() { return _filePath; }

        public override string GetPathInfo() { return _pathInfo; }

        public override string GetQueryString() { return _query; }

        public override byte[] GetQueryStringRawBytes() { return Encoding.UTF8.GetBytes(_query); }

        public override string GetRawUrl() { return _request.RawUrl; }

        public override string GetHttpVerbName() { return _request.Method; }

        public override string GetHttpVersion() { return _request.Protocol; }

        /// <summary>
        /// For requests over TLS, IIS reports the https protocol, but this stub always reports
        /// http.
        /// </summary>
        public override string GetProtocol() { return "http"; }

        public override string GetRemoteAddress() { return _request.RemoteAddress; }

        public override int GetRemotePort() { return _request.RemotePort; }

        public override string GetLocalAddress() { return _request.LocalAddress; }

        public override int GetLocalPort() { return _request.LocalPort; }

        public override string GetServerName() { return _request.LocalAddress; }

        public override string GetAppPath() { return HttpRuntime.AppDomainAppVirtualPath; }

        public override string GetAppPathTranslated() { return HttpRuntime.AppDomainAppPath; }

        public override string GetFilePathTranslated() { return MapPath(_filePath); }

        public override string MapPath(string virtualPath)
        {
            string relative = Spelled(virtualPath).TrimStart('~', '/');
            return Path.Combine(HttpRuntime.AppDomainAppPath, relative.Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>The virtual path as the site folder spells its names: as IIS does, a path names its file whatever its case.</summary>
        internal static string Spelled(string virtualPath)
        {
            string path = HttpRuntime.AppDomainAppPath;
            string[] names = virtualPath.Split('/');
            for (int i = 0; i < names.Length; i++)
            {
                if (names[i].Length > 0 && names[i] != "~")
                {
                    path = SiteFolder.Entry(path, names[i]);
                    names[i] = Path.GetFileName(path);
                }
            }
            return string.Join("/", names);
        }

        /// <summary>
        /// IIS answers many server variables, such as REMOTE_ADDR and HTTP_HOST. This stub knows
        /// only these three, returns an empty string for any other, and always reports HTTPS as
        /// off.
        /// </summary>
        public override string GetServerVariable(string name)
        {
            switch (name)
            {
                case "SERVER_NAME":
                    return _request.LocalAddress;
                case "SERVER_PORT":
                    return _request.LocalPort.ToString();
                case "HTTPS":
                    return "off";
                default:
                    return string.Empty;
            }
        }

        private string Header(string name)
        {
            foreach (KeyValuePair<string, string> header in _request.Headers)
            {
                if (string.Equals(header.Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    return header.Value;
                }
            }
            return null;
        }

        public override string GetKnownRequestHeader(int index)
        {
            return Header(GetKnownRequestHeaderName(index));
        }

        public override string GetUnknownRequestHeader(string name)
        {
            return Header(name);
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            List<string[]> headers = new List<string[]>();
            foreach (KeyValuePair<string, string> header in _request.Headers)
            {
                if (GetKnownRequestHeaderIndex(header.Key) < 0)
                {
                    headers.Add(new[] { header.Key, header.Value });
                }
            }
            return headers.ToArray();
        }

        public override byte[] GetPreloadedEntityBody() { return _request.Body; }

        public override int GetPreloadedEntityBodyLength() { return _request.Body.Length; }

        public override int GetTotalEntityBodyLength() { return _request.Body.Length; }

        public override bool IsEntireEntityBodyIsPreloaded() { return true; }

        /// <summary>
        /// IIS can leave part of the body unread for ASP.NET to fetch here, but this stub passes
        /// the whole body in advance, so there is never anything left to read.
        /// </summary>
        public override int ReadEntityBody(byte[] buffer, int size) { return 0; }

        public override bool HeadersSent() { return _headersSent; }

        /// <summary>
        /// IIS returns false once the client has disconnected, but this stub always treats the
        /// client as connected.
        /// </summary>
        public override bool IsClientConnected() { return true; }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            _response.Status = statusCode;
            _response.StatusDescription = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            _response.Headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public override void SendResponseFromMemory(byte[] data, int length)
        {
            _headersSent = true;
            _body.Write(data, 0, length);
        }

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            _headersSent = true;
            using (FileStream file = File.OpenRead(filename))
            {
                file.Seek(offset, SeekOrigin.Begin);
                byte[] buffer = new byte[length < 0 ? file.Length - offset : length];
                int read = 0;
                while (read < buffer.Length)
                {
                    int n = file.Read(buffer, read, buffer.Length - read);
                    if (n <= 0)
                    {
                        break;
                    }
                    read += n;
                }
                _body.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// IIS can send a response from a file handle, but this stub throws instead.
        /// </summary>
        public override void SendResponseFromFile(IntPtr handle, long offset, long length)
        {
            throw new NotSupportedException("Responses from file handles are not used by the host.");
        }

        /// <summary>
        /// On a flush, IIS sends the buffered output to the client. Here nothing is sent, and the
        /// whole body stays in _body until Response is read.
        /// </summary>
        public override void FlushResponse(bool finalFlush)
        {
        }

        public override void EndOfRequest()
        {
            _ended.Set();
        }

        /// <summary>Waits until ASP.NET has finished the request (it may end it on another thread).</summary>
        internal void WaitForEnd()
        {
            _ended.WaitOne();
        }
    }
}
