// Stand-in for SharePoint's SPUtility: the members the suite calls.
using System;
using System.Globalization;
using System.Web;

namespace Microsoft.SharePoint.Utilities
{
    public enum SPDateFormat
    {
        DateOnly = 0,
        DateTime = 1,
        TimeOnly = 2,
        ISO8601 = 3
    }

    [Flags]
    public enum SPRedirectFlags
    {
        Default = 0, CheckUrl = 1, Trusted = 2, RelativeToLayoutsPage = 4, UseSource = 8, ResolveVirtualUrl = 16,
        DoNotEncodeUrl = 32, DoNotEndResponse = 64, RelativeToLocalizedLayoutsPage = 128, Static = 256
    }

    public static partial class SPUtility
    {
        /// <summary>
        /// Redirects the response: to the page in the "Source" parameter when UseSource is given and
        /// there is one, else to the URL (under /_layouts of the current web when RelativeToLayoutsPage or Static).
        /// </summary>
        public static bool Redirect(string url, SPRedirectFlags flags, HttpContext context)
        {
            return Redirect(url, flags, context, null);
        }

        public static bool Redirect(string url, SPRedirectFlags flags, HttpContext context, string queryString)
        {
            string target = url ?? string.Empty;
            string source = context.Request.QueryString["Source"];
            if ((flags & SPRedirectFlags.UseSource) != 0 && !string.IsNullOrEmpty(source) && (source.StartsWith("/", StringComparison.Ordinal) || source.StartsWith("http", StringComparison.OrdinalIgnoreCase)))
            {
                target = source;
            }
            else if ((flags & (SPRedirectFlags.RelativeToLayoutsPage | SPRedirectFlags.RelativeToLocalizedLayoutsPage | SPRedirectFlags.Static)) != 0)
            {
                SPContext current = SPContext.GetContext(context);
                string web = current == null ? string.Empty : current.Web.ServerRelativeUrl.TrimEnd('/');
                target = web + "/_layouts/" + target.TrimStart('/');
            }
            if (!string.IsNullOrEmpty(queryString))
            {
                target += (target.Contains("?") ? "&" : "?") + queryString;
            }
            context.Response.Redirect(target, (flags & SPRedirectFlags.DoNotEndResponse) == 0);
            return true;
        }

        /// <summary>The stand-in's pages carry no form digest: a posted form is taken as valid.</summary>
        public static bool ValidateFormDigest()
        {
            HttpContext context = HttpContext.Current;
            return context != null && context.Request.HttpMethod == "POST";
        }

        /// <summary>Lookups to a list of the same web can enforce a relationship (delete behaviour).</summary>
        public static bool DoesFieldSupportIsRelationship(SPField field)
        {
            SPFieldLookup lookup = field as SPFieldLookup;
            return lookup != null && !lookup.IsDependentLookup && !(lookup is SPFieldUser)
                && (lookup.ParentList == null || lookup.LookupWebId == lookup.ParentList.ParentWeb.ID);
        }

        /// <summary>Reads a date in the XML data format (ISO 8601, "yyyy-MM-ddTHH:mm:ssZ").</summary>
        public static DateTime CreateSystemDateTimeFromXmlDataDateTimeFormat(string strDateTime)
        {
            return DateTime.ParseExact(strDateTime.TrimEnd('Z'), new[] { "yyyy-MM-dd'T'HH:mm:ss", "yyyy-MM-dd'T'HH:mm", "yyyy-MM-dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        public static string CreateISO8601DateTimeFromSystemDateTime(DateTime dtValue)
        {
            return dtValue.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
        }

        /// <summary>The URL of a file under /_layouts, with a version parameter so browsers refetch it when it changes.</summary>
        public static string MakeBrowserCacheSafeLayoutsUrl(string name, bool localizable)
        {
            // The revision is always 1 and the localized folder always 1033, so every caller gets
            // the same URL whatever the file's content or the current language; SharePoint derives
            // the rev value from the file and the folder from the language.
            return "/_layouts/" + (localizable ? "1033/" : string.Empty) + name.TrimStart('/') + "?rev=1";
        }

        /// <summary>The icon of a web (its file under /_layouts/images and its alternative text).</summary>
        public static System.Web.UI.Pair MapWebToIcon(SPWeb web)
        {
            // Every web gets the same icon file here; SharePoint picks the icon by the web's
            // template.
            return new System.Web.UI.Pair("SharePointFoundation16.png", web == null ? string.Empty : web.Title);
        }

        /// <summary>Sends an e-mail through the farm's outgoing mail server (Central Administration's setting).</summary>
        public static bool SendEmail(SPWeb web, System.Collections.Specialized.StringDictionary messageHeaders, string messageBody)
        {
            Administration.SPAdministrationWebApplication admin = Administration.SPAdministrationWebApplication.Local;
            Administration.SPOutboundMailServiceInstance server = admin == null ? null : admin.OutboundMailServiceInstance;
            if (server == null)
            {
                return false;
            }
            try
            {
                using (System.Net.Mail.MailMessage message = new System.Net.Mail.MailMessage())
                {
                    message.From = new System.Net.Mail.MailAddress(messageHeaders["from"] ?? admin.OutboundMailSenderAddress);
                    foreach (string to in (messageHeaders["to"] ?? string.Empty).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        message.To.Add(to.Trim());
                    }
                    foreach (string cc in (messageHeaders["cc"] ?? string.Empty).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        message.CC.Add(cc.Trim());
                    }
                    foreach (string bcc in (messageHeaders["bcc"] ?? string.Empty).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        message.Bcc.Add(bcc.Trim());
                    }
                    if (!string.IsNullOrEmpty(messageHeaders["reply-to"]))
                    {
                        message.ReplyToList.Add(messageHeaders["reply-to"]);
                    }
                    message.Subject = messageHeaders["subject"] ?? string.Empty;
                    message.Body = messageBody;
                    message.IsBodyHtml = !string.Equals(messageHeaders["content-type"], "text/plain", StringComparison.OrdinalIgnoreCase);
                    using (System.Net.Mail.SmtpClient client = SmtpClientFor(server.Server.Address))
                    {
                        client.Send(message);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("SendEmail: " + e.Message);
                return false;
            }
        }

        /// <summary>Stand-in only: an SMTP client for a server setting, "host" or "host:port".</summary>
        internal static System.Net.Mail.SmtpClient SmtpClientFor(string address)
        {
            int colon = address.LastIndexOf(':');
            int port;
            if (colon > 0 && int.TryParse(address.Substring(colon + 1), out port))
            {
                return new System.Net.Mail.SmtpClient(address.Substring(0, colon), port);
            }
            return new System.Net.Mail.SmtpClient(address);
        }
        /// <summary>Formats a date in the web's regional settings (the stand-in's webs use en-US).</summary>
        public static string FormatDate(SPWeb web, DateTime date, SPDateFormat format)
        {
            // The web argument is never read, so a null web works here; SharePoint takes the
            // culture from the web's regional settings.
            CultureInfo culture = CultureInfo.GetCultureInfo("en-US");
            switch (format)
            {
                case SPDateFormat.DateOnly:
                    return date.ToString("d", culture);
                case SPDateFormat.TimeOnly:
                    return date.ToString("t", culture);
                case SPDateFormat.ISO8601:
                    return date.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
                default:
                    return date.ToString("g", culture);
            }
        }

        /// <summary>The extensions that have an icon of their own, "ic" + the extension (DOCICON.XML's mapping).</summary>
        private static readonly string[] s_iconExtensions = { "bmp", "doc", "docx", "gif", "htm", "html", "jpeg", "jpg", "png", "ppt", "pptx", "tif", "txt", "xls", "xlsx", "xml", "zip" };

        /// <summary>The icon file (under /_layouts/images) for a file name: "ic" + its extension where it has one, else the generic icon.</summary>
        public static string MapToIcon(SPWeb web, string fileName, string progId)
        {
            // The web and progId arguments are ignored, so only an extension in the fixed list
            // picks the icon; SharePoint reads DOCICON.XML, where a ProgID can choose the icon
            // too.
            string extension = System.IO.Path.GetExtension(fileName ?? string.Empty).TrimStart('.').ToLowerInvariant();
            return Array.IndexOf(s_iconExtensions, extension) < 0 ? "icgen.gif" : "ic" + extension + ".gif";
        }

        internal static string TrimEndSlash(string url)
        {
            return url.Length > 1 && url.EndsWith("/", StringComparison.Ordinal) ? url.TrimEnd('/') : url;
        }

        /// <summary>True when the server-relative URL prefix is the path itself or one of its parent folders.</summary>
        internal static bool IsUrlPrefix(string prefix, string path)
        {
            prefix = TrimEndSlash(prefix);
            if (prefix == "/")
            {
                return path.StartsWith("/", StringComparison.Ordinal);
            }
            return string.Equals(TrimEndSlash(path), prefix, StringComparison.OrdinalIgnoreCase)
                || path.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase);
        }
    }

    public static partial class SPHttpUtility
    {
        /// <summary>Encodes a value for a query string: everything but letters and digits as %XX of its UTF-8 bytes.</summary>
        public static string UrlKeyValueEncode(string keyOrValueToEncode)
        {
            if (keyOrValueToEncode == null)
            {
                return null;
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(keyOrValueToEncode))
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9'))
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append('%').Append(b.ToString("X2"));
                }
            }
            return sb.ToString();
        }

        public static string UrlKeyValueDecode(string keyOrValueToDecode)
        {
            return keyOrValueToDecode == null ? null : HttpUtility.UrlDecode(keyOrValueToDecode);
        }

        /// <summary>Encodes a text for the inside of a script string literal.</summary>
        public static string EcmaScriptStringLiteralEncode(string scriptLiteralToEncode)
        {
            if (scriptLiteralToEncode == null)
            {
                return null;
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (char c in scriptLiteralToEncode)
            {
                if (char.IsLetterOrDigit(c) || c == ' ' || c == '.' || c == ',' || c == '-' || c == '_' || c == ':' || c == '(' || c == ')')
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append("\\u").Append(((int)c).ToString("X4"));
                }
            }
            return sb.ToString();
        }

        public static string UrlKeyValueEncode(Guid keyOrValueToEncode)
        {
            return UrlKeyValueEncode(keyOrValueToEncode.ToString("B"));
        }

        public static string HtmlEncode(string htmlToEncode)
        {
            return HttpUtility.HtmlEncode(htmlToEncode);
        }

        public static void HtmlEncode(string htmlToEncode, System.IO.TextWriter output)
        {
            output.Write(HttpUtility.HtmlEncode(htmlToEncode));
        }

        public static string HtmlDecode(string htmlToDecode)
        {
            return HttpUtility.HtmlDecode(htmlToDecode);
        }

        public static string HtmlDecode(string htmlToDecode, bool removeTags)
        {
            string text = htmlToDecode ?? string.Empty;
            if (removeTags)
            {
                text = System.Text.RegularExpressions.Regex.Replace(text, "<[^>]*>", string.Empty);
            }
            return HttpUtility.HtmlDecode(text);
        }

        /// <summary>Encodes a text for HTML, keeping line breaks as &lt;br&gt;.</summary>
        public static string HtmlEncodeAllowSimpleTextFormatting(string htmlToEncode)
        {
            return HttpUtility.HtmlEncode(htmlToEncode ?? string.Empty).Replace("\r\n", "<br/>").Replace("\n", "<br/>");
        }

        public static string NoEncode(string text)
        {
            return text;
        }

        public static string UrlPathEncode(string urlToEncode, bool allowHashParameter)
        {
            // allowHashParameter is ignored here; SharePoint's method uses it to decide whether a
            // # in the URL is kept or encoded.
            return HttpUtility.UrlPathEncode(urlToEncode);
        }
    }

    public static class SPEncode
    {
        public static string HtmlEncode(string stringToEncode)
        {
            return HttpUtility.HtmlEncode(stringToEncode);
        }

        public static string HtmlDecode(string stringToDecode)
        {
            return HttpUtility.HtmlDecode(stringToDecode);
        }

        public static string UrlEncode(string stringToEncode)
        {
            return HttpUtility.UrlEncode(stringToEncode);
        }

        public static string UrlEncodeAsUrl(string stringToEncode)
        {
            return HttpUtility.UrlPathEncode(stringToEncode);
        }

        public static string ScriptEncode(string stringToEncode)
        {
            return SPHttpUtility.EcmaScriptStringLiteralEncode(stringToEncode);
        }
    }

    public static partial class SPUrlUtility
    {
        public static string CombineUrl(string baseUrlPath, string additionalNodes)
        {
            if (string.IsNullOrEmpty(baseUrlPath))
            {
                return additionalNodes;
            }
            if (string.IsNullOrEmpty(additionalNodes))
            {
                return baseUrlPath;
            }
            return baseUrlPath.TrimEnd('/') + "/" + additionalNodes.TrimStart('/');
        }
    }
}
