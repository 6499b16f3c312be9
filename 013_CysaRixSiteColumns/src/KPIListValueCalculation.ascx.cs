/*
 * Lets a user set up, in a SharePoint page, how a KPI value is worked out from list items, in one
 * of two modes. In Fixed mode the site, list, view and columns are picked from cascading
 * drop-downs filled from the site collection. In Dynamic mode the list view URL and column names
 * are typed into text boxes, and the site comes from a column chosen in DropDownWebColumn. On
 * postback OnLoad calls EnsureDataLoaded to copy the posted inputs into the properties;
 * OnPreRender then rebuilds the drop-downs, using those properties as defaults, and enables only
 * the inputs that the checked radio button needs. Validate checks the required inputs of the
 * active mode and records the outcome in IsValid and ErrorMessage.
 */
namespace CysaRix.SiteColumns
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Microsoft.SharePoint;
    using Utility = CysaRix.SharePoint.Common.Utility;
    using ControlUtility = CysaRix.SharePoint.Common.ControlUtility;
    using FieldUtility = CysaRix.SharePoint.Common.FieldUtility;

    /// <summary>
    /// User control for configuring the KPI list value calculation
    /// </summary>
    /// <exclude/>
    [System.CLSCompliant(false)]
    public class KPIListValueCalculation : System.Web.UI.UserControl, IKPIListValueCalculationData
    {
        /// <summary>
        /// Fixed takes the site, list, view and columns from drop-downs; Dynamic takes a list view
        /// URL and column names as text and hides the drop-down sections. The mode can no longer be
        /// changed once OnInit has run.
        /// </summary>
        public enum ECalculationBehavior 
        {
            Fixed,
            Dynamic
        };

        /// <summary>
        /// The position of each text is its item value, and CalculationValueType casts that
        /// position straight to KPICalculationValueType: 0 is the sum text, 1 average, 2 minimum
        /// and 3 maximum. Reordering the array changes which enum value each text stands for.
        /// </summary>
        readonly string[] KPI_KPICalculationValueType = new string[] { CysaRix.SiteColumns.Resources.RunTime.CysaRix_KPI.KPICalculationValueType_Sum,
                                                                       CysaRix.SiteColumns.Resources.RunTime.CysaRix_KPI.KPICalculationValueType_Average,
                                                                       CysaRix.SiteColumns.Resources.RunTime.CysaRix_KPI.KPICalculationValueType_Minimum,
                                                                       CysaRix.SiteColumns.Resources.RunTime.CysaRix_KPI.KPICalculationValueType_Maximum};

        /// <summary>
        /// Index 0 (first item) and index 1 (last item) are cast to KPIAggregationFunction by
        /// AggregationFunctionType, so this order is the mapping.
        /// </summary>
        readonly string[] KPI_AggregationFunctionType = new string[] { CysaRix.SiteColumns.Resources.RunTime.CysaRix_KPI.Calculation_FirstItem,
                                                                       CysaRix.SiteColumns.Resources.RunTime.CysaRix_KPI.Calculation_LastItem };

        /// <summary>
        /// Filled from DropDownWeb in Fixed mode and from the value of DropDownWebColumn in Dynamic
        /// mode. SetTargetWeb puts the current web's id here when it is empty.
        /// </summary>
        private string _webId = "";
        /// <summary>
        /// These list, view and column stores are read and written only in Fixed mode. In Dynamic
        /// mode the matching properties go to the text boxes instead, and ViewId is always empty
        /// there.
        /// </summary>
        private string _listId = "";
        private string _viewId = "";
        private string _calculationFieldId = "";
        private string _calculationViewId = "";
        private string _aggregationFieldId = "";
        private string _errorMessage = "";
        /// <summary>
        /// Holds the four calculation radio buttons in KPICalculationType order: index i stands for
        /// (KPICalculationType)i. It is built in CreateChildControls, so every reader calls
        /// EnsureChildControls first.
        /// </summary>
        private RadioButton[] _calculationTypeControls;
        private bool _isValid;
        /// <summary>
        /// Set to true at the end of OnInit; from then on the CalculationBehavior setter refuses
        /// any change of mode.
        /// </summary>
        private bool _inited;
        /// <summary>
        /// Starts as Fixed, the enum's first member, unless a caller sets another mode before
        /// OnInit.
        /// </summary>
        private ECalculationBehavior _calculationBehavior;

        #region controls
        protected Literal LiteralSite;
        protected Literal LiteralList;
        protected Literal LiteralView;
        protected Literal LiteralSiteColumn;
        protected Literal LiteralSiteColumnDesc;
        protected Literal LiteralListViewUrl;
        protected Literal LiteralListViewUrlDesc;
        protected Literal LiteralListViewUrlExample;
        protected Literal LiteralListViewUrlExampleText;
        protected Literal LiteralCalculation;
        protected Literal LiteralPercentageListView;
        protected Literal LiteralPercentageExampleCaption;
        protected Literal LiteralPercentageExample;
        protected Literal LiteralCalculationOf;
        protected Literal LiteralAggColumn;
        protected RadioButton RadioNumberOfItemsInView;
        protected RadioButton RadioPercentageOfItemsInView;
        protected RadioButton RadioCalculationUsingAllItems;
        protected RadioButton RadioAggregationFunction;
        protected DropDownList DropDownWeb;
        protected DropDownList DropDownList;
        protected DropDownList DropDownView;
        protected DropDownList DropDownWebColumn;
        protected TextBox TxtListViewUrl;
        protected DropDownList DropDownCalculationView;
        protected DropDownList DropDownCalculationField;
        protected DropDownList DropDownCalculationValue;
        protected DropDownList DropDownAggFuncType;
        protected DropDownList DropDownAggFuncField;
        protected TextBox TxtCalculationView;
        protected TextBox TxtCalculationField;
        protected TextBox TxtAggFuncField;
        protected Microsoft.SharePoint.WebControls.InputFormControl InputFormSite;
        protected Microsoft.SharePoint.WebControls.InputFormControl InputFormList;
        protected Microsoft.SharePoint.WebControls.InputFormControl InputFormView;
        protected Microsoft.SharePoint.WebControls.InputFormControl InputFormSiteColumn;
        protected Microsoft.SharePoint.WebControls.InputFormControl InputFormListViewUrl;
        #endregion

        #region properties
        /// <summary>
        /// The same value can be assigned again at any time. A different value after OnInit throws
        /// NotSupportedException, so the mode must be chosen before the control is initialised, for
        /// example in markup.
        /// </summary>
        public ECalculationBehavior CalculationBehavior
        {
            get { return _calculationBehavior; }
            set 
            {
                if (_inited && _calculationBehavior != value)
                    throw new NotSupportedException();
                _calculationBehavior = value;
            }
        }

        /// <summary>
        /// The value is kept in ViewState, so it survives postbacks. When it is false, Render
        /// writes its own table element around the content.
        /// </summary>
        public bool InsideFormSection
        {
            get { return ControlUtility.GetViewStateValue(ViewState, "InsideFormSection", true); }
            set { ControlUtility.SetViewStateValue(ViewState, "InsideFormSection", value ,true); }
        }

        public KPICalculationType CalculationType
        {
            // Returns the index of the first checked radio, cast to KPICalculationType; for
            // example, a checked third radio gives (KPICalculationType)2. When no radio is
            // checked, the result is NumberOfItemsInView.
            get 
            {
                EnsureChildControls();
                for (int i = 0; i < _calculationTypeControls.Length; i++)
                    if (_calculationTypeControls[i].Checked)
                        return (KPICalculationType)i;
                return KPICalculationType.NumberOfItemsInView; 
            }
            // Checks only the radio whose index equals the enum's integer value and unchecks the
            // rest. A value outside 0 to 3 leaves all of them unchecked, and the getter then
            // reports NumberOfItemsInView.
            set 
            {
                EnsureChildControls();
                int selValue = (int)value;
                for (int i = 0; i < _calculationTypeControls.Length; i++)
                    _calculationTypeControls[i].Checked = (i == selValue);
            }
        }

        public string WebId
        {
            get { return _webId; }
            set { _webId = value; }
        }

        /// <summary>
        /// In Fixed mode this is the list GUID in braced "B" form, as set up by SetTargetList. In
        /// Dynamic mode it is the typed URL text, such as the shown example
        /// Lists/Tasks/AllItems.aspx.
        /// </summary>
        public string ListId
        {
            get 
            {
                switch (CalculationBehavior)
                {
                    case ECalculationBehavior.Fixed:
                        return _listId;
                    case ECalculationBehavior.Dynamic:
                    default:
                        EnsureChildControls();
                        return TxtListViewUrl.Text;
                }
            }
            set 
            {
                switch (CalculationBehavior)
                {
                    case ECalculationBehavior.Fixed:
                        _listId = value;
                        break;
                    case ECalculationBehavior.Dynamic:
                    default:
                        EnsureChildControls();
                        TxtListViewUrl.Text = value;
                        break;
                }
            }
        }

        /// <summary>
        /// Dynamic mode keeps no view id here: the getter returns String.Empty, and the setter only
        /// makes sure the child controls exist, without storing the value.
        /// </summary>
        public string ViewId
        {
            get
            {
                switch (CalculationBehavior)
                {
                    case ECalculationBehavior.Fixed:
                        return _viewId;
                    case ECalculationBehavior.Dynamic:
                    default:
                        return String.Empty;
                }
            }
            set
            {
                switch (CalculationBehavior)
                {
                    case ECalculationBehavior.Fixed:
                        _viewId = value;
                        break;
                    case ECalculationBehavior.Dynamic:
                    default:
                        EnsureChildControls();
                        break;
                }
            }
        }

        /// <summary>
        /// This is the view whose items are compared for the percentage calculation. Fixed mode
        /// reads the stored braced view GUID; Dynamic mode reads the TxtCalculationView text.
        /// </summary>
        public string CalculationViewId
        {
            get 
            {
                switch (CalculationBehavior)
                {
                    case ECalculationBehavior.Fixed:
                        return _calculationViewId;
                    case ECalculationBehavior.Dynamic:
                    default:
                        EnsureChildControls();
                        return TxtCalculationView.Text;
                }
            }
            set 
            {
                switch (CalculationBehavior)
                {
                    case ECalculationBehavior.Fixed:
                        _calculationViewId = value;
                        break;
                    case ECalculationBehavior.Dynamic:
                    default:
                        EnsureChildControls();
                        TxtCalculationView.Text = value;
                        break;
                }
            }
        }

        /// <summary>
        /// This is the column used by the all-items calculation. Fixed mode holds a field internal
        /// name taken from DropDownCalculationField; Dynamic mode holds whatever is typed in
        /// TxtCalculationField.
        /// </summary>
        public string CalculationFieldId
        {
            get 
            {
                switch (CalculationBehavior)
                {
                    case ECalculationBehavior.Fixed:
                        return _calculationFieldId;
                    case ECalculationBehavior.Dynamic:
                    default:
                        EnsureChildControls();
                        return TxtCalculationField.Text;
                }
            }
            set 
            {
                switch (CalculationBehavior)
                {
                    case ECalculationBehavior.Fixed:
                         _calculationFieldId = value;
                         break;
                    case ECalculationBehavior.Dynamic:
                    default:
                        EnsureChildControls();
                        TxtCalculationField.Text = value;
                        break;
                }
            }
        }

        /// <summary>
        /// Maps the drop-down's SelectedIndex directly to the enum and back, so it depends on the
        /// items added in KPI_KPICalculationValueType order.
        /// </summary>
        public KPICalculationValueType CalculationValueType
        {
            get { EnsureChildControls(); return (KPICalculationValueType)DropDownCalculationValue.SelectedIndex; }
            set { EnsureChildControls(); DropDownCalculationValue.SelectedIndex = (int)value; }
        }

        /// <summary>
        /// Maps the drop-down's SelectedIndex directly: 0 means first item and 1 means last item,
        /// following KPI_AggregationFunctionType.
        /// </summary>
        public KPIAggregationFunction AggregationFunctionType
        {
            get { EnsureChildControls(); return (KPIAggregationFunction)DropDownAggFuncType.SelectedIndex; }
            set { EnsureChildControls(); DropDownAggFuncType.SelectedIndex = (int)value; }
        }

        /// <summary>
        /// This is the column read when the calculation type is ItemColumnValue. It is stored in
        /// Fixed mode and taken from TxtAggFuncField in Dynamic mode.
        /// </summary>
        public string AggregationFunctionFieldId
        {
            get 
            {
                switch (CalculationBehavior)
                {
                    case ECalculationBehavior.Fixed:
                        return _aggregationFieldId;
                    case ECalculationBehavior.Dynamic:
                    default:
                        EnsureChildControls();
                        return TxtAggFuncField.Text;
                }
            }
            set 
            {
                switch (CalculationBehavior)
                {
                    case ECalculationBehavior.Fixed:
                        _aggregationFieldId = value;
                        break;
                    case ECalculationBehavior.Dynamic:
                    default:
                        EnsureChildControls();
                        TxtAggFuncField.Text = value;
                        break;
                }
            }
        }

        /// <summary>
        /// Written by Validate. ErrorMessage is assigned only when a check fails, so it is
        /// meaningful only while IsValid is false.
        /// </summary>
        public bool IsValid
        {
            get { return _isValid; }
            set { _isValid = value; }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Runs once per request, through EnsureChildControls from the first property access or
        /// from OnLoad. It hides the other mode's inputs, collects the radios, sets the texts and
        /// options on the first request, and wires the client-side onclick on every request.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // Fixed hides the site-column and URL sections and the text-box inputs; Dynamic hides
            // the site, list and view sections and the column and view drop-downs. Each input pair
            // therefore shows exactly one member per mode.
            switch (CalculationBehavior)
            { 
                case ECalculationBehavior.Fixed:
                    InputFormSiteColumn.Visible = false;
                    InputFormListViewUrl.Visible = false;
                    TxtCalculationView.Visible = false;
                    TxtCalculationField.Visible = false;
                    TxtAggFuncField.Visible = false;
                    LiteralPercentageListView.Visible = false;
                    break;
                case ECalculationBehavior.Dynamic:
                default:
                    InputFormSite.Visible = false;
                    InputFormList.Visible = false;
                    InputFormView.Visible = false;
                    DropDownCalculationView.Visible = false;
                    DropDownCalculationField.Visible = false;
                    DropDownAggFuncField.Visible = false;
                    break;
            }


            // The order must follow KPICalculationType, because CalculationType and the onclick
            // index both use the array position as the enum value.
            _calculationTypeControls = new RadioButton[]
            { RadioNumberOfItemsInView, RadioPercentageOfItemsInView,
              RadioCalculationUsingAllItems, RadioAggregationFunction};

            // Captions, radio texts and the two fixed option lists are set only on the first
            // request. On postbacks the controls keep them through view state, and adding the
            // options again would duplicate them.
            if (!Page.IsPostBack)
            {
                bool fixedMode = this.CalculationBehavior == ECalculationBehavior.Fixed;
                // Setup sections
                LiteralSite.Text = CysaRix.SiteColumns.Resources.RunTime.CysaRix_KPI.SiteCaption;
                LiteralList.Text = CysaRix.SiteColumns.Resources.RunTime.CysaRix_KPI.ListCaption;
                LiteralView.Text = CysaRix.SiteColumns.Resources.RunTime.CysaRix_KPI.ListViewCaption;

                LiteralSiteColumn.Text = CysaRix.SiteColumns.Resources.RunTime.CysaRix_KPI.SiteColumn;
                LiteralSiteColumnDesc.Text = CysaRix.SiteColumns.Resources.RunTime.CysaRix_KPI.SiteColumn_desc;
                LiteralListViewUrl.Text = CysaRix.SiteColumns.Resources.RunTime.CysaRix_KPI.ListViewUrl;
                LiteralListViewUrlDesc.Text = CysaRix.SiteColumns.Resources.RunTime.CysaRix_KPI.ListViewUrl_desc;
                LiteralListViewUrlExample.Text = CysaRix.SiteColumns.Resources.RunTime.CysaRix_KPI.ExampleCaption;
                LiteralListViewUrlExampleText.Text = "Lists/Tasks/AllItems.aspx";

                LiteralCalculation.Text = CysaRix.SiteColumns.Resources.RunTime.CysaRix_KPI.ValueCalculationCaption;
                LiteralPercentageExampleCaption.Text = CysaRix.SiteColumns.Resources.RunTime.CysaRix_KPI.ExampleCaption;
                LiteralPercentageListView.Text = CysaRix.SiteColumns.Resources.RunTime.CysaRix_KPI.ListViewUrl + "<br/>";
                LiteralPercentageExample.Text = CysaRix.SiteColumns.Resources.RunTime.CysaRix_KPI.Calculation_ItemsCountPercentage_Example;
                // The captions beside the calculation and aggregation column inputs use different
                // resource strings in each mode.
                LiteralCalculationOf.Text = fixedMode ? CysaRix.SiteColumns.Resources.RunTime.CysaRix_KPI.Of : CysaRix.SiteColumns.Resources.RunTime.CysaRix_KPI.KPI_Column;
                LiteralAggColumn.Text = fixedMode ? CysaRix.SiteColumns.Resources.RunTime.CysaRix_KPI.KPI_Column : CysaRix.SiteColumns.Resources.RunTime.CysaRix_KPI.KPI_ColumnName;
                
                RadioNumberOfItemsInView.Text = CysaRix.SiteColumns.Resources.RunTime.CysaRix_KPI.Calculation_ItemsCount;
                RadioPercentageOfItemsInView.Text = CysaRix.SiteColumns.Resources.RunTime.CysaRix_KPI.Calculation_ItemsCountPercentage;
                RadioCalculationUsingAllItems.Text = CysaRix.SiteColumns.Resources.RunTime.CysaRix_KPI.Calculation_SummaryCalculation;
                RadioAggregationFunction.Text = CysaRix.SiteColumns.Resources.RunTime.CysaRix_KPI.Calculation_ItemColumnValue;
                // The current SelectedIndex is read before any option exists and passed back as
                // the selection. AddItemToDropDown applies it only when it falls within the array,
                // so an index of -1 selects nothing.
                AddItemToDropDown(DropDownCalculationValue, KPI_KPICalculationValueType, (int)CalculationValueType);
                AddItemToDropDown(DropDownAggFuncType, KPI_AggregationFunctionType, (int) AggregationFunctionType);
            }

            // These are the inputs that are visible in the active mode, so the client script
            // enables and disables the same controls that the server enables in OnPreRender.
            bool fixedCalculationMode = this.CalculationBehavior == ECalculationBehavior.Fixed;
            Control calcView = fixedCalculationMode ? DropDownCalculationView : (Control)TxtCalculationView;
            Control calcField = fixedCalculationMode ? DropDownCalculationField : (Control)TxtCalculationField;
            Control aggField = fixedCalculationMode ? DropDownAggFuncField : (Control)TxtAggFuncField;
            
            // This code will ensure that UI matches to check box status
            for (int i=0; i<_calculationTypeControls.Length; i++)
            {
                // Each radio passes its index and the client ids of the view input, the value-type
                // drop-down, the field input, the aggregation drop-down and the aggregation field
                // input. For example, the fourth radio sends 3, which is ItemColumnValue.
                _calculationTypeControls[i].Attributes["onclick"] = String.Format(
                "KPI_CalculationTypeChanged({0}, '{1}', '{2}', '{3}', '{4}', '{5}');",
                    i, calcView.ClientID, DropDownCalculationValue.ClientID, calcField.ClientID, DropDownAggFuncType.ClientID, aggField.ClientID);
            }
        }

        /// <summary>
        /// Sets the flag only after base.OnInit, so the mode can still be set during the base
        /// initialisation.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            _inited = true;
        }

        /// <summary>
        /// The child controls must exist before EnsureDataLoaded reads their posted values. The
        /// loaded properties then act as defaults when OnPreRender rebuilds the drop-downs.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            EnsureChildControls();
            EnsureDataLoaded();
        }

        /// <summary>
        /// SetTargetWeb runs here, after the postback events, so the drop-downs are rebuilt from
        /// the latest selections just before rendering.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            SetTargetWeb();

            // The value-type drop-down is active only for the all-items calculation, and the
            // aggregation type only for the item column value. This mirrors what the onclick
            // script does in the browser.
            DropDownCalculationValue.Enabled = RadioCalculationUsingAllItems.Checked;
            DropDownAggFuncType.Enabled = RadioAggregationFunction.Checked;
            // Each radio enables its own input in the active mode: percentage uses the calculation
            // view, the all-items calculation uses the calculation field, and the item column
            // value uses the aggregation field.
            switch (CalculationBehavior)
            { 
                case ECalculationBehavior.Fixed:
                    DropDownCalculationView.Enabled = RadioPercentageOfItemsInView.Checked;
                    DropDownCalculationField.Enabled = RadioCalculationUsingAllItems.Checked;
                    DropDownAggFuncField.Enabled = RadioAggregationFunction.Checked;
                    break;
                case ECalculationBehavior.Dynamic:
                default:
                    TxtCalculationView.Enabled = RadioPercentageOfItemsInView.Checked;
                    TxtCalculationField.Enabled = RadioCalculationUsingAllItems.Checked;
                    TxtAggFuncField.Enabled = RadioAggregationFunction.Checked;
                    break;
            }
        }
        /// <summary>
        /// When InsideFormSection is false, the content is wrapped in a table with zero padding and
        /// spacing. Otherwise it is written straight into the surrounding markup.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            if (!InsideFormSection)
            {
                writer.Write(@"<table cellpadding=""0"" cellspacing=""0"">");
                base.Render(writer);
                writer.Write(@"</table>");
            }
            else
            {
                base.Render(writer);
            }
        }
        #endregion


        #region IKPIListValueCalculationData

        /// <summary>
        /// Does nothing on the first request, so values set by the host are kept. On postback it
        /// copies the active mode's inputs into the properties. In Dynamic mode the list,
        /// calculation view and field setters write back to the same text boxes they read, so only
        /// WebId actually changes there.
        /// </summary>
        public void EnsureDataLoaded()
        {
            if (IsPostBack)
            {
                bool fixedMode = this.CalculationBehavior == ECalculationBehavior.Fixed;
                WebId = fixedMode ? DropDownWeb.SelectedValue : DropDownWebColumn.SelectedValue;
                ListId = fixedMode ? DropDownList.SelectedValue : TxtListViewUrl.Text;
                ViewId = fixedMode ? DropDownView.SelectedValue : String.Empty;
                CalculationViewId = fixedMode ? DropDownCalculationView.SelectedValue : TxtCalculationView.Text;
                CalculationFieldId = fixedMode ? DropDownCalculationField.SelectedValue : TxtCalculationField.Text;
                AggregationFunctionFieldId = fixedMode ? DropDownAggFuncField.SelectedValue : TxtAggFuncField.Text;
            }
        }

        /// <summary>
        /// Checks run in order (site, then list or URL, then view in Fixed mode), and the first
        /// missing input sets ErrorMessage and, when setFocus is true, takes the focus. The
        /// calculation-specific checks run only if those passed.
        /// </summary>
        public void Validate(bool setFocus)
        {
            IsValid = true;
            // Fixed mode checks DropDownWeb and Dynamic mode checks DropDownWebColumn, but both
            // report the same site error text.
            if(CalculationBehavior == ECalculationBehavior.Fixed && string.IsNullOrEmpty(DropDownWeb.SelectedValue))
            {
                ErrorMessage = CysaRix.SiteColumns.Resources.RunTime.CysaRix_KPI.SiteMustBeSpecified_Error_Text;
                IsValid = false;
                if (setFocus)
                    DropDownWeb.Focus();
            }
            else if (CalculationBehavior == ECalculationBehavior.Dynamic && string.IsNullOrEmpty(DropDownWebColumn.SelectedValue))
            {
                ErrorMessage = CysaRix.SiteColumns.Resources.RunTime.CysaRix_KPI.SiteMustBeSpecified_Error_Text;
                IsValid = false;
                if (setFocus)
                    DropDownWebColumn.Focus();
            }
            else if (CalculationBehavior == ECalculationBehavior.Fixed && string.IsNullOrEmpty(DropDownList.SelectedValue))
            {
                ErrorMessage = CysaRix.SiteColumns.Resources.RunTime.CysaRix_KPI.ListMustBeSpecified_Error_Text;
                IsValid = false;
                if (setFocus)
                    DropDownList.Focus();
            }
            else if (CalculationBehavior == ECalculationBehavior.Dynamic && String.IsNullOrEmpty(TxtListViewUrl.Text))
            {
                ErrorMessage = CysaRix.SiteColumns.Resources.RunTime.CysaRix_KPI.ListViewUrl_error;
                IsValid = false;
                if (setFocus)
                    TxtListViewUrl.Focus();
            }
            else if (CalculationBehavior == ECalculationBehavior.Fixed && string.IsNullOrEmpty(DropDownView.SelectedValue))
            {
                ErrorMessage = CysaRix.SiteColumns.Resources.RunTime.CysaRix_KPI.ViewMustBeSpecified_Error_Text;
                IsValid = false;
                if (setFocus)
                    DropDownView.Focus();
            }
            else
            {
                IsValid = true;
            }

            // validate subcontrols
            if (IsValid)
            {
                // NumberOfItemsInView needs no further input, so only the percentage, all-items
                // and item-column types are checked here.
                switch (CalculationType)
                { 
                    // The percentage type needs a calculation view: the drop-down value in Fixed
                    // mode, the typed text in Dynamic mode.
                    case KPICalculationType.PercentageOfItemsInView:
                        {
                            string calcViewId = 
                                CalculationBehavior == ECalculationBehavior.Fixed ?
                                    DropDownCalculationView.SelectedValue : TxtCalculationView.Text;
                            if (String.IsNullOrEmpty(calcViewId))
                            {
                                ErrorMessage = CysaRix.SiteColumns.Resources.RunTime.CysaRix_KPI.CalculationViewMustBeSpecified_Error_Text;
                                IsValid = false;
                                if (setFocus)
                                {
                                    Control focusControl = 
                                        CalculationBehavior == ECalculationBehavior.Fixed ?
                                            (Control)DropDownCalculationView : TxtCalculationView;
                                    focusControl.Focus();
                                }                                
                            }
                        }
                        break;
                    case KPICalculationType.CalculationUsingAllItems:
                    case KPICalculationType.ItemColumnValue:
                        {
                            // ItemColumnValue checks the aggregation field inputs and
                            // CalculationUsingAllItems checks the calculation field inputs. Both
                            // report the same field error text.
                            DropDownList dlColumn = 
                                (CalculationType == KPICalculationType.ItemColumnValue) ?
                                DropDownAggFuncField : DropDownCalculationField;
                            TextBox tbColumn =
                                (CalculationType == KPICalculationType.ItemColumnValue) ?
                                TxtAggFuncField : TxtCalculationField;
                            string columnId = 
                                CalculationBehavior == ECalculationBehavior.Fixed ?
                                    dlColumn.SelectedValue : tbColumn.Text;
                            if (String.IsNullOrEmpty(columnId))
                            {
                                ErrorMessage = CysaRix.SiteColumns.Resources.RunTime.CysaRix_KPI.CalculationFieldMustBeSpecified_Error_Text;
                                IsValid = false;
                                if (setFocus)
                                {
                                    Control focusControl =
                                        CalculationBehavior == ECalculationBehavior.Fixed ?
                                            (Control)dlColumn : tbColumn;
                                    focusControl.Focus();
                                }
                            }
                        }
                        break;
                    default:
                        // nothing to validate here
                        break;
                }
            }
        }


        /// <summary>
        /// Walks the fields by index and keeps those that DoesFieldSupportCalculation accepts,
        /// using the user's display name as text and the internal name as value. The list is then
        /// sorted by text with the culture-sensitive String.CompareTo. An empty or fully filtered
        /// collection gives an empty list.
        /// </summary>
        public static List<ListItem> BuildFieldsItems(SPFieldCollection fields, bool includeCounterTypes)
        {
            List<ListItem> fieldItems = new List<ListItem>();
            for (int j = 0; j < fields.Count; j++)
            {
                SPField field = Utility.GetFieldByIndex(fields, j);
                if (DoesFieldSupportCalculation(field, includeCounterTypes))
                {
                    ListItem item = new ListItem();
                    item.Text = FieldUtility.GetFieldDisplayNameForUser(field);
                    item.Value = field.InternalName;
                    fieldItems.Add(item);
                }
            }

            // List.Sort is not stable, so fields that share a display name may appear in either
            // order.
            if (0 < fieldItems.Count)
                fieldItems.Sort(delegate(ListItem item1, ListItem item2)
                { return item1.Text.CompareTo(item2.Text); });

            return fieldItems;
        }
        #endregion

        #region IKPIListValueCalculationData: UnImplemented

        /// <summary>
        /// These interface members are not supported by this control; calling them through
        /// IKPIListValueCalculationData throws NotSupportedException.
        /// </summary>
        KPIField IKPIListValueCalculationData.Field
        {
            get { throw new NotSupportedException(); }
        }

        void IKPIListValueCalculationData.GetListAndView(SPWeb web, bool throwException, out SPList list, out SPView view)
        {
            throw new NotSupportedException();
        }

        SPView IKPIListValueCalculationData.GetCalcualtionView(SPList list, bool throwException)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Ctrl Events

        /// <summary>
        /// Runs inside TryCatch.Run and acts only in Fixed mode with a site selected. It refills
        /// the lists for that site, which in turn refills the columns and views, and then moves the
        /// focus to the list drop-down.
        /// </summary>
        protected void SelectedTargetWebChanged(object sender, EventArgs args)
        {
            CysaRix.SharePoint.Common.TryCatch.Run(delegate
            {
                if (CalculationBehavior == ECalculationBehavior.Fixed && DropDownWeb.SelectedIndex > -1)
                {
                    SetTargetList(DropDownWeb.SelectedValue);
                    Page.SetFocus(DropDownList);
                }
            });
        }

        /// <summary>
        /// The site drop-down's value is used as it stands, so the columns and views are read from
        /// the chosen list within the currently selected site.
        /// </summary>
        protected void SelectedTargetListChanged(object sender, EventArgs args)
        {
            CysaRix.SharePoint.Common.TryCatch.Run(delegate
            {
                if (CalculationBehavior == ECalculationBehavior.Fixed && DropDownList.SelectedIndex > -1)
                {
                    string webId = DropDownWeb.SelectedValue;
                    SetTargetColumn(webId, DropDownList.SelectedValue);
                    SetTargetListView(webId, DropDownList.SelectedValue);
                    Page.SetFocus(DropDownView);
                }
            });
        }
        #endregion

        #region Common code
        /// <summary>
        /// Appends one item per text, with the index as an invariant-culture string value; for
        /// example, two texts give values "0" and "1". It does not clear existing items, so it
        /// relies on being called only on the first request.
        /// </summary>
        internal static void AddItemToDropDown(DropDownList ddlList, string[] values, int selIndex)
        {
            ddlList.ClearSelection();
            for (int i = 0; i < values.Length; i++)
            {
                string text = values[i];
                ddlList.Items.Add(new ListItem(text, i.ToString(CultureInfo.InvariantCulture)));
            }

            // A selIndex outside the array leaves the list without an explicit selection instead
            // of throwing.
            if (0 <= selIndex && selIndex < values.Length)
                ddlList.SelectedIndex = selIndex;
        }
        #endregion
        #region Internal methods

        /// <summary>
        /// Fixed mode rebuilds the site drop-down and cascades to the lists, columns and views.
        /// Dynamic mode fills DropDownWebColumn with the qualifying columns instead.
        /// </summary>
        private void SetTargetWeb()
        {
            if (CalculationBehavior == ECalculationBehavior.Fixed)
            {
                // The posted choice is saved before the items are cleared, because clearing loses
                // it. It is then preferred over WebId when the selection is restored.
                string selectedWeb = DropDownWeb.SelectedValue;
                DropDownWeb.Items.Clear();

                List<ListItem> webItems = new List<ListItem>();
                // Each site is listed by name, with its GUID in the default hyphenated string form
                // as the value.
                Dictionary<Guid, string> webs = Utility.GetCurrentSiteAllWebs();
                foreach (KeyValuePair<Guid, string> pair in webs)
                {
                    webItems.Add(new ListItem(pair.Value, pair.Key.ToString()));
                }

                SPWeb web = SPContext.Current.Web;
                // If nothing is stored yet, the current web becomes the default selection.
                if (string.IsNullOrEmpty(WebId))
                    WebId = web.ID.ToString();

                AddItemToDropDown(DropDownWeb, webItems, selectedWeb, WebId);
                // The cascade runs only when at least one site was listed; otherwise the list,
                // column and view drop-downs keep their earlier contents.
                if (webItems.Count > 0)
                    SetTargetList(DropDownWeb.SelectedValue);
            }
            else
            {
                // Only text fields and URL fields of type hyperlink
                SPFieldCollection fields = FieldUtility.GetFieldCollection(null, Request, true);
                // When no field collection is returned, DropDownWebColumn is left unchanged.
                if (fields != null)
                    ControlUtility.AddFieldsToDropDown(
                            DropDownWebColumn, fields, WebId,
                            delegate(SPField field)
                            {
                                bool res = false;

                                // Columns that are null, hidden or in the _Hidden group are
                                // rejected before their type is looked at.
                                if ((field != null) && (!field.Hidden) && (field.Group != "_Hidden"))
                                {
                                    switch (field.Type)
                                    {
                                        case SPFieldType.Text:
                                            res = true;
                                            break;
                                        case SPFieldType.URL:
                                            res = ((SPFieldUrl)field).DisplayFormat == SPUrlFieldFormatType.Hyperlink;
                                            break;
                                        default:
                                            break;
                                    }
                                }

                                return res;
                            });
            }
        }

        /// <summary>
        /// The posted list is kept before clearing and is preferred over ListId. An empty site id
        /// leaves the list drop-down empty and does not touch the column or view drop-downs.
        /// </summary>
        private void SetTargetList(string selectedWebId)
        {
            string selectedList = DropDownList.SelectedValue;
            DropDownList.Items.Clear();

            if (!string.IsNullOrEmpty(selectedWebId))
            {
                // The SPWeb opened here is disposed by the using block, while the context's own
                // SPSite is not disposed.
                SPSite site = SPContext.Current.Site;
                using (SPWeb selWeb = site.OpenWeb(new Guid(selectedWebId)))
                {
                    List<ListItem> itemsWeb = new List<ListItem>();
                    SPListCollection lists = selWeb.Lists;
                    foreach (SPList list in lists)
                    {
                        // Hidden lists are left out, and each listed list's value is its GUID in
                        // braced "B" form.
                        if(!list.Hidden)
                            itemsWeb.Add(new ListItem(list.Title, list.ID.ToString("B")));
                    }

                    // The cascade uses whatever the list drop-down reports as selected after
                    // filling. With no explicit selection, a DropDownList reports its first item.
                    AddItemToDropDown(DropDownList, itemsWeb, selectedList, ListId);
                    SetTargetColumn(selectedWebId, DropDownList.SelectedValue);
                    SetTargetListView(selectedWebId, DropDownList.SelectedValue);
                }
            }
        }

        /// <summary>
        /// Both view drop-downs are cleared first. The calculation view drop-down is refilled only
        /// when a site and a list are given, and it lists the same views as the main one.
        /// </summary>
        private void SetTargetListView(string webId, string selectedListId)
        {
            DropDownView.Items.Clear();
            DropDownCalculationView.Items.Clear();

            // Guid parsing accepts the braced form written by SetTargetList as well as plain
            // hyphenated ids.
            if (!string.IsNullOrEmpty(webId) && !string.IsNullOrEmpty(selectedListId))
            {
                SPSite site = SPContext.Current.Site;
                using (SPWeb selWeb = site.OpenWeb(new Guid(webId)))
                {
                    SPList list = selWeb.Lists[new Guid(selectedListId)];

                    SPViewCollection listViews = list.Views;
                    var listItems = new List<ListItem>();
                    foreach (SPView view in listViews)
                    {
                        // Hidden views and personal views are left out, so only shared, visible
                        // views can be chosen.
                        if (view.Hidden || view.PersonalView)
                            continue;

                        string viewValue = view.ID.ToString("B");
                        listItems.Add(new ListItem(view.Title, viewValue));
                    }

                {
                    // Each drop-down gets its own ListItem objects, because selection is stored on
                    // the item itself and shared items would tie the two selections together.
                    var calculationListItems = ControlUtility.CloneListItems(listItems);

                    // The drop-downs were cleared above, so their SelectedValue is empty here.
                    // ViewId and CalculationViewId, which EnsureDataLoaded has already filled from
                    // the posted values, decide the selection.
                    AddItemToDropDown(DropDownView, listItems, DropDownView.SelectedValue, ViewId);
                    AddItemToDropDown(DropDownCalculationView, calculationListItems, DropDownCalculationView.SelectedValue, CalculationViewId);
                }
                }
            }
        }

        /// <summary>
        /// The calculation column list includes counter columns, and the aggregation column list is
        /// a copy of the same entries.
        /// </summary>
        private void SetTargetColumn(string webId, string selectedListId)
        {
            // The posted column of each field drop-down is kept as its preferred value. When it is
            // empty, the stored field ids are used instead.
            string selectedCalculationField = DropDownCalculationField.SelectedValue;
            string selectedAggregationField = DropDownAggFuncField.SelectedValue;
            DropDownCalculationField.Items.Clear();
            if (!string.IsNullOrEmpty(webId) && !string.IsNullOrEmpty(selectedListId))
            {
                SPSite site = SPContext.Current.Site;
                using (SPWeb selWeb = site.OpenWeb(new Guid(webId)))
                {
                    SPList theList = selWeb.Lists[new Guid(selectedListId)];
                    // Passing true also accepts counter fields, such as a list's item id column.
                    List<ListItem> calcItems = BuildFieldsItems(theList.Fields, true);

                    // This is a separate copy, so that selecting a column in one drop-down does
                    // not mark the same item selected in the other.
                    List<ListItem> aggColumnItems = ControlUtility.CloneListItems(calcItems);

                    AddItemToDropDown(DropDownCalculationField, calcItems, selectedCalculationField, CalculationFieldId);
                    AddItemToDropDown(DropDownAggFuncField, aggColumnItems, selectedAggregationField, AggregationFunctionFieldId);
                }
            }
        }

        /// <summary>
        /// Falls back to defValue when the posted value is empty, clears the items, and then hands
        /// the items and the chosen value to ControlUtility.AddItemToDropDown.
        /// </summary>
        private void AddItemToDropDown(ListControl ddlList, List<ListItem> items, string selValue, string defValue)
        {
            // For example, an empty posted value and a stored field id of "Amount" make the helper
            // try to select "Amount".
            if (string.IsNullOrEmpty(selValue))
                selValue = defValue;

            ddlList.Items.Clear();

            ControlUtility.AddItemToDropDown(ddlList, items, selValue);
        }
        #endregion

        #region helper methods
        /// <summary>
        /// Decides which columns can feed a numeric calculation: visible numeric, currency and
        /// calculated columns, plus counter columns when includeCounterTypes is true.
        /// </summary>
        private static bool DoesFieldSupportCalculation(SPField field, bool includeCounterTypes)
        {
            bool result = false;
            if ((field != null) && (!field.Hidden) && (field.Group != "_Hidden"))
            {
                // Any SPFieldCalculated is accepted here, whatever its output type, along with any
                // SPFieldNumber.
                result = field is SPFieldCalculated || field is SPFieldNumber;

                if (!result)
                {
                    switch ((SPFieldType)field.Type)
                    {
                        case SPFieldType.Integer:
                        case SPFieldType.Number:
                        case SPFieldType.Currency:
                        case SPFieldType.Calculated:
                            result = true;
                            break;
                        // Counter columns count only when the caller asks for them; otherwise they
                        // fall through to false like every other unlisted type.
                        case SPFieldType.Counter:
                            result = includeCounterTypes;
                            break;
                        default:
                            result = false;
                            break;
                    }
                }
            }
            return result;
        }
        #endregion
    }
}
