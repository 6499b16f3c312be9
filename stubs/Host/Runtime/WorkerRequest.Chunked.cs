// Stand-in for IIS's side of a flushed response: once a page flushes its response early
// (Response.Flush), ASP.NET sends the rest in chunked transfer encoding; the host, which sends
// the whole body at once with its length, takes the chunks' data out of that framing.
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace CysaRix.Host.Runtime
{
    internal sealed partial class WorkerRequest
    {
        private byte[] Unchunked(byte[] body)
        {
            if (!_response.Headers.Exists(h => string.Equals(h.Key, "Transfer-Encoding", StringComparison.OrdinalIgnoreCase)
                && h.Value.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0))
            {
                return body;
            }
            MemoryStream data = new MemoryStream();
            int position = 0;
            while (position < body.Length)
            {
                int lineEnd = IndexOfCrLf(body, position);
                if (lineEnd < 0)
                {
                    break;
                }
                string sizeText = Encoding.ASCII.GetString(body, position, lineEnd - position).Split(';')[0].Trim();
                int size;
                if (!int.TryParse(sizeText, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out size) || size == 0)
                {
                    break;
                }
                position = lineEnd + 2;
                data.Write(body, position, Math.Min(size, body.Length - position));
                position += size + 2;
            }
            return data.ToArray();
        }

        private static int IndexOfCrLf(byte[] body, int start)
        {
            for (int i = start; i + 1 < body.Length; i++)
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
