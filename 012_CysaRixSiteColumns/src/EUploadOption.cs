/*
 * Lists three upload choices numbered 0 to 2. Min equals the first and Max is one past the last,
 * so Min <= value < Max holds only for these choices.
 */
using System.Web;
using System.Security.Permissions;
using System.ComponentModel.Design;
using CysaRix.SharePoint.Common;
using static CysaRix.SharePoint.Common.Utility;
using CysaRix.SiteColumns.Resources.RunTime;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;

using Image = System.Drawing.Image;


namespace CysaRix.SiteColumns
{
    internal enum EUploadOption
    {
        Min = Current,

        Current = 0,
        Delete,
        UploadNew,

        Max,
    }
}
