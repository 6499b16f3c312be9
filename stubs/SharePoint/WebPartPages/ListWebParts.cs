// Stand-in for SharePoint's list web parts: the list view web part that shows a view's items (as
// SharePoint's XSLT list view does, each value through its field's GetFieldValueAsHtml, the title
// linking to the item's display form), the classic list view web part and the list form web part.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using System.Web.UI;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint.WebPartPages
{
    public enum ViewType { None = 0, Html = 1, Grid = 2, Calendar = 3, Recurrence = 4, Chart = 5, Gantt = 6 }

    public class DataFormWebPart : WebPart
    {
        public System.Web.UI.DataSourceControl DataSource { get; set; }

        public Guid ListId { get; set; }

        public string ListName
        {
            get { return ListId == Guid.Empty ? null : ListId.ToString("B").ToUpperInvariant(); }
            set { ListId = string.IsNullOrEmpty(value) ? Guid.Empty : new Guid(value); }
        }
    }

    public class BaseXsltListWebPart : DataFormWebPart
    {
        public string ViewGuid { get; set; }

        public Guid WebId { get; set; }

        protected SPList List
        {
            get
            {
                SPWeb web = SPContext.Current.Web;
                if (WebId != Guid.Empty && WebId != web.ID)
                {
                    web = web.Site.OpenWeb(WebId);
                }
                return ListId == Guid.Empty ? null : web.Lists[ListId];
            }
        }

        protected SPView View
        {
            get
            {
                SPList list = List;
                return list == null ? null : (string.IsNullOrEmpty(ViewGuid) ? list.DefaultView : list.Views[new Guid(ViewGuid)]);
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            SPList list = List;
            SPView view = View;
            if (list == null || view == null)
            {
                return;
            }
            List<SPField> fields = new List<SPField>();
            foreach (string name in view.ViewFields)
            {
                SPField field = list.Fields.GetField(name);
                if (field != null)
                {
                    fields.Add(field);
                }
            }
            writer.Write("<table class=\"ms-listviewtable\" cellspacing=\"0\" cellpadding=\"2\"><tr class=\"ms-viewheadertr\">");
            foreach (SPField field in fields)
            {
                writer.Write("<th class=\"ms-vh2\">" + HttpUtility.HtmlEncode(field.Title) + "</th>");
            }
            writer.Write("</tr>");
            SPQuery query = new SPQuery(view);
            SPFolder folder = CurrentFolder(list);
            if (folder != null)
            {
                query.Folder = folder;
            }
            foreach (SPListItem item in list.GetItems(query))
            {
                writer.Write("<tr class=\"ms-itmhover\" iid=\"" + item.ID.ToString(CultureInfo.InvariantCulture) + "\">");
                bool linked = false;
                foreach (SPField field in fields)
                {
                    string html = SPRenderPattern.ViewCell(field, item) ?? field.GetFieldValueAsHtml(item[field.InternalName]);
                    if (!linked && (field.InternalName == "Title" || field.InternalName == "FileLeafRef"))
                    {
                        linked = true;
                        string href = item.FileSystemObjectType == SPFileSystemObjectType.Folder
                            ? HttpContext.Current.Request.Path + "?RootFolder=" + HttpUtility.UrlEncode(item.Folder.ServerRelativeUrl)
                            : item.File != null ? item.File.ServerRelativeUrl
                            : list.DefaultDisplayFormUrl + "?ID=" + item.ID.ToString(CultureInfo.InvariantCulture);
                        html = "<a href=\"" + HttpUtility.HtmlAttributeEncode(href) + "\">" + (html.Length == 0 ? "(no title)" : html) + "</a>";
                    }
                    writer.Write("<td class=\"ms-vb2\">" + html + "</td>");
                }
                writer.Write("</tr>");
            }
            writer.Write("</table>");
        }

        private static SPFolder CurrentFolder(SPList list)
        {
            string root = HttpContext.Current == null ? null : HttpContext.Current.Request.QueryString["RootFolder"];
            return string.IsNullOrEmpty(root) ? null : list.ParentWeb.GetFolder(root);
        }
    }

    public class XsltListViewWebPart : BaseXsltListWebPart
    {
    }

    public class ListViewWebPart : WebPart
    {
        private string listSchemaXML;

        public ViewType ViewType { get; set; }

        public Guid WebId { get; set; }

        public string ListName { get; set; }

        public string ViewGuid { get; set; }

        public string ListViewXml { get; set; }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (!string.IsNullOrEmpty(ListName))
            {
                SPWeb web = SPContext.Current.Web;
                listSchemaXML = web.Lists[new Guid(ListName)].SchemaXml;
            }
        }
    }

    public class ListFormWebPart : WebPart
    {
        public Guid ListId { get; set; }

        public SPControlMode ControlMode { get; set; }
    }
}
