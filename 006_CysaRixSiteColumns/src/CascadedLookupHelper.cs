/*
 * Finds the cascaded lookup controls related to a given one on a list form and copies the parent
 * control's current value into the child's field. GetParentCascadedControl matches the field's
 * configured parent column name against controls' internal names, first in the form's control
 * collection and then across the whole page. RefreshCascadedFilterLookupValue uses that match to
 * set ParentValue and CascadedLookupParentColumn. GetChildCascadedControls does the reverse
 * search, and EnsureScriptManager supplies a ScriptManager.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.WebControls;
using CysaRix.SharePoint.Common;
using System.Web.UI;

namespace CysaRix.SiteColumns
{
    static class CascadedLookupHelper
    {
        /// <summary>
        /// Expects the control's Field to be a CascadedLookupField. Names are compared ignoring
        /// case, the first match wins, and the result is null when nothing matches.
        /// </summary>
        public static BaseFieldControl GetParentCascadedControl(BaseFieldControl ctrlCascadedField)
        {
            BaseFieldControl result = null;
            var field = ctrlCascadedField.Field as CascadedLookupField;

            var childs = ctrlCascadedField.ItemContext.FormContext.FieldControlCollection;
            for (int i = 0; i < childs.Count; i++)
            {
                var ctrlbaseField = childs[i] as BaseFieldControl;
                if (ctrlbaseField != null &&
                    FieldUtility.GetFieldInternalName(ctrlbaseField).Equals(field.CascadedLookupParentColumnName, StringComparison.InvariantCultureIgnoreCase))
                {
                    result = ctrlbaseField;
                    break;
                }
            }

            // Fallback for a parent control that is not registered in the form context; it scans
            // every BaseFieldControl under the page.
            if (result == null)
            {
                var ctrls = ControlUtility.GetChildControlsByType<BaseFieldControl>(ctrlCascadedField.Page);
                foreach (var ctrlbaseField in ctrls)
                {
                    if (ctrlbaseField != null &&
                    FieldUtility.GetFieldInternalName(ctrlbaseField).Equals(field.CascadedLookupParentColumnName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        result = ctrlbaseField;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// On first load, the value is the item's stored value if any, otherwise the control's
        /// Value. On postback, a cascaded parent, or a request with no current list, uses the
        /// control's Value. Any other parent uses the raw posted form value, falling back to Value
        /// when that is empty. Without a parent control, the field is left unchanged.
        /// </summary>
        public static void RefreshCascadedFilterLookupValue(BaseFieldControl ctrlCascadedField)
        {
            var fieldLookup = ctrlCascadedField.Field as CascadedLookupField;

            var ctrlParent = GetParentCascadedControl(ctrlCascadedField);

            object value = null;
            if (ctrlParent != null)
            {
                if (ctrlCascadedField.Page.IsPostBack)
                {
                    if (ctrlParent.Field is CascadedLookupField ||
                        Microsoft.SharePoint.SPContext.Current.List == null)
                    {
                        value = ctrlParent.Value;
                    }
                    else
                    {
                        // Sample: ClientFormPostBackValue_{5454-5454545454}_Title
                        var paramBaseName = "ClientFormPostBackValue_" + Microsoft.SharePoint.SPContext.Current.List.ID + "_";
                        var internalParentName = FieldUtility.GetFieldInternalName(ctrlParent);
                        // The posted key has the form ClientFormPostBackValue_ + list ID + "_" +
                        // internal name, shown in the sample above.
                        var postbackValue = ctrlCascadedField.Page.Request.Form[paramBaseName + internalParentName];
                        value = postbackValue;
                        if (String.IsNullOrEmpty(postbackValue))
                        {
                            value = ctrlParent.Value;
                        }
                    }
                }
                else
                {
                    value = ctrlParent.ItemFieldValue != null
                                ? ctrlParent.ItemFieldValue
                                : ctrlParent.Value;
                }

                // Stored on the field object itself, so later code on the same field reads this
                // parent value and parent column.
                fieldLookup.ParentValue = value;
                fieldLookup.CascadedLookupParentColumn = ctrlParent.Field;
            }
        }

        /// <summary>
        /// Returns controls from the form context only, not the wider page. A control is included
        /// when it implements ICascadedLookup, is not this control, and names this control's
        /// internal name as its parent, ignoring case. An empty internal name gives an empty list.
        /// </summary>
        public static List<BaseFieldControl> GetChildCascadedControls(BaseFieldControl ctrlCascadedField)
        {
            var result = new List<BaseFieldControl>();
            var currentFieldInternalName = FieldUtility.GetFieldInternalName(ctrlCascadedField);
            if (!String.IsNullOrEmpty(currentFieldInternalName))
            {
                var childs = ctrlCascadedField.ItemContext.FormContext.FieldControlCollection;
                for (int i = 0, size = childs.Count; i < size; i++)
                {
                    var ctrlbaseField = childs[i] as BaseFieldControl;
                    var cLookup = ctrlbaseField as ICascadedLookup;
                    if (ctrlbaseField != null &&
                        cLookup != null &&
                        ctrlbaseField != null &&
                        FieldUtility.GetFieldInternalName(ctrlbaseField) != currentFieldInternalName &&
                        currentFieldInternalName.Equals(cLookup.ParentLookupFieldName, StringComparison.InvariantCultureIgnoreCase)
                        )
                    {
                        result.Add(ctrlbaseField);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reuses the page's ScriptManager when one exists; otherwise creates one, adds it under
        /// ctrl rather than at the page root, and returns it.
        /// </summary>
        public static ScriptManager EnsureScriptManager(Control ctrl)
        {
            var scriptManager = ScriptManager.GetCurrent(ctrl.Page);
            if (scriptManager == null)
            {
                scriptManager = new ScriptManager();
                ctrl.Controls.Add(scriptManager);
            }

            return scriptManager;
        }
    }
}
