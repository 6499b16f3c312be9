using System;
using System.Text;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.DirectoryServices;
using System.Xml;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;
using System.Collections;

namespace CysaRix.SharePoint.Common
{
    public static class Utility
    {
        /// <summary>
		/// Copy content of a source stream into a destination stream.
		/// </summary>
		/// <param name="source">Source stream.</param>
		/// <param name="destination">Destination stream.</param>
		/// <param name="bufferSize">Copy data with a specified buffer size.</param>
		/// <remarks>
		/// For example:
		/// Utility.CopyStream(httpPostFile.InputStream, File.OpenWrite("c:\\test.txt"), 0x2000);
		/// </remarks>
		public static void CopyStream(Stream source, Stream destination, int bufferSize)
        {
            int bytesRead;
            byte[] buffer = new byte[bufferSize];
            // Copies until Read returns 0. Neither stream is closed here, and a bufferSize of 0
            // makes the first Read return 0, so nothing is copied.
            while ((bytesRead = source.Read(buffer, 0, buffer.Length)) != 0)
                destination.Write(buffer, 0, bytesRead);
        }
        /// <summary>
        /// Returns value indicating if SharePoint version is 2010.
        /// </summary>
        public static bool IsSharePoint2010
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns value indicating if SharePoint version is 2013.
        /// </summary>
        public static bool IsSharePoint2013
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns value indicating if the language is Right-To-Left.
        /// </summary>
        /// <returns>True if Right-To-Left.</returns>
        public static bool IsRTL()
        {
            CultureInfo ci = CultureInfo.CurrentUICulture;
            bool result = ci.TextInfo.IsRightToLeft;
            return result;
        }
        
        /// <summary>
        /// Inject a short description for provided field to the SharePoint Settings page.
        /// </summary>
        /// <param name="fieldControl">Field control on the page.</param>
        /// <param name="description">Column description to show.</param>
        public static void SetColumnDescription(BaseFieldControl fieldControl, string description)
        {
            Control parent = fieldControl.Parent;

            // Parent is FormField
            // Parent is TemplateContainer
            // View For FormField FieldContainer
            if (parent is FormField)
            {
                parent = parent.Parent;
                if (parent is TemplateContainer)
                {
                    // Relies on the TemplateContainer's third child being the literal that follows
                    // the field title heading.
                    if (2 < parent.Controls.Count)
                    {
                        parent = parent.Controls[2];
                        LiteralControl literalControl = parent as LiteralControl;
                        if (literalControl != null)
                        {
                            string html = literalControl.Text;
                            if (html.StartsWith("</h3></td>", StringComparison.InvariantCultureIgnoreCase))
                            {
                                string htmlFmt = "<div style=\"width:350px;font-weight:normal;white-space:normal\" class=\"ms-descriptiontext\"> {0} </div>";
                                string htmlDesc = string.Format(htmlFmt, description);
                                // Offset 5 is the length of "</h3>", so the description div is
                                // placed between the closing h3 and the closing td.
                                html = html.Insert(5, htmlDesc);
                                literalControl.Text = html;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Find field in list or web field collection by field internal name.
        /// </summary>
        /// <param name="fields">SharePoint fields collection to search.</param>
        /// <param name="fieldIntenalName">Field internal name.</param>
        /// <returns>Found field.</returns>
        public static SPField GetFieldByInternalName(SPFieldCollection fields, string fieldIntenalName)
        {
            SPField field = null;
            try
            {
                foreach (SPField item in fields)
                {
                    // Exact, case-sensitive match. Any exception while enumerating is swallowed
                    // and null is returned, the same as when nothing is found.
                    if (item != null && item.InternalName.Equals(fieldIntenalName, StringComparison.InvariantCulture))
                    {
                        field = item;
                        break;
                    }
                }
            }
            catch
            {
            }

            return field;
        }
        /// <summary>
        /// Find field in list or web field collection by field name.
        /// </summary>
        /// <param name="fields">SharePoint fields collection to search.</param>
        /// <param name="fieldName">Field display name or internal name</param>
        /// <returns>Found field.</returns>
        public static SPField GetFieldByName(SPFieldCollection fields, string fieldName)
        {
            // The internal name is tried first, so a field whose display name equals another
            // field's internal name is never reached through this method.
            SPField field = GetFieldByInternalName(fields, fieldName);
            if (field == null)
            {
                field = GetFieldByDisplayName(fields, fieldName);
            }
            return field;
        }
        /// <summary>
        /// Find field in list or web field collection by field display name.
        /// </summary>
        /// <param name="fields">SharePoint fields collection to search.</param>
        /// <param name="fieldDisplayName">Field display name.</param>
        /// <returns>Found field.</returns>
        public static SPField GetFieldByDisplayName(SPFieldCollection fields, string fieldDisplayName)
        {
            SPField field = null;
            try
            {
                foreach (SPField item in fields)
                {
                    if (item != null &&
                        !String.IsNullOrEmpty(item.Title) &&
                        item.Title.Equals(fieldDisplayName, StringComparison.InvariantCulture))
                    {
                        field = item;
                        break;
                    }
                }
            }
            catch
            {
            }

            return field;
        }

        /// <summary>
        /// Find field in list or web field collection by field id.
        /// </summary>
        /// <param name="fields">SharePoint fields collection to search.</param>
        /// <param name="fieldId">Field id to search in the collection.</param>
        /// <returns>Found field.</returns>
        public static SPField GetFieldById(SPFieldCollection fields, Guid fieldId)
        {
            SPField field = null;
            Guid empty = Guid.Empty;
            // An empty Guid returns null without enumerating the collection.
            if (!empty.Equals(fieldId))
            {
                try
                {
                    foreach (SPField item in fields)
                    {
                        if (item != null)
                        {
                            if (item.Id.Equals(fieldId))
                            {
                                field = item;
                                break;
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            return field;
        }


        /// <summary>
		/// Find field in list or web field collection by field zero-based index in the collection.
		/// </summary>
		/// <param name="fields">SharePoint fields collection to search.</param>
		/// <param name="idx">Field index to search in the collection.</param>
		/// <returns>Found field.</returns>
		[Obsolete]
        public static SPField GetFieldByIndex(SPFieldCollection fields, int idx)
		{
			SPField field = null;
			try
			{
                field = fields[idx];
			}
			catch
			{
			}

			return field;
		}

        /// <summary>
        /// Handler called for each field of a field collection.
        /// </summary>
        /// <param name="field">Current field.</param>
        public delegate void GoToAllFieldsDelegate(SPField field);

        /// <summary>
        /// Call the handler for every not null field in the collection.
        /// </summary>
        /// <param name="fields">SharePoint fields collection.</param>
        /// <param name="handler">Handler to call for each field.</param>
        public static void GoToAllFields(SPFieldCollection fields, GoToAllFieldsDelegate handler)
        {
            try
            {
                if (fields != null)
                {
                    foreach (SPField field in fields)
                    {
                        if (field != null)
                        {
                            handler(field);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Find field in SharePoint field collection by field type.
        /// </summary>
        /// <param name="fields">SharePoint fields collection to search.</param>
        /// <param name="fieldType">Field type.</param>
        /// <returns>List of found fields.</returns>
        public static List<SPField> GetFiledsByType(SPFieldCollection fields, SPFieldType fieldType)
        {
            List<SPField> fieldResult = new List<SPField>();
            
            GoToAllFields(fields, delegate(SPField field)
                {
                    if (field != null && field.Type == fieldType)
                    {
                       fieldResult.Add(field);
                    }
                }
            );

            return fieldResult;
        }
        /// <summary>
        /// Find field in SharePoint field collection by field type.
        /// </summary>
        /// <typeparam name="T">Type of field.</typeparam>
        /// <param name="fields">SharePoint fields collection to search.</param>
        /// <returns>List of found fields.</returns>
        public static List<T> GetFiledsByType<T>(SPFieldCollection fields) where T : SPField
        {
            List<T> fieldResult = new List<T>();
            GoToAllFields(fields, delegate(SPField field)
                {
                    T tField = field as T;
                    if (tField != null)
                    {
                        fieldResult.Add(tField);
                    }
                });
            return fieldResult;
        }


		/// <summary>
        /// Get SharePoint list by list id from list collection.
        /// </summary>
        /// <param name="lists">SharePoint lists collection.</param>
        /// <param name="listId">List id to lookup.</param>
        /// <returns>SPList object or null if list not found.</returns>
        public static SPList GetListById(SPListCollection lists, Guid listId)
        {
            SPList result = null;
            if (lists != null)
            {
                int count = lists.Count;
                for (int nIndex = 0; nIndex < count; nIndex++)
                {
                    SPList list = lists[nIndex];
                    if (list != null)
                    {
                        if (list.ID.Equals(listId))
                        {
                            result = list;
                            break;
                        }
                    }
                }
            }
            return result;
        }

		/// <summary>
		/// Get SharePoint view by id from lists views collection.
		/// </summary>
		/// <param name="views">SharePoint views collection.</param>
		/// <param name="viewId">View id to lookup.</param>
		/// <returns>SPView object or null if not found.</returns>
		public static SPView GetViewById(SPViewCollection views, Guid viewId)
		{
			SPView result = null;
			if (views != null)
			{
				int count = views.Count;
				for (int nIndex = 0; nIndex < count; nIndex++)
				{
					SPView view = views[nIndex];
					if (view != null)
					{
						if (view.ID.Equals(viewId))
						{
							result = view;
							break;
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Get SharePoint view by display name from lists views collection.
		/// </summary>
		/// <param name="views">SharePoint views collection.</param>
		/// <param name="dispName">View display name to lookup.</param>
		/// <returns>SPView object or null if not found.</returns>
		public static SPView GetViewByDisplayName(SPViewCollection views, string dispName)
		{
			SPView result = null;
			if (views != null)
			{
				int count = views.Count;
				for (int nIndex = 0; nIndex < count; nIndex++)
				{
					SPView view = views[nIndex];
					if (view != null && view.Title == dispName)
					{
						result = view;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Get SharePoint view by url from list views collection.
		/// </summary>
		/// <param name="views">SharePoint views collection.</param>
		/// <param name="url">Server relative url.</param>
		/// <returns>SPView object or null if not found.</returns>
		public static SPView GetViewByUrl(SPViewCollection views, string url)
		{
			SPView result = null;
			if (views != null)
			{
				int count = views.Count;
				for (int nIndex = 0; nIndex < count; nIndex++)
				{
					SPView view = views[nIndex];
					if (view != null && view.Url.Equals(url, StringComparison.InvariantCultureIgnoreCase))
					{
						result = view;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Find the View object in the SharePoint context.
		/// </summary>
		/// <returns>View object if found, otherwise null.</returns>
		public static SPView GetViewByCurrentContext()
		{
			SPView view = null;
			TryCatch.RunWithoutException(delegate()
				{
					SPContext context = SPContext.Current;
					if (context != null && context.ViewContext != null)
					{
						view = context.ViewContext.View;
					}
				});
			return view;
		}

        /// <summary>
        /// Get SPContentType from web by ctype string identifier.
        /// </summary>
        /// <param name="web">SPWeb to search.</param>
        /// <param name="ctypeID">Content type identifier string.</param>
        /// <returns></returns>
        public static SPContentType GetContentTypeByID(SPWeb web, string ctypeID)
        {
            SPContentType contentType = null;
            TryCatch.RunWithoutException(delegate()
                {
                    SPContentTypeId id = new SPContentTypeId(ctypeID);
                    contentType = web.ContentTypes[id];
                });
            return contentType;
        }

        /// <summary>
        /// Returns SPContentType object based on the ctype query string in the request object.
        /// </summary>
        /// <param name="request">HttpRequest which provides the ctype query string.</param>
        /// <returns>Valid SPContentType object, otherwise null.</returns>
        public static SPContentType GetCurrentContentType(HttpRequest request)
        {
            SPContentType contentType = null;
            string ctype = request.QueryString["ctype"];
            if (!string.IsNullOrEmpty(ctype))
            {
                contentType = GetContentTypeByID(SPContext.Current.Web, ctype);
            }
            return contentType;
        }

        /// <summary>
        /// Find list item by item id in the SharePoint list items collection.
        /// </summary>
        /// <param name="items">SharePoint list items collection to search.</param>
        /// <param name="itemId">Item integer id to search in the collection.</param>
        /// <returns>Found item or null.</returns>
        public static SPListItem GetItemById(SPListItemCollection items, int itemId)
        {
            SPListItem item = null;
            try
            {
                item = items.GetItemById(itemId);
            }
            catch
            {
            }

            return item;
        }
        /// <summary>
        /// Return a SPWeb based on a SPField.
        /// </summary>
        /// <param name="field">Target field.</param>
        /// <returns>SPWeb.</returns>
        public static SPWeb GetWebFromField(SPField field)
        {
            SPWeb web = null;
            if (SPContext.Current != null)
            {
                web = SPContext.Current.Web;
            }

            // The field's parent web is preferred, but only when a context web exists; outside a
            // context this returns null even for a list field.
            if (web != null)
            {
                if (field.ParentList != null)
                {
                    web = field.ParentList.ParentWeb;
                }
            }
            return web;
        }

		/// <summary>
		/// Return a culture info for the web culture.
		/// </summary>
		/// <param name="web">SharePoint Web, can't be null.</param>
		/// <returns>Valid CultureInfo object or null if not recognized.</returns>
        public static CultureInfo GetWebLanguageCulture(SPWeb web)
		{
			CultureInfo ciret = null;

			int langId = (int) web.Language;
			try
			{
				// Passing false ignores user overrides, so the culture uses stock settings. An
				// unknown LCID yields null.
				ciret = new CultureInfo(langId, false);
			}
			catch (Exception)
			{
			}

			return ciret;
		}

        /// <summary>
        /// Get value from SharePoint list item for corresponding field and convert to readable string.
        /// </summary>
        /// <param name="item">SharePoint list item.</param>
        /// <param name="field">SharePoint list field.</param>
        /// <returns>Converted item value.</returns>
        public static string GetItemValueAsText(SPListItem item, SPField field)
        {
            string result = "";
            TryCatch.RunWithoutException(delegate()
                {
                    object fieldValue = item[field.Id];
                    if (fieldValue != null)
                    {
                        // Date values are converted to UTC before formatting, so the field's
                        // formatter can shift them to the web's time zone without applying the
                        // offset twice.
                        if (fieldValue is DateTime && field.Type == SPFieldType.DateTime && field is SPFieldDateTime)
                        {
                            fieldValue = ((DateTime)fieldValue).ToUniversalTime();
                        }
                        result = field.GetFieldValueAsText(fieldValue);
                    }
                });
            return result;
        }

        /// <summary>
        /// Get value from SharePoint list item for corresponding field and convert to HTML string.
        /// </summary>
        /// <param name="item">SharePoint list item.</param>
        /// <param name="field">SharePoint list field.</param>
        /// <returns>Converted item value.</returns>
        public static string GetItemValueAsHtml(SPListItem item, SPField field)
        {
            string result = "";
            TryCatch.RunWithoutException(delegate()
                {
                    object fieldValue = item[field.Id];
                    if (fieldValue != null)
                    {
                        if (fieldValue is DateTime && field.Type == SPFieldType.DateTime && field is SPFieldDateTime)
                        {
                            fieldValue = ((DateTime)fieldValue).ToUniversalTime();
                        }
                        result = field.GetFieldValueAsHtml(fieldValue);
                    }
                });
            return result;
        }

        /// <summary>
        /// Determinse if an attachment exists using the name of the file and it's containing item
        /// </summary>
        /// <param name="item">SharePoint SPListItem object</param>
        /// <param name="fileName">The name of the file, do not include any path</param>
        /// <returns>true if it exists, false if not</returns>
        public static bool GetIsAttachmentExists(SPListItem item, string fileName)
        {
            bool bExists = false;
            SPAttachmentCollection sAttachments = item.Attachments;
            if (sAttachments != null)
            {
                for (int i = 0; i < sAttachments.Count; i++)
                {
                    if (fileName.Equals(sAttachments[i], StringComparison.InvariantCulture))
                    {
                        bExists = true;
                        break;
                    }
                }
            }
            return bExists;
        }
        /// <summary>
        /// Convert a SharePoint List View to Query object instance.
        /// </summary>
        /// <param name="view">List view.</param>
        /// <returns>List view Query object.</returns>
        public static SPQuery GetViewQuery(SPView view)
        {
            SPQuery spq = new SPQuery();
            spq.Query = view.Query;
            // Scope is added only when it is not Default. The enum name is written as the
            // attribute value, for example Scope="Recursive".
            if (view.Scope != SPViewScope.Default)
            {
                spq.ViewAttributes = string.Format("Scope=\"{0}\"", view.Scope);
            }
            return spq;
        }

        /// <summary>
        /// Gets a dictionary that are all the current site's subsites.
        /// </summary>
        /// <returns></returns>
        public static Dictionary<Guid, string> GetCurrentSiteAllWebs()
        {
            Dictionary<Guid, string> websData = new Dictionary<Guid, string>();

            SPContext context = SPContext.Current;
            SPSite site = context.Site;
            SPWeb web = context.Web;
            SPUser user = web.CurrentUser;
            if (user != null)
            {
                string userLogin = user.LoginName;
                // The login is captured before elevation because CurrentUser inside the elevated
                // block would be the elevated account. Every web the user can view is added, and
                // the handler returns true so that all subwebs are visited.
                SecurityUtility.RunWithElevatedPrivileges(delegate()
                {

                    using (SPSite elevatedSite = new SPSite(site.ID))
                    {
                        OpenWebHandler handler = null;
                        SPWeb rootWeb = elevatedSite.RootWeb;
                        if (handler == null)
                        {
                            handler = delegate(SPWeb _web)
                            {
                                if (_web.DoesUserHavePermissions(userLogin, SPBasePermissions.ViewPages | SPBasePermissions.OpenItems | SPBasePermissions.ViewListItems))
                                {
                                    websData.Add(_web.ID, _web.Title);
                                }
                                return true;
                            };
                        }
                        BuildAllWebsRecursive(rootWeb, handler);
                    }
                });
            }

            return websData;
        }
        private delegate bool OpenWebHandler(SPWeb web);
        private static void BuildAllWebsRecursive(SPWeb web, OpenWebHandler handler)
        {
            // A handler returning false stops the recursion below that web, but sibling webs are
            // still visited. Each child web is closed after its subtree, even on an exception; the
            // root web belongs to the caller's site.
            if (web != null && handler(web))
            {
                SPWebCollection childWebs = web.Webs;
                for (int i = 0; i < childWebs.Count; i++)
                {
                    SPWeb childWeb = childWebs[i];
                    try
                    {
                        BuildAllWebsRecursive(childWeb, handler);
                    }
                    finally
                    {
                        childWeb.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Gets a SPList using the Site's id
        /// </summary>
        /// <param name="site">SPSite site to open and search</param>
        /// <param name="listId">The guid of SPList to search for.</param>
        /// <returns>SPList</returns>
        public static SPList GetListByIdInSite(SPSite site, Guid listId)
        {
            SPList list = null;

            SecurityUtility.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite elevatedSite = new SPSite(site.ID))
                {
                    OpenWebHandler handler = null;
                    SPWeb rootWeb = elevatedSite.RootWeb;
                    if (handler == null)
                    {
                        handler = delegate(SPWeb _web)
                        {
                            // The permission check uses the login of the original site's current
                            // user while walking the elevated site. Once the list is found, the
                            // web is reopened through the non-elevated site, and returning false
                            // stops further descent into that branch.
                            if (_web.DoesUserHavePermissions(site.RootWeb.CurrentUser.LoginName, SPBasePermissions.ViewPages | SPBasePermissions.OpenItems | SPBasePermissions.ViewListItems) &&
                                GetListById(_web.Lists, listId) != null)
                            {
                                SPWeb web = site.OpenWeb(_web.ID);
                                list = GetListById(web.Lists, listId);
                                return false;
                            }
                            return true;
                        };
                    }
                    BuildAllWebsRecursive(rootWeb, handler);


                }
            });

            return list;
        }

        /// <summary>
        /// Retrieves a SPListItem based on a list and an id
        /// </summary>
        /// <param name="list">SharePoint SPList object</param>
        /// <param name="itemId">The ID of the item, based on SPListItem.ID</param>
        /// <returns>SPListItem</returns>
        public static SPListItem GetListItemById(SPList list, int itemId)
        {
            SPListItem ret = GetListItemById(list, itemId, null);
            return ret;
        }
        /// <summary>
        /// Retrieves a SPListItem based on a list and an id
        /// </summary>
        /// <param name="list">SharePoint SPList object</param>
        /// <param name="itemId">The ID of the item, based on SPListItem.ID</param>
        /// <param name="fields">Fields you wish to return</param>
        /// <returns>SPListItem</returns>
        public static SPListItem GetListItemById(SPList list, int itemId, params SPField[] fields)
        {
            // Leaving fields as null keeps ViewFields empty, so all fields are returned. When
            // fields are given, ID is always requested first. RecursiveAll scope finds items
            // inside folders too.
            SPField fieldID = GetFieldByInternalName(list.Fields, "ID");
            String queryOperandID = 
                QueryBuilder.BuildQueryOperand(fieldID, itemId.ToString(CultureInfo.InvariantCulture),
                QueryBuilder.ArithmeticOperator.Eq);
            string fieldFormat = "<FieldRef Name='{0}'/>";
            string viewFields = "";
            if (fields != null)
            {
                viewFields = string.Format(fieldFormat, "ID");
                if (fields != null)
                {
                    for (int i = 0; i < fields.Length; i++)
                    {
                        string fieldInternalName = fields[i].InternalName;
                        viewFields += string.Format(fieldFormat, fieldInternalName);
                    }
                }
            }
            SPQuery spq = new SPQuery();
            spq.ViewAttributes = "Scope=\"RecursiveAll\"";
            spq.Query = string.Format(@"
<Where>
    {0}
</Where>", queryOperandID);
            spq.ViewFields = viewFields;
            SPListItemCollection items = list.GetItems(spq);
            SPListItem firstItem = items.Count>0 ? items[0] : null;
            return firstItem;

        }

        /// <summary>
        /// Retrieves a List of ListItems based in a SPList object, and the ID of items wanted.
        /// </summary>
        /// <param name="list">SharePoint SPList object</param>
        /// <param name="itemsIds">Items you wish to retrieve based on their id.</param>
        /// <returns>SPListItemCollection</returns>
        public static SPListItemCollection GetListItemsByIds(SPList list, params string[] itemsIds)
        {
            SPListItemCollection ret = GetListItemsByIds(list, null, itemsIds);
            return ret;
        }
        /// <summary>
        /// Retrieves a List of ListItems based in a SPList object, and the ID of items wanted.
        /// Results will be sorted based on the field passed in.
        /// </summary>
        /// <param name="list">SharePoint SPList object</param>
        /// <param name="sortField">Field to sort by, can be null.</param>
        /// <param name="itemsIds">Items you wish to retrieve based on their id.</param>
        /// <returns>SPListItemCollection</returns>
        public static SPListItemCollection GetListItemsByIds(SPList list, SPField sortField, params string[] itemsIds)
        {
            SPListItemCollection ret = null;
            SPField fieldID = GetFieldByInternalName(list.Fields, "ID");
            List<string> queryOperands = new List<string>();
            // Each id is trimmed before it goes into a query operand. When itemsIds is empty, the
            // method returns null instead of an empty collection.
            foreach (string itemIdStr in itemsIds)
            {
                string itemID = itemIdStr.Trim();
                string queryOperandID = QueryBuilder.BuildQueryOperand(fieldID, itemID, QueryBuilder.ArithmeticOperator.Eq);
                queryOperands.Add(queryOperandID);
            }
            if (0 < queryOperands.Count)
            {
                string spqWhere = QueryBuilder.UnionOperands(queryOperands, "Or");
                SPQuery spq = new SPQuery();
                spq.ViewAttributes = "Scope=\"RecursiveAll\"";
                spq.Query = string.Format(@"
<Where>
    {0}
</Where>", spqWhere);
                if (sortField != null)
                {
                    QueryBuilder.AppendQueryOrder(spq, sortField, true);
                }
                ret = list.GetItems(spq);
            }
            return ret;
        }

        /// <summary>
        /// Retrieve a SPGroup by name from a SPWeb
        /// </summary>
        /// <param name="web">SharePoint SPWeb</param>
        /// <param name="name">The group name</param>
        /// <returns>SPGroup</returns>
        public static SPGroup GetGroupByName(SPWeb web, string name)
        {
            return GetGroupByName(web.SiteGroups, name);
        }
        /// <summary>
        /// Retrieve a SPGroup by name from a SPGroupCollection
        /// </summary>
        /// <param name="groups">SharePoint SPGroupCollection</param>
        /// <param name="name">The group name</param>
        /// <returns>SPGroup</returns>
        public static SPGroup GetGroupByName(SPGroupCollection groups, string name)
        {
            SPGroup ret = null;
            // The comparison is ordinal and case-sensitive, unlike the case-insensitive login
            // comparisons used elsewhere.
            for (int i = 0; i < groups.Count; i++)
            {
                SPGroup group = groups[i];
                if (group.Name.Equals(name))
                {
                    ret = group;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Gets the SPUser from the SPUserCollection based on the login name
        /// </summary>
        /// <param name="users">SPUserCollection to search in</param>
        /// <param name="loginName">stirng needed to match the login name</param>
        /// <returns></returns>
        public static SPUser GetUserByLogin(SPUserCollection users, string loginName)
        {
            SPUser user = null;
            try
            {
                user = users[loginName];
            }
            catch
            {
            }
            return user;
        }
        
        /// <summary>
        /// String compare using the Invariant CompareInfo.
        /// </summary>
        /// <param name="str1"></param>
        /// <param name="str2"></param>
        /// <returns></returns>
        public static bool StsCompareStrings(string str1, string str2)
        {
            CompareInfo compareInfo = CultureInfo.InvariantCulture.CompareInfo;
            return 0 == compareInfo.Compare(str1, str2, CompareOptions.IgnoreCase);
        }

        /// <summary>
        /// Get value from SharePoint ListItem for corresponding field and convert to double value.
        /// </summary>
        /// <param name="item">SharePoint ListItem.</param>
        /// <param name="field">SharePoint Field.</param>
        /// <returns>Converted item value.</returns>
        public static double? GetFieldDoubleValue(SPListItem item, SPField field)
        {
            double? result = null;
            object objField = item[field.Id];
            if (objField != null)
            {
                if (objField is Double)
                {
                    return (Double)objField;
                }
                double value;
                // Tried before the ";#" split, so plain numeric strings are parsed with the
                // current culture.
                if (double.TryParse(objField.ToString(), out value))
                    return value;

                string strObjField = objField as string;
                if (!string.IsNullOrEmpty(strObjField))
                {
                    // Handles a lookup- or calculated-style "prefix;#value" string: the part after
                    // ";#" is parsed with the invariant culture, and a prefix of "error" yields
                    // null. The culture-sensitive TryParse above runs first.
                    string[] data = strObjField.Split(new string[] { ";#" }, StringSplitOptions.None);
                    if (data.Length == 2 && data[0] != "error")
                    {
                        double doubleValue;
                        if (double.TryParse(data[1], NumberStyles.Any, CultureInfo.InvariantCulture, out doubleValue))
                        {
                            return doubleValue;
                        }
                    }
                    return null;
                }
            }
            return result;
        }


        /// <summary>
        /// Opens web web in Event Receiver.
        /// </summary>
        /// <param name="properties">Event receiver properties, can't be null.</param>
        /// <param name="context">Current HttpContext to help SharePoint open web. Could be null.</param>
        /// <returns>SPWeb object or null if failed to open web.</returns>
        public static SPWeb OpenWebInEventReceiver(SPItemEventProperties properties, HttpContext context)
        {
            SPWeb web = OpenWebInEventReceiver(properties);
            if (web == null && context != null)
            {
                TryCatch.RunWithoutException(delegate()
                {
                    // Used only if the properties-based open returned null.
                    web = SPControl.GetContextWeb(context);
                });
            }
            return web;
        }

		/// <summary>
		/// Opens web web in Event Receiver.
		/// </summary>
		/// <param name="properties">Event receiver properties, can't be null.</param>
		/// <returns>SPWeb object or null if failed to open web.</returns>
		public static SPWeb OpenWebInEventReceiver(SPItemEventProperties properties)
        {
            SPWeb web = null;
            TryCatch.RunWithoutException(delegate()
            {
                web = properties.OpenWeb();
            });
            if (web == null)
            {
                TryCatch.RunWithoutException(delegate()
                {
                    // Fallback when OpenWeb fails: a non-public SPSite constructor taking the
                    // farm, the URI and a flag is invoked by reflection. If that constructor is
                    // absent, ctorInfo is null, the call throws, and the exception is swallowed,
                    // leaving web null.
                    Uri webUri = new Uri(properties.WebUrl);
                    object[] args = { SPFarm.Local, webUri, true };
                    ConstructorInfo ctorInfo = typeof(SPSite).GetConstructor(
                            BindingFlags.NonPublic | BindingFlags.Instance, null,
                            new Type[] { typeof(SPFarm), typeof(Uri), typeof(bool) }, null);
                    object site = ctorInfo.Invoke(BindingFlags.NonPublic, null, args, CultureInfo.CurrentCulture);
                    SPSite innerSite = site as SPSite;
                    web = innerSite.OpenWeb(properties.RelativeWebUrl);
                });

            }
            return web;
        }

		/// <summary>
		/// Join all not empty strings together using the specified separator.
		/// </summary>
		/// <param name="separator">Separator to use.</param>
		/// <param name="values">List of strings to concate.</param>
		/// <returns>Concated string result.</returns>
		public static string JoinStrings(string separator, params string[] values)
		{
			return JoinStrings(separator, false, values);
		}

		/// <summary>
		/// Join all not empty strings together using the specified separator.
		/// </summary>
		/// <param name="separator">Separator to use.</param>
		/// <param name="excludeEquals">Exclude similar strings from the concated output line.</param>
		/// <param name="values">List of strings to concate.</param>
		/// <returns>Concated string result.</returns>
		public static string JoinStrings(string separator, bool excludeEquals, params string[] values)
		{
			StringBuilder concated = new StringBuilder();
			if (values != null && 0 < values.Length)
			{
				Hashtable addedItems = new Hashtable();
				for (int i = 0; i < values.Length; i++)
				{
					string item = values[i];
					if (!string.IsNullOrEmpty(item))
					{
						// The Hashtable records strings already added, so with excludeEquals an
						// exact duplicate (case-sensitive) is skipped. Null and empty strings are
						// always skipped, so no separators are doubled.
						if (!excludeEquals || addedItems[item] == null)
						{
							addedItems[item] = new object();
							if (concated.Length != 0)
							{
								concated.Append(separator);
							}
							concated.Append(item);
						}
					}
				}
			}
			return concated.ToString();
		}

        /// <summary>
        /// determine if this list allows the recycle bin
        /// </summary>
        /// <param name="list">a list we need to check</param>
        /// <returns>true/false - depending on the existing configurations and settings</returns>
        public static bool RecycleBinEnabled(SPList list)
        {
            bool result = true;
            result = list.ParentWeb.RecycleBinEnabled;
            return result;
        }

        public static class Formula
        {
            /// <summary>
            /// Check if formula starts with equals sign. Beautify the string if necessary. It is safe to pass null or empty string here.
            /// </summary>
            /// <param name="formula">Formula to check, can be null.</param>
            /// <returns>Normalized formula string.</returns>
            public static string CheckFormula(string formula)
            {
                string result = "";
                if (!string.IsNullOrEmpty(formula))
                {
                    result = formula.Trim();
                }
                // Trimming happens before the check, so "  A+B " becomes "=A+B". Null or
                // whitespace-only input returns "".
                if (!string.IsNullOrEmpty(result) && !result.StartsWith("="))
                {
                    result = "=" + result;
                }
                return result;
            }
        }

        /// <summary>
        /// Helpers to work with URIs
        /// </summary>
        public static class Url
        {
            static readonly char[] c_achSlashes = new char[] { '\\', '/' };

            /// <summary>
            /// Returns the raw file name from a given string that represents a path.
            /// </summary>
            /// <param name="path">String for file path from which to extract the raw file name.</param>
            /// <returns>Raw file name.</returns>
            public static string GetFileNameFromURL(string path)
            {
                string fname = string.Empty;

                if (!string.IsNullOrEmpty(path))
                {
                    int pos = path.LastIndexOfAny(c_achSlashes);
                    // A separator at index 0 is ignored, so "/a.txt" is returned whole rather than
                    // as "a.txt". The same pos > 0 rule applies in GetFilePathFromURL.
                    fname = (pos > 0) ? path.Substring(pos + 1) : path;
                }

                return fname;
            }

            /// <summary>
            /// Return path without file name from an absolute or server relative URL. The result will always end with slash ("/") symbol.
            /// </summary>
            /// <param name="path">String for file path.</param>
            /// <returns>Return path without file name, will always end with slash ("/") symbol.</returns>
            public static string GetFilePathFromURL(string path)
            {
                string dirPath = "";

                if (!string.IsNullOrEmpty(path))
                {
                    int pos = path.LastIndexOfAny(c_achSlashes);
                    
                    dirPath = (pos > 0) ? path.Substring(0, pos + 1) : path;
                }
                return dirPath;
            }

            /// <summary>
            /// Extract the file extension from a file name.
            /// </summary>
            /// <param name="fileName">File name to extract extension.</param>
            /// <returns>Normalized lower case extension without dot symbol, or string empty if no extension is there.</returns>
            public static string GetFileExtension(string fileName)
            {
                string ext = "";

                if (!string.IsNullOrEmpty(fileName))
                {
                    // LastIndexOf returns -1 when there is no dot, so pos becomes 0 and yields "".
                    // A trailing dot gives pos == Length, which also yields "". For example,
                    // "a.TXT" gives "txt".
                    int pos = fileName.LastIndexOf('.') + 1;
                    if (0 < pos && pos < fileName.Length)
                    {
                        ext = fileName.Substring(pos).ToLowerInvariant();
                    }
                }

                return ext;
            }

            /// <summary>
            /// Build a server relative url to a list item edit form.
            /// </summary>
            /// <param name="item">Target list item, can't be null.</param>
            /// <param name="pageType">Which type of page to use.</param>
            /// <returns>Item form server relative url.</returns>
            public static string GetItemFormFullUrl(SPListItem item, PAGETYPE pageType)
            {
                string url = GetItemFormFullUrl(item.Web, item.ParentList, item.ID.ToString(CultureInfo.CurrentCulture), pageType, true);
                return url;
            }

            /// <summary>
            /// Build a server relative url to a list item edit form.
            /// </summary>
            /// <param name="list">List that contains item, can't be null.</param>
            /// <param name="itemId">List item id.</param>
            /// <param name="pageType">Which type of page to use.</param>
            /// <returns>Item form server relative url.</returns>
            public static string GetItemFormFullUrl(SPList list, int itemId, PAGETYPE pageType)
            {
                string url = GetItemFormFullUrl(list, itemId.ToString(CultureInfo.CurrentCulture), pageType, true);
                return url;
            }

            /// <summary>
            /// Build a server relative url to a list item edit form.
            /// </summary>
            /// <param name="list">List that contains item, can't be null.</param>
            /// <param name="itemId">List item id.</param>
            /// <param name="pageType">Which type of page to use.</param>
            /// <param name="serverRelative">Server relative or absolute.</param>
            /// <returns>Item form server relative url.</returns>
            public static string GetItemFormFullUrl(SPList list, string itemId, PAGETYPE pageType, bool serverRelative)
            {
                string url = GetItemFormFullUrl(list.ParentWeb, list, itemId, pageType, serverRelative);
                return url;
            }


            /// <summary>
            /// Build a server relative url to a list item view by using list form url.
            /// </summary>
            /// <param name="web">Targe web, can't be null.</param>
            /// <param name="list">Target list, can't be null.</param>
            /// <param name="pageType">Which type of page to use.</param>
            /// <param name="bServerRelative">Server relative or absolute url.</param>
            /// <returns>List form url.</returns>
            public static string GetListFormUrl(SPWeb web, SPList list, PAGETYPE pageType, bool bServerRelative)
            {
                string url = "";

                SPForm webForm = list.Forms[pageType];
                if (webForm != null)
                {
                    // Gets the URL of the list form:
                    url = webForm.Url;
                }
                else
                {
                    // The form returned is null, use the generic list form page.
                    url = string.Format("/_layouts/listform.aspx?PageType={0}&ListId={1}",
                        (int)pageType, list.ID.ToString("B").ToUpper(CultureInfo.InvariantCulture));
                }
                string baseUrl = bServerRelative ? web.ServerRelativeUrl : web.Url;
                string editFormUrl = SPUrlUtility.CombineUrl(baseUrl, url);

                return editFormUrl;
            }

            /// <summary>
            /// Build a server relative url to a list item edit form.
            /// </summary>
            /// <param name="web">Target web, can't be null.</param>
            /// <param name="list">Target list, can't be null.</param>
            /// <param name="itemId">List item id.</param>
            /// <param name="pageType">Which type of page to use.</param>
            /// <param name="bServerRelative">Server relative or absolute url.</param>
            /// <returns>Item form server relative url.</returns>
            private static string GetItemFormFullUrl(SPWeb web, SPList list, string itemId, PAGETYPE pageType, bool bServerRelative)
            {
                string url = GetListFormUrl(web, list, pageType, bServerRelative);
                // Appends ID with "&" when the form URL already has a query string, as the generic
                // listform.aspx fallback always does. For example,
                // "...listform.aspx?PageType=6&ListId={...}&ID=5".
                string delimiter = url.IndexOf("?") > 0 ? "&" : "?";
                url += string.Format("{0}ID={1}", delimiter, itemId);
                return url;
            }


			/// <summary>
			/// Normalize server relative url to absolute url. Use current SPContext url.
			/// </summary>
			/// <param name="serverRelativeUrl">Server relative URL, can't be null.</param>
			/// <param name="request">Request object, should never be null!!! Whether request is null makes no sens to chekc on it.</param>
			/// <returns>Absolute URL.</returns>
			public static string GetAbsoluteUrl(string serverRelativeUrl, HttpRequest request)
            {
                string url = "";
                
                if (string.IsNullOrEmpty(serverRelativeUrl))
                {
                    throw new ArgumentNullException("serverRelativeUrl");
                }

                SPContext context = SPContext.Current;
                if (context != null && context.Site != null)
                {
                    url = GetAbsoluteUrl(serverRelativeUrl, context.Site);
                }
                else
                {
                    string startWhat = "/_layouts/";
                    string reqUrl = request.Url.AbsoluteUri;
                    int pos = reqUrl.IndexOf(startWhat, StringComparison.InvariantCultureIgnoreCase);
                    if (pos == -1)
                    {
                        throw new System.NotSupportedException("GetAbsoluteUrl()");
                    }
                    // Keeps everything up to and including the slash before _layouts, so the
                    // result is the site root URL. A request that is not under _layouts throws
                    // NotSupportedException.
                    string absPath = reqUrl.Substring(0, pos + 1);
                    url = SPUrlUtility.CombineUrl(absPath, serverRelativeUrl);
                }
                return url;
            }

			/// <summary>
			/// Normalize server relative url to full (absolute) url.
			/// </summary>
			/// <param name="url">Server relative URL.</param>
			/// <returns>Full url.</returns>
			public static string GetAbsoluteUrl(string url)
            {
                return GetAbsoluteUrl(url, SPContext.Current.Site);
            }

			/// <summary>
			/// Normalize server relative url to full (absolute) url.
			/// </summary>
			/// <param name="url">Server relative URL.</param>
			/// <param name="site">SPSite object.</param>
			/// <returns>Full url.</returns>
			public static string GetAbsoluteUrl(string url, SPSite site)
            {
                string outUrl = url;
                
                Uri resultUri = null;
                // Absolute URLs are returned unchanged; only relative ones are resolved against
                // the site. A server-relative URL is not absolute (Mono on Unix takes "/path" for
                // an absolute file URI).
                if (!url.StartsWith("/", StringComparison.Ordinal) && Uri.TryCreate(url, UriKind.Absolute, out resultUri))
                {
                    return outUrl;
                }

                return site.MakeFullUrl(url);
            }


			/// <summary>
			/// Check if the url ends with a path separator (that is forward slash /).
			/// Ends with / if needed.
			/// </summary>
			/// <param name="url">Relative or absolute url.</param>
			/// <returns>URL that ends with / symbol.</returns>
			public static string EnsureEndsWithPathSeparator(string url)
            {
            	// Null or empty input becomes "/".
            	string url2 = string.IsNullOrEmpty(url) || !url.EndsWith("/", StringComparison.OrdinalIgnoreCase) ? url + "/" : url;
                return url2;
            }

			/// <summary>
			/// Combines two urls into one absolute url.
			/// </summary>
			/// <param name="baseUrlPath">Base url path.</param>
            /// <param name="url">Url which will be combined with the baseUrlPath value.</param>
            /// <returns>Combined url.</returns>
            public static string CombineUrl(string baseUrlPath, string url)
            {
                if (string.IsNullOrEmpty(baseUrlPath))
                    baseUrlPath = "";

                if (string.IsNullOrEmpty(url))
                    url = "";

                bool end = baseUrlPath.EndsWith("/");
                bool start = url.StartsWith("/");
                string retUrl = "";
                // Ensures exactly one slash at the join. For example, "a/" + "/b" gives "a/b" and
                // "a" + "b" gives "a/b". With both parts empty the result is "/".
                if (end && !start)
                {
                    retUrl = baseUrlPath + url;
                }
                else if (!end && start)
                {
                    retUrl = baseUrlPath + url;
                }
                else if (end && start)
                {
                    retUrl = baseUrlPath + url.Substring(1);
                }
                else
                {
                    retUrl = baseUrlPath + "/" + url;
                }
                return retUrl;


            }

			/// <summary>
			/// Perform a redirect to Web Settings page (settings.aspx in the layouts folder).
			/// </summary>
			/// <param name="context">HttpContext.</param>
            public static void RedirectToWebSettingsPage(HttpContext context)
            {
                SPUtility.Redirect("settings.aspx", SPRedirectFlags.CheckUrl | SPRedirectFlags.RelativeToLayoutsPage | SPRedirectFlags.DoNotEncodeUrl, context);
            }
            public static string GetIconUrl(SPFile file)
            {
                SPWeb web = file.ParentFolder.ParentWeb;
                string progId = string.Empty;
                try
                {
                    progId = file.ProgID == null ? string.Empty : file.ProgID;
                }
                catch (SPException)
                {
                    progId = string.Empty;
                }

                string iconUrl = SPUrlUtility.CombineUrl("/_layouts/images/", SPUtility.MapToIcon(web, file.ServerRelativeUrl, progId));
                return iconUrl;
            }

            public static string GetIconUrl(SPWeb web, string fileName)
            {
                string iconUrl = SPUrlUtility.CombineUrl("/_layouts/images/", SPUtility.MapToIcon(web, fileName, ""));
                return iconUrl;
            }
            /// <summary>
            /// Remove query parameter in a specified url.
            /// </summary>
            /// <param name="url">Absolute or relative URL.</param>
            /// <param name="queryKey">Query parameter key name to remove.</param>
            /// <returns>Normalized url without specified query string.</returns>
            public static string RemoveQueryParameter(string url, string queryKey)
            {
                if (!string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(queryKey))
                {
                    // The "?key=" form is tried first, then "&key=". Matching is case-insensitive
                    // and prefix-exact, so "key=" does not match "otherkey=".
                    int index = url.IndexOf("?" + queryKey + "=", StringComparison.InvariantCultureIgnoreCase);
                    if (-1 == index)
                    {
                        index = url.IndexOf("&" + queryKey + "=", StringComparison.InvariantCultureIgnoreCase);
                    }

                    if (-1 != index)
                    {
                        int index2 = url.IndexOf("&", index + 1);
                        if (-1 == index2)
                        {
                            url = url.Substring(0, index);
                        }
                        else
                        {
                            // The separator before the removed pair is kept and the one after it
                            // is dropped. For example, "p?a=1&b=2&c=3" without b becomes
                            // "p?a=1&c=3". If the removed pair is last, everything from its
                            // separator on is cut.
                            url = url.Substring(0, index + 1) + url.Substring(index2 + 1);
                        }
                    }
                }
                return url;
            }
        }
        /// <summary>
        /// Get effective administrator email and send email message to recipients specified.
        /// </summary>
        public static class Email
        {
            public static bool IsEmailAdress(string email)
            {
                bool bRet = false;
                if (!String.IsNullOrEmpty(email))
                {
                    string pattern =
                        "^(?(\")(\".+?\"@)|(([0-9a-zA-Z]((\\.(?!\\.))|[-!#\\$%&'\\*\\+/=\\?\\^`\\{\\}\\|~\\w])*)(?<=[0-9a-zA-Z])@))" +
                        "(?(\\[)(\\[(\\d{1,3}\\.){3}\\d{1,3}\\])|(([0-9a-zA-Z][-\\w]*[0-9a-zA-Z]\\.)+[a-zA-Z]{2,6}))$";

                    System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(pattern);
                    bRet = re.IsMatch(email);
                }
                return bRet;
            }
            public static bool SendEmail(List<string> listTo, List<string> listCc, List<string> listBcc,
                                string subject, string body, string from, string replyto, SPWeb web,
                                Dictionary<string, string> attachments1,
                                SPObjectCollection attachments2,
                                List<HttpPostedFile> attachments3)
            {
                return SendEmail(listTo, listCc, listBcc, subject, body, 
                    from, replyto, web, 
                    attachments1, attachments2, attachments3, null);
            }
            public static bool SendEmail(List<string> listTo, List<string> listCc, List<string> listBcc,
                                string subject, string body, string from, string replyto, SPWeb web,
                                Dictionary<string, string> attachments1,
                                SPObjectCollection attachments2,
                                List<HttpPostedFile> attachments3,
                                IEmailStore emailStore)
            {
                return SendEmail(listTo, listCc, listBcc, subject, body,
                    from, replyto, web,
                    attachments1, attachments2, attachments3, emailStore,
                    null, false, null, null, null);
            }

            public static bool SendEmail(List<string> listTo, List<string> listCc, List<string> listBcc,
                               string subject, string body, string from, string replyto, SPWeb web,
                               Dictionary<string, string> attachments1,
                               SPObjectCollection attachments2,
                               List<HttpPostedFile> attachments3,
                               IEmailStore emailStore,
                               System.Net.ICredentialsByHost credentials, bool enableSSL, string smtpServer,
                               int? smtpPort, int? timeout)
            {
                bool success = false;
                // Runs elevated, so the admin web application and the file streams are read with
                // elevated rights. success is set only after Send returns; a failure inside the
                // delegate propagates instead of returning false.
                SecurityUtility.RunWithElevatedPrivileges(delegate()
                {
                    SPAdministrationWebApplication adminWebApp = SPAdministrationWebApplication.Local;

                    if (string.IsNullOrEmpty(smtpServer))
                    {
                        try
                        {
                            smtpServer = adminWebApp.OutboundMailServiceInstance.Server.Address;
                        }
                        catch
                        {
                            throw new System.Exception("Failed to get email server adress.");
                        }
                    }

                    string fromEmail = from;

                    if (string.IsNullOrEmpty(from))
                    {
                        SPUser user = web.CurrentUser;
                        if (user != null)
                        {
                            fromEmail = user.Email;
                        }
                    }

                    if (string.IsNullOrEmpty(fromEmail))
                    {
                        fromEmail = adminWebApp.OutboundMailSenderAddress;
                    }

                    if (string.IsNullOrEmpty(fromEmail))
                    {
                        throw new System.Exception("E-mail From cannot be an empty string.");
                    }

                    using (System.Net.Mail.MailMessage mailMsg = new System.Net.Mail.MailMessage())
                    {
                        mailMsg.From = new System.Net.Mail.MailAddress(fromEmail);
                        mailMsg.Subject = subject;
                        mailMsg.Body = body;
                        mailMsg.IsBodyHtml = true;

                        System.Text.Encoding bodyEncoding = null;
                        int nCodePage = adminWebApp.OutboundMailCodePage;
                        // A code page outside 1..65534 or a zero value falls back to UTF-8.
                        if (0 < nCodePage && nCodePage < 65535)
                        {
                            bodyEncoding = System.Text.Encoding.GetEncoding(nCodePage);
                        }
                        if (bodyEncoding == null)
                        {
                            bodyEncoding = System.Text.Encoding.UTF8;
                        }
                        mailMsg.BodyEncoding = bodyEncoding;

                        if (!string.IsNullOrEmpty(replyto))
                        {
                            mailMsg.ReplyTo = new System.Net.Mail.MailAddress(replyto);
                        }

                        AddEmailAddresses(mailMsg.To, listTo);
                        AddEmailAddresses(mailMsg.CC, listCc);
                        AddEmailAddresses(mailMsg.Bcc, listBcc);

                        // Streams and deserialized objects are collected so the finally block can
                        // dispose them in reverse order whether or not Send succeeds. Posted-file
                        // input streams are not added to this list and are not disposed here.
                        List<Stream> webStreams = new List<Stream>();
                        List<SPObject> spobjects = new List<SPObject>();
                        try
                        {
                            if (attachments1 != null && 0 < attachments1.Count)
                            {
                                foreach (KeyValuePair<string, string> item in attachments1)
                                {
                                    string fileUrl = item.Key;
                                    SPFile spFile = web.GetFile(fileUrl);
                                    if (spFile != null)
                                    {
                                        Stream stream = spFile.OpenBinaryStream();
                                        webStreams.Add(stream);

                                        System.Net.Mail.Attachment attachment = new System.Net.Mail.Attachment(stream, item.Value);
                                        mailMsg.Attachments.Add(attachment);
                                    }
                                }
                            }

                            if (attachments2 != null && 0 < attachments2.Count)
                            {
                                foreach (string idString in attachments2)
                                {
                                    SPObject spObject = SPObject.Deserialize(idString);
                                    if (spObject.IsValide)
                                    {
                                        SPFile file = spObject.File;
                                        Stream stream = spObject.File.OpenBinaryStream();
                                        webStreams.Add(stream);
                                        spobjects.Add(spObject);

                                        System.Net.Mail.Attachment attachment = new System.Net.Mail.Attachment(stream, file.Name);
                                        mailMsg.Attachments.Add(attachment);
                                    }
                                }
                            }

                            if (attachments3 != null && 0 < attachments3.Count)
                            {
                                foreach (HttpPostedFile httpPostFile in attachments3)
                                {
                                    string fileName = CysaRix.SharePoint.Common.Utility.Url.GetFileNameFromURL(httpPostFile.FileName);
                                    System.Net.Mail.Attachment attachment = new System.Net.Mail.Attachment(httpPostFile.InputStream, fileName);
                                    mailMsg.Attachments.Add(attachment);
                                }
                            }

                            System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient(smtpServer);

                            if (credentials == null)
                            {
                                client.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials; // what UseDefaultCredentials sets; Mono refuses that setter
                            }
                            else
                            {
                                client.Credentials = credentials;
                            }
                            if (enableSSL)
                            {
                                client.EnableSsl = enableSSL;
                            }
                            if (smtpPort.HasValue)
                            {
                                client.Port = smtpPort.Value;
                            }
                            if (timeout.HasValue)
                            {
                                // timeout is given in seconds; for example, 30 becomes 30000 ms.
                                client.Timeout = timeout.Value * 1000; // to ms.
                            }
                            client.Send(mailMsg);
                            if (emailStore != null)
                            {
                                EmailStoreImpl.SaveEmail(emailStore, web, mailMsg);
                            }
                        }
                        finally
                        {
                            for (int i = spobjects.Count - 1; 0 <= i; i--)
                            {
                                spobjects[i].Dispose();
                            }
                            for (int i = webStreams.Count - 1; 0 <= i; i--)
                            {
                                webStreams[i].Dispose();
                            }
                        }

                        success = true;
                    }
                });
                return success;
            }

            private static void AddEmailAddresses(System.Net.Mail.MailAddressCollection address, List<string> emails)
            {
                string emailText = "";

                if (emails != null && 0 < emails.Count)
                {
                    emailText = Utility.JoinStrings(",", true, emails.ToArray());
                }

                if (!string.IsNullOrEmpty(emailText))
                {
                    address.Add(emailText);
                }
            }

            public static bool SendEmail(List<string> listTo, List<string> listCc, List<string> listBcc,
                                 string subject, string body, string from, SPWeb web)
            {
                return SendEmail(listTo, listCc, listBcc, subject, body, from, "", web, null);
            }

            public static bool SendEmail(List<string> listTo, List<string> listCc, List<string> listBcc,
                                         string subject, string body, string from, string replyto, SPWeb web, IEmailStore emailStore)
            {
                string emailTo = BuildEmailAddress(listTo);
                string emailCc = BuildEmailAddress(listCc);
                string emailBcc = BuildEmailAddress(listBcc);
                // The store is written only after a successful send.
                bool success = SendEmail(emailTo, emailCc, emailBcc, subject, body, from, replyto, web);
                if (success && emailStore != null)
                {
                    EmailStoreImpl.SaveEmail(emailStore, web, emailTo, emailCc, emailBcc, subject, body);
                }
                return success;
            }

            public static bool SendEmail(string to, string cc, string bcc, string subject, string body, string from, SPWeb web)
            {
                return SendEmail(to, cc, bcc, subject, body, from, "", web);
            }

            public static bool SendEmail(string to, string cc, string bcc, string subject, string body, string from, string replyto, SPWeb web)
            {
                StringDictionary messageHeaders = new StringDictionary();

                if (!string.IsNullOrEmpty(to))
                {
                    messageHeaders["to"] = to;
                }
                if (!string.IsNullOrEmpty(cc))
                {
                    messageHeaders["cc"] = cc;
                }
                if (!string.IsNullOrEmpty(bcc))
                {
                    messageHeaders["bcc"] = bcc;
                }
                if (!string.IsNullOrEmpty(from))
                {
                    messageHeaders["from"] = from;
                }
                if (!string.IsNullOrEmpty(replyto))
                {
                    messageHeaders["reply-to"] = replyto;
                }
                messageHeaders["subject"] = subject;

                bool success = false;
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                     success = SPUtility.SendEmail(web, messageHeaders, body);
                });

                return success;
            }

            public static string BuildEmailContent(string html, System.Web.UI.Page page)
            {
                if (!string.IsNullOrEmpty(html))
                {
                    html = MakeAbsoluteUrl(html);
                    html = MakeFullHtmlContent(html, page);
                }
                return html;
            }

            /// <summary>
            /// Carefull use with html that has script with "</".
            /// </summary>
            /// <param name="html"></param>
            /// <returns></returns>
            public static string MakeAbsoluteUrl(string html)
            {
                string resHtml = html;
                if (!string.IsNullOrEmpty(html))
                {
                    // Only href and src values in img, a and link tags that start with "/" are
                    // rewritten to absolute URLs on the current site. Because of the lazy matches,
                    // a "</" or ">" inside a script can shift where a match ends.
                    System.Text.RegularExpressions.Regex regExp =
                    new System.Text.RegularExpressions.Regex("(?<=<(img|a|link) .*?(src|href)\\s*=\\s*[\"'])[^\"']+(?=[\"'].*?>)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    System.Text.RegularExpressions.MatchCollection regExpMatches = regExp.Matches(html);
                    if (regExpMatches.Count > 0)
                    {
                        SPSite site = SPContext.Current.Site;
                        System.Text.StringBuilder src = new System.Text.StringBuilder();
                        int currIndex = 0;
                        foreach (System.Text.RegularExpressions.Match item in regExpMatches)
                        {
                            // Copies the text between matches unchanged. currIndex advances past
                            // each match, so the final Append keeps the tail after the last match.
                            src.Append(html.Substring(currIndex, item.Index - currIndex));
                            string itemVal = item.Value;
                            if (!string.IsNullOrEmpty(itemVal))
                            {
                                if (itemVal.StartsWith("/"))
                                {
                                    string absUrlVal = site.MakeFullUrl(itemVal);
                                    itemVal = absUrlVal;
                                }
                                src.Append(itemVal);
                            }
                            currIndex = item.Index + item.Length;
                        }
                        src.Append(html.Substring(currIndex, html.Length - currIndex));
                        resHtml = src.ToString();
                    }
                }
                return resHtml;
            }

            private static string MakeFullHtmlContent(string html, System.Web.UI.Page page)
            {
                StringBuilder sb = new StringBuilder();

                sb.Append("<html>");
                sb.Append("<head>");
                sb.Append("<style>");
                sb.Append(BuildEmailCSSStyle(html, page));
                sb.Append("</style>");
                sb.Append("</head>");
                sb.Append("<body class=\"ms-WPBody\">");
                sb.Append(html);
                sb.Append("</body>");
                sb.Append("</html>");

                return sb.ToString();
            }

            private static string BuildEmailCSSStyle(string html, System.Web.UI.Page page)
            {
                StringBuilder cssStyleSb = new StringBuilder();

                string selectorsPart = BuildClassesRegexSelectorPart(html);
                if (!string.IsNullOrEmpty(selectorsPart))
                {
                    // Builds one alternation of class selectors and keeps every core CSS rule
                    // block whose selector text mentions any of them, so the mail carries only the
                    // styles the HTML uses.
                    System.Text.RegularExpressions.Regex regExpSelector =
                        new System.Text.RegularExpressions.Regex("([^\n\\{\\}]*?(" + selectorsPart + ").*?)\\{\\s?.+?\\s?\\}", System.Text.RegularExpressions.RegexOptions.Singleline);

                    string cssCoreStyleText = GetCoreCSSFileString(page);
                    System.Text.RegularExpressions.MatchCollection selMatches = regExpSelector.Matches(cssCoreStyleText);

                    if (selMatches.Count > 0)
                    {
                        foreach (System.Text.RegularExpressions.Match item in selMatches)
                        {
                            cssStyleSb.Append(item.Value);
                        }
                    }
                }
                return cssStyleSb.ToString();
            }

            private static string GetCoreCSSFileString(System.Web.UI.Page page)
            {
                string str = "";

                string cssStleLink = @"styles/corev4.css";
                
                string serverRelativeUrl = SPUtility.MakeBrowserCacheSafeLayoutsUrl(cssStleLink, true);
                // The cache-safe layouts URL carries a query string; it is cut off so MapPath
                // receives a plain file path.
                int pos = serverRelativeUrl.IndexOf('?');
                if (0 < pos)
                {
                    serverRelativeUrl = serverRelativeUrl.Substring(0, pos);
                }

                string cssFileFullPath = page.MapPath(serverRelativeUrl);

                using (StreamReader sr = File.OpenText(cssFileFullPath))
                {
                    str = sr.ReadToEnd();
                }

                return str;
            }

            private static string BuildClassesRegexSelectorPart(string html)
            {
                Hashtable selectorSet = new Hashtable();

                StringBuilder resSb = new StringBuilder();

                if (!string.IsNullOrEmpty(html))
                {
                    // .ms-WPBody is always included because MakeFullHtmlContent puts that class on
                    // the body.
                    resSb.Append(@"\.ms-WPBody");
                    selectorSet["ms-WPBody"] = new object(); // add .ms-WPBody predefined.

                    System.Text.RegularExpressions.Regex regExpClass =
                        new System.Text.RegularExpressions.Regex("<.*?[^>] class\\s*=\\s*(?<CLASS>\"[^\"]*\"|'[^']*'|[^\"'<>\\s]+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    System.Text.RegularExpressions.MatchCollection clsMatches = regExpClass.Matches(html);
                    if (clsMatches.Count > 0)
                    {
                        foreach (System.Text.RegularExpressions.Match item in clsMatches)
                        {
                            System.Text.RegularExpressions.Group clsGroup = item.Groups["CLASS"];
                            if (clsGroup != null && 0 < clsGroup.Length)
                            {
                                string value = clsGroup.Value;
                                string[] values = value.Split(' ');
                                foreach (string clsValue in values)
                                {
                                    // Quotes are stripped because the CLASS group captures quoted
                                    // values with their quotes.
                                    string clsVal = clsValue.Trim(new char[] { '\'', '"', ' ' });
                                    if (!string.IsNullOrEmpty(clsVal))
                                    {
                                        if (selectorSet[clsVal] == null)
                                        {
                                            selectorSet[clsVal] = new object();
                                            resSb.AppendFormat("|\\.{0}", clsVal);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return resSb.ToString();
            }

            private static string BuildEmailAddress(List<string> emails)
            {
                string email = "";
                if (emails != null && 0 < emails.Count)
                {
                    // The SPUtility path joins addresses with "; " instead of the comma used by
                    // the MailMessage path.
                    email = Utility.JoinStrings("; ", true, emails.ToArray());
                }
                return email;
            }
        }
        /// <summary>
        /// This class has static functionality to operate current user in the context of web.
        /// </summary>
        public static class User
        {
            public static bool IsUserIncluded(SPUser currentUser, string userOrGroup, SPWeb web)
            {
                bool result = false;
                if (string.IsNullOrEmpty(userOrGroup) || currentUser == null)
                {
                    result = false;
                }
                else if (userOrGroup.Equals(currentUser.LoginName, StringComparison.InvariantCultureIgnoreCase))
                {
                    result = true;
                }
                else
                {
                    TryCatch.RunWithoutException(delegate()
                    {
                        // The group indexer throws when the group is missing; the exception is
                        // swallowed and the result stays false.
                        SPGroup group = web.SiteGroups[userOrGroup];
                        if (group.ContainsCurrentUser)
                        {
                            result = true;
                        }
                    });
                }
                return result;
            }

            public static UserIncludedType GetUserIncludedType(string loginUserName, List<string> accounts, SPWeb web)
            {
                return GetUserIncludedType(loginUserName, accounts, web, true);
            }
            public static UserIncludedType GetUserIncludedType(string loginUserName, List<string> accounts, SPWeb web, bool includeADGroup)
            {
                UserIncludedType result = UserIncludedType.None;
                if (accounts == null || accounts.Count == 0 || string.IsNullOrEmpty(loginUserName))
                {
                    return result;
                }
                for (int i = 0; i < accounts.Count; i++)
                {
                    string account = accounts[i];
                    // Relies on the numeric order of UserIncludedType: the larger value wins, so
                    // one account matching AsUser outranks any InGroup match and ends the loop
                    // early.
                    result = (UserIncludedType)Math.Max((int)GetUserIncludedType(loginUserName, account, web, includeADGroup), (int)result);
                    if (result == UserIncludedType.AsUser)
                    {
                        break;
                    }
                }
                return result;
            }
            /// <summary>
            /// Checks run from cheapest to most costly: exact login match, then SharePoint group,
            /// then principal expansion, then a WinNT directory lookup and finally an LDAP lookup.
            /// Each directory failure is swallowed so the next check still runs.
            /// </summary>
            private static UserIncludedType GetUserIncludedType(string loginUserName, string userOrGroup, SPWeb currentWeb, bool includeADGroup)
            {
                if (string.IsNullOrEmpty(userOrGroup) || string.IsNullOrEmpty(loginUserName))
                {
                    return UserIncludedType.None;
                }
                else if (userOrGroup.Equals(loginUserName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return UserIncludedType.AsUser;
                }

                SPUser currentUser = currentWeb.CurrentUser;
                if (currentUser != null)
                {
                    SPGroup group = Utility.GetGroupByName(currentWeb, userOrGroup);
                    if (group != null)
                    {
                        // ContainsCurrentUser answers only for the web's current user, so any
                        // other login is looked up in AllUsers and its own group list is searched
                        // instead.
                        if (currentUser.LoginName.Equals(loginUserName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (group.ContainsCurrentUser)
                            {
                                return UserIncludedType.InGroup;
                            }
                        }
                        else
                        {
                            SPUser user = Utility.GetUserByLogin(currentWeb.AllUsers, loginUserName);
                            if (user != null)
                            {
                                SPGroupCollection groups = user.Groups;
                                if (Utility.GetGroupByName(groups, group.Name) != null)
                                {
                                    return UserIncludedType.InGroup;
                                }
                            }
                        }
                    }

                    if (includeADGroup)
                    {
                        bool bRet = false;
                        bool reachedMax = false;
                        try
                        {
                            bRet = IsUserInADGroup(currentWeb, userOrGroup, loginUserName, out reachedMax);
                        }
                        catch
                        {
                        }
                        if (bRet)
                        {
                            return UserIncludedType.InGroup;
                        }

                        if (loginUserName.IndexOf('\\') == -1)
                        {
                            return UserIncludedType.None;
                        }
                        string domain = loginUserName.Split('\\')[0];
                        string user1 = loginUserName.Split('\\')[1];
                        string group1 = userOrGroup.IndexOf('\\') == -1 ? userOrGroup : userOrGroup.Split('\\')[1];
                        try
                        {
                            using (DirectoryEntry domainDE = new DirectoryEntry("WinNT://" + domain))
                            {
                                using (DirectoryEntry userPath = domainDE.Children.Find(user1, "user"))
                                {
                                    if ((bool)domainDE.Children.Find(group1, "group").Invoke("IsMember", new object[] { userPath.Path.ToString() }))
                                    {
                                        return UserIncludedType.InGroup;
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                        try
                        {
                            using (DirectoryEntry ldapDe = new DirectoryEntry("LDAP://" + domain))
                            {
                                using (DirectoryEntry userPath = ldapDe.Children.Find(user1, "user"))
                                {
                                    if ((bool)ldapDe.Children.Find(group1, "group").Invoke("IsMember", new object[] { userPath.Path.ToString() }))
                                    {
                                        return UserIncludedType.InGroup;
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                return UserIncludedType.None;
            }
            private static bool IsUserInADGroup(SPWeb web, string groupName, string username, out bool reachedMax)
            {
                SPPrincipalInfo[] principalInfoList = SPUtility.GetPrincipalsInGroup(web, groupName, 500, out reachedMax);
                if (principalInfoList == null || principalInfoList.Length == 0)
                {
                    return false;
                }
                foreach (SPPrincipalInfo principalInfo in principalInfoList)
                {
                    // Only a plain user entry, one that is neither a SharePoint group, a security
                    // group nor the system account, is compared with the login name.
                    if (!principalInfo.IsSharePointGroup && principalInfo.PrincipalType != SPPrincipalType.SecurityGroup && !principalInfo.DisplayName.Equals("SYSTEM ACCOUNT", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (!principalInfo.LoginName.Equals(username, StringComparison.InvariantCultureIgnoreCase))
                        {
                            continue;
                        }
                        return true;
                    }
                    // Nested security groups are expanded by recursion with the same out flag, so
                    // reachedMax reflects only the last lookup made. Each lookup returns at most
                    // 500 principals.
                    if (principalInfo.PrincipalType == SPPrincipalType.SecurityGroup && IsUserInADGroup(web, principalInfo.LoginName, username, out reachedMax))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Contains helper methods for ListView visual component.
        /// </summary>
        public static class ListView
        {
            public static bool IsInDatabaseMode(ListViewWebPart webpart)
            {
                return webpart.ViewType == ViewType.Grid;
            }
            public static bool IsInDatabaseMode(SPView view, System.Collections.Specialized.NameValueCollection queryString)
            {
                bool res = false;
                string grid = queryString["ShowInGrid"];
                if (!string.IsNullOrEmpty(grid) && grid.Equals("true", StringComparison.InvariantCultureIgnoreCase))
                {
                    TryCatch.RunWithoutException(delegate()
                    {
                        string viewStr = queryString["View"];
                        if (!string.IsNullOrEmpty(viewStr))
                        {
                            Guid guid = new Guid(viewStr);
                            res = guid.Equals(view.ID);
                        }
                    });
                }
                return res;
            }
            public delegate void ListViewWebPartHandler(ListViewWebPart webpart, SPWeb web, SPList list, SPView view);
            public static void GoToAllListViewWebPart(System.Web.UI.Control parent, ListViewWebPartHandler handler)
            {
                List<ListViewWebPart> webpartControls = ControlUtility.GetChildControlsByType<ListViewWebPart>(parent, typeof(System.Web.UI.WebControls.WebParts.WebPart));
                for (int i = 0; i < webpartControls.Count; i++)
                {
                    ListViewWebPart webpart = webpartControls[i];
                    RunListViewWebPartHandler(webpart, handler);
                }
            }
            private static void RunListViewWebPartHandler(ListViewWebPart webpart, ListViewWebPartHandler handler)
            {
                TryCatch.RunWithoutException(delegate()
                {
                    if (!webpart.Hidden)
                    {
                        SPContext context = SPContext.Current;
                        SPSite site = context.Site;
                        SPWeb currentWeb = context.Web;
                        // An empty WebId means the part shows a list from the current web.
                        Guid webid = Guid.Empty.Equals(webpart.WebId) ? currentWeb.ID : webpart.WebId;
                        if (!string.IsNullOrEmpty(webpart.ListName) && !string.IsNullOrEmpty(webpart.ViewGuid))
                        {
                            using (SPWeb web = site.OpenWeb(webid))
                            {
                                SPList list = web.Lists[new Guid(webpart.ListName)];
                                SPView view = list.Views[new Guid(webpart.ViewGuid)];
                                handler(webpart, web, list, view);
                            }
                        }
                    }
                });
            }

            public delegate void DataFormWebPartHandler(DataFormWebPart webpart, SPList list);
            public static void GoToAllDataFormWebPart(Control parent, DataFormWebPartHandler handler)
            {
                List<DataFormWebPart> datawebpartControls = ControlUtility.GetChildControlsByType<DataFormWebPart>(parent, typeof(System.Web.UI.WebControls.WebParts.WebPart));
                for (int i = 0; i < datawebpartControls.Count; i++)
                {
                    DataFormWebPart datawebpart = datawebpartControls[i];
                    Type dataViewType = datawebpart.GetType();
                    // Exact type comparison means subclasses of DataFormWebPart, other than
                    // ListFormWebPart, are skipped.
                    if (dataViewType == typeof(DataFormWebPart) || dataViewType == typeof(ListFormWebPart))
                    {
                        SPList list = null;
                        if (datawebpart.DataSource is SPDataSource)
                        {
                            list = ((SPDataSource)datawebpart.DataSource).List;
                        }
                        if (list != null)
                        {
                            handler(datawebpart, list);
                        }
                    }
                }
            }

            public delegate void XsltListViewWebPartHandler(BaseXsltListWebPart webpart, SPWeb web, SPList list, SPView view);
            public static void GoToAllXsltListViewWebPart(Control parent, XsltListViewWebPartHandler handler)
            {
                List<BaseXsltListWebPart> xsltwebpartControls = ControlUtility.GetChildControlsByType<BaseXsltListWebPart>(parent, typeof(System.Web.UI.WebControls.WebParts.WebPart));
                for (int i = 0; i < xsltwebpartControls.Count; i++)
                {
                    BaseXsltListWebPart webpart = xsltwebpartControls[i];
                    RunXsltListViewWebPartHandler(webpart, handler);
                }
            }

            public static void RunXsltListViewWebPartHandler(BaseXsltListWebPart webpart, XsltListViewWebPartHandler handler)
            {
                TryCatch.RunWithoutException(delegate()
                {
                    if (!webpart.Hidden)
                    {
                        SPContext context = SPContext.Current;
                        SPSite site = context.Site;
                        SPWeb currentWeb = context.Web;
                        Guid webid = Guid.Empty.Equals(webpart.WebId) ? currentWeb.ID : webpart.WebId;
                        Guid listid = Guid.Empty;
                        // The listid local is only an empty Guid to compare against, so this
                        // branch runs only when the part has a list id and a view guid.
                        if (!listid.Equals(((DataFormWebPart)webpart).ListId) && !string.IsNullOrEmpty(webpart.ViewGuid))
                        {
                            using (SPWeb web = site.OpenWeb(webid))
                            {
                                SPList list = web.Lists[((DataFormWebPart)webpart).ListId];
                                SPView view = list.Views[new Guid(webpart.ViewGuid)];
                                handler(webpart, web, list, view);
                            }
                        }
                    }
                });
            }

            public static string[] BuildCalendarColumns(SPView view)
            {
                string titleMonthName = "Title";
                string titleWeekName = "Title";
                string titleDayName = "Title";
                string locationWeekName = "Location";
                string locationDayName = "Location";

                // ViewData is wrapped in a root element so that several top-level FieldRef nodes
                // parse as one XML document. A later FieldRef of the same type overrides an
                // earlier one.
                XmlTextReader xmlr = new XmlTextReader(new StringReader("<ViewData>" + view.ViewData + "</ViewData>"));
                while (xmlr.Read())
                {
                    if (string.Compare(xmlr.LocalName, "FieldRef", true, CultureInfo.InvariantCulture) == 0)
                    {
                        string type = xmlr.GetAttribute("Type");
                        if (!string.IsNullOrEmpty(type))
                        {
                            if (string.Compare(type, "CalendarMonthTitle", true, CultureInfo.InvariantCulture) == 0)
                            {
                                titleMonthName = xmlr.GetAttribute("Name");
                            }
                            if (string.Compare(type, "CalendarWeekTitle", true, CultureInfo.InvariantCulture) == 0)
                            {
                                titleWeekName = xmlr.GetAttribute("Name");
                            }
                            if (string.Compare(type, "CalendarWeekLocation", true, CultureInfo.InvariantCulture) == 0)
                            {
                                locationWeekName = xmlr.GetAttribute("Name");
                            }
                            if (string.Compare(type, "CalendarDayTitle", true, CultureInfo.InvariantCulture) == 0)
                            {
                                titleDayName = xmlr.GetAttribute("Name");
                            }
                            if (string.Compare(type, "CalendarDayLocation", true, CultureInfo.InvariantCulture) == 0)
                            {
                                locationDayName = xmlr.GetAttribute("Name");
                            }
                        }
                    }
                }
                SPViewFieldCollection viewFields = view.ViewFields;
                // Uses the first view field as the start date only when there are at least 2
                // fields, and the second as the end date only when there are at least 3. Otherwise
                // the EventDate and EndDate defaults apply.
                string startDateFieldName = (viewFields.Count > 1) ? viewFields[0] : "EventDate";
                string endDateFieldName = (viewFields.Count > 2) ? viewFields[1] : "EndDate";
                return new string[] { titleMonthName, titleWeekName, titleDayName, locationWeekName, locationDayName, startDateFieldName, endDateFieldName };
            }
            public static string[] BuildGanttColumns(SPView view)
            {
                string GanttTitle, GanttStartDate, GanttEndDate, GanttPercentComplete;
                BuildGanttColumns(view, out GanttTitle, out GanttStartDate, out GanttEndDate, out GanttPercentComplete);
                return new string[] { GanttTitle, GanttStartDate, GanttEndDate, GanttPercentComplete };
            }

            public static void BuildGanttColumns(SPView view, out string GanttTitle, out string GanttStartDate, out string GanttEndDate, out string GanttPercentComplete)
            {
                XmlTextReader xmlr = new XmlTextReader(new StringReader("<ViewData>" + view.ViewData + "</ViewData>"));
                GanttTitle = "";
                GanttStartDate = "";
                GanttEndDate = "";
                GanttPercentComplete = "";
                while (xmlr.Read())
                {
                    if (string.Compare(xmlr.LocalName, "FieldRef", true, CultureInfo.InvariantCulture) == 0)
                    {
                        string type = xmlr.GetAttribute("Type");
                        if (!string.IsNullOrEmpty(type))
                        {
                            if (string.Compare(type, "GanttTitle", true, CultureInfo.InvariantCulture) == 0)
                            {
                                GanttTitle = xmlr.GetAttribute("Name");
                            }
                            if (string.Compare(type, "GanttStartDate", true, CultureInfo.InvariantCulture) == 0)
                            {
                                GanttStartDate = xmlr.GetAttribute("Name");
                            }
                            if (string.Compare(type, "GanttEndDate", true, CultureInfo.InvariantCulture) == 0)
                            {
                                GanttEndDate = xmlr.GetAttribute("Name");
                            }
                            if (string.Compare(type, "GanttPercentComplete", true, CultureInfo.InvariantCulture) == 0)
                            {
                                GanttPercentComplete = xmlr.GetAttribute("Name");
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Contains helpful methods to work with application web.config.
        /// </summary>
        public static class WebConfig
        {

            public static void EnsureAddScriptHandlers(SPWebApplication app, Type typeScriptResourceHandler)
            {
                EnsureAddScriptHandlers(app, typeScriptResourceHandler, false);
            }

            public static void EnsureAddScriptHandlers(SPWebApplication app, Type typeScriptResourceHandler, bool removeMod)
            {
                // IsSharePoint2010 always returns true here, so this block never runs as the code
                // stands.
                if (!Utility.IsSharePoint2010)
                {
                    TryCatch.RunWithoutException(delegate()
                    {
                        SPWebConfigModification webConfigModification = new SPWebConfigModification();
                        webConfigModification.Name = "add[@path='ScriptResource.axd']";
                        webConfigModification.Path = "configuration/system.web/httpHandlers";

                        string scriptResourceHandlerTypeName = typeScriptResourceHandler.AssemblyQualifiedName;

                        webConfigModification.Value =
                            string.Format(@"<add verb=""GET,HEAD"" path=""ScriptResource.axd"" type=""{0}"" validate=""false""/>",
                                          scriptResourceHandlerTypeName);

                        webConfigModification.Owner = Assembly.GetExecutingAssembly().FullName;

                        webConfigModification.Sequence = 0;
                        webConfigModification.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;

                        bool changed = false;
                        if (removeMod)
                        {
                            // Contains and Remove depend on how SPWebConfigModification compares
                            // entries; the Name, Path, Owner and Value must match what was added
                            // for the entry to be found.
                            if (app.WebConfigModifications.Contains(webConfigModification))
                            {
                                app.WebConfigModifications.Remove(webConfigModification);
                                changed = true;
                            }
                        }
                        else if (!app.WebConfigModifications.Contains(webConfigModification))
                        {
                            app.WebConfigModifications.Add(webConfigModification);
                            changed = true;
                        }

                        if (changed)
                        {
                            // The web.config changes are written across the farm only when the
                            // collection actually changed.
                            SPFarm.Local.Services.GetValue<SPWebService>().ApplyWebConfigModifications();
                            app.Update();
                        }
                    });
                }
            }
        }
    }
}
