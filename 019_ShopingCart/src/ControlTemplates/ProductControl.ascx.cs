/*
 * Renders one product in a given Mode, such as listing, details, cart, history, review or new
 * product. The markup binds to its properties, while OnPreRender decides which placeholders and
 * buttons show based on the mode, the admin permission and the new-design and bidding settings. It
 * then fills the size and type lists and data-binds. HelperFactory, Mode and Product must be set
 * before PreRender. ProductPrice is a plain holder for a price with its size, type and stock
 * counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using ShopingCart.Resource.RunTime;

namespace ShopingCart.ControlTemplates
{
    public class ProductPrice
    {
        public double Price;
        public string Size;
        public string Type;
        public int StockOld;
        public int Stock;
    }
    /// <summary>
    /// Product Control
    /// </summary>
    public class ProductControl : UserControl
    {
        protected PlaceHolder phCartInfo;
        protected PlaceHolder phBiddingMsg;
        protected DropDownList lstSizes;
        protected DropDownList lstTypes;
        protected PlaceHolder phBidding;
        protected PlaceHolder phRemoveFromCart;
        protected PlaceHolder phAddToCart;
        protected PlaceHolder phEditProduct;
        protected PlaceHolder phEditBidding;
        protected PlaceHolder phNewInfo;
        protected PlaceHolder phEditInfo;
        protected PlaceHolder phDeleteInfo;
        protected PlaceHolder phRemoveAllFromCart;

        public HelperFactory HelperFactory { get; set; }
        public ProductView Mode { get; set; }
        public ProductsEntity Product { get; set; }

        public string AddToCartBtnText
        {
            get
            {
                if (Mode == ProductView.Cart)
                {
                    // Cart mode reads the BtnAdd key through GetLoc1; all other modes read
                    // BtnAddToCart through GetLoc.
                    return HelperFactory.GetLoc1("BtnAdd");
                }
                return HelperFactory.GetLoc("BtnAddToCart");
            }
        }

        /// <summary>
        /// Stock for the product's currently chosen size and type.
        /// </summary>
        public string StockAmount => Product.GetProductStockAmount(Product.Size, Product.Type);

        public string GetStockAmountClass
        {
            get
            {
                // Stock below one yields no class: "0" gives "" and "3" gives "number".
                if (StockAmount.ParseAsInt() < 1) return "";
                return "number";
            }
        }
        public string ProductQuantity
        {
            get
            {
                // The quantity markup here, and the "hidden" class in HiddenClass, are returned
                // only in History and Review modes; other modes get empty strings.
                if (Mode == ProductView.History || Mode == ProductView.Review)
                    return this.Product.QuantityHtml;
                return "";
            }
        }
        public string HiddenClass
        {
            get
            {
                if (Mode == ProductView.History || Mode == ProductView.Review)
                    return "hidden";
                return "";
            }
        }
        public string ProductUrl
        {
            get
            {
                // New-product listings link to the NewProduct view; all other modes link to the
                // Product view.
                if (Mode == ProductView.NewProduct)
                    return HelperUrl.GetProductUrl(Page.Request.Url, Product.Id, WebPartView.NewProduct);
                return HelperUrl.GetProductUrl(Page.Request.Url, Product.Id, WebPartView.Product);
            }
        }
        public string EmptyImageUrl {
            get {
                // Image URLs containing "empty-pic" get the empty-image class, so ImageUrl must
                // not be null.
                if (!Product.ImageUrl.Contains("empty-pic")) return "photo-cart";
                return "empty-image";
            }
        }
        public string EmptyImageUrlHome
        {
            get {
                if (!Product.ImageUrl.Contains("empty-pic")) return "photo";
                return "empty-image";
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Bidding notices appear only in the listing, and a product gets both the ended and
            // the not-started notice if both flags are set. The new design puts the text in a
            // tooltip on an empty div; the old design writes it as plain text.
            if(Mode == ProductView.Products && Product.IsBiddingProduct)
            {
                if (Product.BiddingInfo.IsOver)
                {
                    if (HelperFactory.Settings.IsNewDesignEnabled)
                    {
                        HtmlGenericControl is_over_wrapper = new HtmlGenericControl("div");
                        is_over_wrapper.Attributes.Add("title", string.Format(CysaRix_ShopingCart_v1.errBidTime1,
                            Product.BiddingInfo.EndDate.ToDateTime().ToOrderDate()));
                        is_over_wrapper.Attributes.Add("class", "middle bidding is-over");
                        phBiddingMsg.Controls.Add(is_over_wrapper);
                    }
                    else
                    {
                        phBiddingMsg.Controls.Add(new LiteralControl(String.Format(CysaRix_ShopingCart_v1.errBidTime1,
                            Product.BiddingInfo.EndDate.ToDateTime().ToOrderDate())));
                    }
                }
                if (!Product.BiddingInfo.IsStarted)
                {
                    if (HelperFactory.Settings.IsNewDesignEnabled)
                    {
                        HtmlGenericControl not_started_wrapper = new HtmlGenericControl("div");
                        not_started_wrapper.Attributes.Add("title", string.Format(CysaRix_ShopingCart_v1.errBidTime,
                            Product.BiddingInfo.StartDate.ToDateTime().ToOrderDate()));
                        not_started_wrapper.Attributes.Add("class", "middle bidding not-started");
                        phBiddingMsg.Controls.Add(not_started_wrapper);
                    }
                    else
                    {
                        phBiddingMsg.Controls.Add(new LiteralControl(String.Format(CysaRix_ShopingCart_v1.errBidTime,
                            Product.BiddingInfo.StartDate.ToDateTime().ToOrderDate())));
                    }
                }
            }
            // Perm.IsViewAdmin decides whether the edit and info controls may show at all.
            if (HelperFactory.Perm.IsViewAdmin)
            {
                if (Mode == ProductView.Products || Mode == ProductView.NewProduct || Mode == ProductView.Details)
                {
                    // In listing, new-product and details modes, admins see the new-info block for
                    // normal products and the edit and delete info for bidding products.
                    phNewInfo.Visible = !Product.IsBiddingProduct;
                    phDeleteInfo.Visible = Product.IsBiddingProduct;
                    phEditInfo.Visible = Product.IsBiddingProduct;
                }
                else
                {
                    // In the new design, edit buttons stay as the markup sets them in Cart,
                    // History and Review; in every other case in this branch they are hidden.
                    if (!HelperFactory.Settings.IsNewDesignEnabled || (HelperFactory.Settings.IsNewDesignEnabled && Mode != ProductView.Cart && Mode != ProductView.History && Mode != ProductView.Review))
                    {
                        phEditBidding.Visible = false;
                        phEditProduct.Visible = false;
                    }
                }
            }
            else if (!HelperFactory.Settings.IsNewDesignEnabled || (HelperFactory.Settings.IsNewDesignEnabled && (Mode == ProductView.Products || Mode == ProductView.NewProduct)))
            {
                // Non-admins always lose the edit buttons in the old design, but in the new design
                // only in listing modes.
                phEditProduct.Visible = false;
                phEditBidding.Visible = false;
            }

            if (HelperFactory.Settings.IsNewDesignEnabled)
            {
                if (Mode == ProductView.Products)
                {
                    if (Product.IsBiddingProduct)
                    {
                        // An inactive auction keeps the bid button visible but disabled, and its
                        // data-action is removed so the markup renders it without the bid action.
                        if (!Product.BiddingInfo.IsActive) {
                            BtnBidDisabled = "disabled";
                            BtnBidAction = "";
                        }
                        phBidding.Visible = true;
                    }
                    else
                    {
                        phBidding.Visible = false;
                    }
                }

                if (Mode == ProductView.Cart || Mode == ProductView.History || Mode == ProductView.Review)
                {
                    // Cart info shows in Cart, History and Review. Remove buttons show only in
                    // Cart, are hidden in History and Review, and are left as the markup sets them
                    // elsewhere.
                    phCartInfo.Visible = true;
                }

                if (Mode == ProductView.Cart)
                {
                    phRemoveFromCart.Visible = true;
                    phRemoveAllFromCart.Visible = true;
                }
                else if (Mode == ProductView.History || Mode == ProductView.Review)
                {
                    phRemoveFromCart.Visible = false;
                    phRemoveAllFromCart.Visible = false;
                }

                // Add to cart needs a buying mode and a purchasable product.
                phAddToCart.Visible = (Mode == ProductView.Products || Mode == ProductView.Details || Mode == ProductView.Cart) && Product.CanPurchase;
            }
            else
            {
                // The old design shows the bidding panel only for active auctions instead of
                // disabling the button.
                phBidding.Visible = Mode == ProductView.Products && Product.IsBiddingProduct && Product.BiddingInfo.IsActive;
                phCartInfo.Visible = Mode == ProductView.Cart || Mode == ProductView.History || Mode == ProductView.Review;
                phRemoveFromCart.Visible = Mode == ProductView.Cart;
                phAddToCart.Visible = (Mode == ProductView.Products || Mode == ProductView.Details || Mode == ProductView.Cart) && Product.CanPurchase;
            }

            // This runs after the design branches, so a disabled bidding setting overrides the
            // visibility set above.
            if (!HelperFactory.Settings.IsBiddingEnabled)
            {
                if (!HelperFactory.Settings.IsNewDesignEnabled || (HelperFactory.Settings.IsNewDesignEnabled && (Mode == ProductView.Products || Mode == ProductView.NewProduct)))
                {
                    phEditBidding.Visible = false;
                }
                if (!HelperFactory.Settings.IsNewDesignEnabled || (HelperFactory.Settings.IsNewDesignEnabled && Mode == ProductView.Products))
                {
                    phBidding.Visible = false;
                }
            }

            if (Product.SizesList.Count > 0)
            {
                // The lists are cleared and refilled on every render so that items restored from
                // view state are not doubled.
                lstSizes.Items.Clear();
                lstSizes.Items.AddRange(Product.SizesList.Select(s => new System.Web.UI.WebControls.ListItem(s)).ToArray());
                // Size and type are locked in Cart, Review and History, and for bidding products.
                lstSizes.Enabled = Mode != ProductView.Cart && Mode != ProductView.Review && Mode != ProductView.History && !Product.IsBiddingProduct;
                lstSizes.SelectValueSafe(Product.Size, true);
                lstSizes.Visible = true;
            }
            else
            {
                lstSizes.Visible = false;
            }
            if (Product.TypesList.Count > 0)
            {
                lstTypes.Items.Clear();
                lstTypes.Items.AddRange(Product.TypesList.Select(t => new System.Web.UI.WebControls.ListItem(t)).ToArray());
                lstTypes.Enabled = Mode != ProductView.Cart && Mode != ProductView.Review && Mode != ProductView.History && !Product.IsBiddingProduct;
                lstTypes.SelectValueSafe(Product.Type, true);
                lstTypes.Visible = true;
            }
            else
            {
                lstTypes.Visible = false;
            }

            base.OnPreRender(e);
            // DataBind runs last so binding expressions see the final BtnBid values and
            // visibility.
            this.DataBind();
        }

        /// <summary>
        /// By default the bid button carries the lcaBid data-action and no disabled attribute;
        /// OnPreRender clears the action and disables the button for inactive auctions in the new
        /// design.
        /// </summary>
        public string BtnBidDisabled = "", BtnBidAction = @"data-action=""lcaBid""";
    }
}
