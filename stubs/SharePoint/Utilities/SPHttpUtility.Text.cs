// Stand-in for SharePoint's conversion of simple HTML to plain text (SPHttpUtility.ConvertSimpleHtmlToText):
// line breaks, paragraphs, divisions and rows end a line, other tags are dropped, entities are
// decoded, and the text is cut to a length (-1: no limit).
using System.Text.RegularExpressions;
using System.Web;

namespace Microsoft.SharePoint.Utilities
{
    public static partial class SPHttpUtility
    {
        public static string ConvertSimpleHtmlToText(string htmlToConvert, int maxLength)
        {
            string text = htmlToConvert ?? string.Empty;
            text = Regex.Replace(text, @"<br\s*/?>|</(p|div|tr|li|h\d)\s*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", string.Empty);
            text = HttpUtility.HtmlDecode(text).Replace('\u00a0', ' ');
            text = Regex.Replace(text, "\n{2,}", "\n").Trim('\n');
            return maxLength >= 0 && text.Length > maxLength ? text.Substring(0, maxLength) : text;
        }
    }
}
