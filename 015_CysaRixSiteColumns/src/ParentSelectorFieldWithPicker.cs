/*
 * Picker-dialog edit control for the parent selector that rejects a choice which would make the
 * edited item its own ancestor. After base validation it checks only single-value fields with
 * ValidateHierarchicalIntegrity on, passing the chosen lookup ID to
 * ParentSelectorField.HasChildOrLookupToSelf and marking the control invalid with a resource
 * message when a cycle is found.
 */
using System;
using System.Collections.Generic;
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace CysaRix.SiteColumns
{
    [System.CLSCompliant(false)]
    public class ParentSelectorFieldWithPicker : CommonLookupFieldWithPicker
    {
        #region Methods (1) 

        // Public Methods (1) 

        public override void Validate()
        {
            // Display mode takes no input, so nothing is validated.
            if (this.ControlMode != SPControlMode.Display)
            {
                base.Validate();
                if (this.IsValid)
                {
                    var selectorField = (ParentSelectorField)this.Field;
                    // Multi-value fields are not checked here, even though FieldRenderingControl
                    // returns this picker for them when UsePickerDialog is set.
                    if (!selectorField.AllowMultipleValues &&
                        selectorField.ValidateHierarchicalIntegrity)
                    {
                        // The value must be a single SPFieldLookupValue with a positive ID; an
                        // empty selection passes.
                        var lookupValue = this.Value as SPFieldLookupValue;
                        if (lookupValue != null && 0 < lookupValue.LookupId)
                        {
                            SPListItem item = this.ListItem as SPListItem;
                            SPList list = this.List as SPList;
                            if (ParentSelectorField.HasChildOrLookupToSelf(lookupValue.LookupId, item, (ParentSelectorField)this.Field, list))
                            {
                                this.ErrorMessage = Resources.RunTime.CysaRix_ParentSelector.txt_ValidateHierarchicalIntegrity_Message;
                                this.IsValid = false;
                            }
                        }
                    }
                }
            }
        }
        #endregion Methods 
    }
}
