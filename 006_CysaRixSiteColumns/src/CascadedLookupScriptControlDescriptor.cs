/*
 * Describes a client component of the given type, bound to a control's ClientID, with the
 * control's UniqueID as its "name" property, and exposes the generated script publicly.
 */
using System.Web.UI;
using CysaRix.SharePoint.Common;

namespace CysaRix.SiteColumns
{
    class CascadedLookupScriptControlDescriptor : ScriptControlDescriptor
    {
        public CascadedLookupScriptControlDescriptor(string type, Control ctrl)
            : base(type, ctrl.ClientID)
        {
            AddProperty("name", ctrl.UniqueID);
        }

        public string GetScript()
        {
            return base.GetScript();
        }
    }
}
