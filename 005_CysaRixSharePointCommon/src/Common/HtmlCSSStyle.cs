/*
 * A style element whose type attribute is preset to text/css; its content is set as for any
 * HtmlGenericControl.
 */
using System.Web;
using System.Web.UI.HtmlControls;

namespace CysaRix.SharePoint.Common.Common
{
    public class HtmlCSSStyle : HtmlGenericControl
    {
        #region Constructors
        public HtmlCSSStyle()
            : base("style")
        {
            SetAttribute("type", "text/css");
        }
        #endregion
    }
}
