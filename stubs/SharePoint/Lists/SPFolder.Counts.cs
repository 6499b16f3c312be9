// Stand-in for the item counts SharePoint keeps among a folder's properties: vti_folderitemcount
// (the files and folders in it) and vti_foldersubfolderitemcount (the folders in it).
using System.Collections;

namespace Microsoft.SharePoint
{
    public partial class SPFolder
    {
        private Hashtable WithItemCounts(Hashtable properties)
        {
            int folders = 0;
            foreach (SPFolder folder in SubFolders)
            {
                folders++;
            }
            properties["vti_folderitemcount"] = folders + Files.Count;
            properties["vti_foldersubfolderitemcount"] = folders;
            return properties;
        }
    }
}
