namespace CysaRix.SiteColumns
{
	using System;
	using System.Collections;
	using Microsoft.SharePoint;
    using Microsoft.SharePoint.Security;
	using Microsoft.SharePoint.Administration;
	using Microsoft.SharePoint.WebControls;
	using System.Collections.Generic;
	using CysaRix.SharePoint.Common;
    using CysaRix.License;
    using RuntimeStrings = Resources.RunTime.CysaRix_CascadedLookup;

	/// <summary>
	/// SPFieldLookup implements a field type for looking up values from other lists.
	/// </summary>
    [CLSCompliant(false)]
	public sealed class CascadedLookupField : CommonLookupField
	{
        /// <summary>
        /// Major version passed with the product Guid to ProductInfo.GetProductInfo; both together
        /// identify the licence this column is checked against.
        /// </summary>
        internal const int CASCADEDLOOKUP_MajorVersion = 2;

        internal static Guid CASCADEDLOOKUP_Guid = new Guid("831B20B0-51C1-400f-B5C3-7652E6F42FC2");

        internal const string CASCADEDLOOKUP_TYPENAME = "CysaRix.CascadedLookup";

        internal const string CASCADEDLOOKUPMULTI_TYPENAME = "CysaRix.CascadedLookupMulti";

        internal const string PROPERTY_ItemsAddingType = "ItemsAddingType";
        internal const CascadedLookupAddNewItemType PROPERTY_ItemsAddingType_DEFAULT = CascadedLookupAddNewItemType.None;

        internal const string PROPERTY_AddNewLinkText = "AddNewLinkText";
        internal static readonly string PROPERTY_AddNewLinkText_DEFAULT = RuntimeStrings.txt_AddNewLinkText;

        internal const string PROPERTY_ParentLookupColumn = "ParentLookupColumn";

        internal const string PROPERTY_FilteredLookupColumn = "FilteredLookupColumn";

        // filter query operand
        private object _parentValue = null;
        /// <summary>
        /// Cached result of base.DefaultValueTyped, filled once by GetDefaultFieldValueTyped;
        /// _defaultFieldValueSet guards it so a null default is not recomputed.
        /// </summary>
        private object _defaultFieldValue = null;

        private bool _defaultFieldValueSet = false;
        /// <summary>
        /// Cached filter operand; empty means "not built yet", and ParentValue clears it whenever
        /// the parent selection changes.
        /// </summary>
        private string _filterOperand = "";
        /// <summary>
        /// Set by GetFilterQuery and read by the control to point the add-new link at the source
        /// list's new form, so it stays empty until a filter query has been built.
        /// </summary>
        internal string _sourceListNewFormURL = "";

        #region overriden Properties
        public CascadedLookupField(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
		{
        }
        public CascadedLookupField(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
		{
        }

        /// <summary>
        /// Returns false so the base class skips its own duplicate removal; duplicates are handled
        /// here and in the control, which disables repeated drop-down entries instead of dropping
        /// them.
        /// </summary>
        protected override bool RemoveDuplicatedItems
        {
            get
            {
                // cascaded lookup field is the one which does its own duplicated objects removal
                // so no need to remove duplicated items again
                return false;
            }
        }

        public override bool UsePickerDialog
        {
            get
            {
                return false;
            }
        }

        public override List<string> PickerShowFields
        {
            get
            {
                return null;
            }
            set
            {
            }
        }
        #endregion

        protected override void RegisterFieldCustomProperties()
        {
            base.RegisterFieldCustomProperties();

            // Registration runs inside TryCatch.Run after the base properties, so a failure here
            // cannot undo the base registration.
            TryCatch.Run(delegate
            {
                // Properties used to insert new items to the lookup list
                this.Helper.RegisterFieldProperty(
                        PROPERTY_ItemsAddingType,
                        false,
                        (int)PROPERTY_ItemsAddingType_DEFAULT);
                this.Helper.RegisterFieldProperty(
                        PROPERTY_AddNewLinkText,
                        false,
                        PROPERTY_AddNewLinkText_DEFAULT);

                this.Helper.RegisterFieldProperty(PROPERTY_ParentLookupColumn, false);

                this.Helper.RegisterFieldProperty(PROPERTY_FilteredLookupColumn, false);
            });
        }

        #region License Related Staff

        protected override string LookupFieldTypeName
        {
            get { return CASCADEDLOOKUP_TYPENAME; }
        }

        protected override string LookupMultiFieldTypeName
        {
            get { return CASCADEDLOOKUPMULTI_TYPENAME; }
        }

        internal static ProductInfo GetProductInfo()
        {
            return ProductInfo.GetProductInfo(
                CASCADEDLOOKUP_Guid,
                CASCADEDLOOKUP_MajorVersion);
        }

        protected override ProductInfo GetProductInfoInternal()
        {
            return GetProductInfo();
        }

        internal new ProductInfo ProductInfo
        {
            get { return base.ProductInfo; }
        }

        #endregion

        #region Control Rendering
        /// <summary>
        /// Multi-value columns get the multiple-selection control, single-value columns the
        /// drop-down control; both are bound by internal name, not title.
        /// </summary>
        public override BaseFieldControl FieldRenderingControl
        {
            [SharePointPermission(System.Security.Permissions.SecurityAction.LinkDemand, ObjectModel = true)]
            get
            {
                BaseFieldControl fieldControl = null;

                if (this.AllowMultipleValues)
                {
                    fieldControl = new CascadedMultipleLookupFieldControl();
                }
                else
                {
                    fieldControl = new CascadedLookupFieldControl();
                }
                fieldControl.FieldName = this.InternalName;
                return fieldControl;
            }
        }
        #endregion

        #region Filtering Lookup Items
        public override SPQuery GetFilterQuery(SPWeb web, SPList list, SPField field, CommonLookupField.FilterParam param)
        {
            SPQuery query = base.GetFilterQuery(web, list, field, param);

            // Captured before the filter is appended so the add-new link can be built even when no
            // parent filter applies.
            this._sourceListNewFormURL = list.Forms[PAGETYPE.PAGE_NEWFORM].ServerRelativeUrl;

            // The parent filter is ANDed onto the base query; if building it fails or yields an
            // empty operand, the unfiltered base query is returned.
            TryCatch.Run(delegate
            {
                string operand = this.GetFilterQueryOperand(false, web, list);
                if (!string.IsNullOrEmpty(operand))
                {
                    QueryBuilder.AppendQueryOperandToQuery(query, operand, QueryBuilder.ArithmeticOperator.And);
                }
            });
            return query;
        }
        #endregion

        #region For The Default Value
        /// <summary>
        /// Always null, so the platform does not pre-fill the default; the control asks
        /// GetDefaultFieldValueTyped only on a new form that has no posted value.
        /// </summary>
        public override object DefaultValueTyped
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Computes the default once per field instance. For multi-value defaults, repeated display
        /// texts are removed, e.g. "1;#Red;#2;#Red;#3;#Blue" keeps ids 1 and 3.
        /// </summary>
        internal object GetDefaultFieldValueTyped()
        {
            if (!_defaultFieldValueSet)
            {
                this._defaultFieldValueSet = true;
                this._defaultFieldValue = base.DefaultValueTyped;
                if (this.AllowMultipleValues && this._defaultFieldValue != null)
                {
                    // enumerate through all the items in SPFieldLookupValueCollection
                    // to see whether there are duplicated items
                    // if yes, remove the duplicated ones so that it could be shown correctly in the DropDownList
                    SPFieldLookupValueCollection defValues = this._defaultFieldValue as SPFieldLookupValueCollection;
                    this.RemoveDuplicatedValues(defValues);
                }
            }

            return this._defaultFieldValue;
        }

        /// <summary>
        /// Removes later entries whose LookupValue text repeats an earlier one; entries that are
        /// null or have empty text are always kept.
        /// </summary>
        private void RemoveDuplicatedValues(SPFieldLookupValueCollection defValues)
        {
            if (defValues != null)
            {
                Hashtable hash = new Hashtable();
                for (int i = 0; i < defValues.Count; )
                {
                    bool fDuplicated = false;
                    SPFieldLookupValue theValue = defValues[i];
                    if (theValue != null && !string.IsNullOrEmpty(theValue.LookupValue))
                    {
                        string valueText = theValue.LookupValue;
                        if (hash[valueText] == null)
                        {
                            hash[valueText] = new object();
                        }
                        else
                        {
                            defValues.Remove(theValue);
                            fDuplicated = true;
                        }
                    }

                    // The index advances only when nothing was removed, because Remove shifts the
                    // next entry into slot i.
                    if (!fDuplicated)
                    {
                        i++;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns the cached operand unless it is empty and a parent column is configured. The
        /// force argument is not read by the shown code.
        /// </summary>
        protected string GetFilterQueryOperand(bool force, SPWeb lookupWeb, SPList lookupList)
        {
            // general filtering
            if (!string.IsNullOrEmpty(this.CascadedLookupParentColumnName)
                && string.IsNullOrEmpty(this._filterOperand))
            {
                this._filterOperand = "";

                //
                // Column that will be filtered based on the selection from the parent field control(s).
                // It *can not be parent field control.
                //
                SPField filterField = Utility.GetFieldByInternalName(lookupList.Fields, this.CascadedLookupFilterColumnName);
                // If the filter column is missing from the lookup list, no operand is built and
                // the query stays unfiltered.
                if (filterField != null)
                {
                    this._filterOperand = this.BuildCascadedFilterOperand(this.ParentValue, filterField, this.CascadedLookupParentColumn);
                }

                //
                // looping in the name of cascade loop prevention!
                //
                if (!string.IsNullOrEmpty(this._filterOperand))
                {
                    CascadedLookupField parentLookup = this.CascadedLookupParentColumn as CascadedLookupField;
                    if (parentLookup != null && string.Equals(parentLookup.LookupList, this.LookupList, StringComparison.InvariantCultureIgnoreCase))
                    {
                        string localFilterForParent = parentLookup.GetFilterQueryOperand(false, lookupWeb, lookupList);
                        if (!string.IsNullOrEmpty(localFilterForParent))
                        {
                            string newOperand = QueryBuilder.UnionOperands("And", this._filterOperand, localFilterForParent);
                            this._filterOperand = newOperand;
                        }
                    }
                }
            }

            return this._filterOperand;
        }

        #region BuildCascadedFilterOperand
        // Example:
        // 1. Product Category = Road Bikes
        // 2. Subproduct Category = Road Bikes > Road Frames
        private string BuildCascadedFilterOperand(object value, SPField fieldFilter, SPField fieldParent)
        {
            string query = "";
            if (fieldFilter != null && fieldParent != null)
            {
                value = FixFieldControlValue(fieldParent, value/*parent value*/, (fieldFilter is SPFieldLookup) == false);

                query = QueryBuilder.BuildQueryOperand(fieldFilter, value, QueryBuilder.ArithmeticOperator.Eq, true);
            }

            return query;
        }
        #endregion

        internal object ParentValue
        {
            get
            {
                return _parentValue;
            }
            set
            {
                // Reference comparison: a new boxed or freshly built value with equal content
                // still clears the cached operand and forces a rebuild.
                if (value != this.ParentValue)
                {
                    this._filterOperand = "";
                    this._parentValue = value;
                }
            }
        }

        // This is a SPField based on the internal name of the parent column
        internal SPField CascadedLookupParentColumn { get; set; }

        #region COMPATIBILITY: converting object value to the fieldcontrol value 
        /// <summary>
        /// Normalises a parent control's raw value to the type QueryBuilder expects:
        /// SPFieldLookupValueCollection for multi-lookups, SPFieldLookupValue for single lookups,
        /// SPFieldMultiChoiceValue for choice fields. Any other field type passes through
        /// unchanged. A parse failure leaves multi-lookups with the original value but turns single
        /// lookups and choices into null.
        /// </summary>
        private static object FixFieldControlValue(SPField field, object valueFieldControl, bool refreshLookupValue)
        {
            object value = valueFieldControl;
            if (valueFieldControl != null)
            {
                if (field is SPFieldLookup)
                {
                    if (((SPFieldLookup)field).AllowMultipleValues)
                    {
                        // Taxonomy types are matched by type name, so no reference to the taxonomy
                        // assembly is needed.
                        if (valueFieldControl.GetType().Name == "TaxonomyFieldValueCollection")
                        {
                            // taxonomy field storage support...
                            valueFieldControl = field.GetValidatedString(valueFieldControl);
                        }

                        if (valueFieldControl is String)
                        {
                            // value is allowed to be empty
                            // for this it needs to use the TryParse expression, because
                            // sometimes the constructor of SPSiteColumnValueLookupCollection
                            // generates exceptions
                            // we should continue executing the current flow if such exception
                            // is generated because it is actually OK
                            // As this is very rare case we just catching an error ..
                            SPFieldLookupValueCollection valueLookups = null;
                            TryCatch.RunWithoutException(delegate
                            {
                                valueLookups = new SPFieldLookupValueCollection((String)valueFieldControl);
                            });
                            if (valueLookups != null)
                            {
                                value = valueLookups;
                            }
                        }
                    }
                    else
                    {
                        SPFieldLookupValue valueLookup = null;
                        // Valid for taxonomy case only, for the singleline lookups we don't have values
                        // line 2;1;2 as we use natural sequence insertion
                        if (value != null)
                        {
                            string strVal = value.ToString();

                            // value can be either SPFieldLookupValue or string
                            // in case of the string type - convert it to the SPFieldLookupValue
                            if (value.GetType().Name.Equals("TaxonomyFieldValue", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // supporting text located inside managed metadata field
                                strVal = field.GetValidatedString(value);
                            }

                            // if value is not empty - perform the conversion
                            if (!string.IsNullOrEmpty(strVal))
                            {
                                // when calls are made from the web services, the value is just a string
                                // so we should try and assume it is in "lookupId;lookupValue" format.
                                TryCatch.RunWithoutException(delegate
                                  {
                                      valueLookup = new SPFieldLookupValue(strVal);
                                  });
                            }
                        }

                        // If the id was specified, and the skip lookup value lookup flag is not set to true,
                        // make sure the supplied text actually exists on the lookup list, and fix it if it doesn't.
                        // Note: we don't check for empty/invalid id,
                        // because at the front end we might not know the id since the site column can be updated from DB.
                        if (refreshLookupValue
                            && valueLookup != null
                            && (valueLookup.LookupId > 0 && string.IsNullOrEmpty(valueLookup.LookupValue)))
                        {
                            SPFieldLookup fieldLookup = field as SPFieldLookup;
                            CommonLookupField.OpenLookupWeb(fieldLookup, delegate(SPWeb web, SPList list, SPField fieldTarget)
                            {
                                SPListItem item = Utility.GetListItemById(list, valueLookup.LookupId);
                                // Assumes the item exists; Utility.GetListItemById's behaviour for
                                // a missing id decides what happens here.
                                object valueTarget = item[fieldTarget.Id];
                                if (valueTarget != null)
                                {
                                    valueLookup = new SPFieldLookupValue(valueLookup.LookupId, valueTarget.ToString());
                                }
                            });
                        }
                        value = valueLookup;
                    }
                }
                else
                {
                    // try to use the multichoice field to do validation on the data
                    // we do similar to SPFieldLookup code because
                    // data can be in the following format "'semicolon'" in case of the single choice
                    // and "'semicolon''semicolon'...'semicolon'" in case of the multi choice
                    if (field is SPFieldMultiChoice)
                    {
                        SPFieldMultiChoiceValue valueMulti = null;
                        TryCatch.RunWithoutException(
                            delegate
                            {
                                valueMulti = new SPFieldMultiChoiceValue(value.ToString());
                            }
                            );
                        value = valueMulti;
                    }
                }
            }
            return value;
        }
        #endregion
        #region Class Object Properties

        public CascadedLookupAddNewItemType LookupAddItemType
        {
            get
            {
                // The stored value is an int cast back to the enum; an unknown int passes through
                // as an undefined enum member.
                int value = (int)this.Helper.GetPropertyValue(
                    PROPERTY_ItemsAddingType,
                    (int)PROPERTY_ItemsAddingType_DEFAULT);
                return (CascadedLookupAddNewItemType)value;
            }
            set
            {
                this.Helper.SetPropertyValue(
                    PROPERTY_ItemsAddingType,
                    (int)value,
                    false);
            }
        }

        public string AddNewLinkText
        {
            get
            {
                return (string)this.Helper.GetPropertyValue(
                    PROPERTY_AddNewLinkText,
                    PROPERTY_AddNewLinkText_DEFAULT);
            }
            set
            {
                this.Helper.SetPropertyValue(PROPERTY_AddNewLinkText, value, false);
            }
        }

        /// <summary>
        /// Column name will be filtered based on the name of the field stored in this property.
        /// </summary>
        public string CascadedLookupParentColumnName
        {
            get
            {
                return (string)this.Helper.GetPropertyValue(
                    PROPERTY_ParentLookupColumn,
                    "");
            }
            set
            {
                Helper.SetPropertyValue(PROPERTY_ParentLookupColumn, value, false);
            }
        }

        /// <summary>
        /// Filter column name
        /// </summary>
        public string CascadedLookupFilterColumnName
        {
            get
            {
                return (string)this.Helper.GetPropertyValue(
                    PROPERTY_FilteredLookupColumn,
                    "");
            }
            set
            {
                Helper.SetPropertyValue(PROPERTY_FilteredLookupColumn, value, false);
            }
        }
        #endregion
    }
}
