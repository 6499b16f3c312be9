/*
 * Shared rendering helpers for the category field controls: display-mode output with a per-field
 * inline style and any trailing &nbsp; trimmed, plus a once-per-page tooltip CSS class default for
 * client script.
 */
using System;
using System.IO;
using Microsoft.SharePoint.WebControls;
using System.Web.UI;
using Microsoft.SharePoint;
using CysaRix.SharePoint.Common;

namespace CysaRix.SiteColumns {
    internal class CategoryFieldControlHelper { 
        public delegate void BaseRenderFieldForDisplayHandler(HtmlTextWriter output);

        public static void RenderFieldForDisplay(SPField field, HtmlTextWriter output, BaseRenderFieldForDisplayHandler fn) {
            TryCatch.Run(() => {
                // The doubled braces are escapes in the format string, giving
                // ".Category_<InternalName>{ display:inline; }".
                output.Write("\r\n<style type=\"text/css\">.Category_{0}{{ display:inline; }}</style>", field.InternalName);

                // Base output is captured into a string buffer instead of being written directly,
                // so its end can be inspected; Close flushes the writer before ToString.
                StringWriter tmp = new StringWriter();
                HtmlTextWriter tmpwr = new HtmlTextWriter(tmp);
                fn(tmpwr);
                tmpwr.Close();
                string rv = tmp.ToString();
                if (!string.IsNullOrEmpty(rv)) {
                    string lastSpace = "&nbsp;";
                    int index = rv.LastIndexOf(lastSpace);
                    // Only strips when "&nbsp;" is the very end of the text and not the whole
                    // text; "A&nbsp;" becomes "A", while "&nbsp;" alone is written unchanged.
                    if (0 < index && index == rv.Length - lastSpace.Length) {
                        rv = rv.Substring(0, rv.Length - lastSpace.Length);
                    }
                }
                output.Write(rv);
            });
        }

        public static void RegisterCSSAppliedScript(BaseFieldControl ctrl) {
            if (ctrl.ControlMode == SPControlMode.Display) {
                // The script is keyed by control type and "TooltipCSS", so each control type
                // registers it once per page, and the script keeps any class already set.
                ctrl.Page.ClientScript.RegisterStartupScript(ctrl.GetType(), "TooltipCSS", "if( !window.Category_TooltipCSSClass) window.Category_TooltipCSSClass='ms-ratingPopup';", true);
            }
        }
    }
}
