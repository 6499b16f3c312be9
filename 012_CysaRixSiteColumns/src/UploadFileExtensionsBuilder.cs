/*
 * Converts between a stored extension-filter string and a list of extensions. GetFileExtensions
 * splits and lowercases, ConvertToString joins with commas, and GetIsFileUploadingFilterEnabled
 * tells a real filter from the "*" and "*.*" values and null, all of which mean no filter.
 */
#region using

using System;
using System.Text;
using System.Collections.Generic;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;

using CysaRix.SharePoint.Common;
using CysaRix.License;
using CysaRix.SiteColumns.Resources.RunTime;


using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

#endregion

namespace CysaRix.SiteColumns
{
    internal class UploadFileExtensionsBuilder
    {
        /// <summary>
        /// "*" and "." are separators, so wildcard entries reduce to bare extensions: "*.JPG;
        /// *.png" becomes "jpg" and "png".
        /// </summary>
        static private string[] SEPARATOR = new string[] { ";", ",", " ", "*", "."};

        /// <summary>
        /// Null or empty input gives an empty array rather than null, so callers can loop over the
        /// result directly.
        /// </summary>
        public static string[] GetFileExtensions(string files)
        {
            string[] result = null;
            if (!string.IsNullOrEmpty(files))
            {
                files = files.ToLowerInvariant();
                result = files.Split(SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
            }
            if (result == null)
            {
                result = new string[] { };
            }
            return result;
        }

        public static bool GetIsFileUploadingFilterEnabled(string fileExtensions)
        {
            Boolean result = fileExtensions != "*" && fileExtensions != "*.*" && fileExtensions != null;
            return result;
        }

        /// <summary>
        /// Empty and null entries are skipped and the rest are lowercased, so ["JPG", "", "png"]
        /// becomes "jpg,png".
        /// </summary>
        public static string ConvertToString(List<string> fileExtensions)
        {
            StringBuilder wr = new StringBuilder();
            Boolean start = true;
            for (int i = 0; i < fileExtensions.Count; i++)
            {
                string s = fileExtensions[i];
                if (!string.IsNullOrEmpty(s))
                {
                    if (!start)
                    {
                        wr.Append(",");
                    }
                    else
                    {
                        start = false;
                    }
                    wr.Append(s.ToLowerInvariant());
                }
            }
            return wr.ToString();
        }
    }
}
