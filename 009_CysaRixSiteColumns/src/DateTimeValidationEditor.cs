using System;

namespace CysaRix.SiteColumns
{
    /// <summary>
    /// Class which used by fields to provide an extra field validation editor section.
    /// </summary>
    [CLSCompliant(false)]
    public class DateTimeValidationEditor : SharePoint.Common.CommonColumnValidationEditor
    {
    }
}
