// Stand-in: SharePoint's web part connection namespace, which 016 imports without using a type of it.
namespace Microsoft.SharePoint.WebPartPages.Communication
{
    internal static class NamespaceMarker
    {
    }
}
