/*
 * Relationships editor that inherits CommonLookupRelationshipsEditor unchanged, adding no members.
 */
using System;
using CysaRix.SharePoint.Common;

namespace CysaRix.SiteColumns
{
	[System.CLSCompliant(false)]
	public class CascadedLookupRelationshipsEditor : CysaRix.SharePoint.Common.CommonLookupRelationshipsEditor
  {
  }
}
