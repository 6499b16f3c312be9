// Stand-in for SPList.AddItem(folderUrl, type): a new item or folder in a folder, named when saved.
namespace Microsoft.SharePoint
{
    public partial class SPList
    {
        public SPListItem AddItem(string folderUrl, SPFileSystemObjectType underlyingObjectType)
        {
            return AddItem(folderUrl, underlyingObjectType, null);
        }
    }
}
