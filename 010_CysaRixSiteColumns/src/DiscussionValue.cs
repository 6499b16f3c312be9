/*
 * Field value holding a discussion's XML (exposed as XML over the base Data) together with its
 * rendered HTML. TryParse first unwraps and decodes a "<div>...</div>" form. It then falls back to
 * a multi-column value whose first two entries are the XML and HTML, and returns null when neither
 * path yields content.
 */
namespace CysaRix.SiteColumns
{
    using System;
    using CysaRix.SharePoint.Common;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Utilities;

    [System.CLSCompliant(false)]
    public class DiscussionValue : HtmlColumnValue
    {
        public DiscussionValue() : base("" , "")
        {
        }

        public DiscussionValue(string value) :base(value)
        {
        }

        public static new DiscussionValue TryParse(string fieldValue)
        {
            if (!string.IsNullOrEmpty(fieldValue) && fieldValue.StartsWith("<div>") && fieldValue.EndsWith("</div>"))
            {
                // Strips the 5-character "<div>" and the 6-character "</div>"; for example,
                // "<div>ab</div>" (length 13) gives Substring(5, 2), which is "ab".
                fieldValue = fieldValue.Substring(5, fieldValue.Length - 11);
                fieldValue = fieldValue.Replace("<br>", "").Replace("<", "&amp;lt;").Replace(">", "&amp;gt;");
                fieldValue = SPHttpUtility.HtmlDecode(fieldValue);
            }
            var result = new DiscussionValue(fieldValue);

            if ( string.IsNullOrEmpty(result.XML) && string.IsNullOrEmpty(result.Html))
            {
                SPFieldMultiColumnValue multiColumn = null;
                try
                {
                    multiColumn = new SPFieldMultiColumnValue(fieldValue);
                }
                catch (Exception)
                {
                    
                }
                // At least two entries are needed, since entry 0 is the XML and entry 1 the HTML.
                if (multiColumn != null  && 1 < multiColumn.Count)
                {
                    result = new DiscussionValue();
                    result.XML = multiColumn[0];
                    result.Html= multiColumn[1];
                }
                else
                {
                    result = null;
                }

            }
            return result;
        }

        public string XML { get { return this.Data; } set { this.Data = value; } }
    
    }
}
