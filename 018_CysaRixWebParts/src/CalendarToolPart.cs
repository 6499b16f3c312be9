/*
 * Builds the editing panel for a CalendarWebPart, reading every initial value from the parent web
 * part and writing the edited values back to it in ApplyChanges. CreateChildControls builds the
 * sections. OnPreRender then rebuilds the calendar list and both calendar dropdowns and registers
 * the client script. A modal picker dialog returns its result through __doPostBack to this
 * control's UniqueID, so RaisePostBackEvent adds or replaces a calendar config; delete links are
 * handled by LinkCalendars_Command. Both keep the serialized calendar list in ViewState. The two
 * server validators clear the shared _isValid flag, which ApplyChanges checks before copying
 * anything.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI.HtmlControls;
using CysaRix.SharePoint.Common;
using System.Collections.Generic;
using Microsoft.SharePoint.Utilities;
using CysaRix.SharePoint.Common.Common;
using System.Globalization;
using System.Reflection;
using ConvertUtility = CysaRix.SharePoint.Common.ConvertUtility;
using WebResourceManager = CysaRix.SharePoint.Common.Common.WebResourceManager;

namespace CysaRix.WebParts
{
    /// <summary>
    /// Represents the custom tool part to customize <see cref="CalendarWebPart"/> control.
    /// </summary>
	[System.CLSCompliant(false)]
    public class CalendarToolPart : ToolPart, IPostBackEventHandler
    {
        #region Protected fields

        /// <summary>
        /// Represents control to keep calendars.
        /// </summary>
        protected Control _ctrlCalendarsOuter;

        /// <summary>
        /// Day, Week and Month choices whose values are CalendarViewType integers written as
        /// strings; ApplyChanges converts the selection back, passing 0 as the fallback.
        /// </summary>
        protected RadioButtonList _radioDefScope;

        /// <summary>
        /// Enabled only while the add-to dropdown lists at least one calendar besides its
        /// placeholder (see RefreshCalendarsForItemAdding).
        /// </summary>
        CheckBox _checkAllowAdding;
        CheckBox _checkAllowDeleting;
        CheckBox _checkAllowTitleEditing;
        CheckBox _checkAllowDragging;
        CheckBox _checkAllowResizing;

        /// <summary>
        /// Lives in a container that OnPreRender hides unless adding is checked and enabled; its
        /// client ID is also published to page script.
        /// </summary>
        protected RadioButtonList _radioAddMode;
        protected RadioButtonList _radioEditMode;
        /// <summary>
        /// The first item is always a placeholder with an empty value; the remaining items carry
        /// addViaNewForm and addInline attributes for the client script.
        /// </summary>
        DropDownList _listCalendarsForItemsAdding;

        /// <summary>
        /// Both radio buttons share the group "ToolBarType"; ApplyChanges only reads the ListView
        /// button, so any other state is saved as None.
        /// </summary>
        protected RadioButton _radioToolBarType_None;
        protected RadioButton _radioToolBarType_ListView;
        /// <summary>
        /// Lists only calendars accepted by CanToolbarBeForAggergation.
        /// </summary>
        DropDownList _listToolBarCalendars;
        CheckBox _checkExpandedByDefault;
        protected DropDownList _dropAJAXType;

        #endregion


        /// <summary>
        /// Gets the parent web part control.
        /// </summary>
        /// <value>Parent <see cref="CalendarWebPart"/> control.</value>
        public CalendarWebPart ParentCalendar
        {
            get
            {
                // The cast throws InvalidCastException if the edited web part is some other type.
                return ((CalendarWebPart) (WebPartToEdit));
            }
        }

        /// <summary>
        /// Serialized calendar list kept in ViewState so it survives postbacks; reads return an
        /// empty string when nothing has been stored.
        /// </summary>
        internal string CalendarsString
        {
            get { return (this.ViewState["CalendarsString"] as string) ?? string.Empty; }
            set 
            { 
                // Setting the property also records the before-edit snapshot that CancelChanges
                // restores.
                SetCalendarsString( value );
                this.CalendarsStringBeforeEdit = value;
            }
        }

        /// <summary>
        /// Updates only the current value and leaves the snapshot alone, so the add, edit and
        /// delete handlers can change the list without losing what CancelChanges needs.
        /// </summary>
        void SetCalendarsString(string value)
        {
            this.ViewState["CalendarsString"] = value;
        }

        /// <summary>
        /// Value from the last time CalendarsString was assigned; it is not touched by
        /// SetCalendarsString.
        /// </summary>
        internal string CalendarsStringBeforeEdit
        {
            get { return (this.ViewState["CalendarsStringBeforeEdit"] as string) ?? string.Empty; }
            set { this.ViewState["CalendarsStringBeforeEdit"] = value; }
        }

        /// <summary>
        /// Creates the child controls of the control.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // The sections are created in display order, each followed by a separator. Several
            // fields used later in OnPreRender and ApplyChanges are assigned only here.
            TryCatch.Run(delegate()
                             {
                                 // Must run first because it assigns _ctrlCalendarsOuter, which
                                 // RecreateCalendarsInView clears and refills on every PreRender.
                                 CreateCalendarsPart();

                                 Controls.Add(new EditSeparator());

                                 CreateDefaultScopePart();

                                 Controls.Add(new EditSeparator());

                                 CreateExpandEventByDefaultPart();

                                 Controls.Add(new EditSeparator());

                                 // Creates the checkboxes, the add-to dropdown and the add and
                                 // edit mode lists; OnPreRender dereferences all of them.
                                 CreateOnflyEditingParts();

                                 Controls.Add(new EditSeparator());

                                 CreateAJAXTypePart();

                                 Controls.Add(new EditSeparator());

                                 // Creates both toolbar radio buttons and the toolbar dropdown
                                 // that RefreshToolbarCalendars updates.
                                 CreateToolBarTypePart();

                                 Controls.Add(new EditSeparator());
                             });
        }

        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.PreRender"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> object that contains the event data.</param>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            TryCatch.Run(delegate
                             {
                                 SPWeb curw = SPContext.Current.Web;

                                 string server_relative_url = curw.ServerRelativeUrl;

                                 // Registers CalendarPickerCallback and OpenCalendarPicker once
                                 // per page under the "OpenCalendarPicker" key; the markup built
                                 // in BuildCalendars and BuildAddNewCalendarLink calls
                                 // OpenCalendarPicker.
                                 Page.ClientScript.RegisterClientScriptBlock(
                                     typeof( CalendarToolPart ),
                                     "OpenCalendarPicker",
                                     GetCalendarPickerActivateScript(),
                                     true );

                                 // Guarantees the fields set in CreateChildControls exist before
                                 // they are used below.
                                 EnsureChildControls();

                                 // The list is rebuilt here because the add, edit and delete
                                 // handlers run after CreateChildControls built it, so the list
                                 // built then would not show their changes.
                                 RecreateCalendarsInView();

                                 // Passes the current selection so it is kept after the items are
                                 // rebuilt; a value that is no longer listed is simply not
                                 // selected. Rebuilding on every request also restores the option
                                 // attributes, which ListItem does not keep in ViewState.
                                 RefreshCalendarsForItemAdding(
                                     _listCalendarsForItemsAdding.SelectedValue);

                                 RefreshToolbarCalendars(
                                     _listToolBarCalendars.SelectedValue );

                                 // Client-side toggle: false means the add-to and add-mode
                                 // containers are hidden when the box is unchecked.
                                 _checkAllowAdding.Attributes[ "onclick" ] =
                                     GetScriptToHideOnCheckChanged(
                                         false,
                                         _radioAddMode.Parent.ClientID,
                                         _listCalendarsForItemsAdding.Parent.ClientID
                                     );

                                 // The three display assignments that follow set the initial
                                 // visibility on the server to match. A checked but disabled
                                 // checkbox still hides its options.
                                 _checkAllowTitleEditing.Attributes[ "onclick" ] =
                                     GetScriptToHideOnCheckChanged(
                                         false,
                                         _radioEditMode.Parent.ClientID
                                     );

                                 ( (HtmlControl)_listCalendarsForItemsAdding.Parent ).Style[ HtmlTextWriterStyle.Display ] =
                                     _checkAllowAdding.Checked && _checkAllowAdding.Enabled ? "" : "none";

                                 ( (HtmlControl)_radioAddMode.Parent ).Style[ HtmlTextWriterStyle.Display ] =
                                     _checkAllowAdding.Checked && _checkAllowAdding.Enabled ? "" : "none";

                                 ( (HtmlControl)_radioEditMode.Parent ).Style[ HtmlTextWriterStyle.Display ] =
                                     _checkAllowTitleEditing.Checked && _checkAllowTitleEditing.Enabled ? "" : "none";

                                 
                                 // Loads toolpart.js as an embedded resource from this assembly.
                                 // ScriptManager.GetCurrent returns null when the page has no
                                 // ScriptManager, so one is required here.
                                 ScriptReference sr = new ScriptReference( "CysaRix.WebParts.Scripts.toolpart.js", typeof(CalendarToolPart).Assembly.FullName );
                                 ScriptManager.GetCurrent( this.Page ).Scripts.Add( sr );
                                 

                                 // Publishes the client IDs of the add-mode radio list and the
                                 // add-to dropdown as window globals so page script can find them.
                                 WebResourceManager.RegisterControlConstructionCode( this, typeof( CalendarToolPart ),
                                  string.Format(
"\r\nwindow.CalendarToolPart_RadioAddModeID = '{0}';\r\nwindow.CalendarToolPart_SelectAddCalendarID = '{1}'",
                                      _radioAddMode.ClientID,
                                      _listCalendarsForItemsAdding.ClientID
                                  ) );
                             } );
        }

        /// <summary>
        /// Copies every control value to the parent web part, unless a validator failed earlier in
        /// this request. In that case it throws a WebPartPageUserException before anything is
        /// copied.
        /// </summary>
        public override void ApplyChanges()
        {
            TryCatch.Run(delegate
            {
                // _isValid is cleared by either ServerValidate handler and never set back to true
                // during the request.
                if (!_isValid)
                {
                    throw new WebPartPageUserException(Resources.RunTime.CysaRix_ProfessionalCalendar.Error_ErrorOnSetProperties);
                }

                // Writes back the list as left by the latest add, edit or delete postback, not the
                // original.
                ParentCalendar.CalendarsString = this.CalendarsString;
                ParentCalendar.DefaultScope = (CalendarViewType)ConvertUtility.ConvertStringToInteger(_radioDefScope.SelectedValue, 0);

                CalendarToolBarType toolBarType = _radioToolBarType_ListView.Checked ?
                    CalendarToolBarType.ListViewToolBar : CalendarToolBarType.None;

                ParentCalendar.ToolBarType = toolBarType;
                // When the toolbar type is None, the stored toolbar calendar is cleared rather
                // than keeping the dropdown value.
                ParentCalendar.ToolbarCalendarID = _radioToolBarType_ListView.Checked ? _listToolBarCalendars.SelectedValue : string.Empty;
                ParentCalendar.AJAXType = (CalendarAJAXType)ConvertUtility.ConvertStringToInteger(_dropAJAXType.SelectedValue, 0);

                bool addItem = _checkAllowAdding.Checked;
                ParentCalendar.AddItem = addItem;
                // As with the toolbar, the add-to calendar is stored only while adding is allowed.
                ParentCalendar.CalendarIDForItemAdding = addItem ? _listCalendarsForItemsAdding.SelectedValue : string.Empty;

                ParentCalendar.DeleteItem = _checkAllowDeleting.Checked;
                ParentCalendar.EditItemTitle = _checkAllowTitleEditing.Checked;
                ParentCalendar.DragItem = _checkAllowDragging.Checked;
                ParentCalendar.ResizeItem = _checkAllowResizing.Checked;
                ParentCalendar.ItemAddMode = (CalendarItemAddMode)ConvertUtility.ConvertStringToInteger(_radioAddMode.SelectedValue, 0);
                ParentCalendar.ItemEditMode = (CalendarItemEditMode)ConvertUtility.ConvertStringToInteger(_radioEditMode.SelectedValue, 0);

                // set the owner view id only now
                string viewId = string.Empty;
                // Records the current view's ID as the owner view; when there is no view in
                // context it stays an empty string.
                SPView view = Utility.GetViewByCurrentContext();
                if (view != null)
                {
                    viewId = view.ID.ToString();
                }

                ParentCalendar.OwnerViewId = viewId;
                ParentCalendar.ExpandByDefault = _checkExpandedByDefault.Checked;
            });

            // Called after the delegate, so the base class runs even when the copy above threw
            // inside it.
            base.ApplyChanges();
        }

        /// <summary>
        /// Puts the snapshot back into the parent's CalendarsString, discarding every add, edit and
        /// delete serialized since the snapshot was taken.
        /// </summary>
        public override void CancelChanges()
        {
            TryCatch.Run(delegate()
                             {
                                 ParentCalendar.CalendarsString = this.CalendarsStringBeforeEdit;
                             });

            base.CancelChanges();
        }

        /// <summary>
        /// Receives the string returned by the picker dialog through CalendarPickerCallback's
        /// __doPostBack. After deserialization args[0] is the command. For "add", args[1] is a
        /// serialized config. For "edit", args[1] is the list index, args[2] the expected ID and
        /// args[3] the new serialized config. Other commands change nothing, but the list is still
        /// re-serialized.
        /// </summary>
        void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
        {
            TryCatch.Run( delegate()
             	{
                if ( !string.IsNullOrEmpty( eventArgument ) )
                {
                    List<string> args = StringSerializer.Deserialize( eventArgument );
                    // Edits apply to the collection returned by ParentCalendar.Calendars, which is
                    // then serialized back into ViewState.
                    AggregationConfigCollection aggs = this.ParentCalendar.Calendars;

                    switch ( args[ 0 ] )
                    {
                        case "add":
                        {
                            // add new Calendar
                            AggregationConfigBase added_config_item = AggregationConfigBase.Deserialize( args[ 1 ] );
                            // New calendars are appended, so they appear last in the list.
                            aggs.Add( added_config_item );
                        }
                            break;

                        case "edit":
                        {
                            string iter_str = args[ 1 ];
                            // An index that cannot be parsed becomes -1 and skips the edit.
                            int iter = ConvertUtility.ConvertStringToInteger( iter_str, -1 );
                            string id = args[ 2 ];
                            AggregationConfigBase newptr = AggregationConfigBase.Deserialize( args[ 3 ] );
                            // The index must parse and be below Count. For example, with three
                            // calendars, "edit" with index 3 is ignored.
                            if ( ( -1 != iter ) && ( iter < aggs.Count ) )
                            {
                                AggregationConfigBase ptr = aggs[ iter ];
                                // The ID must also match, ignoring case, so a stale index from a
                                // dialog opened before the list changed does not replace a
                                // different calendar.
                                if ( ptr.ID.Equals( id, StringComparison.CurrentCultureIgnoreCase ) && ( null != ptr ) )
                                {
                                    // Removing the old config and inserting the new one at the
                                    // same index keeps the calendar's position in the list.
                                    aggs.Remove( ptr );
                                    aggs.Insert( iter, newptr );
                                }
                            }
                        }
                            break;
                    }
                    // Stores the result in the current value only, leaving the CancelChanges
                    // snapshot untouched.
                    SetCalendarsString( aggs.Serialize() );
                }
             	});
        }

        /// <summary>
        /// Handles the delete links from BuildCalendarAction, whose CommandArgument is "index|ID".
        /// For "3|cal1", nPos is 1, iter is 3 and id is "cal1". Edit links also route here, but
        /// their client script returns false, so they never post back. Delete posts back only if
        /// the confirm dialog returns true.
        /// </summary>
        private void LinkCalendars_Command(object sender, CommandEventArgs e)
        {
            TryCatch.Run( delegate()
                { 
                if ( ( null != e.CommandArgument ) && ( "Delete" == e.CommandName ) )
                {
                    string arg = (string) e.CommandArgument;
                    // Splits at the first '|', so any later '|' stays part of the ID.
                    int nPos = arg.IndexOf( '|' );
                    if ( -1 != nPos )
                    {
                        string str_iter = arg.Substring( 0, nPos );
                        string id = arg.Substring( nPos + 1 );
                        int iter = ConvertUtility.ConvertStringToInteger( str_iter, -1 );
                        AggregationConfigCollection aggs = this.ParentCalendar.Calendars;
                        // The same index and ID checks as the edit postback, so a stale link
                        // removes nothing.
                        if ( ( -1 != iter ) && ( iter < aggs.Count ) )
                        {
                            AggregationConfigBase ptr = aggs[ iter ];
                            if ( ptr.ID.Equals( id, StringComparison.CurrentCultureIgnoreCase ) && ( null != ptr ) )
                            {
                                aggs.Remove( ptr );
                            }
                        }
                        // Re-serializes even when nothing was removed, keeping ViewState in step
                        // with the collection.
                        SetCalendarsString( aggs.Serialize() );
                    }
                }
                });
        }

        /// <summary>
        /// Fails only when at least one aggregation exists, adding is both checked and enabled, and
        /// the placeholder (empty value) is still selected.
        /// </summary>
        void CalendarsForItemAddingValidator_ServerValidate(object source, ServerValidateEventArgs args)
        {
            TryCatch.Run( delegate()
                {
                    InputFormCustomValidator validator = (InputFormCustomValidator) source;

                    bool isValid = true;

                    if ( 0 < this.ParentCalendar.Aggregations.Count )
                    {
                        if ( _checkAllowAdding.Checked && _checkAllowAdding.Enabled &&
                             string.IsNullOrEmpty( _listCalendarsForItemsAdding.SelectedValue ) )
                        {
                            isValid = false;
                        }
                    }

                    if ( !isValid )
                    {
                        validator.ErrorMessage = Resources.RunTime.CysaRix_ProfessionalCalendar.Error_ChooseCalendarForItemAdding;
                    }

                    args.IsValid = isValid;
                    // Latches failure: once any validator sets _isValid to false it stays false,
                    // and a later pass cannot set it back to true.
                    _isValid = _isValid ? isValid : _isValid;
                });
        }

        /// <summary>
        /// Same rule as the add-to validator, applied to the ListView toolbar option and the
        /// toolbar calendar dropdown.
        /// </summary>
        void ToolBarCalendarValidator_ServerValidate(object source, ServerValidateEventArgs args)
        {
            TryCatch.Run(delegate
            {
                InputFormCustomValidator validator = (InputFormCustomValidator)source;

                bool isValid = true;

                if (0 < this.ParentCalendar.Aggregations.Count)
                {
                    if (_radioToolBarType_ListView.Checked && _radioToolBarType_ListView.Enabled &&
                         string.IsNullOrEmpty(_listToolBarCalendars.SelectedValue))
                    {
                        isValid = false;
                    }
                }

                if (!isValid)
                {
                    validator.ErrorMessage = Resources.RunTime.CysaRix_ProfessionalCalendar.Error_ChooseToolbarCalendar;
                }


                args.IsValid = isValid;
                // Shares the same failure latch that ApplyChanges checks.
                _isValid = _isValid ? isValid : _isValid;
            });
        }
        /// <summary>
        /// Builds the client script for the calendar picker dialog. The feature string uses
        /// showModalDialog's "key: value;" syntax for IE 5.5 and later and window.open's comma
        /// syntax otherwise, with width 520 and height 720 pixels. The dialog page lies under the
        /// current web's _layouts folder.
        /// </summary>
        private string GetCalendarPickerActivateScript()
        {
            string strFeatures = ( ( CysaRix.SharePoint.Common.Common.BrowserCompatibility.IsIE55Plus( Context ) ) ?
                "resizable: yes; status: no; scroll: no; help: no; center: yes; dialogWidth : {0}px; dialogHeight : {1}px;"
                : "resizable=yes,status=no,scrollbars=no,menubar=no,directories=no,location=no,width={0}px,height={1}px" )
                                 ;

            // Formats with InvariantCulture so the numbers are written the same way under any page
            // culture.
            strFeatures = string.Format( CultureInfo.InvariantCulture, strFeatures, "520", "720" );

            SPWeb curw = SPContext.Current.Web;
            string serverRelativeUrl = curw.ServerRelativeUrl;
            // Adds a trailing slash only when missing, so a root web's "/" does not become "//".
            if ( !serverRelativeUrl.EndsWith( "/" ) )
            {
                serverRelativeUrl += "/";
            }

            serverRelativeUrl += "_layouts/cysarix.webparts/ProfessionalCalendarPickerPage.aspx";

            // The path is URL-encoded here, then JavaScript-literal-encoded below because it is
            // placed inside single quotes.
            serverRelativeUrl = SPHttpUtility.UrlPathEncode( serverRelativeUrl, false );

            // Doubled braces are String.Format escapes for literal script braces.
            // OpenCalendarPicker appends "?calendar=" only when given an argument, which is an
            // edit; a null dialog result means nothing is posted back. Otherwise the result goes
            // to this control's UniqueID, which reaches RaisePostBackEvent.
            string ToolPartScript = string.Format(@"
function CalendarPickerCallback(xml)
{{
    if(xml==null) return;
    __doPostBack( '{2}', xml );
}}
function OpenCalendarPicker(calendarStr)
{{
    var sDialogUrl = '{0}' + ( calendarStr ? ( '?calendar='+calendarStr ) : '' );
    var sFeatures='{1}';
    var rv=commonShowModalDialog(sDialogUrl, sFeatures, CalendarPickerCallback);
}}"
                                                  ,
                                                  SPHttpUtility.EcmaScriptStringLiteralEncode(serverRelativeUrl),
                                                  strFeatures,
                                                  UniqueID
                );

            return ToolPartScript;
        }

        /// <summary>
        /// Adds a section heading straight to this control. The title is set as InnerHtml, so it is
        /// not HTML-encoded.
        /// </summary>
        private Control AddSectionHead(string title)
        {
            HtmlGenericControl ctrlHead = new HtmlGenericControl("div");
            ctrlHead.Attributes["class"] = "UserSectionHead";
            ctrlHead.InnerHtml = title;

            Controls.Add(ctrlHead);

            return ctrlHead;
        }

        /// <summary>
        /// Returns the inner "UserControlGroup" div rather than the body div, so callers add their
        /// controls inside the group.
        /// </summary>
        private Control AddSectionBody()
        {
            HtmlGenericControl ctrlBody = new HtmlGenericControl("div");
            ctrlBody.Attributes["class"] = "UserSectionBody";
            Controls.Add(ctrlBody);

            HtmlGenericControl ctrlGroup = new HtmlGenericControl("div");
            ctrlGroup.Attributes["class"] = "UserControlGroup";
            ctrlBody.Controls.Add(ctrlGroup);

            return ctrlGroup;
        }

        /// <summary>
        /// Clears and rebuilds the list section: the calendar table, a separator, then the "new
        /// calendar" link.
        /// </summary>
        private void RecreateCalendarsInView()
        {
            _ctrlCalendarsOuter.Controls.Clear();
            BuildCalendars( _ctrlCalendarsOuter );
            _ctrlCalendarsOuter.Controls.Add( new EditSeparator() );
            BuildAddNewCalendarLink( _ctrlCalendarsOuter );
        }

        /// <summary>
        /// Builds a header row with an icon and a title, then a second row whose right cell holds
        /// either the no-calendars text or a table with one row per config. Each row has a color
        /// swatch, an edit action and a delete action.
        /// </summary>
        private void BuildCalendars(Control ctrlPar)
        {
            HtmlTableEx tab = new HtmlTableEx();

            HtmlTableRow row_head = new HtmlTableRow();
            HtmlTableCell cell_head_logo = new HtmlTableCell();
            HtmlTableCell cell_head_text = new HtmlTableCell();
            ctrlPar.Controls.Add( tab );
            tab.Rows.Add( row_head );
            row_head.Cells.Add( cell_head_logo );
            row_head.Cells.Add( cell_head_text );
            tab.Style[ HtmlTextWriterStyle.Width ] = "100%";
            cell_head_text.Style[HtmlTextWriterStyle.WhiteSpace] = "nowrap";
            cell_head_logo.Style[ HtmlTextWriterStyle.Width ] = "1px";
            cell_head_text.Style[HtmlTextWriterStyle.Width] = "100%";

            HtmlImage img = new HtmlImage();
            img.Alt = "";
            img.Src = "/_layouts/images/CALENDAR.GIF";
            img.Style[ HtmlTextWriterStyle.MarginRight ] = "5px";
            cell_head_logo.Controls.Add( img );
            cell_head_text.InnerHtml = Resources.RunTime.CysaRix_ProfessionalCalendar.Text_CalendarsInView;

            HtmlTableRow row = new HtmlTableRow();
            HtmlTableCell cell_1 = new HtmlTableCell();
            HtmlTableCell cell_2 = new HtmlTableCell();
            cell_1.InnerHtml = "&nbsp;";
            tab.Rows.Add( row );
            row.Cells.Add( cell_1 );
            row.Cells.Add(cell_2);

            AggregationConfigCollection aggregations = ParentCalendar.Calendars;

            // With no calendars, a message is shown instead of the table.
            if (aggregations.Count == 0)
            {
                cell_2.Attributes["class"] = "ms-authoringcontrols";
                cell_2.Controls.Add(new LiteralControl(Resources.RunTime.CysaRix_ProfessionalCalendar.Text_NoCalendars));
            }
            else
            {
                HtmlTableEx tablePart = new HtmlTableEx();
                cell_2.Controls.Add(tablePart);
                tablePart.CellSpacing = 2;
                tablePart.Style[HtmlTextWriterStyle.Width] = "1px";

                for (int iterAggrConfig = 0; iterAggrConfig < aggregations.Count; iterAggrConfig++)
                {
                    AggregationConfigBase config = aggregations[iterAggrConfig];

                    HtmlTableRow partRow = new HtmlTableRow();
                    HtmlTableCell partCellCalendar = new HtmlTableCell();
                    HtmlTableCell partCellActionEdit = new HtmlTableCell();
                    HtmlTableCell partCellActionDelete = new HtmlTableCell();
                    tablePart.Rows.Add(partRow);
                    partRow.Cells.Add(partCellCalendar);
                    partRow.Cells.Add(partCellActionEdit);
                    partRow.Cells.Add(partCellActionDelete);

                    BuildCalendar(config, partCellCalendar);

                    string strCascadeDeletionMessageRange =
                        string.Format(Resources.RunTime.CysaRix_ProfessionalCalendar.Confirm_DeleteCalendar, config.Name);

                    // The edit payload holds the row index and the serialized config, so the
                    // dialog result can name which entry to replace.
                    string serializedItem = SerializeEditCommand(iterAggrConfig, config);
                    
                    // UrlKeyValueEncode makes the payload safe as the "calendar" query-string
                    // value that OpenCalendarPicker appends.
                    string serAddScript = string.Format( "OpenCalendarPicker('{0}'); return false", SPHttpUtility.UrlKeyValueEncode( serializedItem ) );

                    Control actEdit = BuildCalendarAction(config, iterAggrConfig, "Edit",
                                    Resources.RunTime.CysaRix_ProfessionalCalendar.Command_EditCalendar, "EDITITEM.GIF", serAddScript);
                    // The confirm text includes the calendar name; it is
                    // JavaScript-literal-encoded because it sits inside single quotes.
                    Control actDelete = BuildCalendarAction(config, iterAggrConfig, "Delete",
                                    Resources.RunTime.CysaRix_ProfessionalCalendar.Command_DeleteCalendar, "DELITEM.GIF", 
                                    string.Format( "return confirm('{0}')", SPHttpUtility.EcmaScriptStringLiteralEncode( strCascadeDeletionMessageRange ) ) );

                    partCellActionEdit.Controls.Add(actEdit);
                    partCellActionDelete.Controls.Add(actDelete);
                }
            }
        }

        /// <summary>
        /// Serializes a two-element list of the index as a string and the serialized config. For
        /// example, index 2 gives a list whose first element is "2".
        /// </summary>
        internal static string SerializeEditCommand(int idx, AggregationConfigBase config)
        {
            string strConfig = config.Serialize();
            string serItem = StringSerializer.Serialize( new[] { ConvertUtility.ConvertIntegerToString( idx ), strConfig } );

            return serItem;
        }

        /// <summary>
        /// Builds one row action as a LinkButton. Its ID combines this.ID, the index and the
        /// command; for ID "tp", index 0 and "Delete" it is "tp0DeleteButton", unique per row and
        /// command. CausesValidation is false so the dropdown validators cannot block a delete
        /// postback. With no image name, the title is shown as the link's text.
        /// </summary>
        private Control BuildCalendarAction(AggregationConfigBase config, int idx, string command, string comandTitle, string imageName, string script)
        {
            LinkButton lnk = new LinkButton();
            lnk.ID = this.ID + idx + command + "Button";
            lnk.OnClientClick = script;
            lnk.CausesValidation = false;
            lnk.CommandName = command;
            lnk.CommandArgument = idx + "|" + config.ID;
            lnk.Command += LinkCalendars_Command;
            if (string.IsNullOrEmpty(imageName))
            {
                lnk.Text = comandTitle;
            }
            else
            {
                HtmlImage img = new HtmlImage();
                img.Alt = comandTitle;
                img.Src = "/_layouts/images/" + imageName;
                img.Border = 0;
                lnk.Controls.Add(img);
            }
            return lnk;
        }

        /// <summary>
        /// Draws a calendar swatch. It uses the config's own background and border colors when
        /// BackColor is set; otherwise it uses the SharePoint calendar item class for the detected
        /// SharePoint version. InnerText HTML-encodes the calendar name.
        /// </summary>
        private void BuildCalendar(AggregationConfigBase config, Control ctrlPar)
        {
            HtmlGenericControl aggr_item = new HtmlGenericControl("div");
            if (!string.IsNullOrEmpty(config.BackColor))
            {
                aggr_item.Style[HtmlTextWriterStyle.BackgroundColor] = config.GetBackColorHtml();
                aggr_item.Style["border"] = string.Format("1px solid {0}", config.GetBorderColorHtml());
            }
            else
            {
                aggr_item.Attributes["class"] = Utility.IsSharePoint2010 ? "ms-acal-item" : "ms-cal-tweekitem";
            }
            aggr_item.Style[HtmlTextWriterStyle.Padding] = "2px";
            aggr_item.Style[HtmlTextWriterStyle.WhiteSpace] = "nowrap";
            aggr_item.InnerText = config.Name;
            aggr_item.Style[HtmlTextWriterStyle.Color] = config.GetTextColorHtml();
            aggr_item.Style[HtmlTextWriterStyle.Cursor] = "default";
            ctrlPar.Controls.Add(aggr_item);
        }

        /// <summary>
        /// Builds the "new calendar" link. Its click calls OpenCalendarPicker with no argument, so
        /// no calendar is passed to the dialog, and returns false so the anchor does not navigate.
        /// </summary>
        private void BuildAddNewCalendarLink(Control ctrlPar)
        {
            HtmlTableEx tablePart = new HtmlTableEx();
            HtmlTableRow partRow = new HtmlTableRow();
            HtmlTableCell partCellIcon = new HtmlTableCell();
            HtmlTableCell partCellAction = new HtmlTableCell();
            ctrlPar.Controls.Add(tablePart);
            tablePart.Rows.Add(partRow);
            partRow.Cells.Add(partCellIcon);
            partRow.Cells.Add(partCellAction);
            tablePart.Style[HtmlTextWriterStyle.Width] = "1px";
            partCellAction.Style[HtmlTextWriterStyle.WhiteSpace] = "nowrap";

            HtmlAnchor lnk_add_new = new HtmlAnchor();
            lnk_add_new.HRef = "#";
            lnk_add_new.Attributes["onclick"] = "OpenCalendarPicker(); return false";
            lnk_add_new.CausesValidation = false;
            lnk_add_new.InnerHtml = Resources.RunTime.CysaRix_ProfessionalCalendar.Command_NewCalendar;

            HtmlImage icon_new_calendar = new HtmlImage();
            icon_new_calendar.Alt = "";
            icon_new_calendar.Src = "/_layouts/images/NEWITEM.gif";
            icon_new_calendar.Style[HtmlTextWriterStyle.MarginRight] = "5px";


            ctrlPar.Controls.Add(tablePart);
            partCellIcon.Controls.Add(icon_new_calendar);
            partCellAction.Controls.Add(lnk_add_new);
        }

        /// <summary>
        /// This section has no heading; its group div is kept so that RecreateCalendarsInView can
        /// refill it.
        /// </summary>
        private void CreateCalendarsPart()
        {
            _ctrlCalendarsOuter = this.AddSectionBody();

            RecreateCalendarsInView();
        }

        /// <summary>
        /// Default scope section. The item values are CalendarViewType integers. The parent's
        /// DefaultScope must be one of the three listed, because ListControl rejects a
        /// SelectedValue that matches no item.
        /// </summary>
        private void CreateDefaultScopePart()
        {
            AddSectionHead(Resources.RunTime.CysaRix_ProfessionalCalendar.Property_DefaultScope);

            Control ctrlBody = this.AddSectionBody();

            this._radioDefScope = new RadioButtonList();
            this._radioDefScope.ID = "radioDefScope";
            this._radioDefScope.CellPadding = 0;
            this._radioDefScope.CellSpacing = 2;
            this._radioDefScope.Items.Add(new ListItem(
                Resources.RunTime.CysaRix_ProfessionalCalendar.Property_DefaultScope_Day,
                ConvertUtility.ConvertIntegerToString( (int)CalendarViewType.Day ) ));

            this._radioDefScope.Items.Add(new ListItem(
                Resources.RunTime.CysaRix_ProfessionalCalendar.Property_DefaultScope_Week,
                ConvertUtility.ConvertIntegerToString((int)CalendarViewType.Week)));

            this._radioDefScope.Items.Add(new ListItem(
                Resources.RunTime.CysaRix_ProfessionalCalendar.Property_DefaultScope_Month,
                ConvertUtility.ConvertIntegerToString((int)CalendarViewType.Month)));

            ctrlBody.Controls.Add( this._radioDefScope );

            this._radioDefScope.SelectedValue = ConvertUtility.ConvertIntegerToString((int) ParentCalendar.DefaultScope);

            ctrlBody.Controls.Add(new LiteralControl(
                Resources.RunTime.CysaRix_ProfessionalCalendar.Property_DefaultScope_Description));

        }

        /// <summary>
        /// Expand-by-default option with its description; initial state comes from the parent and
        /// ApplyChanges reads Checked back.
        /// </summary>
        private void CreateExpandEventByDefaultPart()
        {
            _checkExpandedByDefault = new CheckBox();
            _checkExpandedByDefault.ID = "ExpandedByDefault";
            _checkExpandedByDefault.Text = Resources.RunTime.CysaRix_ProfessionalCalendar.Text_ExpandByDefault;
            _checkExpandedByDefault.Checked = ParentCalendar.ExpandByDefault;

            Control body = this.AddSectionBody();
            body.Controls.Add(_checkExpandedByDefault);
            body.Controls.Add(new LiteralControl("<br />"));
            body.Controls.Add(
                new LiteralControl(Resources.RunTime.CysaRix_ProfessionalCalendar.Text_ExpandByDefault_desc));

        }

        /// <summary>
        /// Nested under the add checkbox's group, in a container whose client ID OnPreRender and
        /// the checkbox script hide or show. The parent's ItemAddMode must be Inline or FormPage to
        /// be selectable.
        /// </summary>
        private void CreateItemAddMode(Control parCtrl)
        {
            Control ctrlParent = this.BuildChildContainer(parCtrl, "AddMode");

            HtmlGenericControl caption = new HtmlGenericControl("div");
            caption.InnerText = Resources.RunTime.CysaRix_ProfessionalCalendar.Text_AddMode;
            caption.Style[HtmlTextWriterStyle.PaddingTop] = "3px";
            caption.Style[HtmlTextWriterStyle.PaddingBottom] = "2px";
            ctrlParent.Controls.Add(caption);

            _radioAddMode = new RadioButtonList();
            _radioAddMode.ID = "radioAddMode";
            _radioAddMode.CellPadding = 0;
            _radioAddMode.CellSpacing = 0;
            _radioAddMode.Items.Add(new ListItem(
                Resources.RunTime.CysaRix_ProfessionalCalendar.Text_AddMode_Inline,
                ConvertUtility.ConvertIntegerToString((int)CalendarItemAddMode.Inline)));

            _radioAddMode.Items.Add(new ListItem(
                Resources.RunTime.CysaRix_ProfessionalCalendar.Text_AddMode_NewItemForm,
                ConvertUtility.ConvertIntegerToString((int)CalendarItemAddMode.FormPage)));

            ctrlParent.Controls.Add(_radioAddMode);

            _radioAddMode.SelectedValue = ConvertUtility.ConvertIntegerToString((int)ParentCalendar.ItemAddMode);
        }

        /// <summary>
        /// Same layout as the add mode, nested under the title-editing checkbox and shown only
        /// while that box is checked and enabled.
        /// </summary>
        private void CreateItemEditMode(Control parCtrl)
        {
            Control ctrlParent = this.BuildChildContainer(parCtrl, "EditMode");

            HtmlGenericControl caption = new HtmlGenericControl("div");
            caption.InnerText = Resources.RunTime.CysaRix_ProfessionalCalendar.Text_EditMode;
            caption.Style[HtmlTextWriterStyle.PaddingTop] = "3px";
            caption.Style[HtmlTextWriterStyle.PaddingBottom] = "2px";
            ctrlParent.Controls.Add(caption);

            _radioEditMode = new RadioButtonList();
            _radioEditMode.ID = "radioEditMode";
            _radioEditMode.CellPadding = 0;
            _radioEditMode.CellSpacing = 0;
            _radioEditMode.Items.Add(new ListItem(
                Resources.RunTime.CysaRix_ProfessionalCalendar.Text_EditMode_Inline,
                ConvertUtility.ConvertIntegerToString((int)CalendarItemEditMode.Inline)));

            _radioEditMode.Items.Add(new ListItem(
                Resources.RunTime.CysaRix_ProfessionalCalendar.Text_EditMode_EditItemForm,
                ConvertUtility.ConvertIntegerToString((int)CalendarItemEditMode.FormPage)));

            ctrlParent.Controls.Add(_radioEditMode);

            _radioEditMode.SelectedValue = ConvertUtility.ConvertIntegerToString((int)ParentCalendar.ItemEditMode);
        }

        /// <summary>
        /// Toolbar section: a table with the None radio in the first row and the ListView radio in
        /// the second. The toolbar dropdown's container is added to the ListView radio's cell. If
        /// the parent's ToolBarType is neither value, both radios start unchecked.
        /// </summary>
        private void CreateToolBarTypePart()
        {
            AddSectionHead(Resources.RunTime.CysaRix_ProfessionalCalendar.Property_ToolBarType);
            Control ctrlBody = this.AddSectionBody();

            HtmlTableEx tabParent = new HtmlTableEx(2, 1);
            ctrlBody.Controls.Add(tabParent);

            _radioToolBarType_None = new RadioButton();
            _radioToolBarType_None.GroupName = "ToolBarType";
            _radioToolBarType_None.ID = "ToolBarType_None";
            _radioToolBarType_None.Text = Resources.RunTime.CysaRix_ProfessionalCalendar.Property_ToolBarType_None;
            tabParent.Rows[ 0 ].Cells[ 0 ].Controls.Add( _radioToolBarType_None );

            _radioToolBarType_ListView = new RadioButton();
            _radioToolBarType_ListView.GroupName = "ToolBarType";
            _radioToolBarType_ListView.ID = "ToolBarType_ListView";
            _radioToolBarType_ListView.Text = Resources.RunTime.CysaRix_ProfessionalCalendar.Property_ToolBarType_ListView;
            tabParent.Rows[ 1 ].Cells[ 0 ].Controls.Add( _radioToolBarType_ListView );

            _radioToolBarType_None.Checked = ( ParentCalendar.ToolBarType == CalendarToolBarType.None );
            _radioToolBarType_ListView.Checked = ( ParentCalendar.ToolBarType == CalendarToolBarType.ListViewToolBar );

            _listToolBarCalendars = new DropDownList();

            // No label is passed, so the dropdown appears without leading text.
            CreateDropDownCalendars(_radioToolBarType_ListView.Parent, _listToolBarCalendars, "ToolbarCalendar",
                    this.ParentCalendar.ToolbarCalendarID, CanToolbarBeForAggergation, ToolBarCalendarValidator_ServerValidate, string.Empty);
        }

        /// <summary>
        /// AJAX mode dropdown. The parent's AJAXType must be one of the three values listed, for
        /// the same SelectedValue reason as the default scope.
        /// </summary>
        private void CreateAJAXTypePart()
        {
            AddSectionHead(Resources.RunTime.CysaRix_ProfessionalCalendar.Property_AJAXType);
            Control ctrlBody = this.AddSectionBody();

            _dropAJAXType = new DropDownList();
            _dropAJAXType.ID = "dropAJAXType";
            _dropAJAXType.Items.Add(new ListItem(
                Resources.RunTime.CysaRix_ProfessionalCalendar.Property_AJAXType_Full,
                ConvertUtility.ConvertIntegerToString((int)CalendarAJAXType.Default)));

            _dropAJAXType.Items.Add(new ListItem(
                Resources.RunTime.CysaRix_ProfessionalCalendar.Property_AJAXType_Actions,
                ConvertUtility.ConvertIntegerToString((int)CalendarAJAXType.ActionsAJAX)));

            _dropAJAXType.Items.Add(new ListItem(
                Resources.RunTime.CysaRix_ProfessionalCalendar.Property_AJAXType_None,
                ConvertUtility.ConvertIntegerToString((int)CalendarAJAXType.NoAJAX)));

            ctrlBody.Controls.Add(_dropAJAXType);

            _dropAJAXType.SelectedValue = ConvertUtility.ConvertIntegerToString((int)ParentCalendar.AJAXType);
        }

        /// <summary>
        /// Puts a time-format dropdown in cell 1 and the description in cell 0 of the given row.
        /// The ID comes from the view type's integer value, so each view type gets a distinct ID.
        /// </summary>
        private DropDownList CreateTimeFormatDropDown( HtmlTableRow parRow, CalendarViewType viewType, CalendarTimeFormat selectedVal, string description )
        {
            DropDownList list = new DropDownList();
            list.ID = "listTimeFormat" + ((int) viewType);
            list.Width = Unit.Pixel( 125 );
            parRow.Cells[ 1 ].Controls.Add( list );
            parRow.Cells[ 0 ].InnerHtml = description;
            parRow.Cells[ 0 ].Style[ HtmlTextWriterStyle.WhiteSpace ] = "nowrap";

            list.Items.Add( new ListItem( Resources.RunTime.CysaRix_ProfessionalCalendar.Text_TimeFormat_None,
                                          ConvertUtility.ConvertIntegerToString( (int) CalendarTimeFormat.None ) ) );

            list.Items.Add( new ListItem( Resources.RunTime.CysaRix_ProfessionalCalendar.Text_TimeFormat_StartTime,
                                          ConvertUtility.ConvertIntegerToString( (int) CalendarTimeFormat.StartTime ) ) );

            list.Items.Add( new ListItem( Resources.RunTime.CysaRix_ProfessionalCalendar.Text_TimeFormat_StartAndEndTime,
                                          ConvertUtility.ConvertIntegerToString( (int) CalendarTimeFormat.StartAndEndTime ) ) );

            list.SelectedValue = ConvertUtility.ConvertIntegerToString( (int) selectedVal );

            return list;
        }

        /// <summary>
        /// Each editing permission gets its own section body. Adding also gets the add-to dropdown
        /// with its validator and the add-mode list inside the same group; title editing gets the
        /// edit-mode list.
        /// </summary>
        private void CreateOnflyEditingParts()
        {
            this._checkAllowAdding = BuildCheckButton( ParentCalendar.AddItem, "radioAddItem" );
            CreateOnflyEditingPart( Resources.RunTime.CysaRix_ProfessionalCalendar.Property_AllowAddItem, _checkAllowAdding );

            _listCalendarsForItemsAdding = new DropDownList();
            // The add-to dropdown and its validator sit under the add checkbox's group, labeled
            // with the "add to" text.
            CreateDropDownCalendars( _checkAllowAdding.Parent, _listCalendarsForItemsAdding,
                "AddCalendars", this.ParentCalendar.CalendarIDForItemAdding, CanItemsAddingForAggergation,
                CalendarsForItemAddingValidator_ServerValidate, Resources.RunTime.CysaRix_ProfessionalCalendar.Text_AllowAddItem_To );
            CreateItemAddMode(_checkAllowAdding.Parent);

            // Client handler that runs on every change of the add-to calendar.
            _listCalendarsForItemsAdding.Attributes[ "onchange" ] = "CalendarToolPart_AddCalendarChanged( this );";

            _checkAllowTitleEditing = BuildCheckButton( ParentCalendar.EditItemTitle, "radioEditItem" );
            CreateOnflyEditingPart( Resources.RunTime.CysaRix_ProfessionalCalendar.Property_AllowEditItemTitle, _checkAllowTitleEditing );
            CreateItemEditMode(_checkAllowTitleEditing.Parent);

            this._checkAllowDragging = BuildCheckButton( ParentCalendar.DragItem, "radioDragItem" );
            CreateOnflyEditingPart( Resources.RunTime.CysaRix_ProfessionalCalendar.Property_AllowDragItem, _checkAllowDragging );

            _checkAllowResizing = BuildCheckButton( ParentCalendar.ResizeItem, "radioResizeItem" );
            CreateOnflyEditingPart( Resources.RunTime.CysaRix_ProfessionalCalendar.Property_AllowResizeItem, _checkAllowResizing );

            this._checkAllowDeleting = BuildCheckButton( ParentCalendar.DeleteItem, "radioDeleteItem" );
            CreateOnflyEditingPart( Resources.RunTime.CysaRix_ProfessionalCalendar.Property_AllowDeleteItem, _checkAllowDeleting );
        }

        /// <summary>
        /// Sets the checkbox caption and places it in a new section group, which later becomes its
        /// Parent.
        /// </summary>
        private void CreateOnflyEditingPart(string title, CheckBox check)
        {
            Control ctrlBody = this.AddSectionBody();

            check.Text = title;
            ctrlBody.Controls.Add(check);
        }

        CheckBox BuildCheckButton(bool value, string id)
        {
            CheckBox ret = new CheckBox { ID = id, Checked = value };
            return ret;
        }

        /// <summary>
        /// Filter used when filling a calendar dropdown: returns whether the aggregation is listed
        /// and may also set attributes on its item.
        /// </summary>
        delegate bool CheckAggregation(AggregationBase aggregation, ListItem item);

        /// <summary>
        /// Creates an indented container holding an optional label, the dropdown with ID
        /// "{this.ID}list{suffix}" and a custom validator placed beside it, then fills the dropdown
        /// from the parent's aggregations.
        /// </summary>
        void CreateDropDownCalendars(Control ctrlParent, DropDownList dllList, string idSuffix, string selCalendarID, CheckAggregation handler, 
            ServerValidateEventHandler validateHandler, string textBefore)
        {

            HtmlGenericControl calendarsCont = BuildChildContainer( ctrlParent, idSuffix );

            dllList.ID = string.Format( "{0}list{1}", this.ID, idSuffix );
            if (!string.IsNullOrEmpty(textBefore))
            {
                calendarsCont.Controls.Add(new LiteralControl(textBefore + "&nbsp;"));
            }
            calendarsCont.Controls.Add( dllList );

            InputFormCustomValidator validator = new InputFormCustomValidator();
            // Wires the supplied handler through its Invoke method group.
            validator.ServerValidate += validateHandler.Invoke;
            calendarsCont.Controls.Add( validator );

            RefreshCalendarsInDropDown( dllList, selCalendarID, handler );
        }

        /// <summary>
        /// Creates a div indented 20 px with ID "{this.ID}cont{suffix}". These divs are the Parent
        /// controls whose client IDs the show/hide scripts receive.
        /// </summary>
        private HtmlGenericControl BuildChildContainer( Control ctrlParent, string idSuffix )
        {
            HtmlGenericControl ctrlChild = new HtmlGenericControl( "div" );
            ctrlChild.ID = string.Format( "{0}cont{1}", this.ID, idSuffix );

            ctrlChild.Style[ HtmlTextWriterStyle.PaddingLeft ] = "20px";
            ctrlParent.Controls.Add( ctrlChild );
            return ctrlChild;
        }

        /// <summary>
        /// Refills a dropdown: first the placeholder with an empty value, then every aggregation
        /// accepted by the filter, shown by name with the aggregation ID as value. The earlier
        /// selection is restored when it is still present.
        /// </summary>
        void RefreshCalendarsInDropDown( DropDownList ddlList, string selValue, CheckAggregation handler )
        {
            ddlList.Items.Clear();
            ListItem default_item = new ListItem( Resources.RunTime.CysaRix_ProfessionalCalendar.Text_ChooseCalendar, "" );
            ddlList.Items.Add( default_item );
            ddlList.Attributes[ "class" ] = "UserSelect";

            List<AggregationBase> aggregations = this.ParentCalendar.Aggregations;

            for ( int iterAggregation = 0; iterAggregation < aggregations.Count; iterAggregation++ )
            {
                AggregationBase aggregation = aggregations[ iterAggregation ];
                ListItem item = new ListItem( aggregation.Config.Name, aggregation.ID );

                if ( handler(aggregation, item) )
                {
                    ddlList.Items.Add( item );
                }
            }

            SetDropDownSelectedValue( ddlList, selValue );
        }

        /// <summary>
        /// Accepts an aggregation that allows adding through the new form, inline, or both, and
        /// marks the option with "1" for each allowed mode. Both attributes are cleared first so
        /// only the allowed modes are set.
        /// </summary>
        bool CanItemsAddingForAggergation(AggregationBase aggregation, ListItem item)
        {
            bool bAggrOk = false;
            
            bool bAddViaNewForm = aggregation.AllowAddItemsViaForm;
            bool bAddInline = aggregation.AllowAddItemsInline;

            item.Attributes[ "addViaNewForm" ] = null;
            item.Attributes[ "addInline" ] = null;

            if ( bAddViaNewForm || bAddInline )
            {
                if ( bAddViaNewForm )
                {
                    item.Attributes[ "addViaNewForm" ] = "1";
                }
                if ( bAddInline )
                {
                    item.Attributes[ "addInline" ] = "1";
                }

                bAggrOk = true;
            }

            return bAggrOk;
        }

        /// <summary>
        /// Only list aggregations can drive the toolbar; the item is left unchanged.
        /// </summary>
        bool CanToolbarBeForAggergation(AggregationBase aggregation, ListItem item)
        {
            return aggregation is AggregationList;
        }

        /// <summary>
        /// Enables the add checkbox only when more than the placeholder is listed. For example,
        /// three aggregations with one allowing adds give two items, so it is enabled.
        /// </summary>
        void RefreshCalendarsForItemAdding( string selValue )
        {
            RefreshCalendarsInDropDown( _listCalendarsForItemsAdding, selValue,
                                        new CheckAggregation(CanItemsAddingForAggergation));

            _checkAllowAdding.Enabled = 1 < _listCalendarsForItemsAdding.Items.Count;
        }

        /// <summary>
        /// Refills the toolbar dropdown and wires the radios. Clicking None hides the container
        /// when checked; clicking ListView hides it when unchecked. ListView is disabled when no
        /// list calendar is available, and the container starts hidden unless ListView is both
        /// checked and enabled.
        /// </summary>
        void RefreshToolbarCalendars( string selValue )
        {
            RefreshCalendarsInDropDown( _listToolBarCalendars, selValue,
                                        new CheckAggregation(CanToolbarBeForAggergation) );

            _radioToolBarType_None.Attributes[ "onclick" ] =
                GetScriptToHideOnCheckChanged( true, _listToolBarCalendars.Parent.ClientID );

            _radioToolBarType_ListView.Attributes[ "onclick" ] =
                GetScriptToHideOnCheckChanged( false, _listToolBarCalendars.Parent.ClientID );

            _radioToolBarType_ListView.Enabled = 1 < _listToolBarCalendars.Items.Count;

            ( (HtmlControl)_listToolBarCalendars.Parent ).Style[ HtmlTextWriterStyle.Display ] =
                ( _radioToolBarType_ListView.Checked && _radioToolBarType_ListView.Enabled ) ? "" : "none";
        }

        /// <summary>
        /// Builds an onclick call with the IDs joined into a quoted array. For IDs "a" and "b" with
        /// hideOnChecked false it yields "CalendarToolPart_CheckChanged( this, ['a','b'], false
        /// );".
        /// </summary>
        private string GetScriptToHideOnCheckChanged( bool hideOnChecked, params string[] idToHide )
        {
            string script = string.Format(
                "CalendarToolPart_CheckChanged( this, [{0}], {1} );",
                "'" + Utility.JoinStrings( "','", idToHide ) + "'",
                hideOnChecked ? "true" : "false"
                );

            return script;
        }

        /// <summary>
        /// Selects by value without throwing. An empty or absent value leaves the current
        /// selection, where setting SelectedValue directly would throw.
        /// </summary>
        private void SetDropDownSelectedValue( DropDownList list, string selValue )
        {
            if ( !string.IsNullOrEmpty( selValue ) )
            {
                ListItem item = list.Items.FindByValue( selValue );
                if ( null != item )
                {
                    list.SelectedIndex = list.Items.IndexOf( item );
                }
            }
        }

        /// <summary>
        /// Request-wide validation result; it starts true on each new instance and only the two
        /// ServerValidate handlers clear it.
        /// </summary>
        bool _isValid = true;
    }
}
