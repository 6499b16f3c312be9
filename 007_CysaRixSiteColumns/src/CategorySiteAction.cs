/*
 * Connects the Category column to the shared ColumnSiteAction. The factory supplies a database
 * description of Category fields. Before rendering, every XSLT list view web part is checked for
 * Category fields so that their page resources get registered.
 */
using System;
using CysaRix.SharePoint.Common;
using CysaRix.SiteColumns.Resources.RunTime;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.WebPartPages;

namespace CysaRix.SiteColumns
{
    [System.CLSCompliant(false)]
    public class CategorySiteAction : ColumnSiteAction
    {
        protected override ColumnDatabaseImpl CreateDataBaseImpl()
        {
            return new CategoryDatabaseImpl();
        }

        // A list view showing a Category column draws its values with the scripts its DisplayPattern calls.
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // For each XSLT list view on the page, every view field that resolves to a
            // CategoryField registers the resources. A view with several such fields registers
            // them once per field.
            Utility.ListView.GoToAllXsltListViewWebPart(Page, delegate(BaseXsltListWebPart part, SPWeb web, SPList list, SPView view)
            {
                foreach (string name in view.ViewFields)
                {
                    if (Utility.GetFieldByInternalName(list.Fields, name) is CategoryField)
                    {
                        CategoryField.RegisterResources(Page);
                    }
                }
            });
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

            /// <summary>
            /// Expects only fields that passed IsTargetCysaRixColumn; for any other field catField
            /// is null. Check box Category fields report MultiChoice, and all others report Choice.
            /// </summary>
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
