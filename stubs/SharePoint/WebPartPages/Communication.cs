// Stand-in: SharePoint's web part connection namespace (Microsoft.SharePoint.WebPartPages.Communication),
// which a part's file imports without using a type of it (one internal marker type, so that the
// namespace exists in the assembly).
namespace Microsoft.SharePoint.WebPartPages.Communication
{
    internal static class NamespaceMarker
    {
    }
}
