/*
 * Returns every category item from the shared entity context, sorted by Title. Each call runs a
 * new query with no caching and no guard for a missing list.
 */
namespace ShopingCart.Controls.ListHelpers {
    #region using

    using System.Collections.Generic;
    using System.Linq;
    using ShopingCart.ControlTemplates;

    #endregion

    /// <summary>
    /// Helper class for Categories List.
    /// </summary>
    public class HelperCategory : HelperBase {
        #region constructor

        public HelperCategory(HelperFactory helperFactory) : base(helperFactory) { }

        #endregion

        /// <summary>
        /// Get categories.
        /// </summary>
        /// <returns></returns>
        public List<Item> GetCategories() {
            // An empty category list yields an empty result list.
            return EntityContext.Category.OrderBy(c=>c.Title).ToList();
        }
    }
}
