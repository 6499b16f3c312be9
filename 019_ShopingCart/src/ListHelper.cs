/*
 * Base class for list access in two modes. One constructor stores a LINQ to SharePoint entity
 * context for the derived helpers. The other binds an SPList from the current web by name, and the
 * SP* item methods need that mode because they use _list. A static helper runs code with elevated
 * privileges inside a freshly built HttpContext. A protected builder turns a value set into an OR
 * predicate for LINQ queries.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Microsoft.SharePoint;
using System.Data;
using System.Linq.Expressions;


namespace ShopingCart
{
    public class ListHelper
    {
        protected EntitiesDataContext _entityContext;

        protected EntitiesDataContext EntityContext
        {
            get { return _entityContext; }
            set { _entityContext = value; }
        }

        protected SPList _list;

        protected SPList List
        {
            get { return _list; }
            set { _list = value; }
        }

        public ListHelper(EntitiesDataContext entityContext)
        {
            _entityContext = entityContext;
        }

        public ListHelper(string listName)
        {
            // Needs a current SPContext, because it reads the current web's Lists collection by
            // name.
            _list = SPContext.Current.Web.Lists[listName];
        }

        protected SPListItemCollection GetItems()
        {
            return _list.GetItems();
        }

        /// <summary>
        /// Runs secureCode elevated against the web at HelperFactory's WebUrl. It builds a fake
        /// HttpContext whose request URL is that web and sets it as the context web, so code that
        /// reads the current context sees the elevated web.
        /// </summary>
        public static void RunWithElevatedPrivelligesAndContextSwitch(SPSecurity.CodeToRunElevated secureCode)
        {
            string strUrl = new HelperFactory().WebUrl;
            System.Web.HttpContext currentContext = System.Web.HttpContext.Current;
            try
            {
                // The caller's context is cleared before elevation only when an SPContext exists;
                // the elevated delegate then installs its own context.
                if (SPContext.Current != null)
                    System.Web.HttpContext.Current = null;

                SPSecurity.RunWithElevatedPrivileges(
                    delegate()
                    {
                        using (SPSite site = new SPSite(strUrl))
                        {
                            using (SPWeb web = site.OpenWeb())
                            {
                                System.Web.HttpRequest request = new System.Web.HttpRequest(string.Empty, web.Url, string.Empty);
                                System.Web.HttpContext.Current = new System.Web.HttpContext(request, new System.Web.HttpResponse(new System.IO.StringWriter()));
                                Microsoft.SharePoint.WebControls.SPControl.SetContextWeb(System.Web.HttpContext.Current, web);
                                secureCode();
                            }
                        }
                    });
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The caller's HttpContext comes back whether or not secureCode throws, but only
                // when it was replaced above.
                if (System.Web.HttpContext.Current != currentContext)
                    System.Web.HttpContext.Current = currentContext;
            }
        }
        
        /// <summary>
        /// Builds a predicate that is true when the selected value equals any of the values. For
        /// example, selector p =&gt; p.Id with values {3, 5} gives p =&gt; p.Id == 3 | p.Id == 5.
        /// </summary>
        protected Expression<Func<TElement, bool>> BuildOrExpressionEqual<TElement, TValue>(
    Expression<Func<TElement, TValue>> valueSelector,
    IEnumerable<TValue> values)
        {
            if (null == valueSelector)
                throw new ArgumentNullException("valueSelector");

            if (null == values)
                throw new ArgumentNullException("values");

            ParameterExpression param = valueSelector.Parameters.Single();
            // With no values, it returns a lambda that is always false, so a Where filter built
            // from it matches nothing.
            if (!values.Any())
            {
                var p = Expression.Parameter(typeof(TElement), "e");
                return Expression.Lambda<Func<TElement, bool>>(Expression.Constant(false), p);
            }

            var equals = values.Select(value => (Expression)Expression.Equal(valueSelector.Body, Expression.Constant(value, typeof(TValue))));
            // The equality tests are joined left to right with a non-short-circuit Or. They reuse
            // the selector's own parameter, which keeps the body bound to the lambda's parameter.
            var body = equals.Aggregate<Expression>(Expression.Or);
            return Expression.Lambda<Func<TElement, bool>>(body, new[] { param });

        }

        public SPListItem SPGetItem(int itemId)
        {
            return _list.GetItemById(itemId);
        }

        public SPListItemCollection SPGetItemsByFolder()
        {
            return SPGetItemsByFolder(_list.RootFolder);
        }

        public SPListItemCollection SPGetItemsByFolder(SPFolder folder)
        {
            SPQuery query = new SPQuery();
            // The default view scope returns only the folder's direct files and subfolders, not
            // the items nested below them.
            query.ViewAttributes = String.Format("Scope=\"{0}\"", SPViewScope.Default);
            query.Folder = folder;

            SPListItemCollection items = _list.GetItems(query);

            return items;
        }

        public void SPRenameItem(int itemId, string name)
        {
            SPListItem item = SPGetItem(itemId);
            item[SPBuiltInFieldId.Title] = name;
            // For a folder, BaseName must change too so that the folder's name follows the new
            // title.
            if (item.Folder != null) ///Folder
                item["BaseName"] = name;

            // Unsafe updates are switched on only for the Update call and then switched off again.
            _list.ParentWeb.AllowUnsafeUpdates = true;
            item.Update();
            _list.ParentWeb.AllowUnsafeUpdates = false;
        }

        public int SPAddItem(string name, bool isFolder, int parentId)
        {
            SPListItem item = null;
            item = SPNewItem(isFolder, parentId, name);

            item[SPBuiltInFieldId.Title] = name;

            if (isFolder)
                item["BaseName"] = name;

            _list.ParentWeb.AllowUnsafeUpdates = true;
            item.Update();
            _list.ParentWeb.AllowUnsafeUpdates = false;

            return item.ID;
        }

        SPListItem SPNewItem(bool isFolder, int parentId, string name)
        {
            String path = "";
            SPListItem item;

            // A parentId of 0 puts the new item in the list's root folder. Any other id is read as
            // a folder item, and its folder URL is used.
            if (parentId != 0)
            {
                SPListItem parentItem = _list.GetItemById(parentId);
                path = parentItem.Folder.Url;
            }
            else
                path = _list.RootFolder.Url;

            if (isFolder)
            {
                // New folders are given the list's "Folder" content type id.
                SPContentType contentType = _list.ContentTypes["Folder"];

                item = _list.AddItem(path, SPFileSystemObjectType.Folder, name);
                item["ContentTypeId"] = contentType.Id;
            }
            else
                item = _list.AddItem(path, SPFileSystemObjectType.File);

            return item;
        }

        public void SPRemoveItem(int itemId)
        {
            SPListItem item = SPGetItem(itemId);

            _list.ParentWeb.AllowUnsafeUpdates = true;
            // Plain items are deleted as items. Folders are deleted through their SPFolder.
            if (item.Folder == null) ///File
                item.Delete();
            else
                item.Folder.Delete();
            _list.ParentWeb.AllowUnsafeUpdates = false;
        }
    }
}
