using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using System.IO;

namespace CysaRix.SharePoint.Common
{
    /// <summary>
    /// Helper to use to do general stuff on controls.
    /// </summary>
    public static class ControlUtility
    {
        #region Web Control Utility

        /// <summary>
        /// Gets the view state value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="viewstate">The viewstate object obtained from control.</param>
        /// <param name="key">The key.</param>
        /// <param name="valueDefault">The value default, setting it to null will avoid this method to be executed and null to be returned.</param>
        /// <returns></returns>
        public static T GetViewStateValue<T>(this StateBag viewstate, string key, T valueDefault)
        {
            // A stored value of another type makes the cast throw InvalidCastException. Only a
            // missing key returns valueDefault.
            object value = viewstate[key];
            T valueResult = value == null ? valueDefault : (T)value;
            return valueResult;
        }

        /// <summary>
        /// Sets the view state value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="viewstate">The viewstate object obtained from control.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value to save to viewstate.</param>
        /// <param name="valueDefault">The value default, setting it to null will avoid this method to be executed and null to be returned.</param>
        public static void SetViewStateValue<T>(this StateBag viewstate, string key, T value, T valueDefault)
        {
            // check if we have an existing value different than the default one
            if (value != null && !value.Equals(valueDefault))
            {
                // Only values that differ from the default are kept, which keeps view state small.
                // A null or default value removes the key, so the getter falls back to its
                // default.
                viewstate[key] = value;
            }
            else
            {
                viewstate.Remove(key);
            }
        }

        /// <summary>
        /// Gets the child control by type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ctrlParent">ctrlParent.</param>
        /// <returns></returns>
        public static List<T> GetChildControlsByType<T>(Control ctrlParent)
            where T : Control
        {
            List<T> result = new List<T>();
            GetChildControlsByTypeRecursive<T>(ctrlParent, result);
            return result;
        }

        /// <summary>
        /// Gets the child control by type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ctrlParent">The STRT parent.</param>
        /// <param name="excludeTypes">The exclude types.</param>
        /// <returns></returns>
        public static List<T> GetChildControlsByType<T>(Control ctrlParent, params Type[] excludeTypes)
            where T : Control
        {
            List<T> result = new List<T>();
            GetChildControlsByTypeRecursive<T>(ctrlParent, result, excludeTypes);
            return result;
        }

        /// <summary>
        /// Gets the child controls by type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ctrlParent">The control parent.</param>
        /// <param name="result">The result.</param>
        /// <param name="excludeTypes">The exclude types.</param>
        /// <returns></returns>
        private static void GetChildControlsByTypeRecursive<T>(Control ctrlParent, List<T> result, params Type[] excludeTypes)
            where T : Control
        {
            // check if we are active type, add to the result if we are, or continue.
            if (ctrlParent is T)
            {
                // The start control itself is included when it matches. An excluded type is still
                // added itself; only its descendants are skipped.
                result.Add((T)ctrlParent);
            }

            // get all controls that are inside of the specified parent
            bool isTypeExcluded = false;
            if (excludeTypes != null)
            {
                Type tCtrl = ctrlParent.GetType();
                foreach (Type type in excludeTypes)
                {
                    // Exclusion covers the exact type and its subclasses.
                    if (tCtrl == type || tCtrl.IsSubclassOf(type))
                    {
                        isTypeExcluded = true;
                        break;
                    }
                }
            }

            if (!isTypeExcluded)
            {
                // get all controls to try to find the type that we are looking for
                for (int iChildCtrl = 0; iChildCtrl < ctrlParent.Controls.Count; iChildCtrl++)
                {
                    Control ctrlChild = ctrlParent.Controls[iChildCtrl];
                    GetChildControlsByTypeRecursive<T>(ctrlChild, result, excludeTypes);
                }
            }
        }

        /// <summary>
        /// Gets the child control by type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ctrlParent">ctrlParent.</param>
        /// <returns></returns>
        public static T GetChildControlByType<T>(this Control ctrlParent) 
            where T : Control
        {
            T ctrlIDT = GetChildControlByTypeRecursive<T>(ctrlParent);
            return ctrlIDT;
        }

        /// <summary>
        /// Gets the child control by type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ctrlParent">ctrlParent.</param>
        /// <returns></returns>
        private static T GetChildControlByTypeRecursive<T>(Control ctrlParent)
            where T : Control
        {
            // Depth-first search that returns the first match. ctrlParent itself is never tested,
            // only its descendants.
            T ctrlIDT = null;

            // get all controls to try to find the type that we are looking for
            for (int iChildCtrl = 0; iChildCtrl < ctrlParent.Controls.Count; iChildCtrl++ )
            {
                Control ctrlChild = ctrlParent.Controls[iChildCtrl];
                if (ctrlChild is T)
                {
                    ctrlIDT = (T)ctrlChild;
                }
                else
                {
                    ctrlIDT = GetChildControlByTypeRecursive<T>(ctrlChild);
                }

                if (ctrlIDT != null)
                {
                    // stop if found
                    break;
                }
            }
            return ctrlIDT;
        }
        /// <summary>
        /// Gets the parent control by type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="child">The child control.</param>
        /// <returns></returns>
        public static T GetParentControlByType<T>(Control child)
            where T : Control
        {
            T ctrlIDT = GetParentControlByTypeRecursive<T>(child);
            return ctrlIDT;
        }

        /// <summary>
        /// Gets the parent control by type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ctrl">The control.</param>
        /// <returns></returns>
        private static T GetParentControlByTypeRecursive<T>(Control ctrl)
            where T : Control
        {
            T ctrlIDT = null;

            if (ctrl != null)
            {
                Control ctrlParent = ctrl.Parent;
                // The search starts at the parent, never the control itself, and gives null past
                // the root.
                if (ctrlParent is T)
                {
                    ctrlIDT = (T)ctrlParent;
                }
                else
                {
                    ctrlIDT = GetParentControlByTypeRecursive<T>(ctrlParent);
                }
            }
            return ctrlIDT;
        }

        /// <summary>
        /// Serializes the control.
        /// </summary>
        /// <param name="ctrl">The CTRL.</param>
        /// <returns></returns>
        public static string GetControlHTML(Control ctrl)
        {
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);

            // The rendered markup is read from the StringWriter after the HtmlTextWriter is
            // closed.
            ctrl.RenderControl(htmlWriter);
            htmlWriter.Close();

            string htmlResult = stringWriter.GetStringBuilder().ToString();
            return htmlResult;
        }
     
        #endregion

        #region Drop Downs

        /// <summary>
        /// Delegate that validates if the field should be shown on the dropdown
        /// </summary>
        public delegate bool CanFieldToBeShownForUserHanler(SPField field);

        /// <summary>
        /// Adds the fields to the drop down.
        /// </summary>
        public static void AddFieldsToDropDown(ListControl ddlList, SPFieldCollection fields, string value, CanFieldToBeShownForUserHanler handler)
        {
            AddFieldsToDropDown(ddlList, fields, value, false, handler);
        }
        /// <summary>
        /// Adds the fields to the drop down.
        /// </summary>
        public static void AddFieldsToDropDown(ListControl ddlList, SPFieldCollection fields, string value, bool addEmptyOption, CanFieldToBeShownForUserHanler handler  )
        {
            // Existing items are cleared. The empty option is added first and stays ahead of the
            // sorted fields.
            ddlList.Items.Clear();

            if (addEmptyOption)
            {
                ddlList.Items.Add( new ListItem(SPResource.GetString("LookupFieldNoneOption"), "") );
            }

            List<ListItem> items = new List<ListItem>();
            Utility.GoToAllFields(fields, delegate( SPField field )
            {
                // check if the list is valid for us to use as datasource
                bool canFieldToBeShownForUser = handler(field );

                if (canFieldToBeShownForUser)
                {
                    ListItem li = new ListItem();
                    li.Text = FieldUtility.GetFieldDisplayNameForUser(field);
                    li.Value = field.InternalName;
                    items.Add(li);
                }
            });

            // Field items are sorted by display text before they are added.
            AddItemToDropDown(ddlList, items, value, true);
        }

        /// <summary>
        /// Populates the specified SharePoint Web Control.
        /// </summary>
        /// <param name="ddlList"></param>
        /// <param name="str"></param>
        /// <param name="value"></param>
        public static void AddItemToDropDown(ListControl ddlList, List<ListItem> str, string value)
        {
            AddItemToDropDown(ddlList, str, value, true);
        }

        /// <summary>
        /// Populates the specified SharePoint Web Control.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="sort"></param>
        /// <param name="ddlList">The SharePoint Web Control.</param>
        /// <param name="str">An array of strings that should be bound to the SharePoint Web Control.</param>
        public static void AddItemToDropDown(ListControl ddlList, List<ListItem> str, string value, bool sort)
        {
            // With no items nothing is added and the selection is left as it was, even if an empty
            // option exists.
            if (str.Count > 0)
            {
                if (sort)
                {
                    str.Sort(delegate(ListItem item1, ListItem item2)
                                 {
                                     // CompareTo on strings is culture-sensitive, so the order
                                     // follows the current culture.
                                     return item1.Text.CompareTo(item2.Text);
                                 });
                }

                // inserts the listitem into the dropdownlist
                ddlList.Items.AddRange(str.ToArray());

                SetDropDownSelectedValue(ddlList, value);
            }
        }

        /// <summary>
        /// Selects the drop down item by value.
        /// </summary>
        public static void SetDropDownSelectedValue(ListControl ddlList, string value)
        {
            ListItem item = null;

            if (!string.IsNullOrEmpty(value))
            {
                item = ddlList.Items.FindByValue(value);
            }

            // A CheckBoxList keeps its selection untouched. Other lists fall back to the first
            // item, or -1 when empty, if value is empty or not found.
            if (!(ddlList is CheckBoxList))
            {
                if (item == null)
                {
                    ddlList.SelectedIndex = 0 < ddlList.Items.Count ? 0 : -1;
                }
                else
                {
                    ddlList.SelectedIndex = ddlList.Items.IndexOf(item);
                }
            }
        }
        /// <summary>
        /// Clones the list items.
        /// </summary>
        public static List<ListItem> CloneListItems(List<ListItem> items)
        {
            List<ListItem> newItems = null;
            if (items != null)
            {
                newItems = new List<ListItem>();

                // Null input gives null and an empty list gives an empty list. Only Text and Value
                // are copied, not Selected or attributes.
                if (0 < items.Count)
                {
                    foreach (ListItem itemOld in items)
                    {
                        newItems.Add(new ListItem(itemOld.Text, itemOld.Value));
                    }
                }
            }
            return newItems;
        }
        #endregion

        #region People Picker

        /// <summary>
        /// Builds the peoplepicker entries.
        /// </summary>
        /// <param name="accounts">The accounts.</param>
        public static ArrayList BuildPeoplePickerEntries(List<string> accounts)
        {
            ArrayList entries = new ArrayList();
            if (accounts != null)
            {
                foreach (string account in accounts)
                {
                    PickerEntity entity = new PickerEntity();
                    // Keys are trimmed so stray spaces around account names do not reach the
                    // picker.
                    entity.Key = account.Trim();
                    entries.Add(entity);
                }
            }
            return entries;
        }
        /// <summary>
        /// Builds the account list from a SharePoint PeoplePicker control.
        /// </summary>
        /// <param name="peoplePicker">The people picker.</param>
        /// <param name="listAccounts">The accounts.</param>
        public static void BuildAccountsFromPeoplePicker(PeopleEditor peoplePicker, List<string> listAccounts)
        {
            ArrayList entries = peoplePicker.ResolvedEntities;
            // The target list is cleared before being filled, so it ends with the resolved
            // entities only.
            listAccounts.Clear();
            foreach (PickerEntity entity in entries)
            {
                listAccounts.Add(entity.Key.Trim());
            }
        }

        #endregion
    }
}
