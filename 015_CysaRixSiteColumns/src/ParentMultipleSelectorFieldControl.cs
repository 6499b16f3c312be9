/*
 * Multi-value edit control for the parent selector; adds nothing to
 * CommonMultipleLookupFieldControl.
 */
using System;
using CysaRix.SharePoint.Common;

namespace CysaRix.SiteColumns
{
    [System.CLSCompliant(false)]
    public class ParentMultipleSelectorFieldControl : CommonMultipleLookupFieldControl
    {
    }
}
