// Stand-in only (IIS's part): ASP.NET writes a response flushed before its end in HTTP/1.1 chunked
// form ("Transfer-Encoding: chunked"); the listener sends each response whole with its length, so
// the host takes the chunk framing off first.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace CysaRix.Host.Runtime
{
    internal static class ChunkedBody
    {
        internal static bool IsChunked(HostResponse response)
        {
            foreach (KeyValuePair<string, string> header in response.Headers)
            {
                if (string.Equals(header.Key, "Transfer-Encoding", StringComparison.OrdinalIgnoreCase)
                    && header.Value.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>The data of a chunked body: each chunk is its hexadecimal size, CRLF, the data, CRLF (a blank line stands for an empty one); a size 0 ends it.</summary>
        internal static byte[] Decode(byte[] body)
        {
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
                position = lineEnd + 2;
                if (sizeText.Length == 0)
                {
                    // Mono ends an empty flush's chunk with its CRLF alone.
                    continue;
                }
                int size = int.Parse(sizeText, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                if (size == 0)
                {
                    break;
                }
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
