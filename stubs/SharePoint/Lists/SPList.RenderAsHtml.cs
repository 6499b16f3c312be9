// Stand-in for a list's rendering of a query as HTML (SPList.RenderAsHtml): the items the query
// finds (its Where, order, row limit and scope), one row each, with the query's view fields as
// columns, each value through its field's GetFieldValueAsHtml, as the list view shows them.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Web;
using System.Xml;

namespace Microsoft.SharePoint
{
    public partial class SPList
    {
        public string RenderAsHtml(SPQuery query)
        {
            List<SPField> fields = new List<SPField>();
            if (!string.IsNullOrEmpty(query.ViewFields))
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(query.ViewFields);
                foreach (XmlElement reference in doc.DocumentElement.GetElementsByTagName("FieldRef"))
                {
                    SPField field = Fields.GetField(reference.GetAttribute("Name"));
                    if (field != null)
                    {
                        fields.Add(field);
                    }
                }
            }
            StringBuilder html = new StringBuilder("<table class=\"ms-listviewtable\" cellspacing=\"0\" cellpadding=\"2\"><tr class=\"ms-viewheadertr\">");
            foreach (SPField field in fields)
            {
                html.Append("<th class=\"ms-vh2\">").Append(HttpUtility.HtmlEncode(field.Title)).Append("</th>");
            }
            html.Append("</tr>");
            foreach (SPListItem item in GetItems(query))
            {
                html.Append("<tr iid=\"").Append(item.ID.ToString(CultureInfo.InvariantCulture)).Append("\">");
                foreach (SPField field in fields)
                {
                    html.Append("<td class=\"ms-vb2\">").Append(field.GetFieldValueAsHtml(item[field.InternalName])).Append("</td>");
                }
                html.Append("</tr>");
            }
            return html.Append("</table>").ToString();
        }
    }
}
