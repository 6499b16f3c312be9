// Stand-in for SharePoint's ListProperty control: a property of the context's list written into the
// page (Title, Description, or LinkTitle: the title as a link to the list's default view).
using System;
using System.Web;
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    public class ListProperty : Control
    {
        public string Property { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            SPContext context = SPContext.Current;
            SPList list = context == null ? null : context.List;
            if (list == null)
            {
                return;
            }
            switch (Property ?? string.Empty)
            {
                case "LinkTitle":
                    writer.Write("<a href=\"" + HttpUtility.HtmlAttributeEncode(list.DefaultViewUrl) + "\">" + HttpUtility.HtmlEncode(list.Title) + "</a>");
                    break;
                case "Description":
                    writer.Write(HttpUtility.HtmlEncode(list.Description));
                    break;
                default:
                    writer.Write(HttpUtility.HtmlEncode(list.Title));
                    break;
            }
        }
    }
}
