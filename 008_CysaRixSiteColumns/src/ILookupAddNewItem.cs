/*
 * Lets AddNewButtonImpl pass a newly added item and its field to the host control.
 */
using Microsoft.SharePoint;

namespace CysaRix.SiteColumns
{
    internal interface ILookupAddNewItem
    {
        void OnItemAddded(SPListItem item, SPField field);
    }    
}
