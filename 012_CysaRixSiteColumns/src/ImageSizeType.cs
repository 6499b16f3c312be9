using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel.Design;
using CysaRix.SharePoint.Common;
using static CysaRix.SharePoint.Common.Utility;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace CysaRix.SiteColumns
{
    /// <summary>
    /// The order fixes the numeric values, so persisted settings change meaning if members are
    /// reordered or inserted.
    /// </summary>
    public enum ImageSizeType
    {
        /// <summary>
        /// Means the picture should have original size and should not be resized.
        /// </summary>
        Default,

        /// <summary>
        /// Means the picture should be resized to custom values.
        /// </summary>
        Specified,

        /// <summary>
        /// Means the picture should be restricted to custom maximum values.
        /// </summary>
        Limited,

        /// <summary>
        /// Default size of images in list views.
        /// </summary>
        AsInListViews,

        /// <summary>
        /// The original size, as Default: pictures are not resized.
        /// </summary>
        AutoSize = Default,

        /// <summary>
        /// A size of custom values, as Specified.
        /// </summary>
        CustomSize = Specified,
    }
}
