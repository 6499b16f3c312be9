/*
 * Site action class adding nothing to CommonLookupSiteAction's inherited behaviour.
 */
using System;
using CysaRix.SiteColumns.Common;

namespace CysaRix.SiteColumns
{
	[System.CLSCompliant(false)]
	public class CascadedLookupSiteAction : CommonLookupSiteAction
	{
	}
}
