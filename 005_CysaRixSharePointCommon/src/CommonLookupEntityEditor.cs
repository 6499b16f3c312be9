/*
 * Resolves typed text to items in the list a lookup column points to, in the manner of a people
 * picker. Its settings are deserialized from CustomProperty into PickerData, which supplies the
 * web and list ids, the display field name and a base filter query. Each lookup goes through
 * CommonLookupField.OpenLookupWebWithParams, which is handed one of this class's four-argument
 * methods as a callback along with a value. GetEntity turns every matched item into a PickerEntity
 * keyed by its item ID.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Microsoft.SharePoint;
using System.Web.UI;
using Microsoft.SharePoint.Utilities;
using System.Security.Permissions;
using Microsoft.SharePoint.WebControls;
using System.Web;

namespace CysaRix.SharePoint.Common
{
    [AspNetHostingPermission(SecurityAction.LinkDemand, Level = AspNetHostingPermissionLevel.Minimal)]
    [AspNetHostingPermission(SecurityAction.InheritanceDemand, Level = AspNetHostingPermissionLevel.Minimal)]
    public class CommonLookupEntityEditor : EntityEditorWithPicker
    {
        #region Overrides

        /// <summary>
        /// Runs the base initialization first, then points the picker dialog at
        /// CommonLookupPickerDialog, so browsing opens that dialog.
        /// </summary>
        protected override void OnInit(System.EventArgs e)
        {
            base.OnInit(e);

            // Assign CommonLookupPickerDialog.aspx as a dialog target
            PickerDialogType = typeof(CommonLookupPickerDialog);
        }

        /// <summary>
        /// Registers the lookupeditor.js script, embedded as a resource in this assembly and keyed
        /// on this type.
        /// </summary>
        protected override void OnPreRender(System.EventArgs e)
        {
            base.OnPreRender(e);

            this.Page.ClientScript.RegisterClientScriptResource(typeof(CommonLookupEntityEditor), "CysaRix.SharePoint.Common.Resources.lookupeditor.js");
        }

        /// <summary>
        /// Called with text that did not resolve. It returns the prefix matches from the private
        /// ResolveErrorBySearch overload, or an empty array when that path yields null.
        /// </summary>
        protected override Microsoft.SharePoint.WebControls.PickerEntity[] ResolveErrorBySearch(string unresolvedText)
        {
            Microsoft.SharePoint.WebControls.PickerEntity[] result = null;
            TryCatch.Run(delegate
            {
                var entityResult = CommonLookupField.OpenLookupWebWithParams(PickerData, ResolveErrorBySearch, unresolvedText);
                result = entityResult == null ? new Microsoft.SharePoint.WebControls.PickerEntity[0] : entityResult.ToArray();
            });
            return result;
        }

        /// <summary>
        /// Tries three lookups in order and keeps the first hit: the entity Key as an item ID, then
        /// the display text against the configured display field, then the display text as an ID,
        /// so typing 42 can resolve item 42. If all three miss, or the display text is empty, the
        /// entity comes back unchanged.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2241:ProvideCorrectArgumentsToFormattingMethods")]
        public override PickerEntity ValidateEntity(PickerEntity needsValidation)
        {
            var entityResult = needsValidation;

            TryCatch.Run(delegate
            {
                if (!string.IsNullOrEmpty(needsValidation.DisplayText))
                {
                    var entityById = GetEntityByValue("ID", needsValidation.Key);

                    // GetEntityByValue("Title", needsValidation.DisplayText) cannot be returned for unresolved text like "zzzzz" search
                    // because query will by like "Title LIKE <Value>".
                    // Causes user information got loaded with SystemAccount status.
                    if (entityById == null)
                        entityById = GetEntityByValue(PickerData.FieldName, needsValidation.DisplayText);

                    if (entityById == null)
                        entityById = GetEntityByValue("ID", needsValidation.DisplayText);

                    if (entityById != null)
                        entityResult = entityById;
                }
            });

            return entityResult;
        }
        #endregion

        #region Overrides

        protected override bool DefaultPlaceButtonsUnderEntityEditor
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Multi-select editors get a two-row text box. Single-select editors keep the base
        /// default.
        /// </summary>
        protected override int DefaultRows
        {
            get
            {
                return MultiSelect ? 2 : base.DefaultRows;
            }
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Formats the ID in the invariant culture before the exact-value search on the ID field.
        /// </summary>
        public PickerEntity GetEntityById(int id)
        {
            return GetEntityByValue("ID", id.ToString(CultureInfo.InvariantCulture));
        }
        #endregion
        #region Internal Properties

        private CommonLookupPickerData _pickerData = null;

        /// <summary>
        /// Deserialized from CustomProperty on the first read, then cached in _pickerData.
        /// </summary>
        internal CommonLookupPickerData PickerData
        {
            [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "result")]
            get
            {
                if (_pickerData == null)
                {
                    _pickerData = GetCustomProperty(CustomProperty);
                }
                return _pickerData;
            }
        }

        internal static CommonLookupPickerData GetCustomProperty(string customProperty)
        {
            var result = CommonLookupPickerData.Deserialize(customProperty);
            return result;
        }

        internal void SetCustomProperty(CommonLookupPickerData pickerData)
        {
            string customProperty = pickerData.Serialize();
            CustomProperty = customProperty;
        }

        #endregion
        #region Internal Methods

        /// <summary>
        /// Callback for OpenLookupWebWithParams. It ANDs an equality condition on the field into
        /// the picker's filter query. It then returns the first returned item whose field value,
        /// formatted as a string, equals the value exactly and case-sensitively, or null if there
        /// is none.
        /// </summary>
        private PickerEntity GetEntityByValue(SPWeb web, SPList list, SPField field, object param)
        {
            PickerEntity result = null;

            string value = (string)param;
            SPQuery query = PickerData.GetFilterQuery();
            string filem = QueryBuilder.BuildQueryOperand(field, value, QueryBuilder.ArithmeticOperator.Eq);
            QueryBuilder.AppendQueryOperandToQuery(query, filem, QueryBuilder.ArithmeticOperator.And);
            SPListItem item = null;

            SPListItemCollection items = list.GetItems(query);
            for (int i = 0; i < items.Count; i++)
            {
                SPListItem listItem = items[i];
                object fieldValue = listItem[field.Id];

                if (fieldValue != null && value.Equals(string.Format("{0}", fieldValue)))
                {
                    item = listItem;
                    break;
                }
            }

            if (item != null)
                result = GetEntity(item);

            return result;
        }

        /// <summary>
        /// Opens the web and list named in PickerData and passes the field name and value to the
        /// private overload above.
        /// </summary>
        internal PickerEntity GetEntityByValue(string fieldName, string value)
        {
            var entityResult = CommonLookupField.OpenLookupWebWithParams(PickerData.WebId, PickerData.ListId, fieldName, GetEntityByValue, value);
            return entityResult;
        }

        /// <summary>
        /// Builds a resolved entity. DisplayText is the display field value, Key is the item ID,
        /// and Description joins both: item 12 with value North gives "12.North".
        /// </summary>
        private PickerEntity GetEntity(SPListItem item)
        {
            PickerEntity result = new PickerEntity();
            string fieldValue = CommonLookupPickerDialog.GetFieldValue(item, PickerData.FieldName);
            result.DisplayText = fieldValue;
            result.Key = item.ID.ToString(CultureInfo.InvariantCulture);
            result.Description = string.Format("{0}.{1}", item.ID, fieldValue);
            result.IsResolved = true;
            return result;
        }

        /// <summary>
        /// Callback for prefix search. It reads only ID and the display field, then keeps the items
        /// whose display text starts with the typed text, ignoring case in the current culture, so
        /// "ab" matches "Abbey".
        /// </summary>
        private List<PickerEntity> ResolveErrorBySearch(SPWeb web, SPList list, SPField field, object unresolvedText)
        {
            List<PickerEntity> result = new List<PickerEntity>();
            SPQuery query = PickerData.GetFilterQuery();

            query.ViewFields = string.Format(
@"
<FieldRef Name='{0}'/>
<FieldRef Name='{1}'/>", "ID", PickerData.FieldName);

            SPListItemCollection items = list.GetItems(query);

            // If the display field is not in the list, the result stays empty.
            var fieldInternalNameTitle = Utility.GetFieldByInternalName(list.Fields, PickerData.FieldName);
            if (fieldInternalNameTitle != null)
            {
                foreach (SPListItem item in items)
                {
                    string stringValue = Utility.GetItemValueAsText(item, fieldInternalNameTitle);
                    if (!string.IsNullOrEmpty(stringValue) && stringValue.StartsWith((string)unresolvedText, StringComparison.CurrentCultureIgnoreCase))
                        result.Add(GetEntity(item));
                }
            }

            return result;
        }

        #endregion
    }
}
