using System.IO;
using System.Net;
using System.Text;

namespace CysaRix.Tests.Helpers
{
    /// <summary>The browser's script requests: a form post of plain name/value pairs, and a download kept as bytes.</summary>
    public sealed partial class Browser
    {
        public string Post(string url, params string[] fields)
        {
            StringBuilder body = new StringBuilder();
            for (int i = 0; i < fields.Length; i += 2)
            {
                body.Append(body.Length == 0 ? string.Empty : "&").Append(System.Uri.EscapeDataString(fields[i])).Append('=').Append(System.Uri.EscapeDataString(fields[i + 1]));
            }
            return Send(url, Encoding.UTF8.GetBytes(body.ToString()), "application/x-www-form-urlencoded");
        }

        /// <summary>Downloads a URL; gives its bytes and its response headers.</summary>
        public byte[] Download(string url, out WebHeaderCollection headers)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.CookieContainer = _cookies;
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (MemoryStream content = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(content);
                headers = response.Headers;
                return content.ToArray();
            }
        }
    }
}
