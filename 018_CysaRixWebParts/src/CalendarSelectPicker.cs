/*
 * Wraps a grouped item picker that has an available list and a selected list, and wires its
 * buttons and select boxes to client-side functions in the embedded selectpicker.js resource.
 * Server code fills it with AddItem, which also records id-to-name pairs so that AddSelectedItem
 * can preselect an entry by id alone, and reads the choice back through SelectedIds. OnPreRender
 * attaches the up and down handlers and registers the script; after ClearSelectedIds it also emits
 * a startup script that empties the picker's element. Render then puts the
 * before-selection-changed call in front of each select and button handler.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using CysaRix.SharePoint.Common;
using CysaRix.SharePoint.Common.Common;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;

namespace CysaRix.WebParts
{
    [CLSCompliant( false )]
    public class CalendarSelectPicker : UserControl
    {
        protected GroupedItemPicker PickerShowFieldsPicker;
        protected HtmlButton ButtonUp;
        protected HtmlButton ButtonDown;
        protected HtmlButton AddButton;
        protected HtmlButton RemoveButton;
        protected Label LabelAvailableColumns;
        protected Label LabelSelectedColumns;
        protected SPHtmlSelect SelectResult;
        protected SPHtmlSelect SelectCandidate;

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender( e );

            // The handler gets the selected list's, both buttons' and the picker's client IDs; the
            // picker's ID goes in as a bare script name with an "_m" suffix, not a quoted string.
            // Returning false stops the button's default click action.
            this.ButtonUp.Attributes[ "onclick" ] = string.Format(
                "{0}('{1}','{2}','{3}',{4}_m);return false;",
                "SelectPicker_Up", // 0
                this.SelectResult.ClientID, // 1
                this.ButtonUp.ClientID, // 2
                this.ButtonDown.ClientID, // 3
                this.PickerShowFieldsPicker.ClientID // 4
                );

            this.ButtonDown.Attributes[ "onclick" ] = string.Format(
                "{0}('{1}','{2}','{3}',{4}_m);return false;",
                "SelectPicker_Down", // 0
                this.SelectResult.ClientID, // 1
                this.ButtonUp.ClientID, // 2
                this.ButtonDown.ClientID, // 3
                this.PickerShowFieldsPicker.ClientID // 4
                );

            WebResourceManager.RegisterScriptResource( this, typeof( CalendarSelectPicker ), "CysaRix.WebParts.Scripts.selectpicker.js" );

            // Only ClearSelectedIds sets this flag and nothing here resets it, so after that call
            // every prerender of this instance emits the clearing script.
            if ( _clearSelectedIds )
            {
                Page.ClientScript.RegisterStartupScript( typeof(CalendarSelectPicker),
                                                         PickerShowFieldsPicker.ClientID + "_clear",
                                                         string.Format( "document.getElementById('{0}').value='';", 
                                                                        PickerShowFieldsPicker.ClientID ),
                                                         true );
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // This is done in Render so the call goes in front of any handler already on these
            // attributes, including those set during prerender; each handler first passes the
            // script the selected list and both buttons.
            string eventAttribute = string.Format( 
                "SelectPicker_BeforeSelectionChanged( '{0}', '{1}', '{2}' );", 
                SelectResult.ClientID, 
                ButtonUp.ClientID, 
                ButtonDown.ClientID );

            SelectResult.Attributes[ "onchange" ] = eventAttribute + SelectResult.Attributes[ "onchange" ];
            SelectResult.Attributes[ "ondblclick" ] = eventAttribute + SelectResult.Attributes[ "ondblclick" ];

            SelectCandidate.Attributes[ "ondblclick" ] = eventAttribute + SelectCandidate.Attributes[ "ondblclick" ];
            AddButton.Attributes[ "onclick" ] = eventAttribute + AddButton.Attributes[ "onclick" ];
            RemoveButton.Attributes[ "onclick" ] = eventAttribute + RemoveButton.Attributes[ "onclick" ];
            
            base.Render( writer );
        }

        #region Public properties/methods
        /// <summary>
        /// Only AddItem fills this, and the dictionary lives in this instance's field, so
        /// AddSelectedItem(id) can only resolve ids added earlier on the same instance.
        /// </summary>
        internal Dictionary<string, string> Items
        {
            get
            {
                if ( _items == null )
                    _items = new Dictionary<string, string>();
                return _items;
            }
        }

        public string CaptionAvailableColumns
        {
            get
            {
                // EnsureChildControls makes sure the label exists before it is read or written.
                EnsureChildControls();
                return LabelAvailableColumns.Text;
            }
            set
            {
                EnsureChildControls();
                LabelAvailableColumns.Text = value;
            }
        }

        public string CaptionSelectedColumns
        {
            get
            {
                EnsureChildControls();
                return LabelSelectedColumns.Text;
            }
            set
            {
                EnsureChildControls();
                LabelSelectedColumns.Text = value;
            }
        }

        public void Clear()
        {
            EnsureChildControls();
            this.PickerShowFieldsPicker.Clear();
        }

        public void ClearSelectedIds()
        {
            // The flag takes effect at the next OnPreRender.
            _clearSelectedIds = true;
        }

        public void AddItem( string id, string name, string description)
        {
            EnsureChildControls();
            this.PickerShowFieldsPicker.AddItem( id, name, description, "" );
            // Dictionary.Add throws on a duplicate id, and by then the picker has already received
            // the item.
            Items.Add( id, name );
        }

        public void AddSelectedItem( string id )
        {
            // Unknown ids are ignored instead of being added without a name.
            if ( Items.ContainsKey( id ) )
            {
                string name = Items[ id ];

                AddSelectedItem( id, name );
            }
        }

        public void AddSelectedItem( string id, string name )
        {
            EnsureChildControls();
            this.PickerShowFieldsPicker.AddSelectedItem( id, name );
        }

        public List<string> SelectedIds
        {
            get
            {
                // The as cast gives null when the picker's SelectedIds is not a List<string>.
                List<string> selectedIds = (object)PickerShowFieldsPicker.SelectedIds as List<string>;
                return selectedIds;
            }
        }
        #endregion

        private bool _clearSelectedIds;
        private Dictionary<string, string> _items;
    }
}
