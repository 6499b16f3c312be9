// Stand-in for SharePoint's list view toolbar: for the list and view of its render context, the
// links to the list's new item form, the view and the list's settings (for those who may use them).
using System.Web;
using System.Web.UI;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.SharePoint.WebControls
{
    public class ViewToolBar : Control
    {
        public SPContext RenderContext { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            SPContext context = RenderContext ?? SPContext.Current;
            SPList list = context == null ? null : context.List;
            if (list == null)
            {
                return;
            }
            SPView view = context.ViewContext.View;
            writer.Write("<div class=\"ms-menutoolbar\" id=\"" + ClientID + "\">");
            if (list.DoesUserHavePermissions(SPBasePermissions.AddListItems))
            {
                Link(writer, list.Forms[PAGETYPE.PAGE_NEWFORM].ServerRelativeUrl, "New Item");
            }
            if (view != null)
            {
                Link(writer, view.ServerRelativeUrl, view.Title);
            }
            if (list.DoesUserHavePermissions(SPBasePermissions.ManageLists))
            {
                Link(writer, SPUrlUtility.CombineUrl(list.ParentWeb.ServerRelativeUrl, "_layouts/listedit.aspx?List=" + SPHttpUtility.UrlKeyValueEncode(list.ID)), "List Settings");
            }
            writer.Write("</div>");
        }

        private static void Link(HtmlTextWriter writer, string url, string text)
        {
            writer.Write(" <a class=\"ms-toolbar\" href=\"" + HttpUtility.HtmlAttributeEncode(url) + "\">" + HttpUtility.HtmlEncode(text) + "</a>");
        }
    }
}
