// Stand-in for the item-level permissions of SharePoint's lists (ReadSecurity, WriteSecurity),
// kept in the list's root folder properties: a user without the list's Manage Lists permission
// reads all items (1) or only the items they created (2), and edits all items (1), only the
// items they created (2) or none (4).
using System;
using System.Globalization;

namespace Microsoft.SharePoint
{
    public partial class SPList
    {
        public int ReadSecurity
        {
            get { return Security("vti_readsecurity"); }
            set { RootFolderProperties["vti_readsecurity"] = value.ToString(CultureInfo.InvariantCulture); }
        }

        public int WriteSecurity
        {
            get { return Security("vti_writesecurity"); }
            set { RootFolderProperties["vti_writesecurity"] = value.ToString(CultureInfo.InvariantCulture); }
        }

        private int Security(string key)
        {
            int value;
            return int.TryParse(Convert.ToString(RootFolderProperties[key], CultureInfo.InvariantCulture), out value) ? value : 1;
        }

        /// <summary>True when the current user may read this stored item.</summary>
        internal bool MayRead(SPItemData data)
        {
            return ReadSecurity != 2 || DoesUserHavePermissions(SPBasePermissions.ManageLists) || CreatedByCurrentUser(data);
        }

        /// <summary>Refuses the current user's change of this stored item (null: a new item).</summary>
        internal void DemandWrite(SPItemData data)
        {
            int security = WriteSecurity;
            if (security == 1 || DoesUserHavePermissions(SPBasePermissions.ManageLists)
                || security == 2 && (data == null || CreatedByCurrentUser(data)))
            {
                return;
            }
            throw new UnauthorizedAccessException("Access denied. You do not have permission to perform this action or access this resource.");
        }

        private bool CreatedByCurrentUser(SPItemData data)
        {
            string author;
            SPUser user = ParentWeb.CurrentUser;
            return user != null && data.Values.TryGetValue("Author", out author) && new SPFieldLookupValue(author).LookupId == user.ID;
        }
    }
}
