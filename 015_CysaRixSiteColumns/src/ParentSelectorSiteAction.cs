/*
 * Site action for the parent selector; inherits everything from CommonLookupSiteAction.
 */
using System;
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint;

namespace CysaRix.SiteColumns
{
    [System.CLSCompliant(false)]
    public class ParentSelectorSiteAction : Common.CommonLookupSiteAction
    {
    }

}
