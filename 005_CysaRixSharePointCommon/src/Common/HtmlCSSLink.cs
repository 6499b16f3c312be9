/*
 * Renders a stylesheet link. The constructor presets type text/css and rel Stylesheet, and Render
 * writes the tag and its attributes self-closed with no end tag.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace CysaRix.SharePoint.Common.Common
{
    public class HtmlCSSLink : HtmlLink
    {
        #region Constructors
        public HtmlCSSLink()
        {
            SetAttribute("type", "text/css");
            SetAttribute("rel", "Stylesheet");
        }

        #endregion

        protected override void Render(HtmlTextWriter writer)
        {
            writer.WriteBeginTag(TagName);
            RenderAttributes(writer);
            writer.Write(" />");
        }
    }
}
