/*
 * Manages the current user's cart rows. Each row is keyed by the original user's login name in
 * Title plus product id, size and type. AddToCart checks the product through the Products helper,
 * merges into an existing row or stages a new one, and checks availability and stock against the
 * resulting total before submitting. RemoveFromCart decrements a row and deletes it at zero.
 * GetCart builds ProductsEntity copies per row and keeps them in Cart, and GetCartCount sums their
 * quantities.
 */
namespace ShopingCart.Controls.ListHelpers {
    #region using

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using ShopingCart.ControlTemplates;
    using LAYOUTS.Cysarix.ShopingCart;
    using Resource.RunTime;

    #endregion

    /// <summary>
    /// Helper class for Cart List.
    /// </summary>
    public class HelperCart : HelperBase {
        #region constructor

        public HelperCart(HelperFactory helperFactory) : base(helperFactory) { }

        #endregion

        /// <summary>
        /// This is filled once by GetCart. Later calls return the same list until it is set to null
        /// again.
        /// </summary>
        public List<ProductsEntity> Cart { get; set; }

        /// <summary>
        /// Check if  something in cart.
        /// </summary>
        /// <returns></returns>
        public bool Any() {
            // True when at least one row has Title equal to the original user's login name.
            return EntityContext.Cart.Any(c => c.Title == Ctx.Perm.OriginalUser.LoginName);
        }

        /// <summary>
        /// Add products to cart.
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="quantity"></param>
        /// <param name="size"></param>
        /// <param name="type"></param>
        /// <returns>Current amount of products to add.</returns>
        public object AddToCart(int productId, int quantity, string size, string type) {
            // A product id of 0 or a quantity of zero or less is rejected before any lookup.
            if (0 == productId || 0 >= quantity) {
                return new StrErrorResult(CysaRix_ShopingCart_v1.errWrongValue);
            }
            // Empty size or type becomes "-", so lookups match rows stored with that placeholder.
            if (String.IsNullOrEmpty(size)) { size = "-"; }
            if (String.IsNullOrEmpty(type)) { type = "-"; }

            ProductsItem dbProduct = Ctx.Products.GetProduct(productId);
            if (null==dbProduct) {
                return new StrErrorResult("Product does not exist.");
            }
            ProductsEntity product = new ProductsEntity(Ctx, dbProduct);
            if (!product.CanPurchase) {
                return new StrErrorResult("You cannot purchase this product.");
            }

            CartItem newCartItem = null;
            int realQuantity = quantity;

            // A row matches only when user, product, size and type are all equal. The same product
            // in another size is a separate row.
            CartItem cartItem = EntityContext.Cart.FirstOrDefault(c=>c.Title == Ctx.Perm.OriginalUser.LoginName && c.ProductId==productId && c.Size==size && c.Type==type);
            if (null!=cartItem) {
                cartItem.Quantity += quantity;
                // realQuantity is the row's new total. For example, a row holding 3 plus an add of
                // 2 means stock is checked for 5.
                realQuantity = (int)cartItem.Quantity.Value;
            } else {
                newCartItem = new CartItem {
                    Title = Ctx.Perm.OriginalUser.LoginName,
                    ProductId = productId,
                    Size = size,
                    Type = type,
                    Quantity = quantity
                };
            }

            // When this check or the stock check fails, the method returns before SubmitChanges
            // and the new row is not inserted.
            if (!product.IsAvailable(size, type)) {
                return new StrErrorResult(CysaRix_ShopingCart_v1.msgNotAvailable);
            }

            ProductsEntity.StockResult checkStock = product.CheckInStock(size, type, realQuantity);
            if (!checkStock.Available) {
                return new StrErrorResult(String.Format(CysaRix_ShopingCart_v1.msgOutOfStock, checkStock.StockCount));
            }

            // A new row is staged only after all checks pass. Changes to an existing row are
            // already tracked by the context.
            if (null!=newCartItem) {
                EntityContext.Cart.InsertOnSubmit(newCartItem);
            }
            EntityContext.SubmitChanges();

            // amount reports the quantity requested in this call, not the row's total.
            return new StrSuccessResult {data = new {amount = quantity}};
        }

        /// <summary>
        /// Remove from cart.
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="quantity"></param>
        /// <param name="size"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public object RemoveFromCart(int productId, int quantity, string size, string type) {
            if (0 == productId || 0 >= quantity) {
                return new StrErrorResult(CysaRix_ShopingCart_v1.errWrongValue);
            }
            if (String.IsNullOrEmpty(size)) { size = "-"; }
            if (String.IsNullOrEmpty(type)) { type = "-"; }

            CartItem cartItem = EntityContext.Cart.FirstOrDefault(c => c.Title == Ctx.Perm.OriginalUser.LoginName && c.ProductId == productId && c.Size == size && c.Type == type);
            // With no matching row, nothing changes and the result is still success.
            if (null!=cartItem) {
                // Removing more than the row holds is an error. For example, a row of 5 minus 5
                // reaches 0 and is deleted on submit.
                if (quantity > cartItem.Quantity) { return new StrErrorResult(CysaRix_ShopingCart_v1.errWrongValue); }
                cartItem.Quantity -= quantity;
                if (cartItem.Quantity <= 0) {
                    EntityContext.Cart.DeleteOnSubmit(cartItem);
                }
                EntityContext.SubmitChanges();
            }

            return new StrSuccessResult {data = new {amount = quantity}};
        }

        /// <summary>
        /// Clear all cart.
        /// </summary>
        public void ClearCart() {
            // Every row of the current user is deleted, whatever its product, size or type.
            EntityContext.Cart.DeleteAllOnSubmit(EntityContext.Cart.Where(c=> c.Title==Ctx.Perm.OriginalUser.LoginName));
            EntityContext.SubmitChanges();
        }

        /// <summary>
        /// Get cart.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ProductsEntity> GetCart() {
            if (null == Cart) {
                Cart = new List<ProductsEntity>();
                List<CartItem> cartDb = EntityContext.Cart.Where(c=> c.Title==Ctx.Perm.OriginalUser.LoginName).ToList();
                // Distinct ids let products be fetched in one GetProducts call, even when a
                // product appears in several rows.
                List<int> productIds = cartDb.Select(i => (int)i.ProductId.Value).Distinct().ToList();
                List<ProductsEntity> products = Ctx.Products.GetProducts(productIds).ToList();
                foreach (CartItem i in cartDb) {
                    // Rows whose product is not returned by GetProducts are left out of the cart.
                    ProductsEntity item = products.FirstOrDefault(p => p.Id == i.ProductId);
                    if (null != item) {
                        // Each row gets its own clone, so rows of one product in different sizes
                        // keep separate size, type and quantity. The price is set after those
                        // fields are assigned.
                        ProductsEntity newItem = item.Clone();
                        newItem.Size = i.Size;
                        newItem.Type = i.Type;
                        newItem.Quantity = (int) i.Quantity.Value;
                        newItem.SetProductPrice();
                        Cart.Add(newItem);
                    }
                }
            }

            return Cart;
        }

        /// <summary>
        /// Get count of products in cart.
        /// </summary>
        /// <returns></returns>
        public int GetCartCount() {
            IEnumerable<ProductsEntity> cart = GetCart();
            int count = 0;
            foreach (ProductsEntity i in cart) {
                // This sums quantities, not rows: rows holding 2 and 3 give 5.
                count += i.Quantity;
            }
            return count;
        }
    }
}
