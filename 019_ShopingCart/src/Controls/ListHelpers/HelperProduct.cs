/*
 * Serves product data from a SharePoint Products list for the shop pages and web methods. Products
 * are read, paged, sorted and searched, and are wrapped as ProductsEntity objects, which get
 * bidding data only when bidding is enabled in settings. Price, size and type lists are written
 * back through ProductsEntity. Per size/type stock rows live in a separate Stock list keyed by
 * product id. Stock saving uses the stock value the client last saw to skip rows changed
 * meanwhile, and stock removal retries failed submits. Deleting a product first clears its bidding
 * data through the bidding helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Linq.Expressions;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Linq;

using ShopingCart.ControlTemplates;
using ShopingCart.LAYOUTS.Cysarix.ShopingCart;

namespace ShopingCart.Controls.ListHelpers
{
    public class HelperProduct : HelperBase
    {
        public HelperProduct(HelperFactory helperFactory) : base(helperFactory) { }
        
        /// <summary>
        /// Wraps the stored item in ProductsEntity to work out the display price, stock label class
        /// and stock amount for one size/type pair.
        /// </summary>
        public object GetPrice(int productId, string size, string type)
        {
            ProductsItem productItem = GetProduct(productId);
            if(productItem == null)
                return new StrErrorResult("Product does not exist.");

            ProductsEntity product = new ProductsEntity(Ctx, productItem);
            string price = product.GetProductPriceForDisplay(size, type, 1L);
            string cssClass = product.GetStockLabelClass(size, type);
            return new StrSuccessResult
            {
                data = new { 
                            price = price,
                            cssClass = cssClass, 
                            stock = product.GetProductStockAmount(size, type),
                            bidForThisProduct = (product.BiddingInfo != null) ? product.BiddingInfo.IsActive : false
                     }
            };
        }
                
        public object GetPrices(int productId)
        {
            ProductsItem productItem = GetProduct(productId);

            if (productItem == null)
                return new StrErrorResult("Product does not exist.");

            ProductsEntity product = new ProductsEntity(Ctx, productItem);
            double? price = productItem.PriceForFiltering;
            List<ProductPrice> prices = product.PricesList;
            // Stock rows are handed to the entity before GetStockValue is called, which reads from
            // them.
            product.SetStockData(this.GetStockData(productId));

            return new StrSuccessResult
            {
                data = new { productId=productId, Price=price, 
                             Stock1 = product.GetStockValue(), Stock2 = product.GetStockValue(), 
                             Prices=prices, Types=product.TypesList, Sizes=product.SizesList
                }
            }; 
        }

        /// <summary>
        /// Writes the composed price, size and type lists onto the item, saves stock rows, then
        /// submits the item changes.
        /// </summary>
        public object SavePrices(WebMethods.StrSavePrices model)
        {
            ProductsItem productItem = GetProduct(model.ProductId);

            if (productItem == null)
                return new StrErrorResult("Product does not exist.");

            ProductsEntity product = new ProductsEntity(Ctx, productItem);
            product.PricesList = model.Prices;
            product.SizesList = model.Sizes;
            product.TypesList = model.Types;

            productItem.Prices = product.ComposePriceList();
            productItem.PriceForFiltering = model.Price;
            productItem.Sizes = product.ComposeSizesList();
            productItem.Types = product.ComposeTypesList();
            // Stock rows are submitted inside SaveStockDatas as they go, so stock may be stored
            // even if the final submit fails; the returned text lists rows skipped because their
            // stock changed meanwhile.
            string errors = SaveStockDatas(model.ProductId, model.Prices, model.Stock, model.StockOld);

            EntityContext.SubmitChanges();

            // An empty error text means success.
            return (String.IsNullOrEmpty(errors) ? (object)new StrSuccessResult() : (object)new StrErrorResult(errors));
        }

        public ProductsItem GetProduct(int id)
        {
            return EntityContext.Products.Where(p => p.Id == id).FirstOrDefault();
        }

        /// <summary>
        /// Returns product page from result.
        /// </summary>
        public ProductsWithTotalNumber GetProducts(
            int categoryId, int subCategoryId, OrderBy orderBy, IEnumerable<string> searchPattern, 
            int pageNumber, int pageSize)
        {
            // A null Visible value counts as visible; only items explicitly set to false are
            // hidden.
            var data = EntityContext.Products.Where(p => p.Visible != false);

            // A subcategory filter is applied only together with a positive category id.
            if (categoryId > 0)
            {
                data = data.Where(p => p.Category.Id == categoryId);
                if (subCategoryId > 0)
                    data = data.Where(p => p.SubCategory.Id == subCategoryId);
            }

            if (searchPattern != null && searchPattern.Any())
            {
                // Keeps items whose Title or DescriptionForFiltering contains any of the search
                // terms.
                data = data.Where(BuildOrExpressionContains<ProductsItem, string>(
                    new[] { "Title", "DescriptionForFiltering" }, searchPattern));
            }

            IOrderedQueryable<ProductsItem> orderedData = null;
            // apply sorting
            if (orderBy == OrderBy.Asc)
            {
                orderedData = data.OrderBy(p => p.PriceForFiltering);
            }
            else if (orderBy == OrderBy.Desc)
            {
                orderedData = data.OrderByDescending(p => p.PriceForFiltering);
            }
            else if (orderBy == OrderBy.AscDate)
            {
                orderedData = data.OrderBy(p => p.Created);
            }
            else if (orderBy == OrderBy.DescDate)
            {
                orderedData = data.OrderByDescending(p => p.Created);
            }
            else if (searchPattern != null && searchPattern.Any())
            {
                // order by search pattern weight
                orderedData = data.OrderByDescending(p =>
                            searchPattern.Sum(i =>
                                p.Title.Contains(i) || (p.DescriptionForFiltering != null && p.DescriptionForFiltering.Contains(i)) ? 1 : 0));
            }
            else
            {
                orderedData = data.OrderBy(p => p.Title);
            }

            // Paging is done in memory after the full sorted list is loaded; with pageNumber 3 and
            // pageSize 10, items 21 to 30 are returned, and pageNumber 1 skips none.
            IEnumerable<ProductsItem> pagedData = orderedData
                .ToList()                        // actual database hit is happening here
                .Skip((pageNumber - 1) * pageSize)
                .Take(pageSize);    
        
            // TotalNumber is a separate count over the filtered, unpaged query, so it stays
            // correct when the page holds fewer items.
            return new ProductsWithTotalNumber
            {
                Products = Populate(pagedData),
                TotalNumber = data.Count()
            };
        }

        /// <summary>
        /// Gets products based on ids.
        /// </summary>
        public IEnumerable<ProductsEntity> GetProducts(List<int> ids)
        {
            // Matches products whose Id equals any id in the list; the list's order is not kept.
            var products = EntityContext.Products.Where(BuildOrExpressionEqual<ProductsItem, int>(t => (int)t.Id, ids)).ToList();

            return Populate(products);
        }

        private IEnumerable<ProductsEntity> Populate(IEnumerable<ProductsItem> products)
        {
            IEnumerable<ProductsEntity> entities = products.ToList().Select(p => new ProductsEntity(Ctx, p));
            // Bidding details are loaded onto the entities only when bidding is enabled, so
            // otherwise their bidding data is left unpopulated.
            IEnumerable<ProductsEntity> result = Ctx.Settings.IsBiddingEnabled ? ProductsEntity.PopulateBiddingInfos(Ctx, entities) : entities;
            return result;
        }

        /// <summary>
        /// Returns total price of provided collection.
        /// </summary>
        public double GetTotals(IEnumerable<ProductsEntity> products)
        {
            // Sums PriceTotal of every entity; an empty collection gives 0.0.
            double total = 0.0;

            products.ToList().ForEach(p => total += p.PriceTotal);

            return total;
        }

        /// <summary>
        /// Adds new Product item to database and returns url redirect to 'add product' page.
        /// </summary>
        public object AddNewProduct()
        {
            var productItem = new ProductsItem()
            {
                Visible = false    // new products are not visible by default
            };
            EntityContext.Products.InsertOnSubmit(productItem);
            EntityContext.SubmitChanges();

            // The item's Id is read after SubmitChanges, once the list has assigned it, to build
            // the edit-page URL.
            return new StrRedirectResult(
                HelperUrl.GetProductUrl(new Uri(Ctx.PageUrl), (int)productItem.Id, WebPartView.NewProduct));
        }

        /// <summary>
        /// Deletes product with given id and returns redirect url back to product list page.
        /// </summary>
        public object DeleteProduct(int id)
        {
            var productItem = GetProduct(id);

            if (productItem != null)
            {
                // remove bidding info if any
                Ctx.Bidding.RemoveBiddingInfo(id);

                // RemoveBiddingInfo has already submitted its own deletions, so the product delete
                // goes out in a second, separate submit.
                EntityContext.Products.DeleteOnSubmit(productItem);

                EntityContext.SubmitChanges();
            }

            return new StrRedirectResult(
                HelperUrl.GetViewUrl(new Uri(Ctx.PageUrl), WebPartView.Products));
        }

        public IEnumerable<StockItem> GetStockData(int productId)
        {
            return this.EntityContext.Stock.Where((s => s.ProductId == (double)productId));
        }

        public bool RemoveFromStock(int productId, string size, string type, int quantity)
        {
            return RemoveFromStock(productId, size, type, quantity, true, 0);
        }

        /// <summary>
        /// Subtracts quantity from the matching stock row, clamping at 0: stock 3 minus 5 stores 0.
        /// It returns true also when no row matches, leaving stock untouched.
        /// </summary>
        public bool RemoveFromStock(int productId, string size, string type, int quantity, bool submit, int fails)
        {
            // Calls run with fails 0 to 3, so a submit is tried at most four times before false is
            // returned.
            if (fails > 3)
            {
                return false;
            }

            var stockData = EntityContext.Stock.FirstOrDefault(s => s.ProductId == productId && s.PSize == size && s.PType == type);
            if (stockData != null)
            {
                double? oldValue = stockData.Stock;
                stockData.Stock = stockData.Stock - quantity;
                if (stockData.Stock < 0)
                {
                    stockData.Stock = 0;
                }
                if (submit)
                {
                    try
                    {
                        EntityContext.SubmitChanges();
                    }
                    catch
                    {
                        // The old value is put back before retrying, so the retry subtracts
                        // quantity once from the row it reads.
                        stockData.Stock = oldValue;
                        return RemoveFromStock(productId, size, type, quantity, submit, ++fails);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// A price entry with Size "-" and Type "-" stands for the product's general stock, not
        /// tied to a size or type.
        /// </summary>
        private bool ContainsEmpty(List<ProductPrice> list)
        {
            foreach (ProductPrice price in list)
            {
                if ((price.Size == "-") && (price.Type == "-"))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Syncs Stock rows with the price entries: it creates missing rows, updates or deletes
        /// existing ones when unchanged since the client read them, and deletes rows with no
        /// matching entry. It returns one line per skipped entry, or an empty string.
        /// </summary>
        public string SaveStockDatas(int productId, IEnumerable<ProductPrice> prices, int generalStock, int generalStockOld)
        {
            List<string> changedValues = new List<string>();
            IEnumerable<StockItem> stockDatas = GetStockData(productId);
            // Copied into a new list so the general entry added below never changes the caller's
            // collection.
            List<ProductPrice> list = prices.Select(p => p).ToList();
            if (!ContainsEmpty(list))
            {
                list.Add(new ProductPrice() { Size = "-", Type = "-", Stock = generalStock, StockOld = generalStockOld });
            }
            foreach (ProductPrice price in list)
            {
                StockItem stockData = stockDatas.FirstOrDefault(s => s.PSize == price.Size && s.PType == price.Type);
                if (stockData == null)
                {
                    // A negative stock value means no row is wanted, so nothing is created for it.
                    if (price.Stock >= 0)
                    {
                        this.EntityContext.Stock.InsertOnSubmit(new StockItem()
                        {
                            ProductId = productId,
                            PType = price.Type,
                            PSize = price.Size,
                            Stock = price.Stock
                        });
                        this.EntityContext.SubmitChanges();
                    }
                }
                else
                {
                    double? stock1 = stockData.Stock;
                    double stock2 = price.StockOld;
                    // Optimistic check: the row is changed only if its stored stock still equals
                    // the StockOld value the client saw; for example, stored 7 against StockOld 5
                    // skips the entry and reports it.
                    if (stock1 == stock2)
                    {
                        if (price.Stock >= 0)
                        {
                            stockData.Stock = price.Stock;
                            this.EntityContext.SubmitChanges();
                        }
                        else
                        {
                            // A negative value on an existing row deletes the row.
                            this.EntityContext.Stock.DeleteOnSubmit(stockData);
                            this.EntityContext.SubmitChanges();
                        }
                    }
                    else
                    {
                        changedValues.Add(string.Format("Size: {0} Type: {1} - stock value changed. New stock value was not saved.", price.Size, price.Type));
                    }
                }
            }
            // Rows whose size/type pair no longer appears in the list, general entry included, are
            // removed.
            foreach (StockItem stockData in stockDatas)
            {
                if (list.FirstOrDefault(s => (s.Size == stockData.PSize) && (s.Type == stockData.PType)) == null)
                {
                    this.EntityContext.Stock.DeleteOnSubmit(stockData);
                }
                this.EntityContext.SubmitChanges();
            }
            return string.Join(Environment.NewLine, changedValues.ToArray());
        }
    }

    public class ProductsWithTotalNumber
    {
        public IEnumerable<ProductsEntity> Products { get; set; }
        public int TotalNumber { get; set; }
    }
}
