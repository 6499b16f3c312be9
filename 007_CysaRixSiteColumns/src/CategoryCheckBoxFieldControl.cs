/*
 * Renders a SharePoint multi-choice check box field whose boxes each carry a colour marker taken
 * from the category settings. In New and Edit modes, Render rewrites every check box label so that
 * it starts with a hidden one-pixel image whose onload calls client script with that box's colour.
 * It then hands base.Render to LicenseUtility.Render for the actual output. OnPreRender registers
 * the shared resources beforehand, and display output goes through CategoryFieldControlHelper.
 */
using System;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;
using System.Web.UI;
using Microsoft.SharePoint.Utilities;
using CysaRix.SharePoint.Common;
using CysaRix.License;

namespace CysaRix.SiteColumns
{
    [System.CLSCompliant(false)]
    public class CategoryCheckBoxFieldControl : CheckBoxChoiceField, ICategoryField
    {
        /// <summary>
        /// The as-cast gives null when the bound field is not a CategoryField.
        /// </summary>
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
                if (this.ControlMode == SPControlMode.New ||
                    this.ControlMode == SPControlMode.Edit)
                {
                    string settings = AssociaredCategoryField.CategorySettings;

                    // When fill-in is allowed, an extra entry carrying FillInColor is appended so
                    // the index walk below has one more colour, and the ';' is only added when
                    // settings is non-empty; for example "Red|#f00;Blue|#00f" with FillInColor
                    // "#0f0" becomes "Red|#f00;Blue|#00f;Dummy|#0f0".
                    if (this.AssociaredCategoryField.FillInChoice)
                    {
                        if (settings != string.Empty) settings += ";";
                        settings += "Dummy|" + AssociaredCategoryField.FillInColor;
                    }

                    string[] categories = settings.Split(';');

                    int i = 0;
                    // The i-th check box takes the text after '|' in the i-th entry, so entries
                    // must follow check box order and each must contain '|'; in the example the
                    // second box gets "#00f".
                    foreach (System.Web.UI.Control c in this.Controls)
                    {
                        if (c is CheckBox)
                        {
                            if (Utility.IsSharePoint2010)
                                ((CheckBox)c).CssClass = "Category_Check";

                            string color = SPHttpUtility.EcmaScriptStringLiteralEncode(categories[i].Split('|')[1]);
                            // The colour is encoded for a JavaScript string literal, the label
                            // becomes image markup followed by the original text, and the int
                            // value of CategoryLook (Simple 0, Advanced 1) is passed as the last
                            // argument.
                            string text = string.Format("<img src='_layouts/images/blank.gif' style='width:1px;height:1px;' onload='Category_RenderColorIndicator(\"{2}\",this,\"{0}\", null, null, \"{3}\");'/>&nbsp;{1}", color, ((CheckBox)c).Text, "", (int)this.AssociaredCategoryField.CategoryLook);

                            ((CheckBox)c).Text = text;
                            i++;
                        }
                    }

                }
            });
            // Labels are changed before this call so the rewritten text is what base.Render
            // writes.
            LicenseUtility.Render(CategoryField.GetProductInfo(), base.Render, output, this);
        }

        /// <summary>
        /// Display output is built by the helper, which trims a trailing &amp;nbsp; from the base
        /// markup.
        /// </summary>
        protected override void RenderFieldForDisplay(System.Web.UI.HtmlTextWriter output) {
            CategoryFieldControlHelper.RenderFieldForDisplay(this.Field, output, base.RenderFieldForDisplay);
        }

        private void RenderColors()
        {
            if (this.ControlMode == SPControlMode.Display)
                return;

            string settings = AssociaredCategoryField.CategorySettings;

            if (this.AssociaredCategoryField.FillInChoice)
            {
                if (settings != string.Empty) settings += ";";
                settings += "Dummy|" + AssociaredCategoryField.FillInColor;
            }

            string[] categories = settings.Split(';');

            int i = 0;
            foreach (System.Web.UI.Control c in this.Controls)
            {
                if (c is CheckBox)
                {
                    if (Utility.IsSharePoint2010)
                        ((CheckBox)c).CssClass = "Category_Check";

                    string color = SPHttpUtility.EcmaScriptStringLiteralEncode(categories[i].Split('|')[1]);
                    string text = string.Format("<img src='_layouts/images/blank.gif' style='width:1px;height:1px;' onload='Category_RenderColorIndicator(\"{2}\",this,\"{0}\", null, null, \"{3}\");'/>&nbsp;{1}", color, ((CheckBox)c).Text, "", (int)this.AssociaredCategoryField.CategoryLook);

                    ((CheckBox)c).Text = text;
                    i++;
                }
            }
        }
    }
}
