/*
 * Keeps a per-user shopping cart in the Cart list, where each row's Title holds the current user's
 * login name from HelperFactory. Add and remove calls match rows on user, product, size and type,
 * change the quantity and submit right away. GetCart joins the user's rows with product data
 * fetched through HelperFactory.ProductHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Linq;
using System.Collections;
using System.Data.SqlClient;
using ShopingCart;


namespace ShopingCart.Controls.Helpers
{
    public class CartHelper : ListHelper
    {
        public HelperFactory HelperFactory { get; set; }

        public CartHelper(EntitiesDataContext entityContext, HelperFactory helperFactory)
            :base(entityContext)
        {
            HelperFactory = helperFactory;
        }

        /// <summary>
        /// True when the current user has at least one cart row, whatever its quantity.
        /// </summary>
        public bool Any()
        {
            return EntityContext.Cart.Any(c => c.Title == HelperFactory.UserLoginName);
        }

        public void AddToCart(int productId, int quantity, string size, string type)
        {
            // A product id of 0 or a quantity of 0 leaves the cart unchanged and skips
            // SubmitChanges.
            if (productId == 0)
                return;

            // check to see if this item is already in the users cart
            if (quantity == 0)
                return;

            CartItem ci = EntityContext.Cart.FirstOrDefault(c => c.Title == HelperFactory.UserLoginName
                && c.ProductId == productId
                && c.Size == size
                && c.Type == type);
            // The same product in the same size and type is merged into one row: adding 2 and then
            // 3 gives a single row with quantity 5, while a different size creates a second row.
            if (ci != null)
                ci.Quantity += quantity;
            else // otherwise insert
            {
                CartItem productToAdd = new CartItem
                {
                    Title = HelperFactory.UserLoginName,
                    ProductId = productId,
                    Size = size,
                    Type = type,
                    Quantity = quantity,
                };

                EntityContext.Cart.InsertOnSubmit(productToAdd);
            }
            EntityContext.SubmitChanges();
        }

        public void RemoveFromCart(int productId, int quantity, string size, string type)
        {
            // check to see if this item is already in the users cart
            CartItem ci = EntityContext.Cart.FirstOrDefault(c => c.Title == HelperFactory.UserLoginName 
                && c.ProductId == productId
                && c.Size ==size
                && c.Type == type);

            // Removing something that is not in the cart does nothing.
            if (ci == null)
                return;

            ci.Quantity -= quantity;

            // A row whose quantity drops to zero or below is deleted; for example, 5 minus 7 gives
            // -2 and the row goes. A null quantity stays null after the subtraction, so that row
            // is kept.
            if (ci.Quantity <= 0 && ci.Quantity != null)
                EntityContext.Cart.DeleteOnSubmit(ci);

            EntityContext.SubmitChanges();
        }

        public void RemoveAllFromCart()
        {
            // Deletes all of the user's rows in one submit.
            EntityContext.Cart.DeleteAllOnSubmit(EntityContext.Cart.Where(c => c.Title == HelperFactory.UserLoginName));
            EntityContext.SubmitChanges();
        }

        public IEnumerable<ProductsItem> GetCart()
        {
            List<CartItem> items = EntityContext.Cart.Where(c => c.Title == HelperFactory.UserLoginName).ToList();
            // All products are fetched in one call from the ids of the cart rows, and then matched
            // to each row in memory.
            IEnumerable<ProductsItem> products = HelperFactory.ProductHelper.GetProducts(
                items.Select(i => (int) i.ProductId).ToList()
                );

            List<ProductsItem> result = new List<ProductsItem>();
            // Builds one result per cart row, so one product held in two sizes appears twice. Each
            // result carries the row's size, type and quantity on a copy of the product.
            items.ForEach(i => 
                {
                    // First throws if no fetched product has this row's ProductId.
                    ProductsItem p = products.First(pr => pr.Id == i.ProductId);
                    result.Add(
                        new ProductsItem
                        {
                            Id = p.Id,
                            Description = p.Description,
                            Category = p.Category,
                            ProductImage = p.ProductImage,
                            Prices = p.Prices,
                            Sizes = p.Sizes,
                            Types = p.Types,
                            Title = p.Title,
                            Size = i.Size,
                            Type = i.Type,
                            Quantity = (int)i.Quantity
                        });
                });

            return result;
        }
    }
}
