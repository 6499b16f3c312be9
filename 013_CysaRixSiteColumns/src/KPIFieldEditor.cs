/*
 * Serves as the column-settings editor for a SharePoint KPI field. On the first request it loads a
 * saved KPIField's settings into the child controls; on postback it validates them and on save
 * writes them back as field properties. SharePoint calls InitializeWithField to fill the form, the
 * page's custom validators call ValidateKPIDisplayRules and ValidateValueCalculation, and
 * OnSaveChange reads the controls to persist every property. The four indicator-type radio buttons
 * decide which calculation control, formula box and rule sections are shown, validated and saved.
 * Labels come from resources in CreateChildControls, client script handlers are attached in
 * InitializeWithField and OnPreRender, and rendering passes through LicenseUtility.Render.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Navigation;
using Utilities = CysaRix.SharePoint.Common.Utility;
using FieldUtility = CysaRix.SharePoint.Common.FieldUtility;
using ConvertUtility = CysaRix.SharePoint.Common.ConvertUtility;
using TryCatch = CysaRix.SharePoint.Common.TryCatch;
using LicenseUtility = CysaRix.License.LicenseUtility;
using ProductInfo = CysaRix.License.ProductInfo;


namespace CysaRix.SiteColumns
{
    /// <summary>
    /// Implements IFieldEditor so SharePoint can host this control on the column settings page.
    /// None of the protected controls below is created in this class; they are used as already
    /// assigned, as ASP.NET does for declared user-control fields whose names match control IDs.
    /// </summary>
    [CLSCompliant(false)]
    public class KPIFieldEditor : UserControl, IFieldEditor
    {
        #region Controls

        /// <summary>
        /// Holds the goal and warning thresholds and the better-value direction. Its StatusIcon is
        /// copied from DisplayValue on every request so both icon previews match.
        /// </summary>
        protected KPIDisplayRule DisplayRule;
        protected KPIDisplayValue DisplayValue;
        /// <summary>
        /// Fixed-list and dynamic-list settings use two separate instances of the same control;
        /// only the one matching the checked radio button is visible, validated and read on save.
        /// </summary>
        protected KPIListValueCalculation FixedListCalculationControl;
        protected KPIListValueCalculation DynamicListCalculationControl;
        protected InputFormControl FormIndicatorValueType;
        protected InputFormControl InputFormSite;
        protected InputFormControl InputFormList;
        protected InputFormControl InputFormView;
        protected InputFormControl InputFormCalculation;
        protected InputFormControl InputFormFormula;
        protected InputFormControl InputFormRules;
        protected InputFormControl InputFormDisplayValue;
        protected InputFormControl InputFormUpdateRules;
        protected InputFormControl InputFormShowDescription;
        protected HtmlAnchor LinkTestUrl;
        protected TextBox txtDetailsPage;
        /// <summary>
        /// After the first load exactly one of these four is checked. OnSaveChange tests them in
        /// the order current item, fixed list, dynamic list, user defined, and falls back to
        /// current item if none is checked.
        /// </summary>
        protected RadioButton RadioIndicatorCurrentItem;
        protected RadioButton RadioIndicatorFixedList;
        protected RadioButton RadioIndicatorDynamicList;
        protected RadioButton RadioIndicatorUserDefined;
        protected Literal LiteralDataSourceDescription;
        /// <summary>
        /// Both update-rule buttons are hidden on first load, and OnSaveChange never reads them.
        /// </summary>
        protected RadioButton RadioRecalculateforEveryViewer;
        protected RadioButton RadioManuallyUpdate;
        protected Literal LiteralFormFormula;
        protected Label LabelFormula;
        protected Label LabelInsertColumn;
        protected TextBox TextFormula;
        /// <summary>
        /// Filled by SetAvalaibleFormulaFields with one "[Title]" entry per usable column;
        /// double-clicking an entry or using LinkAddFormula calls the client function
        /// KPI_AddFormula.
        /// </summary>
        protected ListBox ListFormulaFields;
        protected HtmlAnchor LinkAddFormula;
        protected InputFormSection FormSectionIndicatorValue;
        protected Literal LiteralIndicatorValueDescription;
        protected InputFormSection FormSectionKPIDisplayRules;
        protected Literal LiteralKPIDisplayRules;
        protected InputFormSection FormSectionDetailsLink;
        protected Literal LiteralDetailsLink;
        /// <summary>
        /// Only consulted when the user-defined indicator type is chosen; every other type saves
        /// ShowDescription as true.
        /// </summary>
        protected CheckBox CheckShowDescription;
        protected Literal LiteralDetailsPage;
        protected Literal LiteralDetailsPageExample;
        protected Literal LiteralDetailsPageExampleHTML;

        #endregion

        #region IFieldEditor Members

        /// <summary>
        /// Returning true asks SharePoint to show this editor as its own section on the column
        /// page.
        /// </summary>
        bool IFieldEditor.DisplayAsNewSection
        {
            get { return true; }
        }

        /// <summary>
        /// Runs when the column is saved. bNewField is passed unchanged to every SetPropertyValue
        /// call. Every property is written on each save, and values that do not apply to the chosen
        /// type are written as empty strings, so stale values from an earlier type are overwritten.
        /// For an existing column it then adds, deletes or refreshes the internal calculated field.
        /// All of this runs inside TryCatch.Run.
        /// </summary>
        void IFieldEditor.OnSaveChange(SPField field, bool bNewField)
        {
            TryCatch.Run(
                delegate
                {
                    KPIField kpiField = field as KPIField;
                    // Captured before any property is rewritten, for the type-change comparison at
                    // the end.
                    KPIIndicatorType oldType = kpiField.IndicatorType;
                    KPIIndicatorType newType = KPIIndicatorType.CurrentItem;

                    if (RadioIndicatorCurrentItem.Checked)
                    {
                        newType = KPIIndicatorType.CurrentItem;
                    }
                    else if (RadioIndicatorFixedList.Checked)
                    {
                        newType = KPIIndicatorType.FixedList;
                    }
                    else if (RadioIndicatorDynamicList.Checked)
                    {
                        newType = KPIIndicatorType.DynamicList;
                    }
                    else if (RadioIndicatorUserDefined.Checked)
                    {
                        newType = KPIIndicatorType.UserDefined;
                    }

                    // Always this value; the hidden update-rule radio buttons do not change it.
                    KPIUpdateRules updateRules = KPIUpdateRules.RecaclulateForEveryViewer;

                    // Start empty so the current-item and user-defined types store empty list
                    // settings.
                    string webId = "";
                    string listId = "";
                    string viewId = "";
                    // Saved as its integer value even for types that use no list calculation.
                    KPICalculationType calculationType = KPICalculationType.NumberOfItemsInView;
                    string viewCountId = "";
                    string calculatedField = "";
                    string calculationValue = "";
                    string aggregationFunctionType = "";
                    string aggregationFunctionFieldId = "";

                    if (newType == KPIIndicatorType.FixedList || newType == KPIIndicatorType.DynamicList)
                    {
                        // The calculation control is chosen by type, so a fixed list's settings
                        // are never taken from the dynamic-list control or the other way round.
                        KPIListValueCalculation cntCalculation = (newType == KPIIndicatorType.FixedList ? FixedListCalculationControl : DynamicListCalculationControl);
                        webId = cntCalculation.WebId;
                        viewId = cntCalculation.ViewId;
                        listId = cntCalculation.ListId;
                        calculationType = cntCalculation.CalculationType;


                        // Each calculation type fills only its own extra values and the rest stay
                        // empty. For example, PercentageOfItemsInView stores only the counting
                        // view id, and ItemColumnValue stores the aggregation field id and the
                        // aggregation enum as an integer string.
                        switch (calculationType)
                        {
                            case KPICalculationType.NumberOfItemsInView:
                                break;
                            case KPICalculationType.PercentageOfItemsInView:
                                viewCountId = cntCalculation.CalculationViewId;
                                break;
                            case KPICalculationType.CalculationUsingAllItems:
                                calculatedField = cntCalculation.CalculationFieldId;
                                // Invariant culture keeps the stored digits the same whatever the
                                // server culture is.
                                calculationValue = ((int)cntCalculation.CalculationValueType).ToString(CultureInfo.InvariantCulture);
                                break;
                            case KPICalculationType.ItemColumnValue:
                                aggregationFunctionFieldId = cntCalculation.AggregationFunctionFieldId;
                                aggregationFunctionType = ((int)cntCalculation.AggregationFunctionType).ToString(CultureInfo.InvariantCulture);
                                break;
                        }
                    }

                    string viewUrl = "";
                    string calculationViewUrl = "";

                    // For a fixed list in the same web as the current list, the web id is blanked.
                    // The list id is also blanked when it is the list this column belongs to, and
                    // the views are stored by URL. InitializeWithField reverses this when it finds
                    // an empty web id.
                    if (newType == KPIIndicatorType.FixedList)
                    {
                        SPList currentList = SPContext.Current.List;
                        if (currentList != null)
                        {
                            SPWeb spWeb = currentList.ParentWeb;
                            // Compares the web's GUID in its default hyphenated text form with the
                            // control's web id, ignoring case.
                            if (spWeb.ID.ToString().Equals(webId, StringComparison.InvariantCultureIgnoreCase))
                            {
                                webId = "";
                                // new Guid throws FormatException for empty or malformed text, so
                                // listId and viewId must hold valid GUID text here.
                                SPList spList = Utilities.GetListById(spWeb.Lists, new Guid(listId));
                                if (currentList.ID.Equals(spList.ID))
                                {
                                    listId = "";
                                }
                                // The view is still looked up in spList even when listId has just
                                // been blanked.
                                SPView spView = Utilities.GetViewById(spList.Views, new Guid(viewId));
                                viewUrl = spView.Url;
                                // viewCountId is non-empty only for PercentageOfItemsInView, so
                                // only that type stores a counting view URL.
                                if (!String.IsNullOrEmpty(viewCountId))
                                {
                                    SPView spCountView = Utilities.GetViewById(spList.Views, new Guid(viewCountId));
                                    calculationViewUrl = spCountView.Url;
                                } 
                            }
                        }                        
                    }

                    kpiField.Helper.SetPropertyValue("ViewUrl", viewUrl, bNewField);
                    kpiField.Helper.SetPropertyValue("CalculationViewUrl", calculationViewUrl, bNewField);

                    kpiField.Helper.SetPropertyValue("WebId", webId, bNewField);
                    kpiField.Helper.SetPropertyValue("ListId", listId, bNewField);
                    kpiField.Helper.SetPropertyValue("ViewId", viewId, bNewField);
                    kpiField.Helper.SetPropertyValue("CalculationValue", calculationValue, bNewField);
                    kpiField.Helper.SetPropertyValue("CalculationField", calculatedField, bNewField);
                    kpiField.Helper.SetPropertyValue("CalculationViewId", viewCountId, bNewField);

                    kpiField.Helper.SetPropertyValue("AggregationFunctionType", aggregationFunctionType, bNewField);
                    kpiField.Helper.SetPropertyValue("AggregationFunctionFieldId", aggregationFunctionFieldId, bNewField);

                    // Only the user-defined type lets the checkbox decide; every other type stores
                    // true.
                    bool showDescription = (newType == KPIIndicatorType.UserDefined ? CheckShowDescription.Checked : true);
                    kpiField.Helper.SetPropertyValue("ShowDescription", showDescription, bNewField);


                    kpiField.Helper.SetPropertyValue("GoalValue", DisplayRule.GoalValue, bNewField);
                    kpiField.Helper.SetPropertyValue("WarningValue", DisplayRule.WarningValue, bNewField);
                    kpiField.Helper.SetPropertyValue("GoalColumn", DisplayRule.GoalColumn, bNewField);
                    kpiField.Helper.SetPropertyValue("WarningColumn", DisplayRule.WarningColumn, bNewField);

                    // Enum values are stored as invariant integer strings, as are the calculation
                    // type, icon, indicator type and update rules below.
                    kpiField.Helper.SetPropertyValue("BetterValue", ((int)DisplayRule.BetterValue).ToString(CultureInfo.InvariantCulture), bNewField);
                    kpiField.Helper.SetPropertyValue("ShowValue", ((int)DisplayValue.ShowValue).ToString(CultureInfo.InvariantCulture), bNewField);
                    kpiField.Helper.SetPropertyValue("CalculationType", ((int)calculationType).ToString(CultureInfo.InvariantCulture), bNewField);
                    kpiField.Helper.SetPropertyValue("GoalText", DisplayValue.GoalText, bNewField);
                    kpiField.Helper.SetPropertyValue("ValueText", DisplayValue.ValueText, bNewField);
                    kpiField.Helper.SetPropertyValue("StatusIcon", ((int)DisplayValue.StatusIcon).ToString(CultureInfo.InvariantCulture), bNewField);
                    kpiField.Helper.SetPropertyValue("DetailsLink", txtDetailsPage.Text.Trim(), bNewField);

                    kpiField.Helper.SetPropertyValue("IndicatorType", ((int)newType).ToString(CultureInfo.InvariantCulture), bNewField);
                    kpiField.Helper.SetPropertyValue("UpdateRules", ((int)updateRules).ToString(CultureInfo.InvariantCulture), bNewField);

                    // Only the current-item type keeps a formula, after passing it through
                    // KPIFormulaBuilder.CheckFormula; other types store an empty formula.
                    string formula = (RadioIndicatorCurrentItem.Checked ? KPIFormulaBuilder.CheckFormula(TextFormula.Text) : "");
                    kpiField.Helper.SetPropertyValue("Formula", formula, bNewField);

                    // FormulaField is cleared on every save.
                    kpiField.Helper.SetPropertyValue("FormulaField", "", bNewField);

                    // A new column skips this block, so the internal calculated field is not
                    // touched on creation here.
                    if (!bNewField)
                    {
                        // Changing to current item adds the internal calculated field. Any other
                        // type change calls DeleteInternalCalculatedField, including a change
                        // between two non-current-item types such as fixed list to dynamic list.
                        if (newType != oldType)
                        {
                            if (newType == KPIIndicatorType.CurrentItem)
                            {
                                kpiField.AddInternalCalculatedField();
                            }
                            else
                            {
                                kpiField.DeleteInternalCalculatedField();
                            }
                        }
                        else
                        {
                            // With the type unchanged, only current item refreshes the calculated
                            // field's formula; other types need nothing.
                            if (newType == KPIIndicatorType.CurrentItem)
                            {
                                kpiField.UpdateCalculatedFieldFormula();
                            }
                        }
                    }

                    // Set on every save, so the column is never left sortable or filterable.
                    kpiField.Helper.SetFieldAttributeValue("Sortable", "FALSE");
                    kpiField.Helper.SetFieldAttributeValue("Filterable", "FALSE");
                });
        }

        /// <summary>
        /// Called with null for a new column. EnsureChildControls runs first so the resource labels
        /// from CreateChildControls are set before values are filled in. Values load only on the
        /// first request, so entries posted back by the user are not overwritten. The visibility
        /// step at the end runs on every request and follows the radio button that is currently
        /// checked.
        /// </summary>
        void IFieldEditor.InitializeWithField(SPField field)
        {
            TryCatch.Run(
                delegate
                {
                    EnsureChildControls();

                    // Null when field is null.
                    KPIField kpiField = field as KPIField;

                    if (!IsPostBack)
                    {
                        // Defaults used for a new column and replaced by the stored values when a
                        // field is given.
                        KPIBetterValue betterValue = KPIBetterValue.Higher;
                        KPICalculationValueType calculationValueType = KPICalculationValueType.Sum;
                        KPIAggregationFunction aggregationFunction = KPIAggregationFunction.FirstItem;
                        KPIShowValue showValue = KPIShowValue.IconOnly;
                        KPICalculationType calculationType = KPICalculationType.NumberOfItemsInView;
                        KPIStatusIcon statusIcon = KPIStatusIcon.Marks;

                        KPIIndicatorType indicatorType = KPIIndicatorType.CurrentItem;

                        bool newField = (null == field);
                        
                        // A new column gets the default goal and value captions from resources.
                        DisplayValue.GoalText = (newField ? Resources.RunTime.CysaRix_KPI.GoalTextDefault : kpiField.GoalText);
                        DisplayValue.ValueText = (newField ? Resources.RunTime.CysaRix_KPI.ValueTextDefault : kpiField.ValueText);
                        bool showDescription = true;

                        if (kpiField != null)
                        {
                            indicatorType = kpiField.IndicatorType;
                            KPIUpdateRules updateRules = kpiField.UpdateRules;

                            showDescription = kpiField.ShowDescription;
                            
                            string webId = kpiField.WebId;
                            string listId = kpiField.ListId;
                            string viewId = kpiField.ViewId;
                            string viewCountId = kpiField.CalculationViewId;

                            // Reverses the relative form written by OnSaveChange. An empty web id
                            // means the current web, so the list, view and counting view are
                            // resolved through the field and turned back into braced GUID strings
                            // for the calculation control.
                            if (kpiField.IndicatorType == KPIIndicatorType.FixedList)
                            {
                                SPList currentList = SPContext.Current.List;

                                if (currentList != null && String.IsNullOrEmpty(webId))
                                {
                                    SPWeb spWeb = currentList.ParentWeb;
                                    webId = currentList.ParentWeb.ID.ToString();
                                    
                                    SPList spListOriginal = null;
                                    SPView spViewOriginal = null;
                                    kpiField.GetListAndView(spWeb, false, out spListOriginal, out spViewOriginal);
                                    if (spListOriginal != null)
                                    {
                                        // The "B" format gives the hyphenated GUID wrapped in
                                        // braces.
                                        listId = spListOriginal.ID.ToString("B");

                                        if (spViewOriginal != null)
                                        {
                                            viewId = spViewOriginal.ID.ToString("B");
                                        }

                                        SPView spCountView = kpiField.GetCalcualtionView(spListOriginal, false);
                                        if (spCountView != null)
                                        {
                                            viewCountId = spCountView.ID.ToString("B");
                                        }
                                    }
                                }
                            }

                            // Types other than fixed list load into the dynamic-list control,
                            // which stays hidden unless dynamic list is checked.
                            KPIListValueCalculation cntCalculation = (kpiField.IndicatorType == KPIIndicatorType.FixedList ? FixedListCalculationControl : DynamicListCalculationControl);
                            cntCalculation.WebId = webId;
                            cntCalculation.ListId = listId;
                            cntCalculation.ViewId = viewId;
                            cntCalculation.CalculationFieldId = kpiField.CalculationFieldId;
                            calculationValueType = kpiField.CalculationValueType;
                            cntCalculation.CalculationViewId = viewCountId;
                            aggregationFunction = kpiField.AggregationFunctionType;
                            cntCalculation.AggregationFunctionFieldId = kpiField.AggregationFunctionFieldId;

                            DisplayRule.GoalValue = kpiField.GoalValueString;
                            DisplayRule.WarningValue = kpiField.WarningValueString;
                            DisplayRule.GoalColumn = kpiField.GoalColumn;
                            DisplayRule.WarningColumn = kpiField.WarningColumn;
                            txtDetailsPage.Text = kpiField.DetailsLink;

                            betterValue = kpiField.BetterValue;
                            calculationValueType = kpiField.CalculationValueType;
                            aggregationFunction = kpiField.AggregationFunctionType;

                            showValue = kpiField.ShowValue;
                            calculationType = kpiField.CalculationType;
                            statusIcon = kpiField.StatusIcon;
                        }

                        // Both calculation controls get the same value type, aggregation and
                        // calculation type, so switching between fixed and dynamic list shows the
                        // same choices.
                        FixedListCalculationControl.CalculationValueType = calculationValueType;
                        DynamicListCalculationControl.CalculationValueType = calculationValueType;
                        FixedListCalculationControl.AggregationFunctionType = aggregationFunction;
                        DynamicListCalculationControl.AggregationFunctionType = aggregationFunction;

                        DisplayRule.BetterValue = betterValue;
                        DisplayValue.ShowValue = showValue;
                        DisplayValue.StatusIcon = statusIcon;
                        FixedListCalculationControl.CalculationType = calculationType;
                        DynamicListCalculationControl.CalculationType = calculationType;

                        // When CoverageProfessionalEdition returns false, the dynamic-list and
                        // user-defined choices are disabled with an explanatory tooltip.
                        // ValidateValueCalculation repeats the same check on postback.
                        bool enterpriseEdition = LicenseUtility.CoverageProfessionalEdition(ProductInfo);
                        if (!enterpriseEdition)
                        {
                            RadioIndicatorUserDefined.Enabled = false;
                            RadioIndicatorUserDefined.ToolTip = Resources.RunTime.CysaRix_KPI.Warning_RequiredAnotherEdition;
                            RadioIndicatorDynamicList.Enabled = false;
                            RadioIndicatorDynamicList.ToolTip = Resources.RunTime.CysaRix_KPI.Warning_RequiredAnotherEdition;
                        }

                        // indicatorType holds one value, so exactly one radio button ends up
                        // checked.
                        RadioIndicatorFixedList.Checked = indicatorType == KPIIndicatorType.FixedList;
                        RadioIndicatorDynamicList.Checked = indicatorType == KPIIndicatorType.DynamicList;
                        RadioIndicatorCurrentItem.Checked = indicatorType == KPIIndicatorType.CurrentItem;
                        RadioIndicatorUserDefined.Checked = indicatorType == KPIIndicatorType.UserDefined;
                        // Set only in this first-request branch and kept in a plain field, so on
                        // postbacks it stays false.
                        _isKPIUserDefined = (indicatorType == KPIIndicatorType.UserDefined);

                        CheckShowDescription.Checked = showDescription;
                   
                        // The visibility step after this block runs later and shows
                        // InputFormUpdateRules again when current item is checked, so only the two
                        // radio buttons stay hidden.
                        InputFormUpdateRules.Visible = false;
                        RadioRecalculateforEveryViewer.Visible = false;
                        RadioManuallyUpdate.Visible = false;

                        // Passes three pairs of image client IDs (OK, warning, problem), each
                        // pairing a DisplayRule image with the matching DisplayValue image, so
                        // that a change of icon set updates both previews on the client.
                        DisplayValue.DropDownStatusIcon.Attributes["onchange"] = string.Format(
                            "KPI_StausIconChanged( this, new Array('{0}', '{1}'), new Array('{2}', '{3}'), new Array('{4}', '{5}') );",
                                DisplayRule.ImageOK.ClientID,  DisplayValue.ImageOK.ClientID,
                                DisplayRule.ImageWarning.ClientID, DisplayValue.ImageWarning.ClientID,
                                DisplayRule.ImageProblem.ClientID, DisplayValue.ImageProblem.ClientID);

                        // The test link hands the textbox's client ID to KPI_TestURL, so the URL
                        // tested is the one currently typed.
                        LinkTestUrl.HRef = string.Format("javascript:KPI_TestURL('{0}');", txtDetailsPage.ClientID);

                        TextFormula.Text = (newField ? "" : kpiField.Formula);

                        SetAvalaibleFormulaFields(field);
                        ListFormulaFields.Attributes["ondblclick"] = String.Format("javascript:KPI_AddFormula('{0}', '{1}');", TextFormula.ClientID, ListFormulaFields.ClientID);
                        LinkAddFormula.HRef = String.Format("javascript:KPI_AddFormula('{0}', '{1}');", TextFormula.ClientID, ListFormulaFields.ClientID);
                    }

                    // Runs on every request, keeping the rule preview on the same icon set as the
                    // value display.
                    DisplayRule.StatusIcon = DisplayValue.StatusIcon;

                    FixedListCalculationControl.Visible = RadioIndicatorFixedList.Checked;
                    DynamicListCalculationControl.Visible = RadioIndicatorDynamicList.Checked;

                    // Display rules are hidden only for user defined. The formula and update rules
                    // are shown only for current item, and the show-description option only for
                    // user defined.
                    InputFormRules.Visible = !RadioIndicatorUserDefined.Checked;
                    InputFormFormula.Visible = RadioIndicatorCurrentItem.Checked;
                    InputFormUpdateRules.Visible = RadioIndicatorCurrentItem.Checked;
                    InputFormShowDescription.Visible = RadioIndicatorUserDefined.Checked;
                });
        }

        #endregion

        /// <summary>
        /// True only on the first request when the stored type is user defined; OnPreRender uses it
        /// to add the confirmation script.
        /// </summary>
        private Boolean _isKPIUserDefined;
        private ProductInfo _productInfo = null;
        /// <summary>
        /// Loads the product info once per control instance and reuses it for license checks and
        /// rendering.
        /// </summary>
        private ProductInfo ProductInfo
        {
            get
            {
                if (_productInfo == null)
                    _productInfo = KPIField.GetProductInfo();
                return _productInfo;
            }
        }
            
        #region Render logic

        /// <summary>
        /// Resource texts are assigned only on the first request and are not reassigned on
        /// postbacks.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            TryCatch.Run(
                delegate
                {
                    if (!IsPostBack)
                    {
                        FormSectionIndicatorValue.Title = Resources.RunTime.CysaRix_KPI.KPIIndicatorValue;
                        LiteralIndicatorValueDescription.Text = Resources.RunTime.CysaRix_KPI.KPIIndicatorValueDescriptionHTML;

                        FormSectionKPIDisplayRules.Title = Resources.RunTime.CysaRix_KPI.KPIDisplayRules;
                        LiteralKPIDisplayRules.Text = Resources.RunTime.CysaRix_KPI.KPIDisplayRulesDescriptionHTML;

                        FormSectionDetailsLink.Title = Resources.RunTime.CysaRix_KPI.KPIDetailsLink;
                        LiteralDetailsLink.Text = Resources.RunTime.CysaRix_KPI.KPIDetailsLinkDescriptionHTML;

                        FormIndicatorValueType.LabelText = Resources.RunTime.CysaRix_KPI.IndicatorValueTypeCaption;
                        RadioIndicatorCurrentItem.Text = Resources.RunTime.CysaRix_KPI.IndicatorType_CurrentItem;
                        RadioIndicatorFixedList.Text = Resources.RunTime.CysaRix_KPI.IndicatorType_FixedList;
                        RadioIndicatorDynamicList.Text = Resources.RunTime.CysaRix_KPI.IndicatorType_DynamicList;
                        RadioIndicatorUserDefined.Text = Resources.RunTime.CysaRix_KPI.IndicatorType_UserDefinedList;

                        LiteralFormFormula.Text = Resources.RunTime.CysaRix_KPI.FormulaCaption;
                        LabelFormula.Text = Resources.RunTime.CysaRix_KPI.Formula_Formula;
                        LabelInsertColumn.Text = Resources.RunTime.CysaRix_KPI.Formula_InsertColumn;
                        LinkAddFormula.InnerText = Resources.RunTime.CysaRix_KPI.Formula_AddToFormula;

                        InputFormRules.LabelText = Resources.RunTime.CysaRix_KPI.RulesCaption;
                        InputFormDisplayValue.LabelText = Resources.RunTime.CysaRix_KPI.DisplayValueCaption;

                        LiteralDetailsPage.Text = Resources.RunTime.CysaRix_KPI.DetailsPageCaption;
                        LinkTestUrl.InnerText = Resources.RunTime.CysaRix_KPI.LinkClickToTest;
                        LiteralDetailsPageExample.Text = Resources.RunTime.CysaRix_KPI.ExampleCaption;
                        LiteralDetailsPageExampleHTML.Text = Resources.RunTime.CysaRix_KPI.DetailsPageExampleHTML;
                        RadioRecalculateforEveryViewer.Text = Resources.RunTime.CysaRix_KPI.UpdateRules_RecalculateForEveryViewer;
                        RadioManuallyUpdate.Text = Resources.RunTime.CysaRix_KPI.UpdateRules_ManuallyUpdate;

                        CheckShowDescription.Text = Resources.RunTime.CysaRix_KPI.KPI_ShowDescription;
                    }
                });
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Keeps the page at its scroll position after each postback of this long form.
            this.Page.MaintainScrollPositionOnPostBack = true;
        }

        /// <summary>
        /// Builds one onclick script for all four radio buttons. When the stored type is user
        /// defined and still checked, clicking any of them calls KPI_Confirm and cancels the click
        /// if it returns false. Otherwise the attribute is set to an empty string, which replaces
        /// any earlier handler.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            string onClick = "";
            
            if (RadioIndicatorUserDefined.Checked && _isKPIUserDefined)
            {
                onClick = string.Format("if (!KPI_Confirm('{0}', '{1}')) return false;", this.RadioIndicatorUserDefined.ClientID, Resources.RunTime.CysaRix_KPI.Indicator_ConfirmMessage);
            }
            RadioIndicatorFixedList.Attributes["onclick"] = onClick;
            RadioIndicatorDynamicList.Attributes["onclick"] = onClick;
            RadioIndicatorCurrentItem.Attributes["onclick"] = onClick;
            RadioIndicatorUserDefined.Attributes["onclick"] = onClick;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Hands base.Render to LicenseUtility.Render as a callback, so that call decides
            // whether and how the normal markup is written.
            LicenseUtility.Render(this.ProductInfo, base.Render, writer, this);
        }

        #endregion

        #region Validation logic

        /// <summary>
        /// Server validator for the display rules. The user-defined type needs no rules and always
        /// passes. Otherwise DisplayRule validates itself, and its error message is copied to the
        /// validator only on failure.
        /// </summary>
        protected void ValidateKPIDisplayRules(object source, ServerValidateEventArgs args)
        {
            TryCatch.Run(
                delegate
                {
                    if (source == null)
                    {
                        throw new ArgumentNullException("source");
                    }

                    if (args == null)
                    {
                        throw new ArgumentNullException("args");
                    }

                    // The cast throws InvalidCastException if the validator is not an
                    // InputFormCustomValidator.
                    InputFormCustomValidator customValidator = (InputFormCustomValidator)source;

                    if (RadioIndicatorUserDefined.Checked)
                    {
                        args.IsValid = true;
                        return;
                    }

                    DisplayRule.Validate(true);
                    if (!DisplayRule.IsValid)
                    {
                        customValidator.ErrorMessage = DisplayRule.ErrorMessage;
                    }
                    args.IsValid = DisplayRule.IsValid;
                });
        }

        /// <summary>
        /// Server validator for the indicator value, chosen by the checked radio button. Fixed and
        /// dynamic lists defer to their calculation control, current item needs a formula, and
        /// dynamic list and user defined also need CoverageProfessionalEdition to return true. If
        /// none is checked the result stays valid.
        /// </summary>
        protected void ValidateValueCalculation(object source, ServerValidateEventArgs args)
        {
            TryCatch.Run(
                delegate
                {
                    if (source == null)
                    {
                        throw new ArgumentNullException("source");
                    }

                    if (args == null)
                    {
                        throw new ArgumentNullException("args");
                    }

                    InputFormCustomValidator customValidator = (InputFormCustomValidator)source;
                    bool isValid = true;

                    if (RadioIndicatorFixedList.Checked)
                    {
                        FixedListCalculationControl.Validate(true);
                        // The control's message is copied even when it is valid; the validator
                        // shows it only on failure.
                        customValidator.ErrorMessage = FixedListCalculationControl.ErrorMessage;
                        isValid = FixedListCalculationControl.IsValid;
                    }
                    else if (RadioIndicatorDynamicList.Checked)
                    {
                        if (!LicenseUtility.CoverageProfessionalEdition(ProductInfo))
                        {
                            customValidator.ErrorMessage = Resources.RunTime.CysaRix_KPI.Warning_RequiredAnotherEdition;
                            isValid = false;
                        }
                        else
                        {
                            DynamicListCalculationControl.Validate(true);
                            customValidator.ErrorMessage = DynamicListCalculationControl.ErrorMessage;
                            isValid = DynamicListCalculationControl.IsValid;
                        }
                    }
                    else if (RadioIndicatorCurrentItem.Checked)
                    {
                        // After trimming, a formula of just "=" is rejected like an empty one; for
                        // example, " = " fails and "=[Sales]" passes.
                        string formula = TextFormula.Text.Trim();
                        if (string.IsNullOrEmpty(formula) || formula.Equals("="))
                        {
                            customValidator.ErrorMessage = Resources.RunTime.CysaRix_KPI.FormulaMustBeSpecified_Error_Text;
                            isValid = false;
                        }
                    }
                    else if (RadioIndicatorUserDefined.Checked)
                    {
                        bool enterpriseEdition = LicenseUtility.CoverageProfessionalEdition(ProductInfo);
                        if (!enterpriseEdition)
                        {
                            customValidator.ErrorMessage = Resources.RunTime.CysaRix_KPI.Warning_RequiredAnotherEdition;
                            isValid = false;
                        }
                    }

                    args.IsValid = isValid;
                });
        }

        #endregion
        
        #region Private methods

        /// <summary>
        /// Fills ListFormulaFields with columns a formula can use, taken from
        /// FieldUtility.GetFieldCollection. It keeps text, calculated, number, currency, date-time,
        /// choice and boolean columns (but not all-day-event columns), and skips hidden columns,
        /// _UIVersionString, the column being edited and any KPI column.
        /// </summary>
        private void SetAvalaibleFormulaFields(SPField fld)
        {
            SPFieldCollection fields = FieldUtility.GetFieldCollection(fld, Request, true);

            Guid fieldId = (null == fld ? Guid.Empty : fld.Id);

            List<ListItem> listFields = new List<ListItem>();
            foreach (SPField fieldItem in fields)
            {
                if ((fieldItem is SPFieldText || fieldItem is SPFieldCalculated || fieldItem is SPFieldNumber || fieldItem is SPFieldCurrency || fieldItem is SPFieldDateTime || fieldItem is SPFieldChoice || (fieldItem is SPFieldBoolean && !(fieldItem is SPFieldAllDayEvent))) && fieldItem.InternalName != "_UIVersionString" && !fieldItem.Hidden)
                {
                    if (!fieldItem.Id.Equals(fieldId))
                    {
                        // KPI columns are left out of the list.
                        if (fieldItem is KPIField)
                        {
                            continue;
                        }
                        string text = fieldItem.Title;
                        // Long titles are cut for display only. For example, "Quarterly Revenue
                        // Target Amount" (31 characters) is shown as "Quarterly Revenue Ta..."
                        // while its value stays "[Quarterly Revenue Target Amount]".
                        if (text.Length > 20)
                        {
                            text = text.Substring(0, 20) + "...";
                        }

                        // The value is the full title in square brackets, the column-reference
                        // form used in SharePoint formulas.
                        listFields.Add(new ListItem(text, string.Format("[{0}]", fieldItem.Title)));
                    }
                }
            }

            // No value is preselected, so the first sorted entry becomes selected when any exist.
            AddItemToDropDown(ListFormulaFields, listFields, "", "");
        }

        /// <summary>
        /// Appends one item per string, with the string as text and its index as invariant text as
        /// value. ClearSelection keeps existing items, so selIndex counts from the start of the
        /// whole list. For values {"Low","High"} with selIndex 1, "High" (value "1") is selected on
        /// an empty list; with selIndex 5 nothing is selected.
        /// </summary>
        internal static void AddItemToDropDown(DropDownList ddlList, string[] values, int selIndex)
        {
            ddlList.ClearSelection();

            for (int i = 0; i < values.Length; ++i)
            {
                string value = values[i];
                ddlList.Items.Add(new ListItem(value, i.ToString(CultureInfo.InvariantCulture)));
            }

            if (selIndex >= 0 && selIndex < values.Length)
            {
                ddlList.SelectedIndex = selIndex;
            }
        }

        /// <summary>
        /// Sorts the items by text with string.CompareTo, appends them, then selects the item whose
        /// value equals selValue, or defValue when selValue is empty. Index 0 is selected if
        /// neither matches. An empty list leaves the control unchanged.
        /// </summary>
        private void AddItemToDropDown(ListControl ddlList, List<ListItem> str, string selValue, string defValue)
        {
            if (string.IsNullOrEmpty(selValue))
            {
                selValue = defValue;
            }
            if (str.Count > 0)
            {
                str.Sort(
                    delegate(ListItem item1, ListItem item2)
                    {
                        return item1.Text.CompareTo(item2.Text);
                    });
                ddlList.Items.AddRange(str.ToArray());
                ListItem item = null;
                if (!string.IsNullOrEmpty(selValue))
                {
                    item = ddlList.Items.FindByValue(selValue);
                }
                ddlList.SelectedIndex = (item != null ? ddlList.Items.IndexOf(item) : 0);
            }
        }
        #endregion
    }
}
