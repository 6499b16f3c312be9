using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using CysaRix.License;
using CysaRix.SharePoint.Common;
using CysaRix.WebParts.Resources.RunTime;
using Microsoft.SharePoint;
using Microsoft.SharePoint.ApplicationPages;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;

namespace CysaRix.WebParts
{
    /// <summary>
    /// None of the protected control fields are assigned in this class except ColorPickerBack and
    /// ColorPickerText, so the rest have to come from page controls with matching IDs. Their state
    /// between postbacks is carried by the controls' own ViewState. The extra values this page
    /// needs are stored in ViewState through the private properties near the end of the class.
    /// </summary>
    [System.CLSCompliant(false)]
    public class CalendarPickerPage : Page
    {
        /// <summary>
        /// Besides driving normal validation, this validator is set invalid by hand, with the
        /// opener's message, whenever a web, server, database, table or column lookup fails inside
        /// an event handler. The error then shows even though no full validation pass ran.
        /// </summary>
        protected InputFormCustomValidator CalendarValidator;
        protected TextBox TextCalendarName;
        protected Literal LiteralDataSource;
        protected RadioButton RadioDataSourceSPList;
        protected RadioButton RadioDataSourceSQL;
        protected HtmlTableCell TDBackColor;
        protected HtmlTableCell TDTextColor;
        protected DropDownList DDLSite;
        protected DropDownList DDLList;
        protected DropDownList DDLView;
        protected DropDownList DDLColumnStartDate;
        protected DropDownList DDLColumnEndDate;
        protected DropDownList DDLColumnTitle;
        protected DropDownList DDLColumnLocation;
        protected DropDownList DDLColumnTooltip;
        /// <summary>
        /// Both colour pickers are replaced on every request by the instances CreateChildControls
        /// creates and adds to TDBackColor and TDTextColor. Any value held here before that call is
        /// discarded.
        /// </summary>
        protected CalendarColorPicker ColorPickerBack;
        protected CalendarColorPicker ColorPickerText;
        protected Literal LiteralCalendarPicker;
        protected Literal LiteralCalendarDescription;
        protected Literal LiteralCalendarName;
        protected Literal LiteralSite;
        protected Literal LiteralList;
        protected Literal LiteralListView;
        protected Literal LiteralColumnStartDate;
        protected Literal LiteralColumnEndDate;
        protected Literal LiteralColumnTitle;
        protected Literal LiteralColumnLocation;
        protected Literal LiteralColumnTooltip;
        protected Literal LiteralColorBack;
        protected Literal LiteralColorText;
        /// <summary>
        /// Holds the column choices for the extended tooltip mode. Its SelectedIds become the
        /// config's list of tooltip field names, and its item list is refilled whenever the list or
        /// SQL table changes.
        /// </summary>
        protected CalendarSelectPicker SelectPicker;
        protected HtmlControl SelectPickerArea;
        protected RadioButton RadioTooltipSimple;
        protected RadioButton RadioTooltipExtended;
        protected RadioButton RadioSiteCurrent;
        protected RadioButton RadioTypeWebURL;
        protected HtmlControl divCurrentSite;
        protected HtmlControl divTypeWebUrl;
        protected TextBox textWebUrl;
        protected Button BtnResolveWeb;
        protected RadioButton RadioVisiblityAll;
        protected RadioButton RadioVisiblitySpecified;
        protected HtmlControl divVisibilitySpecified;
        protected Literal LiteralPermissions;
        protected PeopleEditor PeopleEditor1;
        protected Literal LiteralUsersAllDescription;
        protected HtmlTableRow RowSPSite;
        protected HtmlTableRow RowSPSiteSep;
        protected HtmlTableRow RowSPList;
        protected HtmlTableRow RowSPListview;
        protected HtmlTableRow RowSQLServer;
        protected HtmlTableRow RowSQLLogon;
        protected HtmlTableRow RowSQLDatabase;
        protected HtmlTableRow RowSQLDatatable;
        protected HtmlTableRow RowSQLRefresh;
        protected HtmlTableRow RowSQLSep;
        protected HtmlTableRow RowGoogleCalendar;
        protected HtmlTableRow RowGoogleCalendarLogon;
        protected HtmlTableRow RowColumnStartDate;
        protected HtmlTableRow RowColumnEndDate;
        protected HtmlTableRow RowColumnTitle;
        protected HtmlTableRow RowColumnLocation;
        protected HtmlTableRow RowColumnsSep;
        protected Literal LiteralSQLServer;
        /// <summary>
        /// The SQL text boxes are only inputs. BtnSQLRefresh copies them into the ViewState
        /// properties, and OnPreRender writes those stored values back, so typed changes count only
        /// after a refresh.
        /// </summary>
        protected TextBox TxtSQLServerName;
        protected HtmlGenericControl LiteralSLQLogonToServer;
        protected HtmlGenericControl LabelSQLTrustedDesc;
        protected Literal LiteralSQLUser;
        protected TextBox TxtSQLUser;
        protected Literal LiteralSQLPassword;
        protected TextBox TxtSQLPassword;
        protected RadioButton RadioSQLTrusted;
        protected RadioButton RadioSQLLogon;
        protected HtmlGenericControl divSQLLogon;
        protected Literal LiteralSQLDatabase;
        protected DropDownList ListSQLDatabases;
        protected Literal LiteralSQLDatatable;
        protected DropDownList ListSQLDatatables;
        protected Button BtnSQLRefresh;

        /// <summary>
        /// Holds the config being edited. It is rebuilt from the query string in every OnInit and
        /// stays null when the page is adding a new calendar. OnLoad uses it on the first request,
        /// and SetDropDownViews checks it to keep a hidden view selectable.
        /// </summary>
        private AggregationConfigBase _config;
        /// <summary>
        /// Filled lazily by the ProductInfo property, so the edition lookup runs at most once per
        /// page instance.
        /// </summary>
        private CysaRix.License.ProductInfo _productInfo;

        /// <summary>
        /// Initializes the Page for the first time
        /// </summary>
        /// <param name="e">
        /// The <see cref="T:System.EventArgs"/> object that contains the event data.
        /// </param>
        protected override void OnInit(EventArgs e)
        {
            // Base initialization runs first so Page.Master and the child controls exist before
            // handlers are attached to them below.
            base.OnInit(e);

            // The SQL logon settings are kept in the view state between postbacks
            Page.RegisterRequiresViewStateEncryption();

            // Handlers are attached on every request, postbacks included. Change and click events
            // are raised only to handlers that are present before the postback event stage.
            TryCatch.Run(delegate
            {
                ((PickerDialogMaster)Page.Master).BtnOk.Click += new EventHandler(btnOk_Click);

                // These event handlers must be added on the page init event
                // because we need the viewState control to be available in the
                // LoadViewState event
                DDLSite.SelectedIndexChanged += new EventHandler(DDLSite_SelectedIndexChanged);
                // The list and view drop-downs cascade: a new list reloads the views, and a new
                // view reloads the column drop-downs.
                DDLList.SelectedIndexChanged += new EventHandler(DDLList_SelectedIndexChanged);
                DDLView.SelectedIndexChanged += new EventHandler(DDLView_SelectedIndexChanged);

                // Radiobutton lists
                this.RadioTypeWebURL.CheckedChanged += new EventHandler(RadioSite_CheckedChanged);
                // Both site radios share one handler, which reads RadioSiteCurrent to decide which
                // mode is now active.
                this.RadioSiteCurrent.CheckedChanged += new EventHandler(RadioSite_CheckedChanged);
                this.BtnResolveWeb.Click += new EventHandler(ButtonResolveWeb_Click);

                // Data source radios
                this.RadioDataSourceSPList.CheckedChanged += new EventHandler(this.RadioDataSource_CheckedChanged);
                // Both data-source radios share one handler, which resets the newly chosen source
                // to its defaults.
                this.RadioDataSourceSQL.CheckedChanged += new EventHandler(this.RadioDataSource_CheckedChanged);

                // Feature is supported only by professional edition
                if (false == LicenseUtility.CoverageProfessionalEdition(ProductInfo))
                {
                    // Disabling the radio only removes the choice from the UI.
                    // ValidateCalendarSettings repeats the same edition check on the server before
                    // a SQL source is accepted.
                    this.RadioDataSourceSQL.Enabled = false;
                    this.RadioDataSourceSQL.ToolTip = CysaRix_ProfessionalCalendar.Text_FeatureIsNotIncludedInEdition;
                }

                // SQL cascade: the refresh button fills the databases, a database change fills the
                // tables, and a table change fills all column drop-downs.
                BtnSQLRefresh.Click += new EventHandler(this.BtnSQLRefresh_Click);
                ListSQLDatabases.SelectedIndexChanged += new EventHandler(ListSQLDatabases_SelectedIndexChanged);
                ListSQLDatatables.SelectedIndexChanged += new EventHandler(ListSQLDatatables_SelectedIndexChanged);

                // The value is a StringSerializer list. Only a two-item list, [config index,
                // serialized config], is accepted. An empty value or any other count leaves
                // _config null, and the page behaves as an add.
                string strQueryStringEditor = Request.QueryString["calendar"];
                if (!string.IsNullOrEmpty(strQueryStringEditor))
                {
                    List<string> objectList = StringSerializer.Deserialize(strQueryStringEditor);
                    if (objectList.Count == 2)
                    {
                        // The index goes into ViewState so that btnOk_Click can still emit it on a
                        // later postback for an edit.
                        ConfigIndex = objectList[0];
                        string configSerialized = objectList[1];
                        // ConfigID is not set here. It is copied from this config only by
                        // InitializeFromConfig on the first request.
                        _config = AggregationConfigBase.Deserialize(configSerialized);
                    }
                }
            });
        }

        /// <summary>
        /// Initializes the Page
        /// </summary>
        /// <param name="e">
        /// The <see cref="T:System.EventArgs"/> object that contains the event data.
        /// </param>
        protected override void OnLoad(EventArgs e)
        {
            // Base loading runs before the page's own setup, so child control state from ViewState
            // is already in place when it runs.
            base.OnLoad(e);

            // The page's load logic runs inside TryCatch.Run, the same way as the other handlers
            // in this class.
            TryCatch.Run(delegate
            {
                // Makes sure CreateChildControls has built the colour pickers before
                // InitializeFromConfig assigns their colours and columns.
                EnsureChildControls();

                // Controls are filled only on the first request. On postbacks they keep their
                // items and selections from ViewState, and the event handlers update them.
                if (!IsPostBack)
                {
                    // A config exists only when the query string carried one, which means the page
                    // is editing an existing calendar.
                    if (_config != null)
                    {
                        // InitializeFromConfig checks the data-source radio that matches the
                        // config type. RefreshDataSourceVisibility has to run after it, because it
                        // reads that radio through GetAggregationType.
                        InitializeFromConfig(_config);
                        RefreshDataSourceVisibility();
                    }
                    else
                        SetAggregationDefaultValues();
                }

                // Array of invalid entities (the one that cannot be resolved)
                // Has to be done on page load in order to show invalid entities that were parsed from config
                if (this.Page.IsPostBack && !this.PeopleEditor1.IsValid && RadioVisiblityAll.Checked)
                    this.PeopleEditor1.UpdateEntities(ControlUtility.BuildPeoplePickerEntries(null));
            });
        }

        /// <summary>
        /// Creates the Page Child Controls
        /// </summary>
        protected override void CreateChildControls()
        {
            // Base control creation runs before the colour pickers are added, so the table cells
            // TDBackColor and TDTextColor already exist.
            base.CreateChildControls();

            // All child-control setup below runs inside TryCatch.Run.
            TryCatch.Run(delegate
            {
                // The pickers get fixed IDs on every request, so their posted values and ViewState
                // map back to the same instances after a postback.
                this.ColorPickerBack = new CalendarColorPicker();
                this.ColorPickerBack.ID = "BackColorPicker";
                // The background picker goes into the TDBackColor cell.
                this.TDBackColor.Controls.Add(this.ColorPickerBack);

                this.ColorPickerText = new CalendarColorPicker();
                this.ColorPickerText.ID = "TextColorPicker";
                // The text picker goes into the TDTextColor cell.
                this.TDTextColor.Controls.Add(this.ColorPickerText);

                // Resources
                if (!IsPostBack)
                {
                    // Captions are assigned only on the first request. After that the Literal and
                    // button texts come back from ViewState.
                    this.LiteralCalendarDescription.Text = CysaRix_ProfessionalCalendar.Text_CalendarDescription;
                    this.LiteralCalendarName.Text = CysaRix_ProfessionalCalendar.Text_CalendarName;

                    this.LiteralSite.Text = CysaRix_ProfessionalCalendar.Text_CalendarSite;
                    this.LiteralList.Text = CysaRix_ProfessionalCalendar.Text_CalendarList;
                    this.LiteralListView.Text = CysaRix_ProfessionalCalendar.Text_CalendarListView;

                    this.LiteralColumnStartDate.Text = CysaRix_ProfessionalCalendar.Text_ColumnStartDate;
                    this.LiteralColumnEndDate.Text = CysaRix_ProfessionalCalendar.Text_ColumnEndDate;

                    this.LiteralColumnTitle.Text = CysaRix_ProfessionalCalendar.Text_ColumnTitle;
                    this.LiteralColumnLocation.Text = CysaRix_ProfessionalCalendar.Text_ColumnLocation;
                    this.LiteralColumnTooltip.Text = CysaRix_ProfessionalCalendar.Text_ColumnTooltip;

                    this.LiteralColorBack.Text = CysaRix_ProfessionalCalendar.Text_ColorBack;
                    this.LiteralColorText.Text = CysaRix_ProfessionalCalendar.Text_ColorText;
                    this.LiteralCalendarPicker.Text = CysaRix_ProfessionalCalendar.Text_CalendarPickerTitle;

                    this.RadioSiteCurrent.Text = CysaRix_ProfessionalCalendar.Text_SelectCurrentSite;
                    this.RadioTypeWebURL.Text = CysaRix_ProfessionalCalendar.Text_TypeWebURL;
                    this.BtnResolveWeb.Text = CysaRix_ProfessionalCalendar.Text_ResolveWeb;


                    // Tooltips
                    this.RadioTooltipSimple.Text = CysaRix_ProfessionalCalendar.Property_Tooltip_Simple;
                    RadioTooltipExtended.Text = CysaRix_ProfessionalCalendar.Property_Tooltip_Extended;

                    // Who has access
                    this.RadioVisiblityAll.Text = CysaRix_ProfessionalCalendar.Property_Visibility_All;
                    this.RadioVisiblitySpecified.Text = CysaRix_ProfessionalCalendar.Property_Visibility_SpecifyUsers;
                    this.LiteralPermissions.Text = CysaRix_ProfessionalCalendar.Property_Visibility;
                    this.PeopleEditor1.Title = CysaRix_ProfessionalCalendar.Property_Visibility_desc;
                    this.LiteralUsersAllDescription.Text = CysaRix_ProfessionalCalendar.Property_Visibility_SpecifyUsers_Note;

                    // Data source
                    this.LiteralDataSource.Text = CysaRix_ProfessionalCalendar.Property_DataSource;
                    this.RadioDataSourceSPList.Text = CysaRix_ProfessionalCalendar.Property_DataSource_SPList;
                    this.RadioDataSourceSQL.Text = CysaRix_ProfessionalCalendar.Property_DataSource_SQL;

                    // SQL
                    this.LiteralSQLServer.Text = CysaRix_ProfessionalCalendar.Property_SQLServer;
                    // InnerHtml is used for these two labels, so their resource strings are
                    // rendered as markup, not as encoded text.
                    this.LiteralSLQLogonToServer.InnerHtml = CysaRix_ProfessionalCalendar.Text_SQLLogon;
                    this.RadioSQLTrusted.Text = CysaRix_ProfessionalCalendar.Text_SQLAuthentication_Trusted;
                    this.LabelSQLTrustedDesc.InnerHtml = CysaRix_ProfessionalCalendar.Text_SQLAuthentication_Trusted_desc;
                    this.RadioSQLLogon.Text = CysaRix_ProfessionalCalendar.Text_SQLAuthentication;
                    this.LiteralSQLUser.Text = CysaRix_ProfessionalCalendar.Property_SQLUserName;
                    this.LiteralSQLPassword.Text = CysaRix_ProfessionalCalendar.Property_SQLUserPassword;
                    this.BtnSQLRefresh.Text = CysaRix_ProfessionalCalendar.Text_SQLResolve;
                    this.LiteralSQLDatabase.Text = CysaRix_ProfessionalCalendar.Property_SQLDatabase;
                    this.LiteralSQLDatatable.Text = CysaRix_ProfessionalCalendar.Property_SQLDatatable;
                }
            });
        }

        /// <summary>
        /// Called to pre-render the page
        /// </summary>
        /// <param name="e">
        /// The <see cref="T:System.EventArgs"/> object that contains the event data.
        /// </param>
        protected override void OnPreRender(EventArgs e)
        {
            // Base pre-render runs before the display styles and client scripts below are set.
            base.OnPreRender(e);

            // Tooltip selection
            SelectPickerArea.Style[HtmlTextWriterStyle.Display] = RadioTooltipExtended.Checked ? "" : "none";
            // The extended-column area and the single-column drop-down are shown or hidden on the
            // server from the radios' current state. The onclick scripts below switch them in the
            // browser without a postback.
            DDLColumnTooltip.Style[HtmlTextWriterStyle.Display] = RadioTooltipSimple.Checked ? "" : "none";
            // Registers the pickertree.css stylesheet for this page.
            CssRegistration.Register("pickertree.css");

            // Each radio passes the integer value of its CalendarTooltipMode member plus both
            // element client IDs, so the script knows which element to show and which to hide.
            this.RadioTooltipSimple.Attributes["onclick"] = string.Format("Tooltip_Changed( {0}, '{1}', '{2}' )",
                (int)CalendarTooltipMode.Simple, this.SelectPickerArea.ClientID, this.DDLColumnTooltip.ClientID);
            this.RadioTooltipExtended.Attributes["onclick"] = string.Format("Tooltip_Changed( {0}, '{1}', '{2}' )",
                (int)CalendarTooltipMode.Extended, this.SelectPickerArea.ClientID, this.DDLColumnTooltip.ClientID);

            // Select visible columns tooltip
            this.SelectPicker.CaptionAvailableColumns = CysaRix_ProfessionalCalendar.Text_TooltipAllColumns;
            this.SelectPicker.CaptionSelectedColumns = CysaRix_ProfessionalCalendar.Text_TooltipSelectedColumns;

            // Site selection
            RadioSiteCurrent.Attributes["onclick"] = GetScriptToHideOnCheckChanged(divCurrentSite.ClientID, divTypeWebUrl.ClientID);
            // Calendar_CheckChanged receives the ID to show first and the ID to hide second, so
            // the two radios pass the same pair in opposite order.
            RadioTypeWebURL.Attributes["onclick"] = GetScriptToHideOnCheckChanged(divTypeWebUrl.ClientID, divCurrentSite.ClientID);
            divCurrentSite.Style[HtmlTextWriterStyle.Display] = RadioSiteCurrent.Checked ? "" : "none";
            // These server-side styles match the radio that was checked when the page was posted,
            // so the right area is visible after each postback.
            divTypeWebUrl.Style[HtmlTextWriterStyle.Display] = RadioTypeWebURL.Checked ? "" : "none";
                
            // Users selection
            RadioVisiblityAll.Attributes["onclick"] = GetScriptToHideOnCheckChanged("", divVisibilitySpecified.ClientID);
            // An empty string stands for "nothing to show" or "nothing to hide". Only the
            // specified-users area is toggled.
            RadioVisiblitySpecified.Attributes["onclick"] = GetScriptToHideOnCheckChanged(divVisibilitySpecified.ClientID, "");
            divVisibilitySpecified.Style[HtmlTextWriterStyle.Display] = RadioVisiblitySpecified.Checked ? "" : "none";

            // In SQL mode the inputs are rewritten from the ViewState properties on every render.
            // The user therefore sees the last values stored by BtnSQLRefresh or
            // InitializeFromSQLConfig, not unrefreshed text.
            CalendarType aggregationType = GetAggregationType();
            switch (aggregationType)
            {
                case CalendarType.SQL:
                    this.TxtSQLServerName.Text = SQLServerName;
                    RadioSQLTrusted.Checked = (ESQLAuthentication.TrustedConnection == SQLAuthentication);
                    RadioSQLLogon.Checked = (ESQLAuthentication.SQLServerAuthentication == SQLAuthentication);
                    TxtSQLUser.Text = SQLUserName;
                    // The password box shows one '*' for each stored character, so a 6-character
                    // password renders as "******". The SQLUserPassword setter ignores a posted
                    // value made only of '*', so this placeholder does not replace the stored
                    // password.
                    TxtSQLPassword.Attributes["value"] = GetPasswordStringRepresentative(SQLUserPassword);
                    RadioSQLTrusted.Attributes["onclick"] = GetScriptToHideOnCheckChanged("", divSQLLogon.ClientID);
                    RadioSQLLogon.Attributes["onclick"] = GetScriptToHideOnCheckChanged(divSQLLogon.ClientID, "");
                    // The user and password area is shown only for SQL Server authentication, and
                    // the radio scripts above toggle it client-side.
                    divSQLLogon.Style[HtmlTextWriterStyle.Display] = RadioSQLLogon.Checked ? "" : "none";
                    break;

                // List sources need no extra rendering here, because their drop-downs keep their
                // own state.
                case CalendarType.SPList:
                default:
                    // do nothing
                    break;
            }

            // Ensure web url is set
            textWebUrl.Text = SPWebURL;
        }

        /// <summary>
        /// Switching the source does not keep the previous selections: the newly chosen source is
        /// reset to its defaults, and the visible rows are refreshed.
        /// </summary>
        protected void RadioDataSource_CheckedChanged(object sender, EventArgs e)
        {
            // The reset also redraws which table rows are visible for the new source.
            SetAggregationDefaultValues();
        }

        /// <summary>
        /// Occurs when the OK button is clicked.
        /// </summary>
        protected void btnOk_Click(object sender, EventArgs e)
        {
            // The OK click is handled inside TryCatch.Run.
            TryCatch.Run(delegate
            {
                // Page.IsValid includes the result of ValidateCalendarSettings, so BuildConfig
                // runs only after the name, source and required columns have passed.
                if (Page.IsValid)
                {
                    // Possible values are null and instance of AggregationConfigBase
                    AggregationConfigBase config = BuildConfig();

                    // A null config means the source could not be opened or the list or view is
                    // missing. No script is registered, and the dialog stays open.
                    if (config != null)
                    {
                        // The config is serialized first and then wrapped in a StringSerializer
                        // command list.
                        string configSerialized = config.Serialize();

                        // An empty ConfigID means an add, giving ["add", config]. Otherwise the
                        // result is ["edit", ConfigIndex, ConfigID, config], so the entry's index
                        // and ID travel with the new settings.
                        if (string.IsNullOrEmpty(ConfigID))
                            configSerialized = StringSerializer.Serialize(new string[] { "add", configSerialized });
                        else
                            configSerialized = StringSerializer.Serialize(new string[] { "edit", ConfigIndex, ConfigID, configSerialized });

                        // EcmaScriptStringLiteralEncode escapes the payload so it fits inside the
                        // single-quoted script literal. The script passes it to the parent window
                        // through setModalDialogReturnValue and then closes that window.
                        Page.ClientScript.RegisterStartupScript(
                            GetType(), "__SAVE__", string.Format(@"
var  result ='{0}';
setModalDialogReturnValue(parent.window, result);
parent.window.close();", SPHttpUtility.EcmaScriptStringLiteralEncode(configSerialized)), true);
                    }
                }
            });
        }

        /// <summary>
        /// Validates the calendar settings.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="args">The <see cref="System.Web.UI.WebControls.ServerValidateEventArgs"/> instance containing the event data.</param>
        protected void ValidateCalendarSettings(object source, ServerValidateEventArgs args)
        {
            // Validation runs inside TryCatch.Run, like the other handlers.
            TryCatch.Run(delegate
            {
                // The cast requires this handler to be attached only to InputFormCustomValidator
                // controls. Each failing branch sets that validator's ErrorMessage.
                InputFormCustomValidator validator = (InputFormCustomValidator)source;
                // Starts as false. Only the branches that reach ValidateCalendarColumns can set it
                // to true, so an unhandled source type fails validation.
                bool isValid = false;
                // The name is trimmed, so a name made only of spaces is treated as missing.
                string calendarName = this.TextCalendarName.Text.Trim();
                if (string.IsNullOrEmpty(calendarName))
                {
                    validator.ErrorMessage = CysaRix_ProfessionalCalendar.Error_CalendarNameMustBeSpecified;
                    this.TextCalendarName.Focus();
                }
                else
                {
                    // After the name, the checks follow the source type chosen by the data-source
                    // radios.
                    switch (GetAggregationType())
                    {
                        case CalendarType.SPList:
                            // A list source is checked in this order: web, list, view, then
                            // columns. The first failure sets the message and moves focus to the
                            // control that needs attention.
                            CalendarSourceListOpener listOpener = BuildCurrentWebOpener();
                            if (!listOpener.GetIsWebValid())
                            {
                                validator.ErrorMessage = listOpener.ErrorMesssage;
                                // Focus goes to the control that supplied the web: the site
                                // drop-down in current-site mode, or the URL box in typed-URL
                                // mode.
                                if (this.RadioSiteCurrent.Checked)
                                    this.DDLSite.Focus();
                                else
                                    this.textWebUrl.Focus();
                            }
                            else if (string.IsNullOrEmpty(DDLList.SelectedValue))
                            {
                                // An empty SelectedValue means the placeholder item is still
                                // selected.
                                validator.ErrorMessage = CysaRix_ProfessionalCalendar.Error_ListMustBeSpecified;
                                this.DDLList.Focus();
                            }
                            else if (string.IsNullOrEmpty(DDLView.SelectedValue))
                            {
                                // The view is checked only after a list has been chosen.
                                validator.ErrorMessage = CysaRix_ProfessionalCalendar.Error_ListViewMustBeSpecified;
                                this.DDLView.Focus();
                            }
                            else
                                isValid = ValidateCalendarColumns(validator);
                            // A valid list source finishes here.
                            break;
                        // A SQL source needs the professional edition and an opener that
                        // validates.
                        case CalendarType.SQL:
                            // Feature is supported only by professional edition
                            if (false == LicenseUtility.CoverageProfessionalEdition(ProductInfo))
                            {
                                // Repeats the edition check from OnInit on the server, so a SQL
                                // choice is still rejected when the radio was disabled.
                                validator.ErrorMessage = CysaRix_ProfessionalCalendar.Text_FeatureIsNotIncludedInEdition;
                            }
                            else
                            {
                                // The opener combines the logon stored in ViewState with the
                                // database and table currently selected in the drop-downs.
                                CalendarSourceSQLOpener sqlOpener = BuildCurrentSQLOpener();
                                sqlOpener.Validate();
                                if (!sqlOpener.IsValid)
                                {
                                    validator.ErrorMessage = sqlOpener.ErrorMesssage;
                                    // Focus goes to the refresh button, since the stored logon
                                    // comes from the last refresh.
                                    this.BtnSQLRefresh.Focus();
                                }
                                else
                                    isValid = ValidateCalendarColumns(validator);
                            }
                            // A SQL source finishes here.
                            break;
                        // Any other type leaves isValid false.
                        default:
                            // The unknown type reaches the end with isValid still false.
                            break;
                    }
                }

                // The result is copied to the validator arguments, which feeds Page.IsValid in
                // btnOk_Click.
                args.IsValid = isValid;
            });
        }

        /// <summary>
        /// Requires a choice in the start, end and title drop-downs; location and tooltip are
        /// optional (see IsDropDownColumnRequired). Only the first empty one is reported. For
        /// example, if both start and title are empty, only the start drop-down receives focus.
        /// </summary>
        private bool ValidateCalendarColumns(InputFormCustomValidator validator)
        {
            bool isValid = true;
            DropDownList invalidDDLColumn = null;
            // Each check pairs "required" with "still on the placeholder", whose value is an empty
            // string.
            if (IsDropDownColumnRequired(this.DDLColumnStartDate) && string.IsNullOrEmpty(this.DDLColumnStartDate.SelectedValue))
                invalidDDLColumn = this.DDLColumnStartDate;
            else if (IsDropDownColumnRequired(this.DDLColumnEndDate) && string.IsNullOrEmpty(this.DDLColumnEndDate.SelectedValue))
                invalidDDLColumn = this.DDLColumnEndDate;
            else if (IsDropDownColumnRequired(DDLColumnTitle) && string.IsNullOrEmpty(this.DDLColumnTitle.SelectedValue))
                invalidDDLColumn = this.DDLColumnTitle;
            // A non-null reference here means one required column is still missing.
            if (invalidDDLColumn != null)
            {
                // One shared message covers all three required columns.
                validator.ErrorMessage = CysaRix_ProfessionalCalendar.Error_CalendarColumnsMustBeSpecified;
                invalidDDLColumn.Focus();
                // A missing required column makes the result false.
                isValid = false;
            }
            // True only when start, end and title all have a column selected.
            return isValid;
        }

        /// <summary>
        /// Handles the Click event of the BtnSQLRefresh control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void BtnSQLRefresh_Click(object sender, EventArgs e)
        {
            // Copies the text boxes into the ViewState-backed properties, because
            // BuildCurrentSQLOpener and BuildConfig read those properties and not the boxes.
            SQLServerName = this.TxtSQLServerName.Text;
            // The trusted radio decides the mode, and the SQL Server logon is used otherwise.
            ESQLAuthentication sqlAuthentication = this.RadioSQLTrusted.Checked ? ESQLAuthentication.TrustedConnection : 
                ESQLAuthentication.SQLServerAuthentication;
            // Stored in ViewState as an integer.
            SQLAuthentication = sqlAuthentication;
            // With a trusted connection the user name and password are cleared. Otherwise they are
            // taken from the boxes, and a password made only of '*' keeps the earlier stored value
            // through the setter.
            SQLUserName = SQLAuthentication == ESQLAuthentication.SQLServerAuthentication ? TxtSQLUser.Text : "";
            SQLUserPassword = SQLAuthentication == ESQLAuthentication.SQLServerAuthentication ?TxtSQLPassword.Text : "";
            // The opener is built from the values just stored.
            CalendarSourceSQLOpener sqlOpener = BuildCurrentSQLOpener();
            
            // Reloads the database list and clears tables and columns. A connection error is
            // reported through CalendarValidator.
            SetSQLDatabases(sqlOpener);
        }

        /// <summary>
        /// Handles the Click event of the ButtonResolveWeb control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void ButtonResolveWeb_Click(object sender, EventArgs e)
        {
            // The typed URL is stored first, because BuildCurrentWebOpener reads SPWebURL and not
            // the text box.
            SPWebURL = textWebUrl.Text;
            // The opener is built in typed-URL or current-site mode, according to
            // RadioSiteCurrent.
            CalendarSourceListOpener opener = BuildCurrentWebOpener();
            // An unresolved web stops here.
            if (!opener.GetIsWebValid())
            {
                // When the web cannot be opened, the validator shows the opener's message, and the
                // list drop-downs keep whatever they held before.
                this.CalendarValidator.IsValid = false;
                this.CalendarValidator.ErrorMessage = opener.ErrorMesssage;
                return;
            }

            // A resolved web reloads the lists and resets the views and columns.
            SetDropDownLists(opener);
        }

        /// <summary>
        /// Handles the CheckedChanged event of the RadioSite control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void RadioSite_CheckedChanged(object sender, EventArgs e)
        {
            // Clears the site drop-down along with all list, view and column data before the other
            // mode is filled.
            ResetDropDownWeb();
            if (this.RadioSiteCurrent.Checked)
            {
                // Current-site mode refills the sites, preselects the current web and loads its
                // lists.
                SetDropDownWebs();
                // Focus moves to the site drop-down.
                DDLSite.Focus();
            }
            else
            {
                // Typed-URL mode reuses the URL already stored in SPWebURL, and loads its lists
                // only if that web opens.
                CalendarSourceListOpener opener = BuildCurrentWebOpener();
                if (opener.GetIsWebValid())
                    SetDropDownLists(opener);
                // Focus moves to the URL box.
                textWebUrl.Focus();
            }
        }

        /// <summary>
        /// Called when dropDown list for sites is changed
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void DDLSite_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The site change is handled inside TryCatch.Run.
            TryCatch.Run(delegate
            {
                // The opener now points at the newly selected web.
                CalendarSourceListOpener opener = BuildCurrentWebOpener();
                // Reloads the lists of that web. The views and columns are reset at the same time.
                SetDropDownLists(opener);

                // Focus moves on to the list drop-down, or stays on the site drop-down when its
                // placeholder was chosen.
                if (!string.IsNullOrEmpty(DDLSite.SelectedValue))
                    this.DDLList.Focus();
                else
                    this.DDLSite.Focus();

                // Clears the tooltip picker's items and also its selected IDs, so no column from
                // the previous web stays selected.
                SelectPicker.Clear();
                SelectPicker.ClearSelectedIds();
                // The single tooltip column is reset to its placeholder.
                this.ResetDropDownColumn(DDLColumnTooltip);
                // The colour pickers drop their column choices too.
                this.ResetColorColumns();
            });
        }

        /// <summary>
        /// Called when dropDown list for lists is changed
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void DDLList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The list change is handled inside TryCatch.Run.
            TryCatch.Run(delegate
            {
                // The opener points at the currently selected web.
                CalendarSourceListOpener opener = BuildCurrentWebOpener();
                // Loads the views of the new list. This also resets the start, end, title and
                // location drop-downs, which stay empty until a view is chosen.
                SetDropDownViews(opener, DDLList.SelectedValue);

                // Focus moves to the view drop-down, or stays on the list drop-down when its
                // placeholder was chosen.
                if (!string.IsNullOrEmpty(DDLList.SelectedValue))
                    this.DDLView.Focus();
                else
                    this.DDLList.Focus();

                // The tooltip and colour columns depend only on the list, so they are loaded now,
                // before any view is chosen.
                string selectedListId = DDLList.SelectedValue;
                SetTooltipColumns(opener, selectedListId);
                // Both colour pickers read their column choices from the same list.
                this.ColorPickerBack.SetColorColumns(opener, selectedListId);
                this.ColorPickerText.SetColorColumns(opener, selectedListId);
            });
        }

        /// <summary>
        /// Called when dropDown list for views is changed
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void DDLView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The view change is handled inside TryCatch.Run.
            TryCatch.Run(delegate
            {
                // The opener points at the currently selected web.
                CalendarSourceListOpener opener = BuildCurrentWebOpener();
                string selectedListId = DDLList.SelectedValue;
                string selectedViewId = DDLView.SelectedValue;
                // Fills the start, end, title and location drop-downs, then preselects the columns
                // the view reports for its calendar settings.
                SetDropDownColumns(opener, selectedListId, selectedViewId);
            });
        }

        /// <summary>
        /// Gets the product info (Cached)
        /// </summary>
        private CysaRix.License.ProductInfo ProductInfo
        {
            // Computed once and cached.
            get
            {
                // The first read asks CalendarWebPart for the product info. Later reads reuse the
                // cached object.
                if (null == _productInfo)
                    _productInfo = CalendarWebPart.GetProductInfo();
                // Returns the same object for the lifetime of this page instance.
                return _productInfo;
            }
        }

        /// <summary>
        /// Rows whose Visible is false are not rendered at all, so the SharePoint and SQL input
        /// rows never appear together.
        /// </summary>
        private void RefreshDataSourceVisibility()
        {
            // The source type comes from the data-source radios.
            CalendarType aggregationType = GetAggregationType();
            bool isSPListSource = (aggregationType == CalendarType.SPList);
            // The site, list and view rows render only for a SharePoint list source.
            RowSPSite.Visible = isSPListSource;
            RowSPSiteSep.Visible = isSPListSource;
            RowSPList.Visible = isSPListSource;
            RowSPListview.Visible = isSPListSource;
            // The SQL rows render only for a SQL source.
            RowSQLServer.Visible = aggregationType == CalendarType.SQL;
            RowSQLLogon.Visible = aggregationType == CalendarType.SQL;
            RowSQLDatabase.Visible = aggregationType == CalendarType.SQL;
            RowSQLDatatable.Visible = aggregationType == CalendarType.SQL;
            RowSQLRefresh.Visible = aggregationType == CalendarType.SQL;
            RowSQLSep.Visible = aggregationType == CalendarType.SQL;

            // The column-mapping rows and the colour pickers' column lists are shown for both
            // source types.
            bool columnVisibleState = true;
            RowColumnStartDate.Visible = columnVisibleState;
            RowColumnEndDate.Visible = columnVisibleState;
            RowColumnTitle.Visible = columnVisibleState;
            RowColumnLocation.Visible = columnVisibleState;
            RowColumnsSep.Visible = columnVisibleState;
            // Both colour pickers show their column lists for either source.
            this.ColorPickerBack.ShowColumnsList = columnVisibleState;
            this.ColorPickerText.ShowColumnsList = columnVisibleState;
        }

        /// <summary>
        /// Resets the inputs of the source selected by the radios and refreshes which rows are
        /// visible.
        /// </summary>
        private void SetAggregationDefaultValues()
        {
            // Visibility is updated before the source-specific reset.
            RefreshDataSourceVisibility();
            // Reads the same radios as RefreshDataSourceVisibility.
            CalendarType aggregationType = GetAggregationType();
            switch (aggregationType)
            {
                // A SharePoint list source starts from the current web.
                case CalendarType.SPList:
                    // For a list source, the sites are refilled with the current web preselected,
                    // and the stored URL is reset to the current web.
                    ResetDropDownWeb();
                    SetDropDownWebs();
                    // The typed-URL box shows the current web's URL until the user changes it.
                    SPWebURL = SPContext.Current.Web.Url;
                    break;

                // A SQL source starts empty.
                case CalendarType.SQL:
                    // For a SQL source, the stored logon is cleared, SQL Server authentication
                    // becomes the default, and the database, table and column drop-downs return to
                    // their placeholders.
                    this.TxtSQLServerName.Focus();
                    // Clearing the server name means the next refresh uses whatever the user
                    // types.
                    SQLServerName = "";
                    SQLUserName = "";
                    SQLUserPassword = "";
                    // SQL Server authentication is the default, so the user and password area
                    // starts visible.
                    SQLAuthentication = ESQLAuthentication.SQLServerAuthentication;
                    // The database list returns to its placeholder, which also resets tables and
                    // columns.
                    ResetSQLDatabases();
                    break;

                // Other types need no defaults.
                default:
                    break;
            }
        }

        /// <summary>
        /// Sets the data source values from <paramref name="config"/> parameter.
        /// </summary>
        /// <param name="config">The config.</param>
        private void InitializeFromConfig(AggregationConfigBase config)
        {
            // Once ConfigID is stored, btnOk_Click emits an edit command, not an add.
            ConfigID = config.ID;
            // The calendar name fills the name box.
            TextCalendarName.Text = config.Name;
            
            // convert hex to Color and apply to color pickers
            ColorPickerBack.StaticColor = ColorUtility.FromHex(config.BackColor);
            ColorPickerText.StaticColor = ColorUtility.FromHex(config.TextColor);

            // Who has access
            ArrayList entityArray = ControlUtility.BuildPeoplePickerEntries(config.Accounts);
            this.PeopleEditor1.UpdateEntities(entityArray);
            // VisibleForAll picks exactly one of the two audience radios.
            RadioVisiblityAll.Checked = config.VisibleForAll;
            RadioVisiblitySpecified.Checked = !config.VisibleForAll;

            // Data source
            RadioDataSourceSPList.Checked = (config is AggregationConfigList);
            RadioDataSourceSQL.Checked = (config is AggregationConfigSQL);
            // A list config is set up through the SharePoint path.
            AggregationConfigList configList = config as AggregationConfigList;
            if (configList != null)
            {
                // List setup restores the site, list, view and columns.
                InitializeFromSPListConfig(configList);
            }
            else
            {
                // Any config that is not a list config is tried as a SQL config.
                AggregationConfigSQL configSQL = config as AggregationConfigSQL;
                if (configSQL != null)
                {
                    // SQL setup restores the logon, database, table and columns.
                    InitializeFromSQLConfig(configSQL);
                }
            }
        }

        /// <summary>
        /// Initializes the SQL part of the config
        /// </summary>
        /// <param name="configSQL">The config SQL.</param>
        private void InitializeFromSQLConfig(AggregationConfigSQL configSQL)
        {
            // Each step runs only if the previous one succeeded. Setup stops at the first failure,
            // and the remaining drop-downs keep their placeholders.
            CalendarSourceSQLOpener opener = BuildConfigSQLOpener(configSQL);
            // The opener is validated before any of its values are used.
            opener.Validate();
            if (opener.IsValid)
            {
                // The logon is copied into ViewState so that later refreshes and BuildConfig can
                // reuse it.
                SQLServerName = opener.ServerName;
                SQLAuthentication = opener.Authentication;
                SQLUserName = opener.UserName;
                SQLUserPassword = opener.UserPassword;
                // The database list has to be loaded before the stored database can be selected.
                if (SetSQLDatabases(opener))
                {
                    // Returns false when the stored database is no longer listed on the server, so
                    // no tables are loaded.
                    if (SetDropDownSelectedValue(ListSQLDatabases, opener.DatabaseName))
                    {
                        // Loads the tables of the database held by the config-built opener.
                        if (SetSQLDatatables(opener))
                        {
                            // Columns are loaded only after the stored table is found in the table
                            // list.
                            if (SetDropDownSelectedValue(ListSQLDatatables, opener.DataTable) && SetSQLColumns(opener))
                            {
                                // The field mappings are applied last, because they select values
                                // inside the column drop-downs just filled.
                                InitializeFromConfigWithFieldPicker(configSQL);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Initializes the SPList part of the config
        /// </summary>
        /// <param name="configList">The AggregationConfigList config.</param>
        private void InitializeFromSPListConfig(AggregationConfigList configList)
        {
            // The sites are filled and SPWebURL is reset to the current web before the config is
            // read. An external-site config then replaces the URL below.
            SetDropDownWebs();
            SPWebURL = SPContext.Current.Web.Url;
            // The opener is built from the config, not from the drop-downs.
            CalendarSourceListOpener opener = BuildConfigWebOpener(configList);
            // Validation decides whether any of the stored location can be restored.
            opener.Validate();
            if (opener.IsValid)
            {
                // Becomes true only when the stored web can be selected or stored.
                bool isSucceed = false;
                // Site types other than these two leave isSucceed false, and nothing further is
                // restored.
                switch (opener.SiteType)
                {
                    case ECalendarSite.CurrentSite:
                        RadioSiteCurrent.Checked = true;
                        RadioTypeWebURL.Checked = false;
                        // Succeeds only when the stored web ID is one of the site drop-down
                        // values.
                        isSucceed = SetDropDownSelectedValue(DDLSite, opener.WebId);
                        break;

                    case ECalendarSite.ExternalSite:
                        RadioSiteCurrent.Checked = false;
                        RadioTypeWebURL.Checked = true;
                        // For an external site the stored URL is kept, and it is rendered into the
                        // URL box in OnPreRender.
                        SPWebURL = opener.WebUrl;
                        isSucceed = true;
                        break;
                }

                // Lists are restored only when the web was restored.
                if (isSucceed)
                {
                    // The list drop-down is filled before the stored list is selected in it.
                    SetDropDownLists(opener);
                    // Stops when the stored list ID is not among the visible lists of that web.
                    if (SetDropDownSelectedValue(DDLList, configList.ListId))
                    {
                        // Views are loaded before the stored view is selected. If the view is
                        // missing, the column drop-downs stay at their placeholders, but the
                        // colour and tooltip columns below still load.
                        SetDropDownViews(opener, configList.ListId);
                        if (SetDropDownSelectedValue(DDLView, configList.ViewId))
                        {
                            // The column drop-downs are filled for the stored list and view.
                            SetDropDownColumns(opener, configList.ListId, configList.ViewId);
                        }

                        // The colour and tooltip lists must be filled before
                        // InitializeFromConfigWithFieldPicker selects the stored field names in
                        // them.
                        this.ColorPickerBack.SetColorColumns(opener, configList.ListId);
                        this.ColorPickerText.SetColorColumns(opener, configList.ListId);
                        this.SetTooltipColumns(opener, configList.ListId);
                        // Applies the stored field mappings, colours and tooltips.
                        InitializeFromConfigWithFieldPicker(configList);
                    }
                }
            }
        }

        /// <summary>
        /// In extended mode each stored field name is added to the picker's selection, in stored
        /// order. Otherwise the single tooltip field is selected in its drop-down. The column lists
        /// must already be filled.
        /// </summary>
        private void InitializeFromConfigWithTooltip(AggregationConfigWithTooltip config)
        {
            // The mode comes from the config itself.
            CalendarTooltipMode tooltipMode = config.GetTooltipMode();
            bool isTooltipExtended = (tooltipMode == CalendarTooltipMode.Extended);
            // Exactly one of the two tooltip radios ends up checked.
            RadioTooltipSimple.Checked = !isTooltipExtended;
            RadioTooltipExtended.Checked = isTooltipExtended;
            if (isTooltipExtended)
            {
                List<string> tooltipsFieldNames = config.GetTooltipsFieldNames();
                // Each stored field name becomes one selected item in the picker.
                for (int i = 0; i < tooltipsFieldNames.Count; ++i)
                {
                    SelectPicker.AddSelectedItem(tooltipsFieldNames[i]);
                }
            }
            else
            {
                // An empty or unknown field name leaves the placeholder selected.
                SetDropDownSelectedValue(DDLColumnTooltip, config.TooltipFieldName);
            }
        }

        /// <summary>
        /// Selects the stored column for each drop-down; a name not in the list falls back to the
        /// placeholder. A colour picker switches to column mode only when its field name is
        /// non-empty.
        /// </summary>
        private void InitializeFromConfigWithFieldPicker(AggregationConfigWithFieldPicker config)
        {
            // The start and end drop-downs select the stored date columns.
            SetDropDownSelectedValue(DDLColumnStartDate, config.StartDateFieldName);
            SetDropDownSelectedValue(DDLColumnEndDate, config.EndDateFieldName);
            // The title and location drop-downs select the stored text columns.
            SetDropDownSelectedValue(DDLColumnTitle, config.TitleFieldName);
            SetDropDownSelectedValue(DDLColumnLocation, config.LocationFieldName);
            // Column mode is inferred from whether a field name was stored.
            this.ColorPickerBack.UseColorFromColumns = !string.IsNullOrEmpty(config.BackColorFieldName);
            this.ColorPickerText.UseColorFromColumns = !string.IsNullOrEmpty(config.TextColorFieldName);
            // The stored field names are assigned whether or not they are empty.
            this.ColorPickerBack.DynamicColorFieldName = config.BackColorFieldName;
            this.ColorPickerText.DynamicColorFieldName = config.TextColorFieldName;
            // The tooltip setup runs last, using the same config.
            InitializeFromConfigWithTooltip(config);
        }

        /// <summary>
        /// Builds a <see cref="AggregationConfigBase"/> object from the Page controls
        /// </summary>
        /// <returns>New instance of <see cref="AggregationConfigBase"/> object or null, if the selected site is not valid</returns>
        protected AggregationConfigBase BuildConfig()
        {
            // Stays null unless the chosen source validates. btnOk_Click treats null as "nothing
            // to save".
            AggregationConfigBase config = null;
            // The source type comes from the data-source radios.
            CalendarType aggregationType = GetAggregationType();
            switch (aggregationType)
            {
                case CalendarType.SPList:
                    // The opener is built from the current site mode and selections.
                    CalendarSourceListOpener opener = BuildCurrentWebOpener();
                    opener.Validate();
                    // The list and view IDs are read from the drop-downs.
                    string listId = DDLList.SelectedValue;
                    string viewId = DDLView.SelectedValue;
                    // A list source needs a valid web plus a selected list and view.
                    if (opener.IsValid && !string.IsNullOrEmpty(listId) && !string.IsNullOrEmpty(viewId))
                    {
                        // The config is created only inside this callback, so it stays null unless
                        // OpenList invokes it with the list.
                        opener.OpenList(listId, delegate(SPList list)
                        {
                            // decide the type of the List calendar
                            SPField fieldRecurrence = CysaRix.SharePoint.Common.Utility.GetFieldByInternalName(list.Fields, "fRecurrence");
                            // A list with a field whose internal name is "fRecurrence" is saved as
                            // an AggregationConfigCalendarList; any other list becomes a plain
                            // AggregationConfigList.
                            if (null != fieldRecurrence)
                                config = new AggregationConfigCalendarList();
                            else
                                config = new AggregationConfigList();

                            // Construct the specific calendar db type
                            AggregationConfigList configList = config as AggregationConfigList;
                            // Current-site mode stores only the web ID, and typed-URL mode stores
                            // only the URL. The other property is left unset.
                            if (opener.SiteType == ECalendarSite.CurrentSite)
                                configList.WebId = opener.WebId;
                            else
                                configList.WebURL = opener.WebUrl;
                            // The list and view IDs are copied from the drop-downs.
                            configList.ListId = DDLList.SelectedValue;
                            configList.ViewId = DDLView.SelectedValue;
                            // The column mappings, tooltips and colour fields are copied into the
                            // list config.
                            SetConfigFieldValues(configList);
                        });
                    }
                    // The SharePoint list case finishes here.
                    break;

                case CalendarType.SQL:
                    // The opener is built from ViewState and the SQL drop-downs.
                    CalendarSourceSQLOpener sqlOpener = BuildCurrentSQLOpener();
                    // The SQL config is built only when the opener validates.
                    sqlOpener.Validate();
                    if (sqlOpener.IsValid)
                    {
                        // The SQL config is created only after validation succeeds.
                        config = new AggregationConfigSQL();
                        AggregationConfigSQL configSQL = config as AggregationConfigSQL;
                        // The server name comes from the value stored at the last refresh.
                        configSQL.ServerName = SQLServerName;
                        // A trusted connection stores no user name or password in the config.
                        if (ESQLAuthentication.TrustedConnection == SQLAuthentication)
                            configSQL.UseTrustedConection = true;
                        else
                        {
                            // Only SQL Server authentication copies the stored user name and
                            // password.
                            configSQL.UseTrustedConection = false;
                            configSQL.UserName = SQLUserName;
                            configSQL.UserPassword = SQLUserPassword;
                        }
                        // The database and table come from the drop-downs, not from the opener.
                        configSQL.DatabaseName = ListSQLDatabases.SelectedValue;
                        configSQL.DataTable = ListSQLDatatables.SelectedValue;
                        // The column mappings, tooltips and colour fields are copied into the SQL
                        // config.
                        SetConfigFieldValues(configSQL);
                    }
                    // The SQL case finishes here.
                    break;

                default:
                    // Other types leave config null.
                    break;
            }

            // Settings shared by both source types are applied only when a config was built.
            if (null != config)
            {
                // The name is trimmed, matching the check in ValidateCalendarSettings.
                config.Name = TextCalendarName.Text.Trim();
                // The static colours are stored as hex strings, and InitializeFromConfig reverses
                // this with ColorUtility.FromHex.
                config.TextColor = ColorUtility.ConvertColorToHex(this.ColorPickerText.StaticColor);
                config.BackColor = ColorUtility.ConvertColorToHex(this.ColorPickerBack.StaticColor);

                // Who can see
                config.VisibleForAll = RadioVisiblityAll.Checked;
                // Visible-for-all empties the account list. Otherwise the list is filled from the
                // people editor's resolved entries.
                if (RadioVisiblityAll.Checked)
                    config.Accounts.Clear();
                else
                    ControlUtility.BuildAccountsFromPeoplePicker(PeopleEditor1, config.Accounts);
            }

            // May be null; see the comments above.
            return config;
        }

        /// <summary>
        /// Copies the selected column names from both sources into the config. The colour field
        /// names are written only when the matching picker is in column mode, so a static colour
        /// leaves them untouched.
        /// </summary>
        private void SetConfigFieldValues(AggregationConfigWithFieldPicker config)
        {
            // Each mapping is taken from the drop-down's SelectedValue, which is empty while the
            // placeholder is selected.
            config.StartDateFieldName = this.DDLColumnStartDate.SelectedValue;
            config.EndDateFieldName = this.DDLColumnEndDate.SelectedValue;
            config.TitleFieldName = DDLColumnTitle.SelectedValue;
            config.LocationFieldName = DDLColumnLocation.SelectedValue;
            // The tooltip settings are copied before the colour fields.
            SetConfigTooltipValues(config);
            // Only a text picker in column mode writes its field name.
            if (this.ColorPickerText.UseColorFromColumns)
                config.TextColorFieldName = this.ColorPickerText.DynamicColorFieldName;
            // Only a background picker in column mode writes its field name.
            if (this.ColorPickerBack.UseColorFromColumns)
                config.BackColorFieldName = this.ColorPickerBack.DynamicColorFieldName;
        }

        /// <summary>
        /// Simple mode stores one field name and a null list. Extended mode stores an empty single
        /// name plus the picker's selected IDs.
        /// </summary>
        private void SetConfigTooltipValues(AggregationConfigWithTooltip config)
        {
            // An empty single name is stored unless simple mode is checked.
            string singleTooltip = (RadioTooltipSimple.Checked) ? this.DDLColumnTooltip.SelectedValue : "";
            // The picker's selected IDs are used only in extended mode, and null is used
            // otherwise.
            List<string> tooltips = (RadioTooltipExtended.Checked) ? this.SelectPicker.SelectedIds : null;
            config.TooltipFieldName = singleTooltip;
            config.SetTooltipsFieldNames(tooltips);
        }

        /// <summary>
        /// The SharePoint list source is the result when neither radio is checked.
        /// </summary>
        private CalendarType GetAggregationType()
        {
            // Defaults to a SharePoint list.
            CalendarType aggregationType = CalendarType.SPList;
            if (RadioDataSourceSPList.Checked)
                aggregationType = CalendarType.SPList;
            else if (RadioDataSourceSQL.Checked)
                aggregationType = CalendarType.SQL;
            // SQL is returned only when its radio is checked and the list radio is not.
            return aggregationType;
        }

        /// <summary>
        /// The two sources this page can configure.
        /// </summary>
        private enum CalendarType
        {
            SPList,
            SQL
        };

        // for add/edit config
        private string ConfigIndex
        {
            // Stored under "ConfigIndex". Set from the query string in OnInit and emitted in edit
            // commands.
            get { return ControlUtility.GetViewStateValue<string>(ViewState, "ConfigIndex", ""); }
            set { ControlUtility.SetViewStateValue(ViewState, "ConfigIndex", value, ""); }
        }

        // for add/edit config
        private string ConfigID
        {
            // Stored under "ConfigID". A non-empty value switches the OK result from "add" to
            // "edit".
            get { return ControlUtility.GetViewStateValue<string>(ViewState, "ConfigID", ""); }
            set { ControlUtility.SetViewStateValue(ViewState, "ConfigID", value, ""); }
        }

        /// <summary>
        /// Empties the site drop-down, then resets the list drop-down, which also resets the views,
        /// all columns, the tooltip picker and the colour columns.
        /// </summary>
        private void ResetDropDownWeb()
        {
            // The site drop-down gets no placeholder item.
            DDLSite.Items.Clear();
            ResetDropDownList();
        }

        private string SPWebURL
        {
            // Stored under "SPWebURL". Read by BuildCurrentWebOpener in typed-URL mode and shown
            // in the URL box on every render.
            get { return ControlUtility.GetViewStateValue<string>(ViewState, "SPWebURL", ""); }
            set { ControlUtility.SetViewStateValue(ViewState, "SPWebURL", value, ""); }
        }

        /// <summary>
        /// Fills the sites with every web returned for the current site collection, preselects the
        /// current web and loads its lists. Values use Guid.ToString(), so they match
        /// web.ID.ToString() exactly.
        /// </summary>
        private void SetDropDownWebs()
        {
            // Each web becomes an item with the web name as text and its Guid as value.
            List<ListItem> webItems = new List<ListItem>();
            Dictionary<Guid, string> allWebs = CysaRix.SharePoint.Common.Utility.GetCurrentSiteAllWebs();
            foreach (KeyValuePair<Guid, string> w in allWebs)
            {
                webItems.Add(new ListItem(w.Value, w.Key.ToString()));
            }

            // The current web is preselected.
            SPWeb web = SPContext.Current.Web;
            string webId = web.ID.ToString();

            // There is no placeholder in the site drop-down, so if the current web is not found
            // the first site in alphabetical order is selected.
            AddItemToDropDown(DDLSite, webItems, webId);
            // The lists are loaded for whichever site ended up selected.
            CalendarSourceListOpener opener = BuildCurrentWebOpener();
            SetDropDownLists(opener);
        }

        /// <summary>
        /// The list drop-down keeps a single "select" item with value "", and the views, tooltip
        /// columns, picker items and colour columns are cleared with it.
        /// </summary>
        private void ResetDropDownList()
        {
            DDLList.Items.Clear();
            // The placeholder's empty value is what the validation treats as "no list chosen".
            DDLList.Items.Add(new ListItem(CysaRix_ProfessionalCalendar.Text_Select, ""));
            ResetDropDownView();
            this.ResetDropDownColumn(DDLColumnTooltip);
            this.SelectPicker.Clear();
            this.ResetColorColumns();
        }

        /// <summary>
        /// Always resets first, so when the web cannot be opened only the placeholder remains.
        /// </summary>
        private void SetDropDownLists(CalendarSourceListOpener opener)
        {
            ResetDropDownList();
            // The opener is validated before the web is opened.
            opener.Validate();
            if (opener.IsValid)
            {
                // The lists are read inside the OpenWeb callback.
                opener.OpenWeb(delegate(SPWeb _web)
                {
                    List<ListItem> listItems = new List<ListItem>();
                    SPListCollection lists = _web.Lists;
                    foreach (SPList list in lists)
                    {
                        // Hidden lists are skipped. Values use the braced "B" Guid format, and a
                        // stored ListId has to use the same format for SetDropDownSelectedValue to
                        // find it.
                        if (!list.Hidden)
                            listItems.Add(new ListItem(list.Title, list.ID.ToString("B")));
                    }

                    // "" selects the placeholder that ResetDropDownList added.
                    AddItemToDropDown(DDLList, listItems, "");
                });
            }
        }

        /// <summary>
        /// Builds an opener from a saved list config.
        /// </summary>
        private CalendarSourceListOpener BuildConfigWebOpener(AggregationConfigList configList)
        {
            CalendarSourceListOpener opener = new CalendarSourceListOpener(configList);
            return opener;
        }

        /// <summary>
        /// Builds the opener from the page's site mode: the selected site ID in current-site mode,
        /// or the stored SPWebURL otherwise.
        /// </summary>
        private CalendarSourceListOpener BuildCurrentWebOpener()
        {
            CalendarSourceListOpener opener = new CalendarSourceListOpener();
            if (this.RadioSiteCurrent.Checked)
            {
                // An empty site selection produces an opener with an empty web ID.
                opener.WebId = DDLSite.SelectedValue;
                opener.SiteType = ECalendarSite.CurrentSite;
            }
            else
            {
                // The URL comes from ViewState, not from the text box.
                opener.WebUrl = SPWebURL;
                opener.SiteType = ECalendarSite.ExternalSite;
            }
            return opener;
        }

        /// <summary>
        /// The view drop-down returns to its placeholder, and the four column drop-downs are reset
        /// as well.
        /// </summary>
        private void ResetDropDownView()
        {
            DDLView.Items.Clear();
            DDLView.Items.Add(new ListItem(CysaRix_ProfessionalCalendar.Text_Select, ""));
            ResetDropDownColumns();
        }

        /// <summary>
        /// Loads the non-hidden views of a list. A hidden view is still offered when it is the view
        /// of the config being edited, labelled with that config's calendar name.
        /// </summary>
        private void SetDropDownViews(CalendarSourceListOpener opener, string selectedListId)
        {
            // Resets the views and columns before loading.
            ResetDropDownView();
            opener.OpenList(selectedListId, delegate(SPList list)
            {
                // The views are read inside the OpenList callback.
                SPViewCollection viewsCollection = list.Views;
                List<ListItem> viewItems = new List<ListItem>();
                // Only list configs carry a view ID to compare against.
                AggregationConfigList configList = _config as AggregationConfigList;
                foreach (SPView view in viewsCollection)
                {
                    // The ID is compared case-insensitively with the stored ViewId, so a
                    // difference in letter case still matches.
                    string viewId = view.ID.ToString();
                    if (!view.Hidden)
                        viewItems.Add(new ListItem(view.Title, viewId));
                    else if ((null != configList) && (!string.IsNullOrEmpty(configList.ViewId))
                        && configList.ViewId.Equals(viewId, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Add even if it is hidden, when the item is being edited
                        viewItems.Add(new ListItem(configList.Name, viewId));
                    }
                }

                // "" leaves the placeholder selected.
                AddItemToDropDown(DDLView, viewItems, "");
            });
        }

        /// <summary>
        /// Uses this page's HTTP context.
        /// </summary>
        private ArrayList SortFields(SPFieldCollection fields)
        {
            return SortFields(fields, this.Context);
        }

        /// <summary>
        /// Shared with other classes. Orders the fields using UnsecuredLayoutsPageBase.SortFields
        /// with the locale of the context's web.
        /// </summary>
        internal static ArrayList SortFields(SPFieldCollection fields, System.Web.HttpContext context)
        {
            // The web is taken from the given HTTP context.
            SPWeb web = SPControl.GetContextWeb(context);
            ArrayList orderedFields = UnsecuredLayoutsPageBase.SortFields(fields, web.Locale);
            return orderedFields;
        }

        /// <summary>
        /// Every column drop-down except location and tooltip is treated as required. This picks
        /// the placeholder hint text and the checks in ValidateCalendarColumns.
        /// </summary>
        private bool IsDropDownColumnRequired(DropDownList ddlColumn)
        {
            // Compared by reference against the two optional drop-downs.
            bool res = (ddlColumn != DDLColumnLocation) && (ddlColumn != DDLColumnTooltip);
            return res;
        }

        /// <summary>
        /// Fills the four mapping drop-downs from the list's sorted fields, then selects the
        /// columns the view reports for its calendar settings.
        /// </summary>
        private void SetDropDownColumns(CalendarSourceListOpener opener, string listId, string viewId)
        {
            // Clears the four mapping drop-downs before they are refilled.
            ResetDropDownColumns();
            opener.OpenList(listId, delegate(SPList list)
            {
                // Every drop-down is filled from the same sorted field list.
                ArrayList orderedFields = SortFields(list.Fields);
                // The view is looked up by its Guid ID.
                SPView view = list.Views[new Guid(viewId)];
                // The start and end drop-downs accept only date-like fields.
                SetDropDownDateColumn(DDLColumnStartDate, list, orderedFields);
                SetDropDownDateColumn(DDLColumnEndDate, list, orderedFields);
                // The title drop-down takes text fields, and the location drop-down takes any
                // non-computed field.
                SetDropDownTextColumn(DDLColumnTitle, list, orderedFields);
                SetDropDownDescriptionColumn(DDLColumnLocation, list, orderedFields);
                // The defaults are applied after the drop-downs are filled.
                SetDropDownColumnDefaultValue(view);
            });
        }

        /// <summary>
        /// Fills the single tooltip drop-down and the extended picker from the list, then leaves
        /// the single drop-down on its placeholder.
        /// </summary>
        private void SetTooltipColumns(CalendarSourceListOpener opener, string listId)
        {
            opener.OpenList(listId, delegate(SPList list)
            {
                // The fields are sorted with the web's locale, as in SetDropDownColumns.
                ArrayList orderedFields = SortFields(list.Fields);
                SetDropDownDescriptionColumn(DDLColumnTooltip, list, orderedFields);
                // The picker offers the same non-hidden, non-computed fields as the tooltip
                // drop-down.
                SetPickerColumns(list, orderedFields);
                // "" selects the placeholder.
                SetDropDownSelectedValue(DDLColumnTooltip, "");
            });
        }

        /// <summary>
        /// CalendarWebPart.GetCalendarViewColumns supplies the field names. Any name that is empty
        /// or not in a drop-down leaves that drop-down on its placeholder.
        /// </summary>
        private void SetDropDownColumnDefaultValue(SPView view)
        {
            string titleFieldName = "";
            string locationFieldName = "";
            string startDateFieldName = "";
            string endDateFieldName = "";
            // The four names come back through out parameters.
            CalendarWebPart.GetCalendarViewColumns(view, out titleFieldName, out locationFieldName, out startDateFieldName, out endDateFieldName);
            SetDropDownSelectedValue(DDLColumnStartDate, startDateFieldName);
            SetDropDownSelectedValue(DDLColumnEndDate, endDateFieldName);
            SetDropDownSelectedValue(DDLColumnTitle, titleFieldName);
            SetDropDownSelectedValue(DDLColumnLocation, locationFieldName);
        }

        /// <summary>
        /// Both colour pickers drop their column choices.
        /// </summary>
        private void ResetColorColumns()
        {
            this.ColorPickerBack.ResetColorColumns();
            this.ColorPickerText.ResetColorColumns();
        }

        /// <summary>
        /// Only the four mapping drop-downs are reset here. The tooltip drop-down is reset
        /// separately.
        /// </summary>
        private void ResetDropDownColumns()
        {
            this.ResetDropDownColumn(DDLColumnStartDate);
            this.ResetDropDownColumn(DDLColumnEndDate);
            this.ResetDropDownColumn(DDLColumnTitle);
            this.ResetDropDownColumn(DDLColumnLocation);
        }

        /// <summary>
        /// Picks the required or optional hint from IsDropDownColumnRequired.
        /// </summary>
        private void ResetDropDownColumn(DropDownList ddlColumn)
        {
            ResetDropDownColumn(ddlColumn, IsDropDownColumnRequired(ddlColumn));
        }

        /// <summary>
        /// Shared with other classes. Leaves one item with value "", so an empty SelectedValue
        /// always means no column has been chosen.
        /// </summary>
        internal static void ResetDropDownColumn(DropDownList ddlColumn, bool isColumnRequired)
        {
            ddlColumn.Items.Clear();
            // The hint text differs for required and optional columns.
            string strHintText = isColumnRequired ? CysaRix_ProfessionalCalendar.Text_ChooseRequiredColumn : CysaRix_ProfessionalCalendar.Text_ChooseOptionalColumn;
            ddlColumn.Items.Add(new ListItem(strHintText, ""));
        }


        /// <summary>
        /// Offers DateTime fields, calculated fields whose output type is DateTime, and, in
        /// document libraries, the lookup fields named Created_x0020_Date and Last_x0020_Modified.
        /// Hidden fields are skipped.
        /// </summary>
        private void SetDropDownDateColumn(DropDownList ddlDateColumn, SPList list, ArrayList spOrderedFields)
        {
            this.ResetDropDownColumn(ddlDateColumn);
            for (int i = 0; i < spOrderedFields.Count; ++i)
            {
                // Fields are visited in the sorted order.
                SPField spField = (SPField)spOrderedFields[i];
                if (spField.Hidden)
                    continue;
                // Fields that match fall through to be added, and all others hit the continue
                // below.
                if (((list.BaseType == SPBaseType.DocumentLibrary) && (spField.Type == SPFieldType.Lookup)
                    && ((spField.InternalName == "Created_x0020_Date") || (spField.InternalName == "Last_x0020_Modified")))
                    || (spField is SPFieldDateTime) || ((spField is SPFieldCalculated) && (!(spField is SPFieldCalculated) || (((SPFieldCalculated)spField).OutputType == SPFieldType.DateTime))))
                {
                }
                else
                    continue;

                // The text is the field name shown to the user, and the value is the internal name
                // that is saved in the config.
                string fieldDisplayName = FieldUtility.GetFieldDisplayNameForUser(spField);
                // The value stored in the config is the internal name.
                ddlDateColumn.Items.Add(new ListItem(fieldDisplayName, spField.InternalName));
            }
        }

        /// <summary>
        /// Every non-hidden, non-computed field becomes a picker item, with its internal name as ID
        /// and its display name as both caption and tooltip text.
        /// </summary>
        private void SetPickerColumns(SPList list, ArrayList spOrderedFields)
        {
            // Clears the picker's items before refilling.
            SelectPicker.Clear();
            for (int i = 0; i < spOrderedFields.Count; ++i)
            {
                SPField spField = (SPField)spOrderedFields[i];
                if (spField.Hidden)
                    continue;

                if (spField.Type == SPFieldType.Computed)
                    continue;

                // The display name is used twice in the call below.
                string fieldDisplayName = FieldUtility.GetFieldDisplayNameForUser(spField);
                SelectPicker.AddItem(spField.InternalName, fieldDisplayName, fieldDisplayName);
            }
        }

        /// <summary>
        /// Used for location and the simple tooltip: any non-hidden, non-computed field is offered.
        /// </summary>
        private void SetDropDownDescriptionColumn(DropDownList ddlTextColumn, SPList list, ArrayList spOrderedFields)
        {
            // The drop-down starts again from its placeholder.
            this.ResetDropDownColumn(ddlTextColumn);
            for (int i = 0; i < spOrderedFields.Count; ++i)
            {
                SPField spField = (SPField)spOrderedFields[i];
                if (spField.Hidden)
                    continue;

                if (spField.Type == SPFieldType.Computed)
                    continue;

                // The text is the display name, and the value is the internal name.
                string fieldDisplayName = FieldUtility.GetFieldDisplayNameForUser(spField);
                ddlTextColumn.Items.Add(new ListItem(fieldDisplayName, spField.InternalName));
            }
        }

        /// <summary>
        /// Used for the title: the same filter as SetDropDownDescriptionColumn, but fields of type
        /// DateTime are also excluded.
        /// </summary>
        private void SetDropDownTextColumn(DropDownList ddlTextColumn, SPList list, ArrayList spOrderedFields)
        {
            this.ResetDropDownColumn(ddlTextColumn);
            for (int i = 0; i < spOrderedFields.Count; ++i)
            {
                SPField spField = (SPField)spOrderedFields[i];
                if (spField.Hidden)
                    continue;

                if (spField.Type == SPFieldType.Computed)
                    continue;
                // DateTime fields are left out of the title choices.
                if (spField.Type == SPFieldType.DateTime)
                    continue;

                string fieldDisplayName = FieldUtility.GetFieldDisplayNameForUser(spField);
                ddlTextColumn.Items.Add(new ListItem(fieldDisplayName, spField.InternalName));
            }
        }

        /// <summary>
        /// Sorts the items by Text with string.CompareTo, appends them after any existing items
        /// such as the placeholder, then selects the given value. An empty item list changes
        /// neither the items nor the selection.
        /// </summary>
        private void AddItemToDropDown(DropDownList ddlList, List<ListItem> str, string value)
        {
            if (str.Count > 0)
            {
                // Apply alphabetical sorting
                str.Sort(delegate(ListItem item1, ListItem item2) 
                {
                    // Orders the items by their text.
                    return item1.Text.CompareTo(item2.Text);
                });

                // The items are appended after any existing entries.
                ddlList.Items.AddRange(str.ToArray());
                // A missing or empty value selects index 0, which is the placeholder where one
                // exists.
                SetDropDownSelectedValue(ddlList, value);
            }
        }

        // Script to execute onCheckChanged
        private string GetScriptToHideOnCheckChanged(string idToShow, string idToHide)
        {
            // The two IDs are placed into single-quoted script arguments of Calendar_CheckChanged.
            string scriptText = string.Format("Calendar_CheckChanged( this, '{0}', '{1}' );", idToShow, idToHide);
            return scriptText;
        }

        /// <summary>
        /// Selects the item whose value matches exactly. An empty value or one not in the list
        /// selects index 0 and returns false, so callers can stop their restore chain.
        /// </summary>
        internal static bool SetDropDownSelectedValue(ListControl ddlList, string value)
        {
            bool isSucceed = false;
            ListItem item = null;
            if (!string.IsNullOrEmpty(value))
            {
                // FindByValue is searched only for a non-empty value.
                item = ddlList.Items.FindByValue(value);
                isSucceed = (null != item);
            }
            // On a match the matching item's index is selected, and otherwise index 0.
            ddlList.SelectedIndex = isSucceed ? ddlList.Items.IndexOf(item) : 0;
            return isSucceed;
        }

        /// <summary>
        /// Gets the password string representative.
        /// </summary>
        /// <param name="password">The password.</param>
        /// <returns></returns>
        private string GetPasswordStringRepresentative(string password)
        {
            // Returns an empty string for a null or empty password.
            string passwordAsStars = "";
            
            // show as many stars in the password box as passwors is big
            if (!string.IsNullOrEmpty(password))
            {
                for (int i = 0; i < password.Length; ++i)
                {
                    // Adds one '*' per character, so "abc" becomes "***".
                    passwordAsStars += "*";
                }
            }
            return passwordAsStars;
        }

        /// <summary>
        /// The database drop-down gets a placeholder with value "", and tables and columns are
        /// reset with it.
        /// </summary>
        private void ResetSQLDatabases()
        {
            ListSQLDatabases.Items.Clear();
            // Empty value, so BuildCurrentSQLOpener sees no database chosen.
            ListItem item = new ListItem("Choose a SQL Database", "");
            ListSQLDatabases.Items.Add(item);
            // Resetting the databases also resets the tables and columns.
            ResetSQLDatatables();
        }

        /// <summary>
        /// Reloads the databases from the server. Success is read from the opener's IsValid after
        /// the call, and a failure puts the opener's message on CalendarValidator.
        /// </summary>
        private bool SetSQLDatabases(CalendarSourceSQLOpener opener)
        {
            bool isSucceed = false;

            // Reset databases
            ResetSQLDatabases();

            // Retrieve databases
            List<string> databases = opener.GetServerDatabases();
            // The opener's IsValid after the call tells whether the list can be used.
            if (opener.IsValid)
            {
                for (int i = 0; i < databases.Count; ++i)
                {
                    // Each name is both the text and the value of its item.
                    ListSQLDatabases.Items.Add(databases[i]);
                }
                // Focus moves to the database list so a database can be picked next.
                ListSQLDatabases.Focus();
                isSucceed = true;
            }
            else
            {
                // On failure the validator shows the opener's message, and focus returns to the
                // refresh button.
                this.CalendarValidator.IsValid = false;
                this.CalendarValidator.ErrorMessage = opener.ErrorMesssage;
                this.BtnSQLRefresh.Focus();
            }

            // Returns true only when the database names were loaded.
            return isSucceed;
        }

        /// <summary>
        /// The table drop-down returns to its placeholder with value "", and all column data is
        /// cleared with it.
        /// </summary>
        private void ResetSQLDatatables()
        {
            ListSQLDatatables.Items.Clear();
            ListItem item = new ListItem("Choose a SQL Table", "");
            ListSQLDatatables.Items.Add(item);
            // Resetting the tables also resets the columns.
            ResetSQLColumns();
        }

        /// <summary>
        /// Loads the tables only when a database is chosen. An empty database returns false with
        /// only the placeholder present and no error message.
        /// </summary>
        private bool SetSQLDatatables(CalendarSourceSQLOpener opener)
        {
            bool isSucceed = false;

            // Reset tables
            ResetSQLDatatables();

            // Get database tables
            if (!string.IsNullOrEmpty(opener.DatabaseName))
            {
                // The tables are read from the opener's database.
                List<string> tables = opener.GetDatabaseTables();
                if (opener.IsValid)
                {
                    // Each table name becomes one item.
                    for (int i = 0; i < tables.Count; ++i)
                    {
                        ListSQLDatatables.Items.Add(tables[i]);
                    }
                    // Focus moves to the table list so a table can be picked next.
                    ListSQLDatatables.Focus();
                    isSucceed = true;
                }
                else
                {
                    // On failure focus returns to the database drop-down.
                    this.CalendarValidator.IsValid = false;
                    this.CalendarValidator.ErrorMessage = opener.ErrorMesssage;
                    this.ListSQLDatabases.Focus();
                }
            }

            // Returns true only when tables were loaded.
            return isSucceed;
        }

        /// <summary>
        /// Clears the four mapping drop-downs, the colour columns, the tooltip drop-down and the
        /// picker items.
        /// </summary>
        private void ResetSQLColumns()
        {
            ResetDropDownColumns();
            ResetColorColumns();
            this.ResetDropDownColumn(DDLColumnTooltip);
            SelectPicker.Clear();
        }

        /// <summary>
        /// Columns come back as name/type pairs. An empty table clears every column control and
        /// returns false. On success the date drop-downs, the text drop-downs, the colour pickers
        /// and both tooltip controls are filled from the same pairs.
        /// </summary>
        private bool SetSQLColumns(CalendarSourceSQLOpener opener)
        {
            bool isSucceed = false;
            // With no table selected, the column controls are cleared and false is returned.
            if (string.IsNullOrEmpty(opener.DataTable))
            {
                ResetSQLColumns();
            }
            else
            {
                // The opener supplies each column as a name and type pair.
                List<KeyValuePair<string, string>> columnPairs = opener.GetDataColumns();
                if (opener.IsValid)
                {
                    // The start and end drop-downs take only datetime-typed columns.
                    SetDropDownDateSQLColumn(DDLColumnStartDate, columnPairs);
                    SetDropDownDateSQLColumn(DDLColumnEndDate, columnPairs);
                    // The title and location drop-downs take every column.
                    SetDropDownSQLColumn(DDLColumnTitle, columnPairs);
                    SetDropDownSQLColumn(DDLColumnLocation, columnPairs);

                    // color columns
                    this.ColorPickerBack.SetColorSQLColumns(columnPairs);
                    this.ColorPickerText.SetColorSQLColumns(columnPairs);

                    // Tooltips
                    SetPickerSQLColumns(columnPairs);
                    SetDropDownSQLColumn(DDLColumnTooltip, columnPairs);

                    isSucceed = true;
                }
                else
                {
                    // On failure the validator shows the opener's message.
                    this.CalendarValidator.IsValid = false;
                    this.CalendarValidator.ErrorMessage = opener.ErrorMesssage;
                }
            }

            // Returns true only when the columns were loaded.
            return isSucceed;
        }

        /// <summary>
        /// Each matching column's name serves as both the text and the value of its item.
        /// </summary>
        private void SetDropDownDateSQLColumn(DropDownList ddlDateColumn, List<KeyValuePair<string, string>> sqlColumns)
        {
            this.ResetDropDownColumn(ddlDateColumn);
            for (int i = 0; i < sqlColumns.Count; ++i)
            {
                KeyValuePair<string, string> column = sqlColumns[i];
                string columnName = column.Key;
                // The type string is matched by the substring "datetime", so "smalldatetime" and
                // "datetime2" also qualify, while "date" alone does not. The match is
                // case-sensitive.
                string columnType = column.Value;
                // show only 'datetime' columns
                if (-1 != columnType.IndexOf("datetime"))
                {
                    ddlDateColumn.Items.Add(new ListItem(columnName, columnName));
                }
            }
        }

        /// <summary>
        /// Every column is offered, whatever its type, with its name used as ID, caption and
        /// tooltip text.
        /// </summary>
        private void SetPickerSQLColumns(List<KeyValuePair<string, string>> sqlColumns)
        {
            SelectPicker.Clear();
            // Resets the simple tooltip drop-down to its placeholder; SetSQLColumns fills it
            // afterwards.
            this.ResetDropDownColumn(DDLColumnTooltip);
            // Columns are added in the order the opener returned them.
            for (int i = 0; i < sqlColumns.Count; ++i)
            {
                KeyValuePair<string, string> column = sqlColumns[i];
                string columnName = column.Key;
                
                // Allow showing any column type
                SelectPicker.AddItem(columnName, columnName, columnName);
            }
        }

        /// <summary>
        /// Every column is offered, date columns included, with its name as both text and value.
        /// </summary>
        private void SetDropDownSQLColumn(DropDownList ddlSQLColumn, List<KeyValuePair<string, string>> sqlColumns)
        {
            // The drop-down starts again from its placeholder.
            this.ResetDropDownColumn(ddlSQLColumn);
            for (int i = 0; i < sqlColumns.Count; ++i)
            {
                KeyValuePair<string, string> column = sqlColumns[i];
                string columnName = column.Key;

                // All columns are accepted
                ddlSQLColumn.Items.Add(new ListItem(columnName, columnName));
            }
        }

        /// <summary>
        /// Builds an opener from a saved SQL config.
        /// </summary>
        private CalendarSourceSQLOpener BuildConfigSQLOpener(AggregationConfigSQL configSQL)
        {
            CalendarSourceSQLOpener opener = new CalendarSourceSQLOpener(configSQL);
            return opener;
        }

        /// <summary>
        /// Combines the logon stored in ViewState with the live database and table selections. A
        /// typed server or user name therefore counts only after BtnSQLRefresh has stored it.
        /// </summary>
        private CalendarSourceSQLOpener BuildCurrentSQLOpener()
        {
            CalendarSourceSQLOpener opener = new CalendarSourceSQLOpener();
            {
                opener.ServerName = SQLServerName;
                opener.Authentication = SQLAuthentication;
                opener.UserName = SQLUserName;
                opener.UserPassword = SQLUserPassword;
                // An empty value means the placeholder is still selected.
                opener.DatabaseName = ListSQLDatabases.SelectedValue;
                opener.DataTable = ListSQLDatatables.SelectedValue;
            }
            return opener;
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the ListSQLDatabases control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ListSQLDatabases_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A new database reloads the table list, which first clears all column controls.
            CalendarSourceSQLOpener opener = BuildCurrentSQLOpener();
            // Tables are loaded for the new database only.
            SetSQLDatatables(opener);
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the ListSQLDatatables control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ListSQLDatatables_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A new table reloads every column control, or clears them when the placeholder was
            // chosen.
            CalendarSourceSQLOpener opener = BuildCurrentSQLOpener();
            // Columns are loaded for the new table only.
            SetSQLColumns(opener);
        }

        // data source
        private string SQLServerName
        {
            // Stored under "SQLServerName"; set by BtnSQLRefresh and InitializeFromSQLConfig.
            get { return ControlUtility.GetViewStateValue<string>(ViewState, "SQLServerName", ""); }
            set { ControlUtility.SetViewStateValue(ViewState, "SQLServerName", value, ""); }
        }

        // data source
        private ESQLAuthentication SQLAuthentication
        {
            // Stored as the enum's integer value. SQL Server authentication is used when nothing
            // is stored yet.
            get { return (ESQLAuthentication)ControlUtility.GetViewStateValue<int>(ViewState, "SQLAuthentication", (int)ESQLAuthentication.SQLServerAuthentication); }
            set { ControlUtility.SetViewStateValue(ViewState, "SQLAuthentication", (int)value, (int)ESQLAuthentication.SQLServerAuthentication); }
        }

        // data source
        private string SQLUserName
        {
            // Stored under "SQLUserName".
            get { return ControlUtility.GetViewStateValue<string>(ViewState, "SQLUserName", ""); }
            set
            {
                // A null value is stored as an empty string.
                if (string.IsNullOrEmpty(value))
                    value = "";
                ControlUtility.SetViewStateValue(ViewState, "SQLUserName", value, ""); 
            }
        }

        // data source
        private string SQLUserPassword
        {
            // Stored under "SQLUserPassword".
            get { return ControlUtility.GetViewStateValue<string>(ViewState, "SQLUserPassword", ""); }
            set
            {
                // A null or empty value clears the stored password.
                if (string.IsNullOrEmpty(value))
                {
                    ControlUtility.SetViewStateValue(ViewState, "SQLUserPassword", "", "");
                }
                else
                {
                    // A non-empty value made only of '*' characters is ignored, so the stored
                    // password stays. For example, posting "****" trims to "" and changes nothing,
                    // while "ab*c" is stored as it is.
                    if (!string.IsNullOrEmpty(value.Trim(new char[] { '*' })))
                    {
                        ControlUtility.SetViewStateValue(ViewState, "SQLUserPassword", value, "");
                    }
                }
            }
        }
    }
}
