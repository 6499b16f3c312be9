/*
 * Renders a SharePoint drop-down choice field with a colour marker beside it and, when fill-in is
 * allowed, beside the fill-in option. In New and Edit modes, Render looks up the colour of the
 * selected value in the ';'-separated "name|colour" settings and attaches an onchange handler so
 * client script can recolour the marker. The marker goes either into the label of the radio button
 * at Controls[1] or directly into the output ahead of the base markup.
 */
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint;
using System.Web.UI;
using Microsoft.SharePoint.Utilities;
using CysaRix.SharePoint.Common;
using CysaRix.License;

namespace CysaRix.SiteColumns
{
    [System.CLSCompliant(false)]
    public class CategoryDropDownFieldControl : DropDownChoiceField, ICategoryField
    {
        public CategoryField AssociaredCategoryField { get { return Field as CategoryField; } }

        protected override void OnPreRender(System.EventArgs e)
        {
            base.OnPreRender(e);
            TryCatch.Run(() =>
            {
                CategoryField.RegisterResources(this.Page);
                CategoryFieldControlHelper.RegisterCSSAppliedScript(this);
            });

        }

        protected override void Render(System.Web.UI.HtmlTextWriter output)
        {
            TryCatch.Run(() =>
            {
                string lblRender = "<img src='_layouts/images/blank.gif' style='width:1px;height:1px;' onload='Category_RenderColorIndicator(\"{1}\", this,\"{0}\", null, null, \"{2}\");'/>&nbsp;";
                string clr = "";
                DropDownList ddl = null;
                // This id is passed as the first script argument for the drop-down's marker, while
                // the fill-in marker uses "Indicator1_" instead.
                string indicatorID = "Indicator2_" + this.ClientID;

                if (this.ControlMode == SPControlMode.New ||
                    this.ControlMode == SPControlMode.Edit)
                {
                    // Fill-in-choice
                    if (AssociaredCategoryField.FillInChoice)
                    {
                        // The fill-in radio button is looked up by position 3, and if that control
                        // is not a RadioButton the fill-in marker is skipped.
                        RadioButton rd = Controls[3] as RadioButton;
                        if (rd != null)
                        {
                            string str = string.Format("<img src='_layouts/images/blank.gif' style='width:1px;height:1px;' onload='Category_RenderColorIndicator(\"{2}\",this,\"{0}\", null, null, \"{3}\");'/>&nbsp;{1}", SPHttpUtility.EcmaScriptStringLiteralEncode(AssociaredCategoryField.FillInColor), rd.Text, SPHttpUtility.EcmaScriptStringLiteralEncode("Indicator1_" + this.ClientID), (int)AssociaredCategoryField.CategoryLook);
                            rd.Text = str;
                        }
                    }

                    // Without category settings there is nothing to colour, so the drop-down is
                    // left unchanged.
                    if (AssociaredCategoryField.CategorySettings != string.Empty)
                    {
                        ddl = Controls[0] as DropDownList;

                        if (Utility.IsSharePoint2010)
                            ddl.CssClass = "Category_DropDown";

                        // The handler gets the indicator id, the full settings string and the
                        // CategoryLook number, so the colour can be looked up again on the client
                        // for each new selection.
                        ddl.Attributes.Add("onchange", "Category_DropDownChange(this,'" + SPHttpUtility.EcmaScriptStringLiteralEncode(indicatorID) + "','" + SPHttpUtility.EcmaScriptStringLiteralEncode(AssociaredCategoryField.CategorySettings) + "', '" + (int)AssociaredCategoryField.CategoryLook + "');");
                        // For example, selecting "Blue" with settings "Red|#f00;Blue|#00f" gives
                        // "#00f", and an unknown value gives an empty colour.
                        clr = SPHttpUtility.EcmaScriptStringLiteralEncode(GetColorHEXFromSettings(ddl.SelectedValue, AssociaredCategoryField.CategorySettings));

                        // there is a radio button for FillInColor
                        if (Controls.Count > 1)
                        {
                            RadioButton rb = Controls[1] as RadioButton;
                            string lblStr = string.Format(lblRender, clr, SPHttpUtility.EcmaScriptStringLiteralEncode(indicatorID), (int)AssociaredCategoryField.CategoryLook);
                            rb.Text = lblStr;
                        }
                        else
                        {
                            // This is written before LicenseUtility.Render runs, so the marker
                            // lands ahead of the drop-down markup.
                            output.Write(string.Format(lblRender, clr, SPHttpUtility.EcmaScriptStringLiteralEncode(indicatorID), (int)AssociaredCategoryField.CategoryLook));
                        }
                    }
                }
            });
            LicenseUtility.Render(CategoryField.GetProductInfo(), (e) => base.Render(e), output, this);
        }

        protected override void RenderFieldForDisplay(System.Web.UI.HtmlTextWriter output) {
            CategoryFieldControlHelper.RenderFieldForDisplay(this.Field, output, base.RenderFieldForDisplay);
        }

        /// <summary>
        /// Scans the ';'-separated entries in order, and the first entry whose name equals
        /// categoryName exactly (ordinal, case-sensitive) wins, returning the text after its first
        /// '|'. Returns empty when no name matches.
        /// </summary>
        private string GetColorHEXFromSettings(string categoryName, string settings)
        {
            string[] groups = settings.Split(';');
            string[] keyvalue;
            foreach (string line in groups)
            {
                keyvalue = line.Split('|');
                if (keyvalue[0] == categoryName)
                    return keyvalue[1];
            }

            return string.Empty;
        }
    }
}
