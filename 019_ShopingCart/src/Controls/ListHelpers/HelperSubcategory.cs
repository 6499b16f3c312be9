/*
 * Reads the subcategories of one category, ordered by title.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Linq;


namespace ShopingCart.Controls.ListHelpers
{
    public class HelperSubcategory : HelperBase
    {
        public HelperSubcategory(HelperFactory helperFactory) :
            base(helperFactory)
        {
        }

        public List<SubcategoryItem> GetSubCategories(int categoryId)
        {
            // A category id of 0 returns an empty list without querying the list.
            if (categoryId != 0)
                return
                    (from s in EntityContext.Subcategory where s.Category.Id == categoryId orderby s.Title select s).
                        ToList();

            return new List<SubcategoryItem>();
        }
    }
}
