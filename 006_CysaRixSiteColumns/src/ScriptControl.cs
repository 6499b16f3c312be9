/*
 * Emits the client-side startup script for a cascaded lookup in New or Edit mode. It adds the
 * embedded cascadedlookup.js to the page's ScriptManager and builds a descriptor of
 * CysaRix.SiteColumns.CascadedLookup bound to the content control. Parent column details are
 * attached when known, and the script is registered once under a key made from the content
 * control's UniqueID.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls;
using CysaRix.SharePoint.Common;


namespace CysaRix.SiteColumns
{
    class ScriptControl
    {
        public static void BuildScripts(BaseFieldControl fieldControl, Control ctrlContent)
        {
            TryCatch.Run(() =>
            {
                if (fieldControl.ControlMode == SPControlMode.Edit ||
                    fieldControl.ControlMode == SPControlMode.New)
                {
                    var cascadedLookup = fieldControl.Field as CascadedLookupField;
                    var scriptRef = new ScriptReference("CysaRix.SiteColumns.Scripts.cascadedlookup.js",
                        typeof(CascadedLookupField).Assembly.FullName);
                    // Needs a ScriptManager already on the page;
                    // CascadedLookupHelper.EnsureScriptManager can add one.
                    ScriptManager currentScripts = ScriptManager.GetCurrent(fieldControl.Page);
                    currentScripts.Scripts.Add(scriptRef);

                    var descriptor = new CascadedLookupScriptControlDescriptor("CysaRix.SiteColumns.CascadedLookup",
                       ctrlContent);

                    // The client receives parentColumn as an object with Title and InternalName,
                    // plus ClientID only when the parent control is found; for example,
                    // {Title:"Country", InternalName:"Country", ClientID:"ctl00_…"}.
                    var parentField = cascadedLookup.CascadedLookupParentColumn;
                    if (parentField != null)
                    {
                        var dictionaryJSON = new Dictionary<String, String>();
                        dictionaryJSON.Add("Title", parentField.Title);
                        dictionaryJSON.Add("InternalName", parentField.InternalName);

                        var cLientId = GetParentControlID(fieldControl, parentField.InternalName);
                        if (!String.IsNullOrEmpty(cLientId))
                        {
                            dictionaryJSON.Add("ClientID", cLientId);
                        }

                        descriptor.AddProperty("parentColumn", dictionaryJSON);
                    }

                    var script = descriptor.GetScript();

                    // The key is the UniqueID plus "startup", so each lookup control registers its
                    // own script once per request.
                    ScriptManager.RegisterStartupScript(ctrlContent, typeof(CascadedLookupField),
                       ctrlContent.UniqueID + "startup", script, true);
                }
            });
        }

        /// <summary>
        /// Returns the ClientID of the control found by GetParentCascadedControl from the field's
        /// configured parent name, or null when there is none.
        /// </summary>
        private static string GetParentControlID(BaseFieldControl fieldControl, string parentColumnName)
        {
            var cascadedCtrl = CascadedLookupHelper.GetParentCascadedControl(fieldControl);
            return cascadedCtrl != null ? cascadedCtrl.ClientID : null;
        }
    }
}
