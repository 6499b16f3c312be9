using System;
using Microsoft.SharePoint;
using CysaRix.SharePoint.Common;

namespace CysaRix.SiteColumns
{
    /// <summary>
    /// A Site Action to convert the type of DateTimeField to simple the SPField.
    /// </summary>
    [CLSCompliant(false)]
    public class DateTimeSiteAction : ColumnSiteAction
    {
        /// <summary>
        /// Creates database implementation for target field.
        /// </summary>
        /// <returns></returns>
        protected override ColumnDatabaseImpl CreateDataBaseImpl()
        {
            return new DateTimeDatabaseImpl();
        }

        /// <summary>
        /// Defines the implementation of the target field.
        /// </summary>
        public class DateTimeDatabaseImpl : ColumnDatabaseImpl
        {
            /// <summary>
            /// Determines whether the specified target site action is target.
            /// </summary>
            protected override bool IsTargetCysaRixColumn(SPField field)
            {
                // Only DateTimeField columns can be converted by this action.
                return field is DateTimeField;
            }
            /// <summary>
            /// Determines whether the specified target site action is hidden.
            /// </summary>
            protected override bool IsHiddenInDatabase(SPField field)
            {
                // The converted column stays visible and editable; these two overrides keep the
                // base flags off.
                return false;
            }
            /// <summary>
            /// Determines whether the specified target site action is read-only.
            /// </summary>
            protected override bool IsReadOnlyInDatabase(SPField field)
            {
                return false;
            }
            /// <summary>
            /// Gets the type of the target Site Action field.
            /// </summary>
            /// <param name="field">The SPField to get the type of.</param>
            protected override string GetFieldTypeInDatabase(SPField field)
            {
                // The target type is the built-in DateTime field type, so the existing values are
                // kept under the standard date column.
                return SPFieldType.DateTime.ToString();
            }
        }
    }
}
