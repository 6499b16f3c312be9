/*
 * Lists the subcategories whose Category lookup points at a given category id, sorted by title.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Linq;
using System.Data.SqlClient;


namespace ShopingCart.Controls.Helpers
{
    public class SubCategoryHelper : ListHelper
    {
        public HelperFactory HelperFactory { get; set; }

        public SubCategoryHelper(EntitiesDataContext entityContext, HelperFactory helperFactory)
            :base(entityContext)
        {
            HelperFactory = helperFactory;
        }

        public List<SubcategoryItem> GetSubCategories(int categoryId)
        {
            // A category id of 0 means none is selected, so an empty list is returned without a
            // query.
            if (categoryId == 0)
                return new List<SubcategoryItem>();

            return (from s in EntityContext.Subcategory where s.Category.Id == categoryId orderby s.Title select s).ToList();
        }
    }
}
