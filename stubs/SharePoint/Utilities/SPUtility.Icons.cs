// Stand-in for SharePoint's file icons in their sizes: the icon file under /_layouts/images for a
// file name (DOCICON.XML's mapping by extension; the 32-pixel icons are the "lg_" ones).
namespace Microsoft.SharePoint.Utilities
{
    public enum IconSize { Size16 = 0, Size32 = 1, Size256 = 2 }

    public static partial class SPUtility
    {
        public static string MapToIcon(SPWeb web, string fileName, string progId, IconSize size)
        {
            string icon = MapToIcon(web, fileName, progId);
            return size == IconSize.Size16 ? icon : "lg_" + icon;
        }
    }
}
