using System;
using CysaRix.SharePoint.Common;
using CysaRix.SiteColumns.Resources.RunTime;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Client;

namespace CysaRix.SiteColumns
{
    [System.CLSCompliant(false)]
    public class CategorySiteAction : ColumnSiteAction
    {
        protected override ColumnDatabaseImpl CreateDataBaseImpl()
        {
            return new CategoryDatabaseImpl();
        }

        public class CategoryDatabaseImpl : ColumnDatabaseImpl
        {
            protected override bool IsTargetCysaRixColumn(SPField field)
            {
                return field is CategoryField;
            }

            protected override bool IsHiddenInDatabase(SPField field)
            {
                return false;
            }

            protected override bool IsReadOnlyInDatabase(SPField field)
            {
                return false;
            }

            protected override string GetFieldTypeInDatabase(SPField field)
            {
                CategoryField catField = field as CategoryField;
                if (catField.AllowMultipleValues == false)
                {
                    return "Choice";
                }
                else
                {
                    return "MultiChoice";
                }
            }
            
        }
    }
}
