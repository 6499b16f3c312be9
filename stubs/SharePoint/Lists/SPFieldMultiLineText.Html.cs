// Stand-in for SharePoint's multiple lines of text column in the list views: a rich text value is
// shown as its HTML, a plain one encoded. A required rich text column refuses markup with no text.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Microsoft.SharePoint
{
    public partial class SPFieldMultiLineText
    {
        public override string GetFieldValueAsHtml(object value)
        {
            return RichText ? Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty : base.GetFieldValueAsHtml(value);
        }

        public override string GetValidatedString(object value)
        {
            string text = base.GetValidatedString(value);
            if (RichText)
            {
                // The required check again, on the text without its markup.
                base.GetValidatedString(Regex.Replace(text, "<[^>]*>", string.Empty).Trim());
            }
            return text;
        }
    }
}
