// Stand-in for SharePoint's date and time field control taking the item's value: on the first load
// of an edit form, the control's Value is set to the item's value (a control deriving from it
// fills its own inputs in its Value setter).
using System;

namespace Microsoft.SharePoint.WebControls
{
    public partial class DateTimeField
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!IsPostBack && ControlMode == SPControlMode.Edit)
            {
                Value = ItemFieldValue;
            }
        }
    }
}
