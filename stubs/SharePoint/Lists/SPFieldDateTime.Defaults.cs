// Stand-in for SharePoint's date column, continued: its default value is "[today]" (the day an
// item is made) or a date stored in ISO 8601 form.
using System;

namespace Microsoft.SharePoint
{
    public partial class SPFieldDateTime
    {
        public override object DefaultValueTyped
        {
            get
            {
                string value = DefaultValue;
                if (string.Equals(value, "[today]", StringComparison.OrdinalIgnoreCase))
                {
                    return DateTime.Today;
                }
                return string.IsNullOrEmpty(value) ? null : GetFieldValue(value);
            }
        }
    }
}
