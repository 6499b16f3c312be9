// Stand-in for a query given as a whole view (SPQuery.ViewXml): the <View> element's query, view
// fields, row limit and scope become the query's (its rendering elements, such as ViewHeader and
// ViewBody, are not kept: RenderAsHtml renders the list view's table).
using System;
using System.Globalization;
using System.Xml;

namespace Microsoft.SharePoint
{
    public partial class SPQuery
    {
        public string ViewXml
        {
            get
            {
                return "<View" + (string.IsNullOrEmpty(ViewAttributes) ? string.Empty : " " + ViewAttributes) + "><Query>" + Query + "</Query>"
                    + ViewFields + (RowLimit > 0 ? "<RowLimit>" + RowLimit.ToString(CultureInfo.InvariantCulture) + "</RowLimit>" : string.Empty) + "</View>";
            }
            set
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(value);
                XmlElement view = doc.DocumentElement;
                XmlElement query = view["Query"];
                Query = query == null ? string.Empty : query.InnerXml;
                XmlElement fields = view["ViewFields"];
                ViewFields = fields == null ? string.Empty : fields.OuterXml;
                XmlElement rowLimit = view["RowLimit"];
                uint limit;
                RowLimit = rowLimit != null && uint.TryParse(rowLimit.InnerText, NumberStyles.Integer, CultureInfo.InvariantCulture, out limit) ? limit : 0;
                string scope = view.GetAttribute("Scope");
                ViewAttributes = string.IsNullOrEmpty(scope) || scope == "Default" ? null : "Scope=\"" + scope + "\"";
            }
        }
    }
}
