/*
 * Site action for link-to-document columns. It supplies a database implementation that recognises
 * only `LinkToDocumentField` columns and reports them as visible, read-only "Note" fields.
 */
using System;
using Microsoft.SharePoint;
using CysaRix.SharePoint.Common;

namespace CysaRix.SiteColumns
{
    [System.CLSCompliant(false)]
    public class LinkToDocumentSiteAction : ColumnSiteAction
    {
        protected override ColumnDatabaseImpl CreateDataBaseImpl()
        {
            return new LinkToDocumentDatabaseImpl();
        }

        public class LinkToDocumentDatabaseImpl : ColumnDatabaseImpl
        {
            protected override bool IsTargetCysaRixColumn(SPField field)
            {
                return field is LinkToDocumentField;
            }

            protected override bool IsHiddenInDatabase(SPField field)
            {
                return false;
            }

            protected override bool IsReadOnlyInDatabase(SPField field)
            {
                return true;
            }

            /// <summary>
            /// The stored value is text combining serialized data and HTML, so a multi-line Note
            /// type is reported.
            /// </summary>
            protected override string GetFieldTypeInDatabase(SPField field)
            {
                return "Note";
            }
        }
    }
}
