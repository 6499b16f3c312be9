/*
 * Search side of the lookup picker. IssueQuery calls the string overload of GetListTable, which
 * packs the search text and group name into a KeyValuePair. That overload passes it to
 * CommonLookupField.OpenLookupWebWithParams, with the four-argument GetListTable as the callback.
 * The callback builds a DataTable with one column per shown field plus ID and the lookup field. It
 * runs the picker's filter query with the search clause ANDed on and fills the rows as text.
 * GetEntity turns a chosen row into a resolved PickerEntity, keyed by item ID and labelled with
 * the lookup field's value.
 */
namespace CysaRix.SharePoint.Common
{
    using System;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.WebControls;
    using Microsoft.SharePoint.Utilities;
    using System.Collections.Generic;
    using System.Data;

    public class CommonLookupQueryControl : SimpleQueryControl
    {
        /// <summary>
        /// Name of the result column holding the item ID, which GetEntity uses as the entity key.
        /// </summary>
        internal const string FIELD_ID = "ID";

        public CommonLookupQueryControl()
        {
        }

        protected override int IssueQuery(string search, string groupName, int pageIndex, int pageSize)
        {
            int resultsFound = 0;
            TryCatch.Run(delegate
            {
                DataTable resultsTable = GetListTable(search, groupName);
                PickerDialog.Results = resultsTable;
                // A null table counts as zero results; if the delegate never reaches this line,
                // the method also returns 0.
                resultsFound = resultsTable == null ? 0 : resultsTable.Rows.Count;
            });

            return resultsFound;
        }

        public override PickerEntity GetEntity(DataRow dr)
        {
            PickerEntity entity = new PickerEntity();

            TryCatch.Run(delegate
            {
                string key = dr[FIELD_ID].ToString();
                // The column named by FieldName must exist in the table built by GetListTable.
                // There it is added under the lookup field's internal name or as a ShowFields
                // entry.
                string description = dr[PickerData.FieldName].ToString();

                entity.Key = key;
                entity.DisplayText = description;
                entity.Description = description;
                entity.IsResolved = true;
            });

            return entity;
        }

        private CommonLookupPickerData _pickerData;
        internal CommonLookupPickerData PickerData
        {
            get
            {
                if (_pickerData == null)
                    _pickerData = CommonLookupEntityEditor.GetCustomProperty(this.PickerDialog.CustomProperty);
                return _pickerData;
            }
        }

        private DataTable GetListTable(SPWeb web, SPList list, SPField field, object param)
        {
            // param must be the KeyValuePair built by the other overload: Key holds the search
            // text and Value holds the group name.
            KeyValuePair<string, string> kvp = (KeyValuePair<string, string>)param;
            string searchText = kvp.Key;
            string groupName = kvp.Value;

            DataTable returnTable =
                new DataTable();

            // creating the rows that should be shown during the GUI query
            for (int i = 0; i < PickerData.ShowFields.Count; i++)
            {
                string showFieldInternalName = PickerData.ShowFields[i];
                returnTable.Columns.Add(showFieldInternalName);
            }
            // ID and the lookup field's column are added only when ShowFields did not already add
            // them, because DataColumnCollection.Add throws on a duplicate name.
            if (!returnTable.Columns.Contains(FIELD_ID))
                returnTable.Columns.Add(FIELD_ID);

            if (!returnTable.Columns.Contains(field.InternalName))
                returnTable.Columns.Add(field.InternalName);

            // constructing query
            SPQuery query = PickerData.GetFilterQuery();
            query.RowLimit = (uint)PickerData.RowLimit;

            // building searching
            if (!string.IsNullOrEmpty(searchText))
            {
                // One criterion maps a single-column list to the search text. The clause built
                // from it is ANDed onto the filter query, so searching narrows the view and
                // not-equal filters rather than replacing them.
                Dictionary<List<string>, string> filterCriteria = new Dictionary<List<string>, string>();
                List<string> fieldNames = new List<string>();
                // groupName is the column chosen in the dialog's search drop-down, which
                // BuildSearchColumns fills with field titles.
                fieldNames.Add(groupName);
                filterCriteria[fieldNames] = searchText;

                SearchQueryBuilder builder = new SearchQueryBuilder(filterCriteria, list);

                string searchQuery = builder.BuildQueryWhereContent();
                QueryBuilder.AppendQueryOperandToQuery(query, searchQuery, QueryBuilder.ArithmeticOperator.And);
            }

            // run the query
            SPListItemCollection items = list.GetItems(query);
            foreach (SPListItem item in items)
            {
                DataRow dr = returnTable.NewRow();
                dr[FIELD_ID] = item.ID.ToString();
                // The lookup field's value is written as text under its internal name, which
                // GetEntity reads as the display text.
                SPField fieldLookupTo = Utility.GetFieldByInternalName(list.Fields, PickerData.FieldName);
                if (fieldLookupTo != null)
                    dr[fieldLookupTo.InternalName] = Utility.GetItemValueAsText(item, fieldLookupTo);
                for (int i = 0; i < PickerData.ShowFields.Count; i++)
                {
                    string field_InternalName = PickerData.ShowFields[i];
                    SPField showField = Utility.GetFieldByInternalName(list.Fields, field_InternalName);
                    if (showField != null)
                        dr[showField.InternalName] = Utility.GetItemValueAsText(item, showField);
                }
                returnTable.Rows.Add(dr);
            }


            return returnTable;
        }

        private DataTable GetListTable(string searchText, string groupName)
        {
            DataTable returnTable =
                CommonLookupField.OpenLookupWebWithParams(PickerData,
                GetListTable,
                new KeyValuePair<string, string>(searchText, groupName));

            return returnTable;
        }

    }
}
