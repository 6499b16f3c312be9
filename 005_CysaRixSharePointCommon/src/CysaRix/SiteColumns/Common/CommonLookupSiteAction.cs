/*
 * Plugs lookup columns into ColumnSiteAction through a nested ColumnDatabaseImpl, which reports
 * how a CommonLookupField appears in the database.
 */
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint;

namespace CysaRix.SiteColumns.Common
{
    public class CommonLookupSiteAction : ColumnSiteAction
    {
        protected override ColumnDatabaseImpl CreateDataBaseImpl()
        {
            return new CommonLookupDatabaseImpl();
        }

        public class CommonLookupDatabaseImpl : ColumnDatabaseImpl
        {
            protected internal override bool IsTargetCysaRixColumn(SPField field)
            {
                return field is CommonLookupField;
            }

            protected override bool IsHiddenInDatabase(SPField field)
            {
                // Lookup columns are never reported as hidden.
                return false;
            }

            protected override bool IsReadOnlyInDatabase(SPField field)
            {
                // The cast throws for any field that is not a CommonLookupField.
                return ((CommonLookupField)field).DatabaseMode == DatabaseMode.ReadOnly;
            }

            /// <summary>
            /// Multi-value lookups report LookupMulti, and single-value ones report Lookup.
            /// </summary>
            protected override string GetFieldTypeInDatabase(SPField field)
            {
                var lookupField = (CommonLookupField)field;
                if (!lookupField.AllowMultipleValues)
                    return "Lookup";
                else
                    return "LookupMulti";
            }
        }
    }
}
