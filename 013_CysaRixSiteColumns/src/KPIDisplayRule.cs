/*
 * Lets a user set a KPI's display rule: whether higher or lower values are better, plus a goal and
 * a warning threshold. When AllowDynamicValues is on, each threshold can be a typed number or a
 * column chosen from a dropdown; otherwise both are plain text boxes. CreateChildControls fills
 * the labels and the better-value and column lists only on the first request. OnPreRender then
 * shows the simple or extended inputs, sets the radios and wires the client script. Validate
 * checks the entries and leaves its result in IsValid and ErrorMessage. The property getters read
 * straight from the controls, so they reflect whatever was posted back.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using CysaRix.SharePoint.Common;
using CysaRix.SiteColumns.Resources.RunTime;
using Microsoft.SharePoint.Utilities;

namespace CysaRix.SiteColumns
{
    public class KPIDisplayRule : UserControl
    {
        /// <summary>
        /// Starts false and becomes true only when Validate passes every check, so IsValid means
        /// nothing until Validate has run.
        /// </summary>
        private bool _isValid = false;
        private string _errorMessage;
        #region rules validation control
        protected Literal LiteralRulesBetterValuesAre;
        protected Literal LiteralRuleGoalDisplay;
        protected Label LiteralRulesGoalCondition;
        protected Literal LiteralRulesWarningDisplay;
        protected Label LiteralRulesWarningCondition;
        protected Literal LiteralRulesOtherwiseDisplay;
        protected Literal LiteralRulesOtherwiseCondition;
        protected Literal LiteralGoalValue;
        protected Literal LiteralWarningValue;
        protected DropDownList DropDownBetterValue;
        protected TextBox txtGoalValue;
        protected TextBox txtWarningValue;
        public Image ImageOK;
        public Image ImageWarning;
        public Image ImageProblem;
        #endregion
        #region Extended Rule Options
        /// <summary>
        /// The extended rows hold the static/column radio choice and the simple rows hold plain
        /// text boxes; OnPreRender makes only one pair visible, depending on AllowDynamicValues.
        /// </summary>
        protected HtmlControl ctrlGoalExtended;
        protected HtmlControl ctrlWarningExtended;
        protected HtmlControl ctrlGoalSimple;
        protected HtmlControl ctrlWarningSimple;
        protected RadioButton radioGoalStatic;
        protected RadioButton radioGoalColumn;
        protected TextBox txtGoalStaticValue;
        protected DropDownList listGoalColumn;
        protected RadioButton radioWarningStatic;
        protected RadioButton radioWarningColumn;
        protected TextBox txtWarningStaticValue;
        protected DropDownList listWarningColumn;
        #endregion

        /// <summary>
        /// Display texts for the better-value dropdown, listed Higher then Lower, so an item's
        /// index equals the KPIBetterValue number that BetterValue casts to and from.
        /// </summary>
        string[] KPI_KPIBetterValue = new[] { Resources.RunTime.CysaRix_KPI.KPIBetterValue_Higher,
                                              Resources.RunTime.CysaRix_KPI.KPIBetterValue_Lower };
        #region Public properties for Goal, Warning settings
        public KPIBetterValue BetterValue
        {
            get
            {
                EnsureChildControls();
                // Relies on the dropdown items being in enum order: index 0 reads as Higher and
                // index 1 as Lower.
                return (KPIBetterValue)DropDownBetterValue.SelectedIndex;
            }
            set
            {
                EnsureChildControls();
                DropDownBetterValue.SelectedIndex = (int)value;
            }
        }

        public string GoalValue
        {
            get
            {
                EnsureChildControls();
                // In dynamic mode only the static text box counts, and only while its radio is
                // checked. With the column radio checked the goal text is empty and GoalColumn
                // carries the choice instead. Without dynamic values the simple text box is read.
                if (AllowDynamicValues)
                {
                    if (radioGoalStatic.Checked)
                        return txtGoalStaticValue.Text;
                    return "";
                }
                return txtGoalValue.Text;
            }
            set
            {
                EnsureChildControls();
                // keep the values in sync
                this.txtGoalValue.Text = value;
                this.txtGoalStaticValue.Text = value;
            }
        }

        public string WarningValue
        {
            get
            {
                EnsureChildControls();
                // Same rule as GoalValue, applied to the warning inputs.
                if (AllowDynamicValues)
                {
                    if (radioWarningStatic.Checked)
                        return txtWarningStaticValue.Text;
                    return "";
                }
                return txtWarningValue.Text;
            }
            set
            {
                EnsureChildControls();
                // keep the values in sync
                this.txtWarningValue.Text = value;
                this.txtWarningStaticValue.Text = value;
            }
        }

        public string GoalColumn
        {
            get
            {
                EnsureChildControls();
                // Yields the selected column only in dynamic mode with the column radio checked;
                // in every other case it returns an empty string.
                if (AllowDynamicValues && radioGoalColumn.Checked)
                    return listGoalColumn.SelectedValue;
                return "";
            }
            set
            {
                EnsureChildControls();
                // Only selects the matching dropdown item; OnPreRender later decides which radio
                // is checked from this selection and the goal text.
                ControlUtility.SetDropDownSelectedValue(listGoalColumn, value);
            }
        }

        public string WarningColumn
        {
            get
            {
                if (AllowDynamicValues && radioWarningColumn.Checked)
                    return listWarningColumn.SelectedValue;
                return "";
            }
            set
            {
                EnsureChildControls();
                ControlUtility.SetDropDownSelectedValue(listWarningColumn, value);
            }
        }

        public KPIStatusIcon StatusIcon
        {
            // Kept in view state as an int under "StatusIcon", with Marks used when nothing is
            // stored; UpdateImage reads it to pick the preview images.
            get { return (KPIStatusIcon)ControlUtility.GetViewStateValue<int>(ViewState, "StatusIcon", (int)KPIStatusIcon.Marks); }
            set { ControlUtility.SetViewStateValue<int>(ViewState, "StatusIcon", (int)value, (int)KPIStatusIcon.Marks); }
        }

        #endregion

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

        public bool AllowDynamicValues
        {
            // Kept in view state so the mode survives postbacks; the default false shows only the
            // plain goal and warning text boxes.
            get { return ControlUtility.GetViewStateValue<bool>(this.ViewState, "AllowDynamicValues", false); }
            set { ControlUtility.SetViewStateValue<bool>(this.ViewState, "AllowDynamicValues", value, false); }
        }

        // Create the child controls and add server-side change events.
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // Texts and list items are set only on the first request; on postbacks the controls
            // are expected to keep them through view state rather than being rebuilt.
            if (!Page.IsPostBack)
            {
                BindGoalAndWarningColumns();
                LiteralRulesBetterValuesAre.Text = CysaRix_KPI.Rules_BetterValueAre;
                LiteralRuleGoalDisplay.Text = CysaRix_KPI.Display;
                LiteralRulesWarningDisplay.Text = CysaRix_KPI.Display;
                LiteralRulesOtherwiseDisplay.Text = CysaRix_KPI.Display;
                LiteralRulesOtherwiseCondition.Text = CysaRix_KPI.Rules_Otherwise;
                LiteralGoalValue.Text = CysaRix_KPI.KPI_GoalValue;
                LiteralWarningValue.Text = CysaRix_KPI.KPI_WarningValue;

                ImageOK.AlternateText = CysaRix_KPI.StatusIconAlternativeText_OK;
                ImageWarning.AlternateText = CysaRix_KPI.StatusIconAlternativeText_Warning;
                ImageProblem.AlternateText = CysaRix_KPI.StatusIconAlternativeText_Problem;
                radioGoalStatic.Text = radioWarningStatic.Text = CysaRix_KPI.KPI_FixedValue;
                radioGoalColumn.Text = radioWarningColumn.Text = CysaRix_KPI.KPI_ColumnValue;

                // Fills the better-value dropdown from KPI_KPIBetterValue; the BetterValue
                // property depends on this item order.
                KPIFieldEditor.AddItemToDropDown(DropDownBetterValue, KPI_KPIBetterValue, 0);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Only one of the extended and simple row pairs is rendered, following
            // AllowDynamicValues.
            ctrlGoalExtended.Visible = AllowDynamicValues;
            ctrlWarningExtended.Visible = AllowDynamicValues;
            ctrlGoalSimple.Visible = !AllowDynamicValues;
            ctrlWarningSimple.Visible = !AllowDynamicValues;

            base.OnPreRender(e);

            // Update the Images
            UpdateImage();

            // Update the goal and warning text
            LiteralRulesGoalCondition.Text = BetterValue == KPIBetterValue.Higher ? CysaRix_KPI.Rules_GoalCondition_higher : CysaRix_KPI.Rules_GoalCondition_lower;
            LiteralRulesWarningCondition.Text = BetterValue == KPIBetterValue.Higher ? CysaRix_KPI.Rules_WarningCondition_higher : CysaRix_KPI.Rules_WarningCondition_lower;

            // Client script mirrors the server-side texts so the rule text changes without a
            // postback: selectedIndex 0 (Higher) shows the "higher" condition texts and any other
            // index shows the "lower" ones. The texts are HTML-encoded because they are assigned
            // to innerHTML.
            DropDownBetterValue.Attributes["onchange"] = string.Format(
                "document.getElementById('{0}').innerHTML = ( this.selectedIndex == 0 ) ? '{2}' : '{3}';" +
                "document.getElementById('{1}').innerHTML = ( this.selectedIndex == 0 ) ? '{4}' : '{5}';",
                LiteralRulesGoalCondition.ClientID,
                LiteralRulesWarningCondition.ClientID,
                SPHttpUtility.HtmlEncode(CysaRix_KPI.Rules_GoalCondition_higher),
                SPHttpUtility.HtmlEncode(CysaRix_KPI.Rules_GoalCondition_lower),
                SPHttpUtility.HtmlEncode(CysaRix_KPI.Rules_WarningCondition_higher),
                SPHttpUtility.HtmlEncode(CysaRix_KPI.Rules_WarningCondition_lower));

            // Handle the extended options
            if (AllowDynamicValues)
            {
                // On the first request the radios follow the loaded settings: static wins when
                // there is goal text or no column is selected. For example, goal text "" with
                // column "Budget" selected checks the column radio, while goal "80" checks static
                // even if a column is selected.
                if (!Page.IsPostBack)
                {
                    if (!string.IsNullOrEmpty(txtGoalValue.Text) || string.IsNullOrEmpty(listGoalColumn.SelectedValue))
                        radioGoalStatic.Checked = true;
                    else
                        radioGoalStatic.Checked = false;
                    if (!string.IsNullOrEmpty(txtWarningValue.Text) || string.IsNullOrEmpty(listWarningColumn.SelectedValue))
                        radioWarningStatic.Checked = true;
                    else
                        radioWarningStatic.Checked = false;
                }
                // The column radio is set to the inverse of the static one on every request, so
                // each pair renders with exactly one radio checked.
                radioGoalColumn.Checked = !radioGoalStatic.Checked;
                radioWarningColumn.Checked = !radioWarningStatic.Checked;

                // If BindGoalAndWarningColumns found no fields it disabled the column radio, and
                // this wiring is skipped. Otherwise each radio calls the page's
                // KPI_ChangedGoalOrWarningValueType, passing true when static is chosen plus the
                // text box and dropdown IDs. The server sets the same enabled state for the first
                // render.
                if (radioGoalColumn.Enabled)
                {
                    radioGoalStatic.Attributes["onclick"] = string.Format("KPI_ChangedGoalOrWarningValueType( this.checked, '{0}', '{1}' );",
                        txtGoalStaticValue.ClientID, listGoalColumn.ClientID);
                    radioGoalColumn.Attributes["onclick"] = string.Format("KPI_ChangedGoalOrWarningValueType( !this.checked, '{0}', '{1}' );",
                        txtGoalStaticValue.ClientID, listGoalColumn.ClientID);
                    txtGoalStaticValue.Enabled = radioGoalStatic.Checked;
                    listGoalColumn.Enabled = radioGoalColumn.Checked;
                }

                // The same client wiring and enabled state, applied to the warning pair.
                if (radioWarningStatic.Enabled)
                {
                    radioWarningStatic.Attributes["onclick"] = string.Format("KPI_ChangedGoalOrWarningValueType( this.checked, '{0}', '{1}' );",
                        txtWarningStaticValue.ClientID, listWarningColumn.ClientID);
                    radioWarningColumn.Attributes["onclick"] = string.Format("KPI_ChangedGoalOrWarningValueType( !this.checked, '{0}', '{1}' );",
                        txtWarningStaticValue.ClientID, listWarningColumn.ClientID);
                    txtWarningStaticValue.Enabled = radioWarningStatic.Checked;
                    listWarningColumn.Enabled = radioWarningColumn.Checked;
                }
            }
        }

        public void Validate(bool setFocus)
        {
            // Reset first so any early return below leaves IsValid false with only the latest
            // message.
            _isValid = false;
            _errorMessage = "";

            // first check that some value has been entered
            if (AllowDynamicValues)
            {
                // Checks run in a fixed order, goal before warning, and stop at the first failure;
                // that input gets focus when setFocus is true. A column choice counts as missing
                // when the selected value is the empty "none" entry added by
                // BindGoalAndWarningColumns.
                if (radioGoalStatic.Checked && IsDoubleTextEmpty(txtGoalStaticValue.Text))
                {
                    _errorMessage = CysaRix_KPI.GoalMustBeSpecified_Error_Text;
                    if (setFocus)
                        txtGoalStaticValue.Focus();
                    return;
                }
                else if (radioGoalColumn.Checked && string.IsNullOrEmpty(listGoalColumn.SelectedValue))
                {
                    _errorMessage = CysaRix_KPI.GoalMustBeSpecified_Error_Text;
                    if (setFocus)
                        listGoalColumn.Focus();
                    return;
                }
                else if (radioWarningStatic.Checked && IsDoubleTextEmpty(txtWarningStaticValue.Text))
                {
                    _errorMessage = CysaRix_KPI.WarningMustBeSpecified_Error_Text;
                    if (setFocus)
                        txtWarningStaticValue.Focus();
                    return;
                }
                else if (radioWarningColumn.Checked && string.IsNullOrEmpty(listWarningColumn.SelectedValue))
                {
                    _errorMessage = CysaRix_KPI.WarningMustBeSpecified_Error_Text;
                    if (setFocus)
                        listWarningColumn.Focus();
                    return;
                }
                else
                {
                    string errorText;
                    // A side set to a column is passed as null, so only static sides are parsed.
                    // If either side is a column there is no pair to order, and the result is
                    // valid once the static side parses.
                    TextBox goal = radioGoalStatic.Checked ? txtGoalStaticValue : null;
                    TextBox warning = radioWarningStatic.Checked ? txtWarningStaticValue : null;
                    _isValid = CompareStaticGoalAndWarningValues(goal, warning, BetterValue, setFocus, out errorText);
                    _errorMessage = errorText;
                }
            }
            else if (IsDoubleTextEmpty(txtGoalValue.Text))
            {
                // Without dynamic values both plain text boxes are required before they are
                // compared; a lone "%" counts as empty.
                _errorMessage = CysaRix_KPI.GoalMustBeSpecified_Error_Text;
                if (setFocus)
                    txtGoalValue.Focus();
                return;
            }
            else if (IsDoubleTextEmpty(txtWarningValue.Text))
            {
                _errorMessage = CysaRix_KPI.WarningMustBeSpecified_Error_Text;
                if (setFocus)
                    txtWarningValue.Focus();
                return;
            }
            else
            {
                string errorText;
                _isValid = CompareStaticGoalAndWarningValues(txtGoalValue, txtWarningValue, BetterValue, setFocus, out errorText);
                _errorMessage = errorText;
            }
        }

        /// <summary>
        /// Parses each non-null text with TryConvertClientTextToDouble, then, only when both are
        /// present, requires the same percentage format and the right goal/warning order; equal
        /// values pass in either direction. Example: with Higher, goal 80 and warning 60 is valid,
        /// but goal 50 and warning 60 fails with GoalMustBeHigher. With Lower, goal 10 and warning
        /// 20 is valid.
        /// </summary>
        private static bool CompareStaticGoalAndWarningValues(TextBox txtGoalValue, TextBox txtWarningValue, KPIBetterValue betterValue, bool setFocus, out string errorText)
        {
            bool isValid = false;
            errorText = "";

            double goalValue = 0.0;
            if (txtGoalValue != null &&
                !ConvertUtility.TryConvertClientTextToDouble(txtGoalValue.Text, out goalValue))
            {
                errorText = CysaRix_KPI.GoalMustBeNumber_Error_Text;
                if (setFocus)
                    txtGoalValue.Focus();
                return isValid;
            }

            double warningValue = 0.0;
            if (txtWarningValue != null && 
                !ConvertUtility.TryConvertClientTextToDouble(txtWarningValue.Text, out warningValue))
            {
                errorText = CysaRix_KPI.WarningMustBeNumber_Error_Text;
                if ( setFocus )
                    txtWarningValue.Focus();
                return isValid;
            } 
            
            // With one side null there is nothing to compare, so a single parsed value is enough.
            if ( txtGoalValue == null || txtWarningValue == null )
            {
                isValid = true;
            }
            else if ( ConvertUtility.IsInPercentageFormat( txtWarningValue.Text ) != ConvertUtility.IsInPercentageFormat( txtGoalValue.Text ) )
            {
                // Reached when IsInPercentageFormat gives different answers for the two texts;
                // isValid stays false and the final return reports it.
                errorText = CysaRix_KPI.GoalWarningMustHaveTheSameFormat_Error_Text;
                if ( setFocus )
                    txtGoalValue.Focus();
            }
            else if (betterValue == KPIBetterValue.Lower && goalValue > warningValue)
            {
                errorText = CysaRix_KPI.GoalMustBeLower_Error_Text;
                if (setFocus)
                    txtGoalValue.Focus();
                return isValid;
            }
            else if (betterValue == KPIBetterValue.Higher && goalValue < warningValue)
            {
                errorText = CysaRix_KPI.GoalMustBeHigher_Error_Text;
                if (setFocus)
                    txtGoalValue.Focus();
                return isValid;
            }
            else
            {
                isValid = true;
            }

            return isValid;
        }

        private void BindGoalAndWarningColumns()
        {
            // A null field collection means there is no column source, so the column options are
            // disabled and only static values can be entered.
            Microsoft.SharePoint.SPFieldCollection fields = FieldUtility.GetFieldCollection(null, Request, true);
            if (fields != null)
            {
                List<ListItem> fieldItems = KPIListValueCalculation.BuildFieldsItems(fields, false);
                // The first entry is SharePoint's "none" text with an empty value; Validate and
                // GoalColumn treat that empty value as "no column chosen".
                fieldItems.Insert(0, new ListItem(Microsoft.SharePoint.SPResource.GetString("LookupFieldNoneOption"), ""));
                // The warning dropdown gets its own copy because each ListItem carries its own
                // Selected flag, and shared instances would tie the two selections together.
                List<ListItem> warningItems = ControlUtility.CloneListItems(fieldItems);
                ControlUtility.AddItemToDropDown(listGoalColumn, fieldItems, "", false);
                ControlUtility.AddItemToDropDown(listWarningColumn, warningItems, "", false);
            }
            else
            {
                radioGoalColumn.Enabled = false;
                radioWarningColumn.Enabled = false;
                listGoalColumn.Enabled = false;
                listWarningColumn.Enabled = false;
            }
        }

        private void UpdateImage()
        {
            // Points each preview image at the icon set chosen by StatusIcon; this runs on every
            // prerender, so a changed StatusIcon shows at once.
            ImageOK.Attributes["src"] = KPIRenderer.GetKPIImageUrl(KPIRenderer.KPIValueType.OK, StatusIcon);
            ImageWarning.Attributes["src"] = KPIRenderer.GetKPIImageUrl(KPIRenderer.KPIValueType.Warning, StatusIcon);
            ImageProblem.Attributes["src"] = KPIRenderer.GetKPIImageUrl(KPIRenderer.KPIValueType.Problem, StatusIcon);
        }

        /// <summary>
        /// Treats null, "" and a lone "%" as empty. Only one trailing percent sign is stripped, so
        /// "50%" and "%%" are not empty. Whether the rest is a number is left to
        /// CompareStaticGoalAndWarningValues.
        /// </summary>
        private bool IsDoubleTextEmpty(string userText)
        {
            bool result = true;
            if (!string.IsNullOrEmpty(userText))
            {
                if (userText.EndsWith("%", StringComparison.Ordinal))
                    userText = userText.Substring(0, userText.Length - 1);
                result = string.IsNullOrEmpty(userText);
            }
            return result;
        }
    }
}
