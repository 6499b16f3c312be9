/*
 * Shows one order's details and lets its status be changed. Init fills placeholders with the
 * customer name, login, order date, formatted totals, contact fields and payment details. OnLoad
 * wires the Save button to write the chosen status back and submit it. Ctx and Order must be set
 * and Init called on every request, because the literal controls it adds are not kept between
 * postbacks.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ShopingCart.Controls.ListHelpers;

namespace ShopingCart.ControlTemplates.Cysarix.Shopping.Cart
{
    public class OrderControls : UserControl
    {
        protected PlaceHolder phName;
        protected PlaceHolder phLogin;
        protected PlaceHolder phDate;
        protected PlaceHolder phFields;
        protected PlaceHolder phPayment;
        protected PlaceHolder phTotals;
        protected DropDownList lstStatuses;
        protected Button btnSave;

        public HelperFactory Ctx { get; set; }
        public HistoryItem Order { get; set; }

        public void Init()
        {
            if (!Page.IsPostBack)
            {
                // Statuses are listed only on the first load; on postbacks the list keeps its
                // items and selection from view state.
                var values = EnumUtils.GetValues<OrderStatus>();
                lstStatuses.Items.AddRange(values.Select(s => new System.Web.UI.WebControls.ListItem(s.ToString())).ToArray());
                lstStatuses.SelectValueSafe(Order.Status, true);
            }
            // The order's products are totalled by Ctx.Products and shown as a price formatted by
            // Ctx.Formatter.
            phTotals.Controls.Add(new LiteralControl(Ctx.Formatter.FormatPrice(Ctx.Products.GetTotals(Order.Products))));
            phName.Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(Order.AuthorValue.LookupValue)));
            phLogin.Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(Order.AuthorValue.User.LoginName)));
            // Created must have a value here, since .Value is read directly.
            phDate.Controls.Add(new LiteralControl(Order.Created.Value.ToOrderDate()));
            // The text is encoded first, then the encoded break tags are turned back into real
            // ones, so only line breaks pass through as markup.
            phFields.Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(Order.Email)?.Replace("&lt;br&gt;", "<br>")));

            if (!string.IsNullOrEmpty(Order.PaymentDetails))
            {
                var div = new System.Web.UI.HtmlControls.HtmlGenericControl("span");
                div.InnerHtml = Order.PaymentDetails;
                phPayment.Controls.Add(div);
            }
        }

        protected override void OnLoad(EventArgs args)
        {
            btnSave.Click += (sender, e) => {
                Order.Status = lstStatuses.SelectedValue;
                Ctx.EntityContext.SubmitChanges();
                lstStatuses.SelectValueSafe(Order.Status, true);
            };
        }
    }
}
