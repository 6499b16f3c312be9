/*
 * Contract that builds a DataTable of lookup choices for a field on a list and web.
 */
using System.Data;
using Microsoft.SharePoint;

namespace CysaRix.SharePoint.Common.CommonLookup
{
    public interface ILookupQuickEditable
    {
        DataTable GetDataSource(SPWeb web, SPList list, SPField field, object param, string filterFieldName,
                                     bool forceRemoveDublicates);
    }
}
