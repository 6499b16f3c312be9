// Stand-in for the client side of SharePoint's XSLT list view: the view's context object
// (g_ctxDict["ctxN"]: ctxId, listName, listBaseType, view, HttpRoot), its table's id
// ("{list}-{view}"), and on each item's row the selection check box and the item menu (the page
// script's OpenItemMenu, where features add options through Custom_AddDocLibMenuItems and
// Custom_AddListMenuItems).
using System;
using System.Globalization;
using System.Web;
using System.Web.UI;

namespace Microsoft.SharePoint.WebPartPages
{
    public partial class BaseXsltListWebPart
    {
        private const string ContextCountKey = "Microsoft.SharePoint.WebPartPages.ctxCount";

        /// <summary>Writes the view's context object; gives its number on the page.</summary>
        private static int WriteContext(HtmlTextWriter writer, SPList list, SPView view)
        {
            HttpContext context = HttpContext.Current;
            int ctxId = (context.Items[ContextCountKey] as int? ?? 0) + 1;
            context.Items[ContextCountKey] = ctxId;
            string id = ctxId.ToString(CultureInfo.InvariantCulture);
            writer.Write("<script type=\"text/javascript\">window.g_ctxDict = window.g_ctxDict || {}; g_ctxDict[\"ctx" + id + "\"] = { ctxId: " + id
                + ", listName: \"" + list.ID.ToString("B").ToUpperInvariant() + "\", listBaseType: " + ((int)list.BaseType).ToString(CultureInfo.InvariantCulture)
                + ", view: \"" + view.ID.ToString("B").ToUpperInvariant() + "\", HttpRoot: \"" + HttpUtility.JavaScriptStringEncode(list.ParentWeb.Url) + "\" };</script>");
            return ctxId;
        }

        private static string TableAttributes(int ctxId, SPList list, SPView view)
        {
            return " id=\"" + list.ID.ToString("B").ToUpperInvariant() + "-" + view.ID.ToString("B").ToUpperInvariant() + "\" ctxid=\"" + ctxId.ToString(CultureInfo.InvariantCulture) + "\"";
        }

        /// <summary>The row's selection check box and its item menu.</summary>
        private static string ItemCells(int ctxId, SPListItem item)
        {
            string id = item.ID.ToString(CultureInfo.InvariantCulture);
            return "<td class=\"ms-vb-itmcbx\"><input type=\"checkbox\" class=\"s4-itm-cbx\" title=\"Select or deselect an item\" value=\"" + id
                + "\" data-fsobjtype=\"" + ((int)item.FileSystemObjectType).ToString(CultureInfo.InvariantCulture) + "\" onclick=\"if (window.RefreshCommandUI) { RefreshCommandUI(); }\" /></td>"
                + "<td class=\"ms-vb-menu\"><a href=\"#\" title=\"Open Menu\" onclick=\"return OpenItemMenu(this, " + ctxId.ToString(CultureInfo.InvariantCulture) + ", " + id + ")\">&#9660;</a></td>";
        }
    }
}
