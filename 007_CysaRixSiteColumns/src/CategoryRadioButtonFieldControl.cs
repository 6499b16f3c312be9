/*
 * Renders a SharePoint radio button choice field with a colour marker on each option. Render first
 * rewrites the option labels through RenderColors inside TryCatch.Run, then passes base.Render to
 * LicenseUtility.Render. OnPreRender registers the shared resources and the display tooltip
 * default, and display output goes through CategoryFieldControlHelper.
 */
using System;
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
    public class CategoryRadioButtonFieldControl : RadioButtonChoiceField, ICategoryField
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

        /// <summary>
        /// Colour markers on the radio buttons in New and Edit modes, then the licence-wrapped render,
        /// as the check box and drop-down controls do.
        /// </summary>
        protected override void Render(System.Web.UI.HtmlTextWriter output)
        {
            TryCatch.Run(RenderColors);
            LicenseUtility.Render(CategoryField.GetProductInfo(), base.Render, output, this);
        }

        protected override void RenderFieldForDisplay(System.Web.UI.HtmlTextWriter output) {
            CategoryFieldControlHelper.RenderFieldForDisplay(this.Field, output, base.RenderFieldForDisplay);
        }

        /// <summary>
        /// Display mode keeps plain labels. Otherwise the settings are split into ';'-separated
        /// "name|colour" entries, with a "Dummy" entry holding FillInColor appended when fill-in is
        /// allowed, and the i-th coloured radio button takes the colour of the i-th entry.
        /// </summary>
        private void RenderColors() {
            if (this.ControlMode == SPControlMode.Display)
                return;
            string settings = AssociaredCategoryField.CategorySettings;

            if (this.AssociaredCategoryField.FillInChoice) {
                if (settings != string.Empty) settings += ";";
                settings += "Dummy|" + AssociaredCategoryField.FillInColor;
            }

            string[] categories = settings.Split(';');

            int i = 0;
            foreach (System.Web.UI.Control c in this.Controls) {
                if (c is RadioButton) {
                    if (Utility.IsSharePoint2010)
                        ((RadioButton)c).CssClass = "Category_Radio";

                    // The empty item still receives the CSS class above but is skipped before the
                    // lookup without advancing i, so colours stay aligned with the real choices:
                    // with an empty item and "Red|#f00;Blue|#00f", the next button gets "#f00".
                    if (ShowEmptyItem && c == EmptyItem)
                        continue;

                    string color = SPHttpUtility.EcmaScriptStringLiteralEncode(categories[i].Split('|')[1]);
                    string text = string.Format("<img src='_layouts/images/blank.gif' style='width:1px;height:1px;' onload='Category_RenderColorIndicator(\"{2}\",this,\"{0}\", null, null, \"{3}\");'/>&nbsp;{1}", color, ((RadioButton)c).Text, "", (int)this.AssociaredCategoryField.CategoryLook);

                    ((RadioButton)c).Text = text;
                    i++;
                }
            }
        }
    }

}
