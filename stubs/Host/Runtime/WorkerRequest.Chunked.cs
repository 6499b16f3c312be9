// Stand-in for IIS's side of the ASP.NET request, continued: a page that flushes its response
// before the end (Response.Flush) makes ASP.NET send it in chunks (Transfer-Encoding: chunked,
// each chunk framed by its hex length); the host sends the whole response at once with its
// length, so it takes the chunks' data out of their framing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace CysaRix.Host.Runtime
{
    internal sealed partial class WorkerRequest
    {
        /// <summary>True when ASP.NET sent the response in chunks.</summary>
        private bool Chunked
        {
            get
            {
                foreach (KeyValuePair<string, string> header in _response.Headers)
                {
                    if (string.Equals(header.Key, "Transfer-Encoding", StringComparison.OrdinalIgnoreCase)
                        && header.Value.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>The data of "length CRLF data CRLF ... 0 CRLF CRLF".</summary>
        private static byte[] Dechunk(byte[] body)
        {
            MemoryStream data = new MemoryStream();
            int at = 0;
            while (at < body.Length)
            {
                int lineEnd = IndexOfCrLf(body, at);
                if (lineEnd < 0)
                {
                    break;
                }
                string size = Encoding.ASCII.GetString(body, at, lineEnd - at).Split(';')[0].Trim();
                int length;
                if (!int.TryParse(size, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out length) || length == 0)
                {
                    break;
                }
                at = lineEnd + 2;
                data.Write(body, at, Math.Min(length, body.Length - at));
                at += length + 2;
            }
            return data.ToArray();
        }

        private static int IndexOfCrLf(byte[] body, int from)
        {
            for (int i = from; i + 1 < body.Length; i++)
            {
                if (body[i] == '\r' && body[i + 1] == '\n')
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
