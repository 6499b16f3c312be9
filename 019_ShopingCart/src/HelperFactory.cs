/*
 * Builds the shared context that the shopping cart's controls and helpers work through. A
 * HelperFactory resolves the site URL (a URL passed to its constructor, else the current
 * SharePoint web) and opens an EntitiesDataContext on it at first use, unless a caller assigns
 * one. It also creates each Helper* object lazily, passing itself, so helpers reach one another
 * and the same data context through it. Its Load* methods create user controls from the
 * Cysarix.Shopping.Cart templates through one cached Page, some choosing between old and new
 * templates by Settings.IsNewDesignEnabled, and hand the factory to each control. DebugTextWriter
 * keeps written text as separate entries that GetLog joins and turns into HTML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Linq;
using ShopingCart.Controls.Helpers;
using ShopingCart.Controls.ListHelpers;

using ShopingCart.ControlTemplates;
using ShopingCart.ControlTemplates.Cysarix.Shopping.Cart;
using ProductControl = ShopingCart.ControlTemplates.ProductControl;
using RE = ShopingCart.Resource.RunTime.CysaRix_ShopingCart;
using RE1 = ShopingCart.Resource.RunTime.CysaRix_ShopingCart_v1;

namespace ShopingCart
{
    /// <summary>
    /// Hub object passed to every helper and loaded control; state cached here (URL, data context,
    /// helpers, page) is shared by everything created from the same instance.
    /// </summary>
    public class HelperFactory
    {
        /// <summary>
        /// App-relative folder that each Load* method prefixes to a template file name;
        /// Page.LoadControl resolves the leading "~".
        /// </summary>
        private const string ControlPathBase = "~/_controltemplates/Cysarix.Shopping.Cart/";
        public bool IsSP2010 = false;
        public bool IsDebug = false;
        /// <summary>
        /// Backing writer for GetLog; while it is null, GetLog returns null instead of an empty
        /// string.
        /// </summary>
        private DebugTextWriter _log;
        private SetError _errorWriter;
        /// <summary>
        /// Filled only by the url constructor, and when non-empty it takes precedence over the
        /// SharePoint context in WebUrl.
        /// </summary>
        private string _failoverWebUrl;
        public string PageUrl;
        private EntitiesDataContext _entityContext;
        private HelperProduct _helperProduct;
        private HelperCategory _helperCategory;
        private HelperSubcategory _helperSubcategory;
        private HelperCart _helperCart;
        private HelperApprover _helperApprovers;
        private HelperBidding _helperBidding;
        private HelperHistory _helperHistory;
        private HelperSettings _helperSettings;
        private HelperFormatter _helperFormatter;
        private HelperOrderNow _helperOrderNow;

        private Page _page;

        public SetError ErrorWriter
        {
            // Returns a do-nothing delegate when none is set, so callers can invoke ErrorWriter
            // without a null check.
            get { return _errorWriter ?? delegate { }; }
            set { _errorWriter = value; }
        }

        public string WebUrl
        {
            get
            {
                // An explicit URL wins. An empty or null one falls through to the current
                // SharePoint web.
                if (!string.IsNullOrEmpty(_failoverWebUrl))
                    return _failoverWebUrl;
                if (SPContext.Current != null)
                    return SPContext.Current.Web.Url;

                // Reached only outside a SharePoint request with no usable URL given, so the
                // result is null or empty.
                return _failoverWebUrl;
            }
        }

        public EntitiesDataContext EntityContext
        {
            // Built from WebUrl at first access, so the URL in effect at that moment fixes the
            // site for the rest of this factory's life.
            get { return _entityContext ?? (_entityContext = new EntitiesDataContext(WebUrl)); }
            set { _entityContext = value; }
        }

        public HelperProduct Products
        {
            // Each helper below is created at first access with this factory and then reused. All
            // of them therefore share EntityContext, Settings and the other helpers.
            get { return _helperProduct ?? (_helperProduct = new HelperProduct(this)); }
        }

        public HelperCategory Category
        {
            get { return _helperCategory ?? (_helperCategory = new HelperCategory(this)); }
        }

        public HelperSubcategory Subcategory
        {
            get { return _helperSubcategory ?? (_helperSubcategory = new HelperSubcategory(this)); }
        }

        public HelperCart Cart
        {
            get { return _helperCart ?? (_helperCart = new HelperCart(this)); }
        }

        public HelperApprover Approvers
        {
            get { return _helperApprovers ?? (_helperApprovers = new HelperApprover(this)); }
        }

        public HelperBidding Bidding
        {
            get { return _helperBidding ?? (_helperBidding = new HelperBidding(this)); }
        }

        public HelperHistory History
        {
            get { return _helperHistory ?? (_helperHistory = new HelperHistory(this)); }
        }

        public HelperSettings Settings
        {
            get { return _helperSettings ?? (_helperSettings = new HelperSettings(this)); }
        }

        public HelperFormatter Formatter
        {
            get { return _helperFormatter ?? (_helperFormatter = new HelperFormatter(this)); }
        }

        public HelperOrderNow OrderNow
        {
            get { return _helperOrderNow ?? (_helperOrderNow = new HelperOrderNow(this)); }
        }

        public bool SP2013AsyncFix = true;

        /// <summary>
        /// Created eagerly with each factory, unlike the lazily built helpers above.
        /// </summary>
        public HelperPermissions Perm = new HelperPermissions();

        public HelperFactory()
        {
            Init();
        }

        public HelperFactory(string url)
        {
            _failoverWebUrl = url;
            Init();
        }

        public void Dispose()
        {
            // Goes through the EntityContext property, so a call before any data access first
            // builds a context for WebUrl and then disposes it.
            EntityContext.Dispose();
        }

        public string GetLog()
        {
            if (_log != null)
            {
                // HTML-escape before turning newlines into <br>, or the inserted tags would be
                // escaped too. Each '>' also gets a line break, so a logged "a<b>" shows as
                // "a&lt;b&gt;<br>". Entries are joined with newlines first, so each entry starts
                // on its own line.
                return _log.GetLog(Environment.NewLine).Replace("<", "&lt;").Replace(">", "&gt;" + Environment.NewLine)
                    .Replace(Environment.NewLine, "<br>");
            }

            return null;
        }


        /// <summary>
        /// Looks the key up in the CysaRix_ShopingCart resources for that class's Culture;
        /// ResourceManager.GetString returns null for an unknown key.
        /// </summary>
        public string GetLoc(string name)
        {
            return RE.ResourceManager.GetString(name, RE.Culture);
        }

        /// <summary>
        /// Same lookup against the CysaRix_ShopingCart_v1 resource set, which is read independently
        /// of GetLoc's.
        /// </summary>
        public string GetLoc1(string name)
        {
            return RE1.ResourceManager.GetString(name, RE1.Culture);
        }


        private void Init()
        {
        }

        /// <summary>
        /// The request's page (a bare Page outside a page request) is cached as the host for
        /// LoadControl, so the same instance loads every control. Mono keeps the loading page as a
        /// control's Page once it is added elsewhere, so the loader must be the page it is shown on.
        /// </summary>
        public Page Page
        {
            // If there is no HttpContext, or its handler is not a Page, the chain yields null and
            // a new Page is created. Whichever page is chosen first is kept for every later load.
            get { return _page = _page ?? System.Web.HttpContext.Current?.Handler as Page ?? new Page(); }
        }

        /// <summary>
        /// Not filled in by this class; callers assign it.
        /// </summary>
        public System.Web.SessionState.HttpSessionState Session { get; set; }

        /// <summary>
        /// Template choice: with the new design, Details and NewProduct use
        /// ProductControlDetails.ascx and every other mode uses ProductControlHome.ascx. With the
        /// old design, ProductControl.ascx serves all modes. Each template must derive from
        /// ProductControl, or the cast throws InvalidCastException.
        /// </summary>
        public Control LoadControlProduct(ProductsEntity product, ProductView mode)
        {
            ProductControl control;
            if (Settings.IsNewDesignEnabled)
            {
                if (mode == ProductView.Details || mode == ProductView.NewProduct)
                {
                    control = (ProductControl)Page.LoadControl(ControlPathBase + "ProductControl/ProductControlDetails.ascx");
                }
                else
                {
                    control = (ProductControl)Page.LoadControl(ControlPathBase + "ProductControl/ProductControlHome.ascx");
                }
            }
            else
            {
                control = (ProductControl)Page.LoadControl(ControlPathBase + "ProductControl/ProductControl.ascx");
            }
            
            // The factory, product and mode are assigned on the returned instance only after
            // LoadControl has created it.
            control.HelperFactory = this;
            control.Product = product;
            control.Mode = mode;
            return control;
        }

        public Control LoadControlProductCart(ProductsEntity product, ProductView mode)
        {
            // Uses a single cart-specific template whatever the design setting, with the same
            // three assignments as LoadControlProduct.
            var control = (ProductControl)Page.LoadControl(ControlPathBase + "ProductControl/ProductControlCart.ascx");
            control.HelperFactory = this;
            control.Product = product;
            control.Mode = mode;
            return control;
        }

        /// <summary>
        /// Picks CartControlsNew.ascx or CartControls.ascx by the design setting and passes in the
        /// cart items, their precomputed total and the web part view.
        /// </summary>
        public Control LoadCartControls(List<ProductsEntity> cart, double totals, WebPartView view)
        {
            CartControls control;
            if (Settings.IsNewDesignEnabled)
            {
                control = (CartControls)Page.LoadControl(ControlPathBase + "CartControlsNew.ascx");
            }
            else
            {
                control = (CartControls)Page.LoadControl(ControlPathBase + "CartControls.ascx");
            }
            
            control.Ctx = this;
            control.Totals = totals;
            control.Cart = cart;
            control.View = view;
            return control;
        }

        public Control LoadPayPalReview(double totals)
        {
            // Receives the total already computed by the caller; the control does not get the cart
            // list itself.
            var control = (PayPalReview)Page.LoadControl(ControlPathBase + "PayPalReview.ascx");
            control.Ctx = this;
            control.Totals = totals;
            return control;
        }

        public Control LoadOrderNowEdit()
        {
            var control = (OrderNowEdit)Page.LoadControl(ControlPathBase + "OrderNowEdit.ascx");
            control.Ctx = this;
            return control;
        }

        public Control LoadOrderNow()
        {
            var control = (OrderNow)Page.LoadControl(ControlPathBase + "OrderNow.ascx");
            control.Ctx = this;
            return control;
        }

        public Control LoadCartAdd(ProductView mode)
        {
            var control = (CartAdd)Page.LoadControl(ControlPathBase + "CartAdd.ascx");
            control.Ctx = this;
            control.Mode = mode;
            return control;
        }

        public Control LoadCartRemove()
        {
            var control = (CartRemove)Page.LoadControl(ControlPathBase + "CartRemove.ascx");
            control.Ctx = this;
            return control;
        }

        public Control LoadMakeBid()
        {
            var control = (MakeBid)Page.LoadControl(ControlPathBase + "MakeBid.ascx");
            control.Ctx = this;
            return control;
        }

        public Control LoadGallery()
        {
            var control = (Gallery)Page.LoadControl(ControlPathBase + "Gallery.ascx");
            control.Ctx = this;
            return control;
        }

        public Control LoadSettsPayPal()
        {
            var control = (SettsPayPal)Page.LoadControl(ControlPathBase + "SettsPayPal.ascx");
            control.Ctx = this;
            return control;
        }

        public Control LoadSettsGeneral()
        {
            var control = (SettsGeneral)Page.LoadControl(ControlPathBase + "SettsGeneral.ascx");
            control.Ctx = this;
            return control;
        }

        /// <summary>
        /// Settings is read on every call, so a change to the design setting takes effect on the
        /// next control loaded.
        /// </summary>
        public Control LoadSearchControls()
        {
            SearchControls control;
            if (Settings.IsNewDesignEnabled)
            {
                control = (SearchControls)Page.LoadControl(ControlPathBase + "SearchControlsNew.ascx");
            }
            else
            {
                control = (SearchControls)Page.LoadControl(ControlPathBase + "SearchControls.ascx");
            }
            control.Ctx = this;
            return control;
        }

        public Control LoadHistoryControls()
        {
            HistoryControls control;
            if (Settings.IsNewDesignEnabled)
            {
                control = (HistoryControls)Page.LoadControl(ControlPathBase + "HistoryControlsNew.ascx");
            }
            else
            {
                control = (HistoryControls)Page.LoadControl(ControlPathBase + "HistoryControls.ascx");
            }
            control.Ctx = this;
            return control;
        }

        public Control LoadLogControls()
        {
            var control = (Logs)Page.LoadControl(ControlPathBase + "Logs.ascx");
            control.Ctx = this;
            return control;
        }

        public Control LoadEditPrice()
        {
            var control = (EditPrice)Page.LoadControl(ControlPathBase + "EditPrice.ascx");
            control.Ctx = this;
            return control;
        }

        /// <summary>
        /// The history item is handed to the control as its Order before it is returned.
        /// </summary>
        public Control LoadOrderControls(HistoryItem order)
        {
            var control = (OrderControls)Page.LoadControl(ControlPathBase + "OrderControls.ascx");
            control.Ctx = this;
            control.Order = order;
            return control;
        }

        /// <summary>
        /// The cart item count is passed in rather than read from the cart, so the caller decides
        /// what number the menu shows.
        /// </summary>
        public Control LoadMenu(int cartProductsNumber)
        {
            Menu control;
            if (Settings.IsNewDesignEnabled)
            {
                control = (Menu)Page.LoadControl(ControlPathBase + "MenuNew.ascx");
            }
            else
            {
                control = (Menu)Page.LoadControl(ControlPathBase + "Menu.ascx");
            }
            control.Ctx = this;
            control.CartProductsNumber = cartProductsNumber;
            return control;
        }

        public Control LoadPagination()
        {
            Pagination control;
            if (Settings.IsNewDesignEnabled)
            {
                control = (Pagination)Page.LoadControl(ControlPathBase + "PaginationNew.ascx");
            }
            else
            {
                control = (Pagination)Page.LoadControl(ControlPathBase + "Pagination.ascx");
            }
            control.Ctx = this;
            return control;
        }
    }

    /// <summary>
    /// TextWriter that records each Write call as one list entry instead of building a continuous
    /// stream of characters.
    /// </summary>
    class DebugTextWriter : TextWriter
    {
        private List<string> _log = new List<string>();

        /// <summary>
        /// Joins entries in write order with the given separator; with no entries it returns an
        /// empty string.
        /// </summary>
        public string GetLog(string separator)
        {
            return String.Join(separator, _log.ToArray());
        }

        /// <summary>
        /// Keeps only the requested slice. For example, buffer "hello" with index 1 and count 3
        /// stores "ell" as one entry.
        /// </summary>
        public override void Write(char[] buffer, int index, int count)
        {
            _log.Add(
                String.Join("", buffer.Skip(index).Take(count).Select(s => s.ToString()).ToArray()));
        }

        /// <summary>
        /// Stores the string as given; a null value is added as a null entry, which String.Join
        /// renders as empty.
        /// </summary>
        public override void Write(string value)
        {
            _log.Add(value);
        }

        public override Encoding Encoding
        {
            get
            {
                // Only reported to callers that ask; entries are kept as .NET strings, so no
                // encoding is applied to them.
                return Encoding.Default;
            }
        }

    }
}
