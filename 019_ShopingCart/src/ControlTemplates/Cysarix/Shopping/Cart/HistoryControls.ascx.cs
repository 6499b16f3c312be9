/*
 * Fills a drop-down with the user's past orders and shows a formatted total. The host calls Init
 * to load the list; this happens only on the first request, and postbacks do not reload it.
 * SelectedOrder tells which order was picked, and SetTotal writes that order's total under the
 * list.
 */
using System.Linq;
using System.Web;
using ShopingCart.Controls.ListHelpers;
using ShopingCart.Resource.RunTime;
using System.Web.UI;
using System.Web.UI.WebControls;
using RJ = ShopingCart.Controls.ListHelpers;

namespace ShopingCart.ControlTemplates.Cysarix.Shopping.Cart
{
    public class HistoryControls : System.Web.UI.UserControl
    {
        #region Variables, Properties

        protected PlaceHolder phHistoryTotal;
        protected DropDownList lstOrders;

        public HelperFactory Ctx { get; set; }
        
        /// <summary>
        /// Parses the selected item's value as an int; Init sets each value to the order Id.
        /// </summary>
        public int SelectedOrder
        {
            get
            {
                return lstOrders.SelectedValue.ParseAsInt();
            }
        }
        
        #endregion

        #region Bindings

        public void Init()
        {
            if (!Page.IsPostBack)
            {
                // Orders are sorted by creation time, newest first.
                var items =
                    Ctx.History.GetHistoryItemIds().ToList().OrderByDescending(o => o.Created);
                if (items.Any())
                {
                    foreach (var item in items)
                    {
                        // The new design shows only the date-time. The old design shows the order
                        // date followed by the order total in parentheses, e.g. "date (42.5)".
                        if (Ctx.Settings.IsNewDesignEnabled)
                        {
                            lstOrders.Items.Add(new ListItem(item.Created.ToDateTimeStr(), item.Id.ToString()));
                        }
                        else
                        {
                            lstOrders.Items.Add(new ListItem(item.Created.ToOrderDate() + " (" + item.Total + ")", item.Id.ToString()));
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Appends a new literal on each call, so calling it twice shows the total twice.
		/// </summary>
		public void SetTotal(double total)
		{
		    if (Ctx.Settings.IsNewDesignEnabled)
		    {
		        phHistoryTotal.Controls.Add(
		            new LiteralControl(
		                Resource.RunTime.CysaRix_ShopingCart.Total + " <span class=\"redcol\">"
		                    + Ctx.Formatter.FormatPrice(total) + "</span>"));
		    }
		    else
		    {
		        phHistoryTotal.Controls.Add(new LiteralControl(Resource.RunTime.CysaRix_ShopingCart.Total + " " + Ctx.Formatter.FormatPrice(total)));
		    }
		}
				#endregion
    }
}
