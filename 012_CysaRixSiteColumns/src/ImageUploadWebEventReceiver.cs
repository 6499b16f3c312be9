/*
 * Keeps image URLs stored in ImageUpload fields pointing under the right list after a SharePoint
 * web is moved. EnsureAddEventReceiver removes this assembly's receivers from a web, adds one
 * WebMoved receiver and records the image list's ID in the web property "ImageUpload_Lists", a
 * semicolon-separated set of GUID strings. DeleteEventReceiver removes those receivers and takes
 * the list ID out again. When WebMoved fires, each recorded list is looked up and every item's
 * image URL is rebased onto that list's root folder. Item saves run inside
 * ImageUploadEventReceiverManager, which turns event firing off until it is disposed.
 */
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web;

namespace CysaRix.SiteColumns
{
	[CLSCompliant(false)]
	public class ImageUploadWebEventReceiver : SPWebEventReceiver
	{
		private HttpContext _context;

		private HttpRequest _request;

		/// <summary>
		/// Captures the current HTTP context and request only when the receiver is built inside a
		/// web request; otherwise both fields stay null.
		/// </summary>
		public ImageUploadWebEventReceiver() 
		{
			if (HttpContext.Current != null) 
			{
				this._context = HttpContext.Current;
				if (this._context != null) 
				{
					this._request = this._context.Request;
				}
			}
		}

		public override void WebMoved(SPWebEventProperties properties) 
		{
			base.WebMoved(properties);
			// fix urls for images
			SPWeb web = properties.Web;
            ImageUploadWebEventReceiver.FixWebImagesUrl(web);
		}
		
        private static void FixWebImagesUrl(SPWeb web) 
        {

            // Holds the GUID strings written by RegisterListReference; a missing or empty property
            // means no list needs fixing.
            string images_lists = web.Properties["ImageUpload_Lists"];
            if (!string.IsNullOrEmpty(images_lists)) 
            {
                string[] lists = images_lists.Split(new char[] { ';' });
                Guid id_list;
                SPList list;
                foreach (string id_list_str in lists) 
                {
                    // Reset on each pass so a segment that fails to parse, such as the empty one
                    // in "a;;b", stays Guid.Empty and is skipped.
                    id_list = Guid.Empty;
                    try 
                    {
                        id_list = new Guid(id_list_str);
                    }
                    catch {}
                    if (!object.Equals(id_list, Guid.Empty)) 
                    {
                        // A recorded list that no longer exists in the web yields null and is
                        // ignored.
                        list = Utility.GetListById(web.Lists, id_list);
                        if (list != null) 
                        {
                            ImageUploadWebEventReceiver.FixListImagesUrl(list);
                        }
                    }
                }
            }
        }

        private static void FixListImagesUrl(SPList list) 
        {
            List<ImageUploadField> field_images = Utility.GetFiledsByType<ImageUploadField>(list.Fields);
            if ((field_images != null) && (0 < field_images.Count)) 
            {
                // Event firing is off for the whole loop, so the SystemUpdate calls below do not
                // raise item events, and it is switched back on when the using block ends.
                using(var manager = new ImageUploadEventReceiverManager(true)) 
                {
                    var query = new SPQuery();
                    // Recursive scope also returns items inside subfolders, not only those at the
                    // root.
                    query.ViewAttributes = "Scope=\"Recursive\"";
                    query.ViewFields = QueryBuilder.BuildViewFieldsPart(field_images.ToArray());
                    SPListItemCollection items = list.GetItems(query);
                    foreach(SPListItem item in items) 
                    {
                        ImageUploadWebEventReceiver.FixItemImagesUrl(item, field_images);
                    }
                }
            }
        }

        private static void FixItemImagesUrl(SPListItem item, List<ImageUploadField> fields)
        {
            bool bNeedUpdate = false;
            foreach (ImageUploadField field in fields) 
            {
                SPFieldUrlValue url_old = item[field.Id] as SPFieldUrlValue;
                // FixImageUrl changes url_old in place, so the value must be assigned back to the
                // item for the new URL to be stored.
                if ((url_old != null) 
                    && !string.IsNullOrEmpty(url_old.Url) 
                    && FixImageUrl(url_old, item.ParentList)) 
                {
                    // need update value
                    item[field.Id] = url_old;
                    bNeedUpdate = true;
                }
            }
            // Saves once per item after all fields are checked; SystemUpdate(false) writes without
            // creating a new version.
            if (bNeedUpdate) 
            {
                // update item
                item.SystemUpdate(false);
            }        
        }

        private static bool FixImageUrl(SPFieldUrlValue urlOldValue, SPList list) 
        {
            bool bNeedFix = false;
            if (!string.IsNullOrEmpty(urlOldValue.Url)) 
            {
                char[] delims = 
                { 
                    '\\', 
                    '/'
                };
                // Splitting on both slash kinds accepts either separator. Example:
                // "/sites/old/Lists/Img/UploadImages/abc/pic.png" gives 8 parts, the first one
                // empty.
                string[] url_parts = urlOldValue.Url.Split(delims);
                // Needs more than three parts and "UploadImages", compared case-insensitively, as
                // the third part from the end; in the example above, parts 5 to 7 match.
                if ( ( 3 < url_parts.Length ) 
                    && string.Equals("UploadImages", url_parts[url_parts.Length - 3], StringComparison.InvariantCultureIgnoreCase) )
                {
                    // Keeps only the last three segments, giving "UploadImages/abc/pic.png" for
                    // the example; everything before them is dropped.
                    string relative_path = Utility.JoinStrings(
                        "/", 
                        new string[]
                            {
                                url_parts[url_parts.Length - 3],
                                url_parts[url_parts.Length - 2],
                                url_parts[url_parts.Length - 1]
                            }
                        );
                    // The relative path is joined to the list's current root folder, for example
                    // "/sites/new/Lists/Img", so the URL follows the moved web.
                    urlOldValue.Url = Utility.Url.CombineUrl(list.RootFolder.ServerRelativeUrl, relative_path);
                    // Reported as changed whenever the pattern matches, even if the rebuilt URL
                    // equals the old one, so such items are saved too.
                    bNeedFix = true;
                }
            }
            return bNeedFix;
        }

        internal static void DeleteEventReceiver(SPWeb web, SPList listImageUpload) 
        {
            // Removes this assembly's receivers from the web first, then drops the list's ID from
            // the web property.
            ImageUploadWebEventReceiver.DeleteEventReceiver(web);
            ImageUploadWebEventReceiver.UnRegisterListReference(web, listImageUpload);
        }

        internal static void EnsureAddEventReceiver(SPWeb web, bool addUnsafeUpdates, SPList listImageUpload) 
        {
            // A null web does nothing; otherwise the receivers are refreshed whether or not one
            // was found above.
            if (web != null) 
            {
                string receiverAssemblyFullName = typeof(ImageUploadItemEventReceiver).Assembly.FullName;
                // find if view proxy receiver is already added
                bool bIsReceiverAdded = false;
                for (int index = 0; index < web.EventReceivers.Count; index++) 
                {
                    SPEventReceiverDefinition def = web.EventReceivers[index];
                    if (def.Assembly.Equals(receiverAssemblyFullName)) 
                    {
                        bIsReceiverAdded = true;
                        break;
                    }
                }
                {
                    if (addUnsafeUpdates) 
                    {
                        // With addUnsafeUpdates, the refresh runs with elevated privileges on the
                        // web passed to the delegate, with unsafe updates allowed on that web.
                        var runDelegate = new SecurityUtility.RunWithElevatedPrivilegesOnWeb(delegate(SPWeb _web)
                        {
                            _web.AllowUnsafeUpdates = true;
                            ImageUploadWebEventReceiver.RefreshEventReceivers(_web, listImageUpload);
                        });
                        SecurityUtility.RunWithElevatedPrivileges(
                            web,
                            runDelegate
                        );
                    }
                    else 
                    {
                        ImageUploadWebEventReceiver.RefreshEventReceivers(web, listImageUpload);
                    }
                }
            }
        }

        private static void DeleteEventReceiver(SPWeb web) 
        {

            Assembly _assembly = typeof(ImageUploadWebEventReceiver).Assembly;
            AssemblyName _assemblyName = _assembly.GetName();
            // Walks backwards because each Delete shrinks the collection and would shift the
            // indexes still to be visited.
            for (int index = web.EventReceivers.Count - 1; index >= 0; index--)
            {
                SPEventReceiverDefinition def = web.EventReceivers[index];
                if (def.Assembly.Equals(_assemblyName.FullName)) 
                {
                    def.Delete();
                }
                else 
                {
                    // Also deletes definitions whose assembly has the same simple name but a
                    // different full name, for example a different version number or public key
                    // token.
                    AssemblyName defAssemblyName = new AssemblyName(def.Assembly);
                    if (_assemblyName.Name == defAssemblyName.Name) 
                    {
                        def.Delete();                        
                    }
                }
            }
        }

        private static void RefreshEventReceivers(SPWeb web, SPList list)
        {
            // Deleting before adding leaves exactly one WebMoved receiver from this assembly,
            // however many existed before.
            ImageUploadWebEventReceiver.DeleteEventReceiver(web);
            // register a new event receiver
            web.EventReceivers.Add(
                SPEventReceiverType.WebMoved, 
                typeof(ImageUploadWebEventReceiver).Assembly.FullName, 
                typeof(ImageUploadWebEventReceiver).FullName
                );
            ImageUploadWebEventReceiver.RegisterListReference(web, list);
        }

        private static void RegisterListReference(SPWeb web, SPList list) 
        {

            string images_lists = web.Properties["ImageUpload_Lists"];
            string id_list = list.ID.ToString();
            // The first registered ID is stored on its own; later ones are appended, so "A" plus B
            // becomes "A;B".
            if (string.IsNullOrEmpty(images_lists)) 
            {
                images_lists = id_list;
            }
            else 
            {
                string[] lists = images_lists.Split(new char[] { ';' });
                List<string> rgIdLists = new List<string>(lists);
                // Contains uses exact string comparison, which matches because all stored IDs come
                // from Guid.ToString; an ID already present is not added twice.
                if (! rgIdLists.Contains(id_list)) 
                {
                    rgIdLists.Add(id_list);
                    images_lists = Utility.JoinStrings(
                        ";",
                        true,
                        rgIdLists.ToArray()
                        );
                }
            }
            // The property is written and saved even when nothing changed.
            web.Properties["ImageUpload_Lists"] = images_lists;
            web.Properties.Update();
            web.Update();
        }

        private static void UnRegisterListReference(SPWeb web, SPList list) 
        {
            bool bWebPropertyChanged = false;
            string images_lists = web.Properties["ImageUpload_Lists"];
            string id_list = list.ID.ToString();
            if (!string.IsNullOrEmpty(images_lists))
            {
                string[] lists = images_lists.Split(new char[] { ';' });
                List<string> rgIdLists = new List<string>(lists);
                // Remove returns false when the ID is absent, and then nothing is written back.
                bWebPropertyChanged = rgIdLists.Remove(id_list);
                if (bWebPropertyChanged)
                {
                    images_lists = Utility.JoinStrings(";", true, rgIdLists.ToArray());
                }
            }
            if (bWebPropertyChanged) 
            {
                web.Properties["ImageUpload_Lists"] = images_lists;
                web.Properties.Update();
                web.Update();
            }
        }
	}

	/// <summary>
	/// Turns event firing off for as long as an instance is alive; create it in a using block so
	/// Dispose turns firing back on.
	/// </summary>
	public class ImageUploadEventReceiverManager : SPEventReceiverBase, IDisposable 
	{
		/// <summary>
		/// Passing false leaves firing on until StopEventReceiver is called.
		/// </summary>
		public ImageUploadEventReceiverManager(bool disableImmediately) 
		{
			if (disableImmediately) 
			{
				this.StopEventReceiver();
			}
		}

		public void StopEventReceiver() 
		{
			this.EventFiringEnabled = false;
		}

		public void StartEventReceiver() 
		{
			this.EventFiringEnabled = true;
		}

		public void Dispose() 
		{
			// Re-enables firing unconditionally, even if StopEventReceiver was never called.
			this.StartEventReceiver();
		}
	}
}
