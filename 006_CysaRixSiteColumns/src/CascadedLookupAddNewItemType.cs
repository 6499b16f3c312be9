/*
 * Enum values selecting no add-new behaviour (0) or the new item form (1).
 */
namespace CysaRix.SiteColumns
{
  public enum CascadedLookupAddNewItemType
  {
    None = 0,
    UsingNewItemForm = 1
  }
}
