using CysaRix.License;
using CysaRix.SharePoint.Common;
using CysaRix.SiteColumns.Resources.RunTime;
using Microsoft.SharePoint;

namespace CysaRix.SiteColumns
{
    /// <summary>
    /// Represent FollowUp SiteAction class. This class may contain custom initialization of license validator, etc. 
    /// </summary>
    [System.CLSCompliant(false)]
    public class FollowUpSiteAction : ColumnSiteAction
    {
        protected override ColumnDatabaseImpl CreateDataBaseImpl()
        {
            return new FollowUpDatabaseImpl();
        }

        /// <summary>
        /// Provides code to make data type compatible with legacy system that uses asp.net table for field editor.
        /// </summary>
        public class FollowUpDatabaseImpl : ColumnDatabaseImpl
        {
            /// <summary>
            /// Database layout rules for follow-up columns: stored as DateTime, never hidden.
            /// </summary>
            protected override bool IsTargetCysaRixColumn(SPField field)
            {
                return (field is FollowUpField);
            }

            protected override bool IsHiddenInDatabase(SPField field)
            {
                return false;
            }

            protected override bool IsReadOnlyInDatabase(SPField field)
            {
                // Read-only in the database exactly when the complete option is enabled.
                return ((FollowUpField)field).ShowCompleteOption;
            }

            protected override string GetFieldTypeInDatabase(SPField field)
            {
                return "DateTime";
            }
        }
    }
}
