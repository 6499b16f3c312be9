/*
 * Relationships editor for the parent selector, taking all behavior unchanged from
 * CommonLookupRelationshipsEditor.
 */
using System;
using CysaRix.SharePoint.Common;
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace CysaRix.SiteColumns
{
    [System.CLSCompliant(false)]
    public class ParentSelectorRelationshipsEditor : CommonLookupRelationshipsEditor
    {
    }

}
