// Stand-in for the form side of SharePoint's field controls: each field control of a form joins
// its form context's FieldControlCollection when it starts, so that controls find the other
// fields' controls of the same form; a control's tab index and whether its rendered value may be
// cached (the stand-in caches none).
using System;
using System.Collections;

namespace Microsoft.SharePoint.WebControls
{
    public partial class SPFormContext
    {
        private readonly ArrayList _fieldControls = new ArrayList();

        /// <summary>The field controls of the form, in the order they started.</summary>
        public ArrayList FieldControlCollection { get { return _fieldControls; } }
    }

    public abstract partial class BaseFieldControl
    {
        public short TabIndex { get; set; }

        protected bool CanCacheRenderedFieldValue { get; set; }

        /// <summary>Called when the control starts (OnInit).</summary>
        private void JoinFormContext()
        {
            SPContext context = ItemContext;
            if (context != null && !InDesign && !context.FormContext.FieldControlCollection.Contains(this))
            {
                context.FormContext.FieldControlCollection.Add(this);
            }
        }
    }
}
