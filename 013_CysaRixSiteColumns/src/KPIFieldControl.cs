/*
 * A SharePoint field control for a KPI column. Its behaviour depends on the field's indicator
 * type: for a user-defined indicator it edits the KPI definition through two loaded user controls,
 * and for the other types it hides itself in forms and shows a computed indicator in display mode.
 * In new and edit mode, CreateChildControls loads the display-rule and list-calculation controls,
 * OnLoad fills them from the stored item value on the first request, and Validate checks them.
 * UpdateFieldValueInItem then copies their settings into a list-view data object and serializes it
 * as XML into the item value. In display mode, HTML comes from a KPIRenderer, and an edition check
 * adds a warning for user-defined and dynamic-list indicators.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI;
using Microsoft.SharePoint.Security;
using CysaRix.License;
using CysaRix.SharePoint.Common;

namespace CysaRix.SiteColumns
{
    internal class KPIFieldControl : BaseFieldControl
    {
        /// <summary>
        /// Returns null when Field is not a KPIField, and most members below dereference it without
        /// a check.
        /// </summary>
        public KPIField KPIField
        {
            get
            {
                return this.Field as KPIField;
            }
        }
        /// <summary>
        /// Holds the item's deserialized settings on the first edit request, or the field itself
        /// for list indicator types. Because control fields do not survive a round trip, it is
        /// usually null again on a save postback.
        /// </summary>
        private IKPIListViewData _listViewData;
        /// <summary>
        /// Created only by CreateChildControls for user-defined indicators outside display mode, so
        /// every use stays behind a UserDefined check.
        /// </summary>
        protected KPIDisplayRule _displayRule;
        protected KPIListValueCalculation _listValueCalculation;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (this.ControlMode == SPControlMode.New || this.ControlMode == SPControlMode.Edit)
            {
                if (this.KPIField.IndicatorType == KPIIndicatorType.UserDefined)
                {
                    // Uses the control that CreateChildControls loaded for user-defined fields.
                    _displayRule.StatusIcon = this.KPIField.StatusIcon;

                    // Saved settings are pushed into the controls only on the first GET of an edit
                    // form. On postback the controls keep the values the user posted.
                    if (this.ControlMode == SPControlMode.Edit && !this.Page.IsPostBack)
                    {
                        KPIValue val = null;
                        try
                        {
                            // A stored value that reports an error marks the control invalid with
                            // that message, but loading continues. Deserialize still runs with
                            // val, which is null if the value is not a KPIValue.
                            val = ItemFieldValue as KPIValue;
                            if (val != null)
                                val.ThrowExceptionIfError();
                        }
                        catch (KPIException ex)
                        {
                            base.ErrorMessage = ex.Message;
                            base.IsValid = false;
                        }

                        _listViewData = KPIListViewData.Deserialize(this.KPIField, val);

                        // When Deserialize returns null, both child controls keep their own
                        // initial values.
                        if (_listViewData != null)
                        {
                            _displayRule.BetterValue = _listViewData.BetterValue;
                            _displayRule.GoalValue = _listViewData.GoalValue;
                            _displayRule.WarningValue = _listViewData.WarningValue;

                            _listValueCalculation.CalculationType = _listViewData.CalculationType;
                            _listValueCalculation.WebId = _listViewData.WebId;
                            _listValueCalculation.ListId = _listViewData.ListId;
                            _listValueCalculation.ViewId = _listViewData.ViewId;
                            _listValueCalculation.CalculationViewId = _listViewData.CalculationViewId;
                            _listValueCalculation.CalculationFieldId = _listViewData.CalculationFieldId;
                            _listValueCalculation.CalculationValueType = _listViewData.CalculationValueType;
                            _listValueCalculation.AggregationFunctionType = _listViewData.AggregationFunctionType;
                            _listValueCalculation.AggregationFunctionFieldId = _listViewData.AggregationFunctionFieldId;
                        }
                    }
                    // Runs after the controls are filled, so an edition failure still shows the
                    // loaded settings, together with the warning.
                    if (!LicenseUtility.CoverageProfessionalEdition(this.KPIField.ProductInfo))
                    {
                        base.ErrorMessage = Resources.RunTime.CysaRix_KPI.Warning_RequiredAnotherEdition;
                        base.IsValid = false;
                        return;
                    }
                }
                else if (this.KPIField.IndicatorType == KPIIndicatorType.FixedList
                      || this.KPIField.IndicatorType == KPIIndicatorType.DynamicList)
                {
                    // For list-based indicators the field object itself serves as the
                    // IKPIListViewData source.
                    _listViewData = this.KPIField;
                }
            }
        }

        public override void UpdateFieldValueInItem()
        {
            if (this.KPIField.IndicatorType == KPIIndicatorType.UserDefined)
            {
                // The new value is keyed by the current item's id, and the XML set below is its
                // only payload.
                var kpiValue = new KPIValue(this.ItemId);

                // On a save postback this normally builds a fresh object from the field, because
                // OnLoad only filled _listViewData on the first request.
                if (_listViewData == null)
                    _listViewData = new KPIListViewData(this.KPIField);

                _listValueCalculation.EnsureDataLoaded();

                _listViewData.BetterValue = _displayRule.BetterValue;
                _listViewData.GoalValue = _displayRule.GoalValue;
                _listViewData.WarningValue = _displayRule.WarningValue;

                _listViewData.CalculationType = _listValueCalculation.CalculationType;
                _listViewData.WebId = _listValueCalculation.WebId;
                _listViewData.ListId = _listValueCalculation.ListId;
                _listViewData.ViewId = _listValueCalculation.ViewId;
                _listViewData.CalculationViewId = _listValueCalculation.CalculationViewId;
                _listViewData.CalculationFieldId = _listValueCalculation.CalculationFieldId;
                _listViewData.CalculationValueType = _listValueCalculation.CalculationValueType;
                _listViewData.AggregationFunctionType = _listValueCalculation.AggregationFunctionType;
                _listViewData.AggregationFunctionFieldId = _listValueCalculation.AggregationFunctionFieldId;

                kpiValue.XML = XMLSerializer.Serialize(_listViewData, typeof(KPIListViewData));

                // Replaces any earlier value completely. Nothing from the previously stored XML is
                // merged.
                ItemFieldValue = kpiValue;
            }
            else
            {
                // Other indicator types store no value from the form.
                ItemFieldValue = null;
            }
        }

        /// <summary>
        /// Checks run in a fixed order: edition, display rule, then list calculation. The first
        /// failure stops the sequence and its message becomes the control's ErrorMessage.
        /// </summary>
        public override void Validate()
        {
            if (this.KPIField.IndicatorType == KPIIndicatorType.UserDefined)
            {
                if (!LicenseUtility.CoverageProfessionalEdition(this.KPIField.ProductInfo))
                {
                    base.ErrorMessage = Resources.RunTime.CysaRix_KPI.Warning_RequiredAnotherEdition;
                    base.IsValid = false;
                    return;
                }

                // Makes sure both child controls exist before they are validated, even if nothing
                // has built them yet in this request.
                this.EnsureChildControls();

                _displayRule.Validate(true);
                base.IsValid = _displayRule.IsValid;
                if (!_displayRule.IsValid)
                {
                    base.ErrorMessage = _displayRule.ErrorMessage;
                    return;
                }
                _listValueCalculation.Validate(true);
                base.IsValid = _listValueCalculation.IsValid;
                if (!_listValueCalculation.IsValid)
                {
                    base.ErrorMessage = _listValueCalculation.ErrorMessage;
                    return;
                }
            }
        }

        protected override void RenderFieldForDisplay(HtmlTextWriter output)
        {
            // Starts null, so the check further down always builds the elevated delegate.
            SPSecurity.CodeToRunElevated sec = null;

            KPIValue value = null;
            // Failures go to the second lambda, which writes the message only for a KPIException.
            TryCatch.Run(
                () =>
                {
                    using (KPIRenderer renderer = new KPIRenderer((KPIField)this.Field, this.List))
                    {
                        value = renderer.GetItemKPIValue(new KPIValue(this.ItemId));
                    }
                    // Turns an error carried by the value into an exception, so the handler writes
                    // its message instead of the HTML.
                    value.ThrowExceptionIfError();

                    string data = value.HTML;
                    output.Write(data);
                },
                ex =>
                {
                    if (ex is KPIException)
                        output.Write(ex.Message);
                });

            // Covers FixedList and CurrentItem indicators. The value left by the render step,
            // which is null if that step failed before assignment, is passed to
            // KPIField.SetItemValue inside an elevated delegate.
            if (this.KPIField.IndicatorType != KPIIndicatorType.UserDefined
               && this.KPIField.IndicatorType != KPIIndicatorType.DynamicList)
            {
                // set default value
                if (sec == null)
                {
                    sec = new SPSecurity.CodeToRunElevated(
                       () =>
                       {
                           KPIField.SetItemValue(value, this.ListItem, (KPIField)this.Field, this.Web);
                       });
                }
                SecurityUtility.RunWithoutAccessDenied(sec);
            }

            // The edition warning is appended after whatever the render step wrote.
            if (this.KPIField.IndicatorType == KPIIndicatorType.DynamicList
             || this.KPIField.IndicatorType == KPIIndicatorType.UserDefined)
            {
                if (!LicenseUtility.CoverageProfessionalEdition(this.KPIField.ProductInfo))
                {
                    output.Write("<br/>");
                    output.Write("<span class='ms-formvalidation'>" + Resources.RunTime.CysaRix_KPI.Warning_RequiredAnotherEdition + "</span>");
                }
            }
        }

        protected override void CreateChildControls()
        {
            // When the field value is cached, the base class builds the controls and no KPI
            // controls are loaded.
            if (this.IsFieldValueCached)
            {
                base.CreateChildControls();
                return;
            }

            // The cast throws if Field is another type, so the null check only catches a missing
            // field.
            KPIField field = (KPIField)this.Field;
            if (field == null)
                return;

            if (this.ControlMode == SPControlMode.Display)
            {
                base.CreateChildControls();
            }
            else
            {
                // The list calculation is added before the display rule, which fixes their order
                // in the form.
                this.Controls.Clear();
                if (field.IndicatorType == KPIIndicatorType.UserDefined)
                {
                    _displayRule = (KPIDisplayRule)this.Page.LoadControl(
                      "~/_controltemplates/CysaRix.SiteColumns/KPIDisplayRule.ascx");
                    _listValueCalculation = (KPIListValueCalculation)this.Page.LoadControl(
                        "~/_controltemplates/CysaRix.SiteColumns/KPIListValueCalculation.ascx");

                    _listValueCalculation.InsideFormSection = false;

                    this.Controls.Add(_listValueCalculation);
                    this.Controls.Add(_displayRule);
                }
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            KPIField field = this.Field as KPIField;
            // The description is replaced only for user-defined indicators in edit or new mode.
            if (field.ShowDescription
                && field.IndicatorType == KPIIndicatorType.UserDefined)
            {
                bool editOrNew = this.ControlMode == SPControlMode.Edit
                || this.ControlMode == SPControlMode.New;
                if (editOrNew)
                {
                    Utility.SetColumnDescription(this, Resources.RunTime.CysaRix_KPI.KPIEditNewDynamicListViewDescriptionHTML);
                }
            }
        }

        protected override void RenderFieldForInput(System.Web.UI.HtmlTextWriter output)
        {
            KPIField field = this.Field as KPIField;
            // Non-user-defined indicators render no input. Instead they write a hidden span and a
            // script that climbs three parent nodes from it and hides that element when it is a
            // TR, which removes the field's whole form row. Braces are doubled because the script
            // is a format string.
            if (field.IndicatorType != KPIIndicatorType.UserDefined)
            {
                string hideParent = this.ClientID + "_div";
                output.Write("<span id='{0}' style='display:none;'>&nbsp;</span>", hideParent);
                output.Write(@"
<script type='text/javascript'>
var ctrl = document.getElementById('{0}');
if( ctrl )
{{
    var parTR = ctrl.parentNode.parentNode.parentNode;
    if( parTR &&( 'TR' == parTR.tagName ) )
    {{
        parTR.style.display='none';        
    }}
}}
</script>", hideParent);
            }
            else
            {
                base.RenderFieldForInput(output);
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Passes base.Render as a callback, so the license helper decides how the normal
            // output is written.
            LicenseUtility.Render(KPIField.ProductInfo, base.Render, writer, this);
        }

        public override bool Visible
        {
            [SharePointPermission(System.Security.Permissions.SecurityAction.Demand, ObjectModel = true)]
            get
            {
                // Stays false whenever base.Visible is false, and also for any indicator type the
                // switch does not list.
                bool res = false;
                if (base.Visible)
                {
                    if (ControlMode == SPControlMode.Display)
                    {
                        res = true;
                    }
                    else
                    {
                        switch (this.KPIField.IndicatorType)
                        {
                            // FixedList and DynamicList values are not entered through the form,
                            // so both are hidden in new and edit mode.
                            case KPIIndicatorType.FixedList:
                                res = false;
                                break;
                            case KPIIndicatorType.DynamicList:
                                res = false;
                                break;
                            case KPIIndicatorType.CurrentItem:
                                // value will be calculated at view time
                                // so do not update using controls
                                res = (this.ControlMode == SPControlMode.Edit);
                                break;
                            // User-defined indicators are the only type shown in new mode as well
                            // as edit mode.
                            case KPIIndicatorType.UserDefined:
                                res = true;
                                break;
                        }
                    }
                }
                return res;
            }
            [SharePointPermission(System.Security.Permissions.SecurityAction.Demand, ObjectModel = true)]
            set
            {
                base.Visible = value;
            }
        }
    }
}
