/*
 * Single-value lookup control that adds the add-new feature by delegating to an AddNewButtonImpl
 * it owns. It forwards child-control creation, load and pre-render to that object, and
 * CreateChildControls and PreRender run inside TryCatch.Run. Rendering goes through the helper,
 * which receives the base rendering as a callback so the field is wrapped with the add-new
 * controls. When an item is added, the control refreshes the lookup data and selects the new item
 * in whichever editor, textbox or dropdown, the base created.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using System.Web.UI.WebControls;
using System.Web.UI;
using CysaRix.SharePoint.Common;

namespace CysaRix.SiteColumns
{
    [CLSCompliant(false)]
    public class CrossSiteLookupFieldControl : CommonLookupFieldControl, ILookupAddNewItem
    {
        AddNewButtonImpl _addNewButtonImpl;
        internal AddNewButtonImpl AddNewButtonImpl { get { return _addNewButtonImpl; } }

        public CrossSiteLookupFieldControl()
        {
            _addNewButtonImpl = new AddNewButtonImpl(this);
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            TryCatch.Run(() => _addNewButtonImpl.CreateChildControls());
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            _addNewButtonImpl.OnLoad();
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            TryCatch.Run(() => _addNewButtonImpl.OnPreRender());
        }

        protected override void OwnRender(HtmlTextWriter writer)
        {
            _addNewButtonImpl.Render(writer, BaseRender);
        }

        void BaseRender(HtmlTextWriter writer)
        {
            base.OwnRender(writer);
        }

        void ILookupAddNewItem.OnItemAddded(SPListItem item, SPField field)
        {
            var lkpField = (CrossSiteLookupField)base.Field;
            // Refreshes the lookup's data source so the rebinding below includes the new item.
            lkpField.UpdateDataSource();                        
            if (TextBox != null)
            {
                // In textbox mode the new item's shown value is written as display text.
                TextBox.Text = field.GetFieldValueAsText(item[field.Id]);
            }
            else if( DropDownList != null)
            {
                // Clears the current choice before rebinding, since a DropDownList rejects more
                // than one selected item when it renders.
                if (DropDownList.SelectedItem != null)
                    DropDownList.SelectedItem.Selected = false;

                DropDownList.DataSource = lkpField.DataSource;
                DropDownList.DataBind();                
                // Dropdown values are item IDs, so the new item is found by its ID as a string.
                ListItem itm = DropDownList.Items.FindByValue(item.ID.ToString());
                if (itm != null)
                {
                    if (!itm.Selected)
                        DropDownList.SelectedItem.Selected = false;

                    itm.Selected = true;
                }                
            }

            // Registers a hidden field named "SP" + field internal name + "_Hidden" + UniqueID;
            // the startup script then sets its value to the new item's ID.
            Page.ClientScript.RegisterHiddenField("SP" + base.Field.InternalName + "_Hidden" + UniqueID, "blabla");
            Page.ClientScript.RegisterStartupScript(typeof(CrossSiteLookupFieldControl), "updatehidden", 
                string.Format("document.getElementById('{0}').value = '{1}';", "SP" + base.Field.InternalName + "_Hidden" + UniqueID, item.ID), true);
        }
    }
}
