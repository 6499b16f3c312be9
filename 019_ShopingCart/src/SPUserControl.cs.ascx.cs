using System.Web.UI.WebControls;
using ShopingCart.ControlTemplates.Cysarix.Shopping.Cart;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using ShopingCart.ControlTemplates;
using ShopingCart.Controls.ListHelpers;
using ShopingCart.Resource.RunTime;
using System.Web.UI.HtmlControls;


namespace ShopingCart
{
    /// <summary>
    /// Page body of the web part: builds the forms and controls for the view named in the URL
    /// during init, fills them on load, and reports failures into a hidden field instead of
    /// throwing.
    /// </summary>
    public class ShopingCartUserControl : UserControl
    {
        public HelperFactory Ctx;

        protected HtmlGenericControl divLicense;
        protected PlaceHolder phAdminTopbar;
        protected PlaceHolder phEditPayPal;
        protected PlaceHolder phLogBtns;
        protected PlaceHolder phMenu;
        protected UpdatePanel updMain;
        protected HiddenField hdnError;
        protected HiddenField hdnLog1;
        protected HiddenField hdnLog2;
        protected PlaceHolder phControls;
        protected PlaceHolder contProducts;
        protected PlaceHolder phPagination;
        protected HtmlGenericControl contError;
        protected PlaceHolder phForms;

        public SearchControls SearchControl { get; set; }

        public HistoryControls HistoryControl { get; set; }

        public Pagination Pagination { get; set; }

        /// <summary>
        /// Control updates after postback
        /// </summary>
        private void DoInit()
        {

            // Errors raised by helpers are appended to hdnError, so several messages from one
            // request pile up in the same field.
            Ctx = new HelperFactory { ErrorWriter = (msg) => { hdnError.Value += msg; } };

            // Reads Settings once up front so it is loaded before the permission and PayPal checks
            // below use it.
            var dummy = Ctx.Settings;
            //Check permission
            phAdminTopbar.Visible = Ctx.Perm.IsViewAdmin;
            phEditPayPal.Visible = Ctx.Settings.IsPayPalEnabled;

            //Setup view controls
            if (Ctx.Perm.IsViewAdmin)
            {
                phForms.Controls.Add(Ctx.LoadOrderNowEdit());
                phForms.Controls.Add(Ctx.LoadSettsGeneral());
                // On SP2010 PayPal is switched off before the check below, so the PayPal settings
                // form is never added there.
                if (Ctx.IsSP2010)
                    Ctx.Settings.IsPayPalEnabled = false;
                if (Ctx.Settings.IsPayPalEnabled)
                    phForms.Controls.Add(Ctx.LoadSettsPayPal());

                if (Ctx.IsDebug)
                    phForms.Controls.Add(Ctx.LoadLogControls());
            }
            //Common
            if (HelperUrl.IsView(this.Request, WebPartView.Product) ||
                    HelperUrl.IsView(this.Request, WebPartView.Products) ||
                    HelperUrl.IsView(this.Request, WebPartView.NewProduct))
            {
                phForms.Controls.Add(Ctx.LoadCartAdd(ProductView.Products));
                phForms.Controls.Add(Ctx.LoadEditPrice());
                if (Ctx.Settings.IsBiddingEnabled)
                    phForms.Controls.Add(Ctx.LoadMakeBid());
            }

            // SearchControl and Pagination are only created for the Products view; ShowProducts
            // relies on them being non-null, and DoLoad only calls it for the products view.
            if (HelperUrl.IsView(this.Request, WebPartView.Products))
            {
                //search controls
                phControls.Controls.Add(SearchControl = (SearchControls)Ctx.LoadSearchControls());
                //Pagination
                phPagination.Controls.Add(Pagination = (Pagination)Ctx.LoadPagination());
            }

            if (HelperUrl.IsView(this.Request, WebPartView.Cart))
            {
                phForms.Controls.Add(Ctx.LoadCartRemove());
                phForms.Controls.Add(Ctx.LoadCartAdd(ProductView.Cart));
            }
            if (HelperUrl.IsView(this.Request, WebPartView.Cart) ||
                    HelperUrl.IsView(this.Request, WebPartView.PayPalReview))
            {
                phForms.Controls.Add(Ctx.LoadOrderNow());
            }
            // HistoryControl is only created here, and ShowHistory needs it to be set.
            if (HelperUrl.IsView(this.Request, WebPartView.History))
            {
                //History controls
                phControls.Controls.Add(HistoryControl = (HistoryControls)Ctx.LoadHistoryControls());
            }

            //gallery controls
            phForms.Controls.Add(Ctx.LoadGallery());
            //Menu
            phMenu.Controls.Add(Ctx.LoadMenu(Ctx.Cart.GetCartCount()));

            // Log buttons stay hidden whatever was added above.
            phLogBtns.Visible = false;
        }

        public string StyleHref { 
            get
            {
                return Ctx.Settings.IsNewDesignEnabled ? "/_layouts/Cysarix.ShopingCart/styles/shoppingcartnew.css?v=1" : "/_layouts/Cysarix.ShopingCart/styles/shoppingcartold.css?v=1";
            }
        }

        public string TransparentSep { get
        {
            return Ctx.Settings.IsNewDesignEnabled ? "transparent" : "";
        } }

        #region OnInit

        /// <summary>
        /// Controls are created in OnInit so they exist before postback data and events are
        /// applied; any exception is written to hdnError so the page still renders.
        /// </summary>
        protected override void OnInit(System.EventArgs e)
        {
            try
            {
                DoInit();
            }
            catch (Exception ex)
            {
                hdnError.Value += ex.ToDetailedString();
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Load failures are collected in hdnError the same way as init failures.
        /// </summary>
        protected override void OnLoad(System.EventArgs e)
        {
            try
            {
                DoLoad();
            }
            catch (Exception ex)
            {
                hdnError.Value += ex.ToDetailedString();
            }
        }

        private void DoLoad()
        {
            // The license control is always inserted first; once the license has expired, no view
            // content is loaded and the controls made for the view are hidden, so only the notice shows.
            divLicense.Controls.AddAt(0, new LicenseProvider());
            if (LicenseProvider.IsLicenseExpired())
            {
                phAdminTopbar.Visible = phMenu.Visible = phControls.Visible = phPagination.Visible = phForms.Visible = false;
                return;
            }

            //either or
            if (HelperUrl.IsProductsView(this.Request))
                ShowProducts();
            else if (HelperUrl.IsCartView(this.Request))
                ShowCart();
            else if (HelperUrl.IsView(this.Request, WebPartView.PayPalReview))
                ShowCartReview();
            else if (HelperUrl.IsProductView(this.Request))
                ShowProduct(HelperUrl.GetPId(this.Request).ParseAsInt(), ProductView.Details);
            else if (HelperUrl.IsNewProductView(this.Request))
                ShowProduct(HelperUrl.GetPId(this.Request).ParseAsInt(), ProductView.NewProduct);
            else if (HelperUrl.IsHistoryView(this.Request))
                ShowHistory();
            else if (HelperUrl.IsView(this.Request, WebPartView.Order) && Ctx.Perm.IsAdmin)
                ShowOrderDetail();
            else if (HelperUrl.IsView(this.Request, WebPartView.PayPalError))
                contError.InnerText = Request["Desc"];
        }

        protected override void OnPreRender(EventArgs e)
        {
            try
            {
                DoPreRender();
            }
            catch (Exception ex)
            {
                hdnError.Value += ex.ToDetailedString();
            }
        }

        /// <summary>
        /// Control updates after postback
        /// </summary>
        private void DoPreRender()
        {
            // Update is called after the log is stored, so the refreshed log travels back with the
            // partial postback.
            string log = Ctx.GetLog();
            hdnLog1.Value = log;
            updMain.Update();

            this.DataBind();

            // Ctx is disposed last, once binding is done, because DataBind still reads Settings
            // through StyleHref and TransparentSep.
            Ctx.Dispose();
        }

        #endregion

        #region Control specific

        private void ShowProducts()
        {
            // Search state comes from the URL only on the first request; on postback the controls
            // keep what the user entered.
            if (!IsPostBack)
            {
                SearchControl.SearchParameters = SearchControl.GetSearchParameters(HelperUrl.GetSearchParameters(this.Page.Request));
                SearchControl.FillSearchControls(SearchControl.SearchParameters);
            }

            SearchControl.Init();

            // Paging restarts at page 1 once the search differs from the URL. An empty URL with
            // empty search counts as unchanged, so plain paging keeps its page number.
            var recreateParameters = SearchControl.SearchParameters.ToSearchParametersString() != HelperUrl.GetSearchParameters(this.Page.Request) &&
                                    !(HelperUrl.GetSearchParameters(this.Page.Request) == string.Empty && SearchControl.IsEmptySearchParameters());
            var pagenum = recreateParameters ? 1 : HelperUrl.GetPage(this.Page.Request).ParseAsInt();
            var productsPerPage = Ctx.Settings.ProductsPerPage.ParseAsInt();

            var productsWithTotal = Ctx.Products.GetProducts(SearchControl.Category, SearchControl.Subcategory, SearchControl.OrderBy, SearchControl.SearchPatterns, pagenum, productsPerPage);
            var products = productsWithTotal.Products.ToList();

            // Ceiling division: 25 products at 10 per page gives 2 + 1 = 3 pages. A
            // ProductsPerPage of zero would throw here.
            var totalNum = productsWithTotal.TotalNumber / productsPerPage + (productsWithTotal.TotalNumber % productsPerPage > 0 ? 1 : 0);
            // An empty search passes "" so pager links carry no search parameters.
            Pagination.Init(pagenum, productsPerPage, totalNum, SearchControl.IsEmptySearchParameters() ? "" : SearchControl.SearchParameters.ToSearchParametersString());

            if (!products.Any())
            {
                contProducts.Controls.Add(new LiteralControl(CysaRix_ShopingCart.SadFaceNoProducts));
                return;
            }

            AddProducts(products, ProductView.Products);
        }

        private void ShowProduct(int id, ProductView productView)
        {
            var product = Ctx.Products.GetProduct(id);
            // An unknown id renders nothing, with no message.
            if (product == null)
                return;
            AddProducts(new[] { new ShopingCart.ControlTemplates.ProductsEntity(Ctx, product) }, productView);
        }

        /// <summary>
        /// Unlike ShowCart, an empty cart still gets the review and PayPal controls, with totals
        /// taken over an empty list.
        /// </summary>
        private void ShowCartReview()
        {
            var products = Ctx.Cart.GetCart().ToList();
            foreach (var product in products)
            {
                if (Ctx.Settings.IsNewDesignEnabled)
                {
                    contProducts.Controls.Add(Ctx.LoadControlProductCart(product, ProductView.Review));
                }
                else
                {
                    contProducts.Controls.Add(Ctx.LoadControlProduct(product,ProductView.Review));
                }
                
            }

            phControls.Controls.Add(Ctx.LoadCartControls(products, Ctx.Products.GetTotals(products), WebPartView.PayPalReview));
            phControls.Controls.Add(Ctx.LoadPayPalReview(Ctx.Products.GetTotals(products)));
        }

        private void ShowCart()
        {
            var products = Ctx.Cart.GetCart().ToList();
            if (!products.Any())
            {
                contProducts.Controls.Add(new LiteralControl(CysaRix_ShopingCart.SadFaceNoCart));
                // The cart controls are hidden when there is nothing to order.
                phControls.Visible = false;
                return;
            }

            foreach (var product in products)
            {
                if (Ctx.Settings.IsNewDesignEnabled)
                {
                    contProducts.Controls.Add(Ctx.LoadControlProductCart(product, ProductView.Cart));
                }
                else
                {
                    contProducts.Controls.Add(Ctx.LoadControlProduct(product, ProductView.Cart));
                }
            }
                

            phControls.Controls.Add(Ctx.LoadCartControls(products, Ctx.Products.GetTotals(products), WebPartView.Cart));
        }

        private void ShowHistory()
        {
            HistoryControl.Init();

            // An order number of zero or less means no order is selected, so the no-orders message
            // is shown.
            if (HistoryControl.SelectedOrder <= 0)
            {
                phControls.Visible = false;
                contProducts.Controls.Add(new LiteralControl(CysaRix_ShopingCart.SadFaceNoOrders));
                return;
            }

            var item = Ctx.History.GetHistoryItem(HistoryControl.SelectedOrder);
            if (item == null)
                return;

            foreach (var product in item.Products)
            {
                if (Ctx.Settings.IsNewDesignEnabled)
                {
                    contProducts.Controls.Add(Ctx.LoadControlProductCart(product, ProductView.History));
                }
                else
                {
                    contProducts.Controls.Add(Ctx.LoadControlProduct(product, ProductView.History));
                }
            }
            HistoryControl.SetTotal(Ctx.Products.GetTotals(item.Products));
        }

        private void ShowOrderDetail()
        {
            int orderId = HelperUrl.GetPId(Request).ParseAsInt();

            var item = Ctx.History.GetHistoryItem(orderId);
            if (item == null)
                return;

            foreach (var product in item.Products)
            {
                // Order detail always uses the classic product control, whatever the design
                // setting.
                contProducts.Controls.Add(Ctx.LoadControlProduct(product, ProductView.History));
            }

            // Init is called once the control is on the page, so that the statuses it lists on
            // the first request are kept in its view state for the status change's postback.
            var orderControls = (OrderControls)Ctx.LoadOrderControls(item);
            phControls.Controls.Add(orderControls);
            orderControls.Init();
        }

        private void AddProducts(IEnumerable<ProductsEntity> products, ProductView view)
        {
            foreach (var product in products)
            {
                contProducts.Controls.Add(Ctx.LoadControlProduct(product, view));
            }
        }

        #endregion
    }
}
