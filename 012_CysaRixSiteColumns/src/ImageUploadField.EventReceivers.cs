/*
 * Keeps this list's item event receivers pointed at the assembly that holds
 * ImageUploadItemEventReceiver. EnsureAddEventReceiver looks for a receiver registered with this
 * assembly's exact full name. Only when there is none does it call RefreshEventReceivers. That
 * method first removes receivers from any build of the same assembly and then registers four new
 * ones. The caller can run this under elevated privileges, with AllowUnsafeUpdates set on the
 * parent web.
 */
using System;
using Microsoft.SharePoint;
using CysaRix.SharePoint.Common;
using System.Reflection;
using CysaRix.License;

namespace CysaRix.SiteColumns
{
    sealed public partial class ImageUploadField
    {      
        
        #region static methods

        /// <summary>
        /// A receiver is removed when its assembly string equals this assembly's full name, or when
        /// only its simple name matches. A simple-name match covers a build whose version or public
        /// key token differs.
        /// </summary>
        internal static void DeleteEventReceiver(SPList list)
        {
            var selfAssembly = typeof(ImageUploadItemEventReceiver).Assembly;
            AssemblyName selfAssemblyName = selfAssembly.GetName();                        

            // Walks backwards because Delete removes entries from the collection. A forward loop
            // would skip the entry that moves into a deleted slot.
            for (int i = list.EventReceivers.Count - 1; i >= 0; i--)
            {
                var itemEventRecv = list.EventReceivers[i];
                if (itemEventRecv.Assembly.Equals(selfAssemblyName.FullName))
                {
                    itemEventRecv.Delete();
                }
                else
                {
                    // let's make sure this is not a picture upload assembly build with other signature                    
                    AssemblyName assemblyName = new AssemblyName(itemEventRecv.Assembly);
                    if (selfAssemblyName.Name == assemblyName.Name)
                    {
                        // this is the same assembly
                        itemEventRecv.Delete();
                    }
                }


            }
        }

        internal static void EnsureAddEventReceiver(SPList list, bool addUnsafeUpdates)
        {
            // A null list does nothing.
            if (list != null)
            {
                string itemAssemblyName = typeof(ImageUploadItemEventReceiver).Assembly.FullName;

                // ---- per item
                bool found = false;
                for (int i = 0; i < list.EventReceivers.Count; i++)
                {
                    // Any receiver with this exact assembly full name counts, whatever its type or
                    // event. One match is enough to skip the refresh.
                    if (list.EventReceivers[i].Assembly.Equals(itemAssemblyName))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    if (addUnsafeUpdates)
                    {
                        // Inside the delegate the parent web of the delegate's list gets
                        // AllowUnsafeUpdates before the receivers are rewritten.
                        SecurityUtility.RunWithElevatedPrivileges(
                            list, delegate(SPList _list)
                            {
                                SPWeb web = _list.ParentWeb;
                                web.AllowUnsafeUpdates = true;
                                ImageUploadField.RefreshEventReceivers(_list);
                            });
                    }
                    else
                    {
                        RefreshEventReceivers(list);
                    }
                }
            }
        }

        private static void RefreshEventReceivers(SPList list)
        {
            // update event receivers            
            DeleteEventReceiver(list);                
            // Each of the four events (adding, attachment added, updating, deleting) is bound to
            // the same receiver class in this assembly.
            list.EventReceivers.Add(SPEventReceiverType.ItemAdding, typeof(ImageUploadItemEventReceiver).Assembly.FullName, typeof(ImageUploadItemEventReceiver).FullName);
            list.EventReceivers.Add(SPEventReceiverType.ItemAttachmentAdded, typeof(ImageUploadItemEventReceiver).Assembly.FullName, typeof(ImageUploadItemEventReceiver).FullName);
            list.EventReceivers.Add(SPEventReceiverType.ItemUpdating, typeof(ImageUploadItemEventReceiver).Assembly.FullName, typeof(ImageUploadItemEventReceiver).FullName);
            list.EventReceivers.Add(SPEventReceiverType.ItemDeleting, typeof(ImageUploadItemEventReceiver).Assembly.FullName, typeof(ImageUploadItemEventReceiver).FullName);            
        }

        #endregion
    }
}
