/*
 * Holds the settings of a lookup picker and turns them into the SPQuery the picker runs. The
 * settings are the target web and list ids, the lookup field name, a view and folder filter, a row
 * limit, the fields to show and paired not-equal conditions. The settings round-trip as XML
 * through XmlSerializer. GetFilterQuery passes WebId, ListId, FieldName and a FilterParam to
 * CommonLookupField.OpenLookupWebWithParams, with BuildFilterQuery as the callback. That callback
 * takes the query from CommonLookupField.GetFilterQueryStatic and ANDs one not-equal clause onto
 * it for each stored name and value pair.
 */
namespace CysaRix.SharePoint.Common
{
    using System;
    using System.Collections.Generic;
    using CysaRix.SharePoint;
    using Microsoft.SharePoint;
    using System.Xml.Serialization;
    using System.Text;
    using System.IO;
    using System.ComponentModel;

    public class CommonLookupPickerData
    {
        /// <summary>
        /// Empty string means no list; the ListId getter maps it to Guid.Empty.
        /// </summary>
        private string _listId = "";
        public CommonLookupPickerData()
        {
        }

        /// <summary>
        /// listId is stored as given, not normalised to "B" format, so it must parse as a GUID or
        /// reading ListId throws a FormatException.
        /// </summary>
        public CommonLookupPickerData(Guid webId, string listId, string fieldName)
        {
            WebId = webId;
            _listId = listId;
            _fieldName = fieldName;
        }

        private string _fieldName = "";
        private string _viewId = "";
        private List<string> _fields;
        private int _rowLimit;

        /// <summary>
        /// Copied into SPQuery.RowLimit, as an unsigned value, by the query control.
        /// </summary>
        public int RowLimit
        {
            get { return _rowLimit; }
            set { _rowLimit = value; }
        }

        public List<string> ShowFields
        {
            get
            {
                // Created on first read so that callers and XmlSerializer always get a list, never
                // null.
                if (_fields == null)
                    _fields = new List<string>();
                return _fields;
            }
            set
            {
                _fields = value;
            }
        }

        public Guid ListId
        {
            get
            {
                if (!string.IsNullOrEmpty(_listId))
                    return new Guid(_listId);
                else
                    return Guid.Empty;
            }

            set
            {
                // A Guid is stored in braced "B" form, such as "{...}". Guid.Empty is stored as
                // "", so it reads back as Guid.Empty.
                _listId = Guid.Empty.Equals(value) ? "" : value.ToString("B");
            }
        }

        public Guid WebId
        {
            get
            {
                if (!string.IsNullOrEmpty(_webId))
                    return new Guid(_webId);
                else
                    return Guid.Empty;
            }

            set
            {
                _webId = Guid.Empty.Equals(value) ? "" : value.ToString("B");
            }
        }
        /// <summary>
        /// Backing string for WebId; it follows the same empty-string rule as _listId.
        /// </summary>
        private string _webId = "";

        public string FilterViewId
        {
            get { return _viewId; }
            set
            {
                _viewId = value;
            }
        }

        public int DocumentViewMode { get; set; }
        public int FilterFolderId { get; set; }

        private CommonLookupField.FilterParam GetFilterParam()
        {
            var param = new CommonLookupField.FilterParam();
            param.ViewId = FilterViewId;
            // The view mode is kept as an int so it serializes plainly, and is cast to
            // LookupDocumentViewMode only here.
            param.DocumentViewMode = (LookupDocumentViewMode)DocumentViewMode;
            param.FolderId = FilterFolderId;

            return param;
        }

        public bool UseFilterByView
        {
            get
            {
                // Any non-empty view id turns on filtering by view; null or "" turns it off.
                return !string.IsNullOrEmpty(_viewId);
            }
        }

        [DefaultValue("")]
        public string FieldName
        {
            get { return _fieldName; }
            set { _fieldName = value; }
        }

        private List<string> _filteredFieldNames_NotEquals;
        /// <summary>
        /// Read-only property. XmlSerializer fills a get-only List by adding to it, and entries
        /// pair by index with FieldValues_NotEquals.
        /// </summary>
        public List<string> FieldNames_NotEquals
        {
            get
            {
                if (_filteredFieldNames_NotEquals == null)
                    _filteredFieldNames_NotEquals = new List<string>();

                return _filteredFieldNames_NotEquals;
            }
        }
        private List<string> _filteredFieldValues_NotEquals;
        public List<string> FieldValues_NotEquals
        {
            get
            {
                if (_filteredFieldValues_NotEquals == null)
                    _filteredFieldValues_NotEquals = new List<string>();
                return _filteredFieldValues_NotEquals;
            }
        }

        /// <summary>
        /// Appends to both lists together, so index i of the names matches index i of the values.
        /// For example, ("Status", "Closed") later becomes a Status Neq "Closed" clause.
        /// </summary>
        public void AddFilterCondition_NotEqual(string fieldName, string fieldValue)
        {
            FieldNames_NotEquals.Add(fieldName);
            FieldValues_NotEquals.Add(fieldValue);
        }

        public string Serialize()
        {
            return Serialize(this);
        }

        public static string Serialize(object obj, Type type)
        {
            // The XML is written to a memory stream, read back as bytes and decoded as UTF-8,
            // which matches the encoding XmlSerializer writes to a stream by default.
            MemoryStream stream = new MemoryStream();
            XmlSerializer ser = new XmlSerializer(type);
            ser.Serialize(stream, obj);
            stream.Position = 0;
            byte[] bytes = new byte[stream.Length];
            stream.Read(bytes, 0, bytes.Length);
            stream.Close();

            return Encoding.UTF8.GetString(bytes);
        }

        public static string Serialize(CommonLookupPickerData pickerData)
        {
            return Serialize(pickerData, typeof(CommonLookupPickerData));
        }

        public static CommonLookupPickerData Deserialize(string data)
        {
            object obj = Deserialize(data, typeof(CommonLookupPickerData));

            return (CommonLookupPickerData)obj;
        }

        public static object Deserialize(string data, Type type)
        {
            XmlSerializer ser = new XmlSerializer(type);

            // The input must be XML written for the same type, as produced by Serialize.
            object obj = ser.Deserialize(new StringReader(data));

            return obj;
        }

        internal SPQuery GetFilterQuery()
        {
            SPQuery query = CommonLookupField.OpenLookupWebWithParams(WebId, ListId, FieldName,
                BuildFilterQuery, GetFilterParam());

            // A null result from the web-opening call becomes an empty query, so callers can set
            // RowLimit and append clauses without a null check.
            if (query == null)
                query = new SPQuery();

            return query;
        }

        private SPQuery BuildFilterQuery(SPWeb web, SPList list, SPField fieldLookupTo, object param)
        {
            SPQuery query = CommonLookupField.GetFilterQueryStatic(web, list, fieldLookupTo, param);

            const QueryBuilder.ArithmeticOperator opAnd = QueryBuilder.ArithmeticOperator.And;
            const QueryBuilder.ArithmeticOperator opNotEq = QueryBuilder.ArithmeticOperator.Neq;
            // The not-equal conditions apply only when both lists exist and have the same count;
            // otherwise the base query is returned unchanged.
            if (!(_filteredFieldNames_NotEquals != null &&
                _filteredFieldValues_NotEquals != null &&
                _filteredFieldNames_NotEquals.Count == _filteredFieldValues_NotEquals.Count)) return query;
            if (query == null)
                query = new SPQuery();

            for (int i = 0; i < _filteredFieldNames_NotEquals.Count; i++)
            {
                string fieldInternalName = _filteredFieldNames_NotEquals[i];
                string fieldValue = _filteredFieldValues_NotEquals[i];
                SPField fieldOfQuery = Utility.GetFieldByInternalName(list.Fields, fieldInternalName);
                // A condition naming a field that the target list does not have is skipped
                // silently.
                if (fieldOfQuery == null) continue;

                string andQueryClauseToInclude = QueryBuilder.BuildQueryOperand(fieldOfQuery, fieldValue, opNotEq);
                // Each condition is ANDed onto whatever Where content the query already holds.
                QueryBuilder.AppendQueryOperandToQuery(query,
                    andQueryClauseToInclude, opAnd);
            }
            return query;
        }
    }
}
