/*
 * Add-new modes: None shows nothing, Online shows a textbox and button, Custom shows a form link.
 */
using CysaRix.SiteColumns.Common;

namespace CysaRix.SiteColumns
{
    public enum LookupAddItemType
    {
        None, Custom, Online
    }
}
