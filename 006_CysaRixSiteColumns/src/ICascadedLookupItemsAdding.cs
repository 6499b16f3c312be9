/*
 * Callback for controls told of an added item, exposing an event target id.
 */
namespace CysaRix.SiteColumns
{
  internal interface ICascadedLookupItemsAdding
  {
    void OnItemAdded(Microsoft.SharePoint.SPListItem item);
    string EventTarget { get; }
  }
}
