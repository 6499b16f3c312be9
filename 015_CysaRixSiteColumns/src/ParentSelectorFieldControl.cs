/*
 * Single-value drop-down edit control for the parent selector that adds a hierarchy check after
 * the base validation. When the field's ValidateHierarchicalIntegrity is on, the selected ID is
 * passed to ParentSelectorField.HasChildOrLookupToSelf, and a cycle marks the control invalid with
 * a resource message.
 */
using System;
using System.Collections.Generic;
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace CysaRix.SiteColumns
{
    [System.CLSCompliant(false)]
    public class ParentSelectorFieldControl : CommonLookupFieldControl
    {
        #region Methods (1) 

        // Public Methods (1) 

        public override void Validate()
        {
            // Display mode accepts no input, so validation is skipped entirely.
            if (this.ControlMode != SPControlMode.Display)
            {
                base.Validate();
                {
                    int id;                    
                    // The check runs only if base validation passed and the value's string form
                    // parses as a positive item ID; an empty or zero selection is not checked.
                    if (this.IsValid &&
                        ((ParentSelectorField)this.Field).ValidateHierarchicalIntegrity &&
                        this.Value != null && int.TryParse(Value.ToString(), out id) && 0 < id)
                    {
                        SPListItem item = this.ListItem as SPListItem;
                        SPList list = this.List as SPList;
                        // The current list item and list come from the control's context.
                        if (ParentSelectorField.HasChildOrLookupToSelf(id, item, (ParentSelectorField)this.Field, list))
                        {
                            this.ErrorMessage = Resources.RunTime.CysaRix_ParentSelector.txt_ValidateHierarchicalIntegrity_Message;
                            this.IsValid = false;
                        }
                    }
                }
            }
        }
        #endregion Methods 
    }
}
