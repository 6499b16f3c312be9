/*
 * A lookup column that links a list item to a parent item, with an optional guard against cyclic
 * hierarchies. FieldRenderingControl picks one of three edit controls. ToPickerData and
 * GetFilterQuery remove the item in the current SharePoint context from the candidate parents, so
 * an item cannot be offered itself. HasChildOrLookupToSelf walks up the chain of parent lookups
 * from a chosen item and reports whether the edited item would end up as its own ancestor; the
 * edit controls call it from Validate. The ValidateHierarchicalIntegrity setting is stored through
 * Helper and registered with a default of true in RegisterFieldCustomProperties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CysaRix.License;
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebControls;

namespace CysaRix.SiteColumns
{
    [System.CLSCompliant(false)]
    public class ParentSelectorField : CommonLookupField
    {
        #region Constants (3) 

        /// <summary>
        /// Type names handed to the base class through LookupFieldTypeName and
        /// LookupMultiFieldTypeName for the single and multi-value variants.
        /// </summary>
        internal const string PARENTSELECTOR_TYPENAME = "CysaRix.ParentSelector";
        internal const string PARENTSELECTORMULTI_TYPENAME = "CysaRix.ParentSelectorMulti";
        internal const string Property_ValidateHierarchicalIntegrity = "ValidateHierarchicalIntegrity";
        internal const bool Property_ValidateHierarchicalIntegrity_Default = true;

        #endregion Constants 

        #region Constructors (2) 

        public ParentSelectorField(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        {
        }

        public ParentSelectorField(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        {
        }

        #endregion Constructors 

        #region Properties (6) 

        public bool ValidateHierarchicalIntegrity
        {
            get
            {
                // Falls back to true when the property has never been stored on the field.
                return (bool)Helper.GetPropertyValue(Property_ValidateHierarchicalIntegrity, Property_ValidateHierarchicalIntegrity_Default);
            }
            set
            {
                Helper.SetPropertyValue(Property_ValidateHierarchicalIntegrity, value, false);
            }
        }


        public override BaseFieldControl FieldRenderingControl
        {
            [SharePointPermission(System.Security.Permissions.SecurityAction.LinkDemand, ObjectModel = true)]
            get
            {
                BaseFieldControl fieldControl = null;

                // The picker dialog wins even when multiple values are allowed, and the picker
                // control skips the hierarchy check for multi-value fields.
                if(UsePickerDialog)
                {
                    fieldControl = new ParentSelectorFieldWithPicker();
                }
                else if (this.AllowMultipleValues)
                {
                    fieldControl = new ParentMultipleSelectorFieldControl();
                }
                else
                {
                    fieldControl = new ParentSelectorFieldControl();
                }

                // Binds the new control to this column so it reads and writes this field's value.
                fieldControl.FieldName = this.InternalName;

                return fieldControl;
            }
        }

        protected override string LookupFieldTypeName
        {
            get
            {
                return PARENTSELECTOR_TYPENAME;
            }
        }

        protected override string LookupMultiFieldTypeName
        {
            get
            {
                return PARENTSELECTORMULTI_TYPENAME;
            }
        }

        #endregion Properties 

        #region Methods (7) 

        // Protected Methods (4) 

        protected override ProductInfo GetProductInfoInternal()
        {
            return GetProductInfo();
        }
        #region Methods (2) 

        // Public Methods (2) 

        public override CommonLookupPickerData ToPickerData()
        {
            // Adds a "not equal to current item ID" filter, so the picker never lists the item
            // being edited; without a context item the base data is returned unchanged.
            var data = base.ToPickerData();
            TryCatch.Run(delegate
            {
                if (SPContext.Current != null)
                {
                    SPListItem item = SPContext.Current.ListItem;
                    if (item != null)
                    {
                        // The ID is formatted with the invariant culture so the filter value does
                        // not depend on the server locale.
                        var id = item.ID.ToString(System.Globalization.CultureInfo.InvariantCulture);

                        data.AddFilterCondition_NotEqual("ID", id);
                    }
                }
                return;
            });
            return data;
        }

        public override SPQuery GetFilterQuery(SPWeb web, SPList list, SPField field, FilterParam param)
        {
            // Same exclusion as ToPickerData, but as a CAML operand ANDed onto the query the base
            // class built.
            var query = base.GetFilterQuery(web, list, field, param);
            TryCatch.Run(delegate
            {
                if (SPContext.Current != null)
                {
                    SPListItem item = SPContext.Current.ListItem;
                    if (item != null)
                    {
                        SPField idField = Utility.GetFieldByInternalName(item.Fields, "ID");
                        var id = item.ID.ToString(System.Globalization.CultureInfo.InvariantCulture);

                        string operand = QueryBuilder.BuildQueryOperand(idField, id, QueryBuilder.ArithmeticOperator.Neq);
                        QueryBuilder.AppendQueryOperandToQuery(query, operand, QueryBuilder.ArithmeticOperator.And);
                    }
                }
                return;
            });
            return query;
        }


        /// <summary>
        /// Wraps the view ID in a FilterParam and delegates to the newer overload, so both paths
        /// apply the same exclusion.
        /// </summary>
        [Obsolete("User GetFilterQuery( SPWeb, SPList, SPField, FilterParam) instead.")]
        public override SPQuery GetFilterQuery(SPWeb web, SPList list, SPField field, string viewId)
        {
            FilterParam param = new FilterParam();
            param.ViewId = viewId;
            SPQuery query = this.GetFilterQuery(web, list, field, param);
            return query;
        }
        #endregion Methods 

        protected override void RegisterFieldCustomProperties()
        {
            base.RegisterFieldCustomProperties();
            // Registers the hierarchy-check setting so it is persisted with the field, using the
            // same default as the getter.
            Helper.RegisterFieldProperty(Property_ValidateHierarchicalIntegrity, false, Property_ValidateHierarchicalIntegrity_Default);
        }

        #endregion Methods 

        #region Static Methods (3) 

        public static ProductInfo GetProductInfo()
        {
            return ProductInfo.GetProductInfo(
                LicenseConstants.ParentSelectorGuid,
                Resources.RunTime.CysaRix_ParentSelector.license_LicenseCenter_notfound,
                Resources.RunTime.CysaRix_ParentSelector.license_LicenseCenter_notdeployed,
                Resources.RunTime.CysaRix_ParentSelector.license_NotFound,
                Resources.RunTime.CysaRix_ParentSelector.license_NotFound_init,
                Resources.RunTime.CysaRix_ParentSelector.license_Trial,
                Resources.RunTime.CysaRix_ParentSelector.license_Expired,
                Resources.RunTime.CysaRix_ParentSelector.license_Trial_short);
        }
        /// <summary>
        /// Returns true when choosing lookupId as parent of parent (the edited item) would close a
        /// cycle: either the item picks itself, or parent is already an ancestor of the chosen
        /// item. Returns false for a null list or item or a non-positive lookupId. Example: editing
        /// item 5 and choosing 9, where 9's parent is 7 and 7's parent is 5; HasChild sees 7, then
        /// 5, and returns true.
        /// </summary>
        internal static bool HasChildOrLookupToSelf(int lookupId, SPListItem parent, ParentSelectorField parentSelector, SPList list)
        {
            bool result = false;
            TryCatch.Run(delegate
            {
                if (list != null && 0 < lookupId && parent != null)
                {
                    if (lookupId == parent.ID)
                    {
                        result = true;
                    }
                    else
                    {
                        var query = new SPQuery();
                        // Only the parent column is loaded; the query has no filter, so all list
                        // items are fetched and later found by ID in memory.
                        query.ViewFields = string.Format(@"
<FieldRef Name='{0}'/>", parentSelector.InternalName);
                        SPListItemCollection items = list.GetItems(query);
                        // If the chosen item is not in the list, no cycle is reported.
                        SPListItem lookupItem = Utility.GetItemById(items, lookupId);
                        if (lookupItem != null)
                        {
                            result = HasChild(lookupItem, parent, items, parentSelector, new List<int>());
                        }
                    }

                }
                return;
            });
            return result;
        }

        /// <summary>
        /// Recursively follows child's parent lookup until it reaches hostItem (true), an item with
        /// no parent value, or a parent missing from items (false). IDs holds the parent IDs
        /// already visited, so an existing loop that does not include hostItem ends with false
        /// instead of endless recursion.
        /// </summary>
        private static bool HasChild(SPListItem child, SPListItem hostItem, SPListItemCollection items, ParentSelectorField parentSelector, List<int> IDs)
        {
            bool result = false;
            // An empty value, or one that is not a single SPFieldLookupValue, gives null and ends
            // the walk with false.
            SPFieldLookupValue parentValue = child[parentSelector.Id] as SPFieldLookupValue;
            if (parentValue != null)
            {
                int parentLookupId = parentValue.LookupId;
                if (parentLookupId == hostItem.ID)
                {
                    result = true;
                }
                else
                {
                    SPListItem parent = Utility.GetItemById(items, parentLookupId);
                    if (parent != null)
                    {
                        if (IDs.Contains(parentLookupId))
                        {
                            result = false;
                        }
                        else
                        {
                            IDs.Add(parentLookupId);
                            result = HasChild(parent, hostItem, items, parentSelector, IDs);
                        }
                    }
                }
            }
            return result;
        }
        #endregion Static Methods 
    }
}
