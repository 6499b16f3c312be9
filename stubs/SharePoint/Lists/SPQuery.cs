// Stand-in for SharePoint's SPQuery, and the evaluation of the CAML queries the suite writes over a
// list's stored items: Where (Eq, Neq, Gt, Geq, Lt, Leq, IsNull, IsNotNull, Contains, BeginsWith,
// In, Includes, NotIncludes, DateRangesOverlap, Membership, And, Or), OrderBy, RowLimit, scopes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.SharePoint
{
    public enum SPViewScope { Default = 0, Recursive = 1, RecursiveAll = 2, FilesOnly = 3 }

    public partial class SPQuery
    {
        public SPQuery()
        {
            Query = string.Empty;
            ViewFields = string.Empty;
        }

        public SPQuery(SPView view) : this()
        {
            Query = view.Query;
            ViewFields = view.ViewFields.SchemaXml;
            RowLimit = view.RowLimit;
            if (view.Scope != SPViewScope.Default)
            {
                ViewAttributes = "Scope=\"" + view.Scope + "\"";
            }
        }

        public SPQuery(SPQuery query) : this()
        {
            Query = query.Query;
            ViewFields = query.ViewFields;
            RowLimit = query.RowLimit;
            ViewAttributes = query.ViewAttributes;
            Folder = query.Folder;
        }

        public string Query { get; set; }

        public string ViewFields { get; set; }

        public uint RowLimit { get; set; }

        public string ViewAttributes { get; set; }

        public SPFolder Folder { get; set; }

        public bool IncludeMandatoryColumns { get; set; }

        public bool IncludeAttachmentUrls { get; set; }

        public bool IncludePermissions { get; set; }

        public bool ViewFieldsOnly { get; set; }

        public bool DatesInUtc { get; set; }

        public bool ExpandRecurrence { get; set; }

        public bool RecurrenceOrderBy { get; set; }

        public DateTime CalendarDate { get; set; }

        public string Joins { get; set; }

        public string ProjectedFields { get; set; }

        public SPListItemCollectionPosition ListItemCollectionPosition { get; set; }

        public override string ToString()
        {
            return Query;
        }
    }

    /// <summary>Stand-in only: runs a query over a list's stored items.</summary>
    internal static class SPCamlQuery
    {
        internal static List<SPListItem> Run(SPList list, SPQuery query)
        {
            SPViewScope scope = ParseScope(query.ViewAttributes);
            string folder = query.Folder != null ? query.Folder.ServerRelativeUrl : list.RootFolderUrl;
            XmlElement root = Parse(query.Query);
            XmlElement where = root == null ? null : root["Where"];
            XmlElement orderBy = root == null ? null : root["OrderBy"];
            List<SPListItem> result = new List<SPListItem>();
            SPRecurrence.CalendarDate = query.CalendarDate == default(DateTime) ? (DateTime?)null : query.CalendarDate;
            foreach (SPItemData data in query.ExpandRecurrence ? SPRecurrence.Expand(list, SPRecurrence.CalendarDate ?? DateTime.Today).ToArray() : list._items.ToArray())
            {
                bool direct = string.Equals(SPUtility.TrimEndSlash(data.FolderUrl), SPUtility.TrimEndSlash(folder), StringComparison.OrdinalIgnoreCase);
                bool below = direct || SPUtility.IsUrlPrefix(folder, data.FolderUrl);
                bool inScope;
                switch (scope)
                {
                    case SPViewScope.Recursive: inScope = below && !data.IsFolder; break;
                    case SPViewScope.RecursiveAll: inScope = below; break;
                    case SPViewScope.FilesOnly: inScope = direct && !data.IsFolder; break;
                    default: inScope = direct; break;
                }
                if (!inScope || !list.MayRead(data))
                {
                    continue;
                }
                SPListItem item = new SPListItem(list, data);
                if (where == null || Matches(item, FirstElement(where)))
                {
                    result.Add(item);
                }
            }
            if (orderBy != null)
            {
                Sort(result, orderBy);
            }
            else
            {
                result.Sort((a, b) => a.ID.CompareTo(b.ID));
            }
            int start = 0;
            if (query.ListItemCollectionPosition != null)
            {
                // Only a PagingInfo of the form Paged=TRUE&p_ID=n is read, and paging resumes
                // after the item with ID n in this result's order. For example, p_ID=5 at index 2
                // drops the first 3 items. Any other key, such as the sort values SharePoint adds
                // for an OrderBy, makes the parse fail and restarts at the first item. An n that
                // is no longer in the result also restarts at the first item here, whereas
                // SharePoint, ordering by ID, goes on with the ids above n.
                int.TryParse(query.ListItemCollectionPosition.PagingInfo.Replace("Paged=TRUE&p_ID=", string.Empty), out start);
                int index = result.FindIndex(i => i.ID == start);
                start = index < 0 ? 0 : index + 1;
            }
            if (start > 0)
            {
                result.RemoveRange(0, Math.Min(start, result.Count));
            }
            if (query.RowLimit > 0 && result.Count > query.RowLimit)
            {
                result.RemoveRange((int)query.RowLimit, result.Count - (int)query.RowLimit);
            }
            return result;
        }

        private static SPViewScope ParseScope(string viewAttributes)
        {
            if (string.IsNullOrEmpty(viewAttributes))
            {
                return SPViewScope.Default;
            }
            foreach (SPViewScope scope in new[] { SPViewScope.RecursiveAll, SPViewScope.Recursive, SPViewScope.FilesOnly })
            {
                if (viewAttributes.IndexOf("Scope=\"" + scope + "\"", StringComparison.OrdinalIgnoreCase) >= 0
                    || viewAttributes.IndexOf("Scope='" + scope + "'", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return scope;
                }
            }
            return SPViewScope.Default;
        }

        internal static XmlElement Parse(string caml)
        {
            if (string.IsNullOrEmpty(caml) || caml.Trim().Length == 0)
            {
                return null;
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Query>" + caml + "</Query>");
            XmlElement root = doc.DocumentElement;
            // A query string already wrapped in its own Query element is unwrapped and its Where
            // is applied here. SharePoint does not apply a Where inside such a wrapper and returns
            // every item as though no Where were given.
            XmlElement inner = root["Query"];
            return inner ?? root;
        }

        private static XmlElement FirstElement(XmlElement parent)
        {
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node is XmlElement)
                {
                    return (XmlElement)node;
                }
            }
            return null;
        }

        private static List<XmlElement> Elements(XmlElement parent)
        {
            List<XmlElement> elements = new List<XmlElement>();
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node is XmlElement)
                {
                    elements.Add((XmlElement)node);
                }
            }
            return elements;
        }

        private static bool Matches(SPListItem item, XmlElement condition)
        {
            if (condition == null)
            {
                return true;
            }
            List<XmlElement> children = Elements(condition);
            switch (condition.Name)
            {
                // And and Or take any number of conditions here: And over none is true, and Or
                // over none is false. SharePoint's CAML requires exactly two conditions under
                // each, nested for more.
                case "And":
                    return children.TrueForAll(c => Matches(item, c));
                case "Or":
                    return children.Exists(c => Matches(item, c));
            }
            XmlElement fieldRef = condition["FieldRef"];
            if (fieldRef == null)
            {
                return false;
            }
            SPField field = FindField(item.ParentList, fieldRef);
            string name = field == null ? fieldRef.GetAttribute("Name") : field.InternalName;
            // A user column is compared by user id with the current user's (<UserID/>), as by LookupId.
            bool lookupId = string.Equals(fieldRef.GetAttribute("LookupId"), "TRUE", StringComparison.OrdinalIgnoreCase)
                || condition["Value"] != null && condition["Value"]["UserID"] != null;
            List<string> actual = ActualValues(item, field, name, lookupId);
            switch (condition.Name)
            {
                case "IsNull":
                    return actual.Count == 0;
                case "IsNotNull":
                    return actual.Count > 0;
                case "Membership":
                    return Membership(item, condition, ActualValues(item, field, name, true));
                case "DateRangesOverlap":
                    return DateRangesOverlap(item, condition);
            }
            XmlElement valueNode = condition["Value"];
            List<string> expected = new List<string>();
            string valueType = valueNode == null ? string.Empty : valueNode.GetAttribute("Type");
            if (condition.Name == "In" || condition.Name == "NotIn")
            {
                XmlElement values = condition["Values"];
                if (values != null)
                {
                    foreach (XmlElement value in Elements(values))
                    {
                        expected.Add(ValueText(value, item));
                        valueType = value.GetAttribute("Type");
                    }
                }
            }
            else if (valueNode != null)
            {
                expected.Add(ValueText(valueNode, item));
            }
            bool includeTime = valueNode != null && string.Equals(valueNode.GetAttribute("IncludeTimeValue"), "TRUE", StringComparison.OrdinalIgnoreCase);
            switch (condition.Name)
            {
                case "Eq":
                    return actual.Exists(a => Compare(a, expected[0], valueType, includeTime) == 0);
                case "Neq":
                    return !actual.Exists(a => Compare(a, expected[0], valueType, includeTime) == 0);
                case "Gt":
                    return actual.Exists(a => Compare(a, expected[0], valueType, includeTime) > 0);
                case "Geq":
                    return actual.Exists(a => Compare(a, expected[0], valueType, includeTime) >= 0);
                case "Lt":
                    return actual.Exists(a => Compare(a, expected[0], valueType, includeTime) < 0);
                case "Leq":
                    return actual.Exists(a => Compare(a, expected[0], valueType, includeTime) <= 0);
                case "Contains":
                    return actual.Exists(a => a.IndexOf(expected[0], StringComparison.OrdinalIgnoreCase) >= 0);
                case "BeginsWith":
                    return actual.Exists(a => a.StartsWith(expected[0], StringComparison.OrdinalIgnoreCase));
                case "In":
                case "Includes":
                    return actual.Exists(a => expected.Exists(e => Compare(a, e, valueType, includeTime) == 0));
                case "NotIn":
                case "NotIncludes":
                    return !actual.Exists(a => expected.Exists(e => Compare(a, e, valueType, includeTime) == 0));
            }
            throw new SPException("Unsupported CAML element: " + condition.Name);
        }

        internal static SPField FindField(SPList list, XmlElement fieldRef)
        {
            string id = fieldRef.GetAttribute("ID");
            if (!string.IsNullOrEmpty(id))
            {
                Guid guid = new Guid(id);
                foreach (SPField f in list.Fields)
                {
                    if (f.Id == guid)
                    {
                        return f;
                    }
                }
            }
            string name = fieldRef.GetAttribute("Name");
            foreach (SPField f in list.Fields)
            {
                if (f.InternalName == name)
                {
                    return f;
                }
            }
            return null;
        }

        /// <summary>The compared texts of an item's value: one per value of a multi-value column.</summary>
        private static List<string> ActualValues(SPListItem item, SPField field, string name, bool lookupId)
        {
            List<string> values = new List<string>();
            string stored = item.GetStored(name);
            if (string.IsNullOrEmpty(stored))
            {
                return values;
            }
            SPFieldType type = field == null ? SPFieldType.Text : field.Type;
            if (type == SPFieldType.Lookup || type == SPFieldType.User)
            {
                foreach (string[] pair in SPFieldLookupValueCollection.SplitPairs(stored))
                {
                    values.Add(lookupId ? pair[0] : pair[1].Replace(";;", ";"));
                }
                return values;
            }
            if (type == SPFieldType.MultiChoice && stored.StartsWith(";#", StringComparison.Ordinal))
            {
                values.AddRange(stored.Split(new[] { ";#" }, StringSplitOptions.RemoveEmptyEntries));
                return values;
            }
            if (type == SPFieldType.Calculated)
            {
                int separator = stored.IndexOf(";#", StringComparison.Ordinal);
                stored = separator >= 0 ? stored.Substring(separator + 2) : stored;
            }
            values.Add(stored);
            return values;
        }

        private static string ValueText(XmlElement value, SPListItem item)
        {
            XmlElement token = FirstElement(value);
            if (token == null)
            {
                return value.InnerText;
            }
            switch (token.Name)
            {
                case "Today":
                    int offset;
                    int.TryParse(token.GetAttribute("OffsetDays"), out offset);
                    if (offset == 0)
                    {
                        int.TryParse(token.GetAttribute("Offset"), out offset);
                    }
                    return SPListItem.ToStorage(DateTime.Today.AddDays(offset));
                case "Now":
                    return SPListItem.ToStorage(DateTime.Now);
                case "UserID":
                    SPUser user = item.ParentList.ParentWeb.CurrentUser;
                    return user == null ? "0" : user.ID.ToString(CultureInfo.InvariantCulture);
                default:
                    return value.InnerText;
            }
        }

        private static int Compare(string actual, string expected, string valueType, bool includeTime)
        {
            switch (valueType)
            {
                case "Integer":
                case "Counter":
                case "Number":
                case "Currency":
                case "Lookup":
                case "User":
                    double a, e;
                    if (double.TryParse(actual, NumberStyles.Float, CultureInfo.InvariantCulture, out a)
                        && double.TryParse(expected, NumberStyles.Float, CultureInfo.InvariantCulture, out e))
                    {
                        return a.CompareTo(e);
                    }
                    break;
                case "DateTime":
                    DateTime da, de;
                    if (DateTime.TryParse(actual, CultureInfo.InvariantCulture, DateTimeStyles.None, out da)
                        && DateTime.TryParse(expected, CultureInfo.InvariantCulture, DateTimeStyles.None, out de))
                    {
                        return includeTime ? da.CompareTo(de) : da.Date.CompareTo(de.Date);
                    }
                    break;
                case "Boolean":
                    return ToBool(actual).CompareTo(ToBool(expected));
            }
            return string.Compare(actual, expected, StringComparison.OrdinalIgnoreCase);
        }

        private static bool ToBool(string text)
        {
            return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Whether the user or group ids of the value are in the membership the condition names.</summary>
        private static bool Membership(SPListItem item, XmlElement condition, List<string> ids)
        {
            SPWeb web = item.ParentList.ParentWeb;
            SPUser user = web.CurrentUser;
            foreach (string text in ids)
            {
                int id;
                if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                {
                    continue;
                }
                switch (condition.GetAttribute("Type"))
                {
                    case "CurrentUserGroups":
                        if (user != null && user.Groups.Cast<SPGroup>().Any(g => g.ID == id))
                        {
                            return true;
                        }
                        break;
                    case "SPWeb.Groups":
                        if (web.SiteGroups.Cast<SPGroup>().Any(g => g.ID == id))
                        {
                            return true;
                        }
                        break;
                    case "SPWeb.AllUsers":
                    case "SPWeb.Users":
                        if (web.SiteUsers.Cast<SPUser>().Any(u => u.ID == id))
                        {
                            return true;
                        }
                        break;
                    case "SPGroup":
                        if (condition.GetAttribute("ID") == text)
                        {
                            return true;
                        }
                        break;
                }
            }
            return false;
        }

        /// <summary>Events (EventDate..EndDate) that overlap the day, week, month or year of the value.</summary>
        private static bool DateRangesOverlap(SPListItem item, XmlElement condition)
        {
            List<XmlElement> refs = new List<XmlElement>();
            foreach (XmlElement child in Elements(condition))
            {
                if (child.Name == "FieldRef")
                {
                    refs.Add(child);
                }
            }
            DateTime start, end;
            if (refs.Count < 2
                || !DateTime.TryParse(item.GetStored(refs[0].GetAttribute("Name")), CultureInfo.InvariantCulture, DateTimeStyles.None, out start))
            {
                return false;
            }
            if (!DateTime.TryParse(item.GetStored(refs[1].GetAttribute("Name")), CultureInfo.InvariantCulture, DateTimeStyles.None, out end))
            {
                end = start;
            }
            XmlElement value = condition["Value"];
            XmlElement token = value == null ? null : FirstElement(value);
            DateTime day = SPRecurrence.CalendarDate ?? DateTime.Today;
            if (value != null && token == null)
            {
                DateTime.TryParse(value.InnerText, CultureInfo.InvariantCulture, DateTimeStyles.None, out day);
            }
            DateTime from = day.Date, to = day.Date.AddDays(1);
            string range = token == null ? "Day" : token.Name;
            switch (range)
            {
                case "Week":
                    from = day.Date.AddDays(-(int)day.DayOfWeek);
                    to = from.AddDays(7);
                    break;
                case "Month":
                    from = new DateTime(day.Year, day.Month, 1).AddDays(-7);
                    to = new DateTime(day.Year, day.Month, 1).AddMonths(1).AddDays(7);
                    break;
                case "Year":
                    from = new DateTime(day.Year, 1, 1);
                    to = from.AddYears(1);
                    break;
            }
            return start < to && end >= from;
        }

        private static void Sort(List<SPListItem> items, XmlElement orderBy)
        {
            List<XmlElement> keys = Elements(orderBy);
            items.Sort((x, y) =>
            {
                foreach (XmlElement key in keys)
                {
                    SPField field = FindField(x.ParentList, key);
                    string name = field == null ? key.GetAttribute("Name") : field.InternalName;
                    object a = field == null ? x.GetStored(name) : SPListItem.FromStorage(field.Type, x.GetStored(name));
                    object b = field == null ? y.GetStored(name) : SPListItem.FromStorage(field.Type, y.GetStored(name));
                    int compare = a == null ? (b == null ? 0 : -1) : b == null ? 1
                        : a.GetType() == b.GetType() && a is IComparable ? ((IComparable)a).CompareTo(b)
                        : string.Compare(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase);
                    if (string.Equals(key.GetAttribute("Ascending"), "FALSE", StringComparison.OrdinalIgnoreCase))
                    {
                        compare = -compare;
                    }
                    if (compare != 0)
                    {
                        return compare;
                    }
                }
                return x.ID.CompareTo(y.ID);
            });
        }
    }
}
