/*
 * Exposes the bound CategoryField, and the check box, drop-down and radio controls implement it.
 */
namespace CysaRix.SiteColumns
{
    internal interface ICategoryField
    {
        CategoryField AssociaredCategoryField { get; }
    }
}
