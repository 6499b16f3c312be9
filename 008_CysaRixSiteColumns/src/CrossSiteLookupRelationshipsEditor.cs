/*
 * Adds no members of its own: a public parameterless constructor calls the base, so
 * CommonLookupRelationshipsEditor supplies all behavior.
 */
using System;
using System.Security.Permissions;
using Microsoft.SharePoint;
using CysaRix.SharePoint.Common;

namespace CysaRix.SiteColumns
{
    [CLSCompliant(false)]
    public class CrossSiteLookupRelationshipsEditor : CommonLookupRelationshipsEditor
    {
        public CrossSiteLookupRelationshipsEditor()
            : base()
        {
        }
    }
}
