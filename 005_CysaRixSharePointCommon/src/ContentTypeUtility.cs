using System;
using Microsoft.SharePoint;

namespace CysaRix.SharePoint.Common
{
    /// <summary>
    /// Utility class for content types.
    /// </summary>
    public static class ContentTypeUtility
    {
        /// <summary>
        /// Guid for content type Folder
        /// </summary>
        public const string CTYPE_FOLDER_ID = "0x0120";
        /// <summary>
        /// SPContentType ID for SPContentType Folder
        /// </summary>
        public static readonly SPContentTypeId FOLDER_ID = new SPContentTypeId(CTYPE_FOLDER_ID);
    }
}
