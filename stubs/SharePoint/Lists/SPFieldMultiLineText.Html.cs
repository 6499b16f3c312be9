// Stand-in for SharePoint's multiple lines of text column in the list views: a rich text value is
// shown as its HTML, a plain one encoded.
using System;
using System.Globalization;

namespace Microsoft.SharePoint
{
    public partial class SPFieldMultiLineText
    {
        public override string GetFieldValueAsHtml(object value)
        {
            return RichText ? Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty : base.GetFieldValueAsHtml(value);
        }
    }
}
