using System;
using System.Collections.Specialized;
using System.Text;
using System.Web;

namespace ShopingCart.Controls.PayPal
{
    /// <summary>
    /// The name-value pairs of a PayPal NVP request or answer ("NAME=value&amp;..." with URL-encoded
    /// values). A name the answer does not hold reads as an empty text.
    /// </summary>
    public class NVPCodec : NameValueCollection
    {
        public new string this[string name]
        {
            get { return base[name] ?? string.Empty; }
            set { base[name] = value; }
        }

        public string Encode()
        {
            StringBuilder text = new StringBuilder();
            foreach (string name in AllKeys)
            {
                if (text.Length > 0)
                {
                    text.Append('&');
                }
                text.Append(HttpUtility.UrlEncode(name)).Append('=').Append(HttpUtility.UrlEncode(base[name] ?? string.Empty));
            }
            return text.ToString();
        }

        public void Decode(string nvpString)
        {
            Clear();
            foreach (string pair in (nvpString ?? string.Empty).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string name = HttpUtility.UrlDecode(equals < 0 ? pair : pair.Substring(0, equals));
                base[name] = equals < 0 ? string.Empty : HttpUtility.UrlDecode(pair.Substring(equals + 1));
            }
        }
    }
}
