/*
 * Site action for the cross-site lookup; it only calls the base CommonLookupSiteAction constructor
 * and adds nothing else.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using CysaRix.SharePoint.Common;

namespace CysaRix.SiteColumns
{   
    [CLSCompliant(false)]
    public class CrossSiteLookupSiteAction : CysaRix.SiteColumns.Common.CommonLookupSiteAction
    {
        public CrossSiteLookupSiteAction() : base() { }
    }
}
