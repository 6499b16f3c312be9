/*
 * Renders a small colour preview: a fixed-size panel that writes a script call passing its colour
 * as hex. The category stylesheet and scripts are registered on load so the called function is
 * present in the page. The colour is kept in ViewState, so it survives postbacks.
 */
using System;
using Microsoft.SharePoint.Administration;
using System.Drawing;
using System.Drawing.Imaging;
using CysaRix.SharePoint.Common;
using CysaRix.SiteColumns.Resources.RunTime;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Taxonomy;
using System.Drawing.Drawing2D;

namespace CysaRix.SiteColumns
{
    public class CategoryIndicator : Panel 
    {
        /// <summary>
        /// The fixed panel size, applied to Width and Height in OnLoad.
        /// </summary>
        private const int cWidth = 14;
        private const int cHeight = 14;

        public Color IndicatedColor
        {
            get 
            {
                // The first read stores LightGray in ViewState, so an unset colour is persisted
                // from then on.
                if (ViewState["IndicatedColor"] == null)
                    ViewState["IndicatedColor"] = Color.LightGray;
                return (Color)ViewState["IndicatedColor"]; 
            }
            set 
            { 
                this.ViewState["IndicatedColor"] = value; 
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            TryCatch.Run(delegate()
            {
                this.EnsureChildControls();

                ScriptLink.Register(this.Page, "CysaRix.SiteColumns/categoryindicator.js", false);
                ScriptLink.Register(this.Page, "CysaRix.SiteColumns/categorytooltip.js", false);
				string url = "/_layouts/CysaRix.SiteColumns/cysarix.category.css?v=" + CysaRix.SharePoint.Common.FeatureReceiver.Version;
                CssRegistration.Register(url);

                this.Width = new Unit(cWidth);
                this.Height = new Unit(cHeight);
                this.CssClass = "Category_MainDiv";
            });
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            TryCatch.Run(delegate()
            {
                // The script is written before the panel's child contents, with the hex text
                // produced by ColorUtility.ConvertColorToHex.
                string scriptResult = string.Format(@"<script type=""text/javascript"">Category_RenderPreviewIndicator(""{0}"")</script>"
                                               , ColorUtility.ConvertColorToHex(IndicatedColor));
                writer.Write(scriptResult);
            });
            base.RenderContents(writer);
        }
    }
}
