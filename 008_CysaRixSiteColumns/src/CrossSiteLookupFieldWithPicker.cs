/*
 * Lookup control with a picker that adds the add-new feature through an owned AddNewButtonImpl. It
 * forwards lifecycle and render calls to that helper as the other cross-site lookup controls do.
 * When an item is added, it turns the item into a lookup value of ID and shown text. That value
 * replaces the current value for a single-value field, or is appended to the current collection
 * for a multi-value field.
 */
using Microsoft.SharePoint;
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;

namespace CysaRix.SiteColumns
{
    [CLSCompliant(false)]
    public class CrossSiteLookupFieldWithPicker : CommonLookupFieldWithPicker, ILookupAddNewItem
    {
        AddNewButtonImpl _addNewButtonImpl;
        internal AddNewButtonImpl AddNewButtonImpl {  get { return _addNewButtonImpl; } }

        public CrossSiteLookupFieldWithPicker()
        {
            _addNewButtonImpl = new AddNewButtonImpl(this);
        }

        void ILookupAddNewItem.OnItemAddded(SPListItem item, SPField field)
        {
            var csLookup = (CrossSiteLookupField)base.Field;            
            string itemValue = Utility.GetItemValueAsText(item, field);
            var newValue = new SPFieldLookupValue(item.ID, itemValue);

            object value = null;
            // The field is read as SPFieldLookup to learn whether it allows multiple values.
            if (!((SPFieldLookup)csLookup).AllowMultipleValues)
            {
                value = newValue;
            }
            else
            {
                // When the current Value is not a lookup collection, for example null, a new empty
                // collection is used, so the result holds only the new item.
                var itemIds = Value as SPFieldLookupValueCollection;
                if (null == itemIds)
                    itemIds = new SPFieldLookupValueCollection();
                itemIds.Add(newValue);
                value = itemIds;
            }
            // The built value, a single lookup value or a collection, is pushed back into the
            // picker control.
            SetFieldControlValue(value);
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
    }
}
