/*
 * Returns every category from the Category list, sorted by title, for the current entity context.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Linq;
using System.Data.SqlClient;


namespace ShopingCart.Controls.Helpers
{
    public class CategoryHelper : ListHelper
    {
        public HelperFactory HelperFactory { get; set; }

        public CategoryHelper(EntitiesDataContext entityContext, HelperFactory helperFactory)
            :base(entityContext)
        {
            HelperFactory = helperFactory;
        }

        public List<Item> GetCategories()
        {
            // The list is read in full on each call; nothing is cached.
            return (from c in EntityContext.Category orderby c.Title select c).ToList();
        }
    }
}
