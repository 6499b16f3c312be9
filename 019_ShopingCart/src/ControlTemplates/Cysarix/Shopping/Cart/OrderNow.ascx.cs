/*
 * Adds one single-select people picker to the page for every Picker field in the order form
 * template read from the settings.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using ShopingCart.Controls.Helpers;
using ShopingCart.Controls.ListHelpers;
using ShopingCart.Resource.RunTime;

namespace ShopingCart.ControlTemplates.Cysarix.Shopping.Cart
{
    public class OrderNow : UserControl
    {
        protected PlaceHolder phPickers;

        public HelperFactory Ctx { get; set; }

        protected void Page_Load(object sender, EventArgs e)
        {
            var items = Ctx.OrderNow.ParseOrderFormTemplate(Ctx.Settings.OrderNowTemplate);
            var picks = items.Where(f => f.Type == OrderNowFieldType.Picker);
            foreach (var p in picks)
            {
                var ed = new PeopleEditor();
                ed.MultiSelect = false;
                // The template field key is used as the ID, and the pickers are rebuilt on each
                // load, so every request creates the same IDs for the same fields.
                ed.ID = p.Key;
                ed.Width = 350;
                phPickers.Controls.Add(ed);
            }
        }
    }
}
