/*
 * Multiple-value lookup control that adds the add-new feature through an owned AddNewButtonImpl.
 * It forwards child-control creation, load, pre-render and rendering to the helper, with the base
 * rendering passed as a callback. An added item is appended by ID to the selected items after the
 * lookup data source is refreshed. The picker is then updated to show it.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace CysaRix.SiteColumns
{
    [CLSCompliant(false)]
    public class CrossSiteMultipleLookupFieldControl : CommonMultipleLookupFieldControl, ILookupAddNewItem
    {
        AddNewButtonImpl _addNewButtonImpl;
        internal AddNewButtonImpl AddNewButtonImpl { get { return _addNewButtonImpl; } }

        public CrossSiteMultipleLookupFieldControl()
        {            
            _addNewButtonImpl = new AddNewButtonImpl(this);
        }

        void ILookupAddNewItem.OnItemAddded(SPListItem item, SPField field)
        {
            var lkpField = (CrossSiteLookupField)base.Field;
            // Refreshes the data source first so UpdatePicker can find the new item's text.
            lkpField.UpdateDataSource();                                
            // Appends the ID to the current selection, keeping items already chosen.
            this.ItemIds.Add(item.ID);
            UpdatePicker();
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
