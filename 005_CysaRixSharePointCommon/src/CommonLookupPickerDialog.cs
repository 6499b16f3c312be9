/*
 * Picker dialog that combines CommonLookupQueryControl for searching, TableResultControl for
 * results and CommonLookupEntityEditor for the chosen values. Its settings come from the dialog's
 * CustomProperty, parsed once by PickerData. In OnInit it opens the lookup web through
 * CommonLookupField.OpenLookupWebWithParams, with InitializePickerDialog as the callback, to set
 * the result columns and the search drop-down. It then resets the column widths, adding one empty
 * width per shown field.
 */
namespace CysaRix.SharePoint.Common
{
    using System;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.WebControls;
    using System.Collections;
    using System.Collections.Generic;
    using Microsoft.SharePoint.Utilities;

    public class CommonLookupPickerDialog : PickerDialog
    {
        public CommonLookupPickerDialog()
            : base(new CommonLookupQueryControl(), new TableResultControl(), new CommonLookupEntityEditor())
        {
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            TryCatch.Run(delegate
            {
                CommonLookupField.OpenLookupWebWithParams(PickerData,
                    InitializePickerDialog, null);

                var columnWidths = ((TableResultControl)this.ResultControl).ColumnWidths;
                // Widths are rebuilt so that their count equals the ShowFields count.
                columnWidths.Clear();

                const string widthSpec = "";
                for (int i = 0; i < PickerData.ShowFields.Count; i++)
                    columnWidths.Add(widthSpec);
            });
        }

        /// <summary>
        /// Fills the display names and data names in parallel, so index i in both lists describes
        /// the same column. Shown fields the list lacks are left out of both lists.
        /// </summary>
        private bool InitializePickerDialog(SPWeb web, SPList list, SPField field, object param)
        {
            TableResultControl resultControl = (TableResultControl)ResultControl;
            CommonLookupQueryControl queryControl = (CommonLookupQueryControl)QueryControl;

            ArrayList columnLabels = resultControl.ColumnDisplayNames;
            ArrayList columnDataNames = resultControl.ColumnNames;
            columnLabels.Clear();
            columnDataNames.Clear();

            // adding colmns that need to be shown
            for (int i = 0; i < PickerData.ShowFields.Count; i++)
            {
                string field_InternalName = PickerData.ShowFields[i];
                SPField showField = Utility.GetFieldByInternalName(list.Fields, field_InternalName);

                if (showField == null) continue;

                columnLabels.Add(showField.Title);
                columnDataNames.Add(showField.InternalName);
            }
            // adding columns that can be searched
            BuildSearchColumns(queryControl.SearchColumnNames, list);

            return true;
        }

        /// <summary>
        /// The search drop-down is built in a fixed order: the lookup field first, then the first
        /// of Title, LinkTitle or LinkTitleNoMenu that is shown, then every shown field. Duplicates
        /// are dropped, so earlier entries keep their place. For example, with ShowFields
        /// ["Amount", "Title"] and FieldName "Title", Title is listed first and Amount second, if
        /// both are searchable.
        /// </summary>
        private void BuildSearchColumns(ArrayList searchColumns, SPList list)
        {
            searchColumns.Clear();

            List<string> fieldsToBeShowed_InternalName = this.PickerData.ShowFields;

            // adding the lookup field itself
            if (fieldsToBeShowed_InternalName.Contains(PickerData.FieldName))
                AddSearchColumn(searchColumns, list, PickerData.FieldName);

            // adding well known fields
            if (fieldsToBeShowed_InternalName.Contains("Title"))
                AddSearchColumn(searchColumns, list, "Title");
            else if (fieldsToBeShowed_InternalName.Contains("LinkTitle"))
                AddSearchColumn(searchColumns, list, "LinkTitle");
            else if (fieldsToBeShowed_InternalName.Contains("LinkTitleNoMenu"))
                AddSearchColumn(searchColumns, list, "LinkTitleNoMenu");

            for (int i = 0; i < fieldsToBeShowed_InternalName.Count; i++)
                AddSearchColumn(searchColumns, list, fieldsToBeShowed_InternalName[i]);
        }

        /// <summary>
        /// Entries are field titles, not internal names. A field is added only if the list has it,
        /// SearchQueryBuilder accepts it for search, and its title is not already present.
        /// </summary>
        private void AddSearchColumn(ArrayList searchColumns, SPList list, string fieldInternalName)
        {
            SPField field = Utility.GetFieldByInternalName(list.Fields, fieldInternalName);
            if (field != null &&
                SearchQueryBuilder.IsFieldSupportSearch(field) &&
                !searchColumns.Contains(field.Title))
                searchColumns.Add(field.Title);
        }

        private CommonLookupPickerData _pickerData;
        internal CommonLookupPickerData PickerData
        {
            get
            {
                // Parsed from CustomProperty on first use and cached for the dialog's lifetime.
                if (_pickerData == null)
                    _pickerData = CommonLookupEntityEditor.GetCustomProperty(this.CustomProperty);
                return _pickerData;
            }
        }

        /// <summary>
        /// Returns "" when the field is absent or the item value is null. User values return the
        /// user's name, and lookup values return only the looked-up text. Calculated values are
        /// parsed as SPFieldMultiChoiceValue and the entry at index 1 is returned. All other types
        /// return the raw ToString text.
        /// </summary>
        internal static string GetFieldValue(SPListItem item, string fieldName)
        {
            string fieldValue = "";
            if (item.Fields.ContainsField(fieldName) && item[fieldName] != null)
            {
                fieldValue = item[fieldName].ToString();
                SPField field = item.Fields.GetFieldByInternalName(fieldName);
                switch (field.Type)
                {
                    case SPFieldType.User:
                        SPFieldUserValue user = new SPFieldUserValue(item.Web, fieldValue);
                        return user.User.Name;

                    case SPFieldType.Lookup:
                        SPFieldLookupValue lookup = new SPFieldLookupValue(fieldValue);
                        return lookup.LookupValue;

                    case SPFieldType.Calculated:
                        SPFieldMultiChoiceValue calculated = new SPFieldMultiChoiceValue(fieldValue);
                        return calculated[1];
                }
            }

            return fieldValue;
        }
    }
}
