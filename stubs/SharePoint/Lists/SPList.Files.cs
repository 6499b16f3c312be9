// Stand-in for the folders and files a list keeps beside its items: in a list that is not a
// document library, a folder made with SPFolderCollection.Add and the files added to its folders
// (SPFileCollection.Add) are no list items, as in SharePoint (like the list's attachments folder):
// they have no SPListItem, no id, and no view or query shows them.
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.SharePoint
{
    public partial class SPList
    {
        /// <summary>The folders and files of the list that are no items.</summary>
        internal readonly List<SPItemData> _looseItems = new List<SPItemData>();

        /// <summary>True when folders and files added in the list's folders are no items (the list is not a library).</summary>
        internal bool KeepsLooseFiles { get { return BaseType != SPBaseType.DocumentLibrary; } }

        internal bool IsLoose(SPItemData data)
        {
            return data != null && _looseItems.Contains(data);
        }

        /// <summary>Adds a folder or file that is no item, under this server-relative folder URL.</summary>
        internal SPItemData AddLoose(string folderUrl, string leafName, bool isFolder, byte[] content)
        {
            SPItemData data = new SPItemData { FolderUrl = SPUtility.TrimEndSlash(folderUrl), LeafName = leafName, IsFolder = isFolder, Content = content };
            _looseItems.Add(data);
            Administration.SPFarm.Local.Save();
            return data;
        }

        /// <summary>Removes a folder or file that is no item, and for a folder everything under it.</summary>
        internal void DeleteLoose(SPItemData data)
        {
            string url = data.Url;
            _looseItems.Remove(data);
            if (data.IsFolder)
            {
                _looseItems.RemoveAll(i => SPUtility.IsUrlPrefix(url, i.FolderUrl));
            }
            Administration.SPFarm.Local.Save();
        }

        public bool DoesUserHavePermissions(SPUser user, SPBasePermissions permissionMask)
        {
            return _web.HasPermissions(user, permissionMask);
        }
    }
}
