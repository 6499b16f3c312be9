/*
 * Renders one empty full-width div carrying the UserDottedLine CSS class and nothing else, so its
 * whole appearance comes from that class.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

using Microsoft.SharePoint;

namespace CysaRix.SharePoint.Common
{
    public class EditSeparator : Control
    {
        protected override void Render(HtmlTextWriter output)
        {
            output.AddAttribute(HtmlTextWriterAttribute.Class, "UserDottedLine", false);
            output.AddStyleAttribute(HtmlTextWriterStyle.Width, "100%");

            output.RenderBeginTag(HtmlTextWriterTag.Div);
            output.RenderEndTag();
        }
    }
}
