/*
 * Queries the Products list through the shared data context and sums order totals; the GetProducts
 * overloads return deferred queries, so their filters run when the caller enumerates them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace ShopingCart.Controls.Helpers
{
    public class ProductHelper : ListHelper
    {
        public HelperFactory HelperFactory { get; set; }

        public ProductHelper(EntitiesDataContext entityContext, HelperFactory helperFactory)
            : base(entityContext)
        {
            HelperFactory = helperFactory;
        }

        public ProductsItem GetProduct(int id)
        {
            // Null when no product has this id.
            return EntityContext.Products.Where(p => p.Id == id).FirstOrDefault();
        }

        public IEnumerable<ProductsItem> GetProducts(int categoryId, int subCategoryId)
        {
            // Visible != false keeps products whose Visible is null as well as true.
            var products = EntityContext.Products.Where(p => p.Visible != false);
            // Category 0 means every visible product; the subcategory is then ignored.
            if (categoryId == 0)
            {
                return products;
            }

            products = products.Where(p => p.Category.Id == categoryId);
            if (subCategoryId != 0)
            {
                products = products.Where(p => p.SubCategory.Id == subCategoryId);
            }

            return products;
        }

        public IEnumerable<ProductsItem> GetProducts(List<int> ids)
        {
            // Builds a single OR of equality tests, one per id, through the base class helper.
            return EntityContext.Products.Where(BuildOrExpressionEqual<ProductsItem, int>(t => (int)t.Id, ids));
        }

        /// <summary>
        /// Example: quantities 2 and 1 at prices 3.5 and 10 give 2*3.5 + 1*10 = 17.
        /// </summary>
        public double GetTotals(IEnumerable<ProductsItem> products)
        {
            double total = 0;
            products.ToList().ForEach(p =>
                {
                    total += p.Quantity * p.Price;
                });
            return total;
        }
    }
}
