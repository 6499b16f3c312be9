/*
 * Declares the Category column's validation editor, which adds nothing of its own and takes all
 * its behaviour from CommonColumnValidationEditor.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using CysaRix.SharePoint.Common;
using CysaRix.SiteColumns.Resources.RunTime;
using System.Web.UI.WebControls;
using System.Web.UI;
using Microsoft.SharePoint.Client;
using System.Runtime.Remoting.Messaging;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Navigation;
using System.Web.UI.HtmlControls;

namespace CysaRix.SiteColumns
{
    [System.CLSCompliant(false)]
    public class CategoryValidationEditor : CommonColumnValidationEditor
    {
    }
}
