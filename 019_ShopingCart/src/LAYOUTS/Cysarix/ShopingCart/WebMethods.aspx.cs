/*
 * Answers a request with a product price in two-decimal form. It builds a ProductsItem from the
 * size, type and prices request values and writes whatever its Price property yields for them.
 * Response.End raises ThreadAbortException, which is caught and ignored so a normal finish isn't
 * reported as an error; any other exception writes its message instead.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint;
using ShopingCart;
using System.Threading;

namespace ShopingCart.LAYOUTS.Cysarix.ShopingCart
{
    public class WebMethods : LayoutsPageBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {

                HttpRequest Request = Page.Request;

                ProductsItem p = new ProductsItem();
                p.Size = Request["size"];
                p.Type = Request["type"];
                p.Prices = Request["prices"];
                Page.Response.Write(Formatter.AddZeroToPrice(p.Price));
                // Ends the response by aborting the thread; the first catch below absorbs that
                // abort.
                Page.Response.End();
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (System.Exception ex)
            {
                Page.Response.Write(ex.Message);
                Page.Response.End();
            }
        }
    }
}
