// Stand-in for SharePoint's lookup of a list view by its URL.
using System;

namespace Microsoft.SharePoint
{
    public partial class SPWeb
    {
        /// <summary>The view whose page has this URL (absolute, server- or web-relative).</summary>
        public SPView GetViewFromUrl(string listViewUrl)
        {
            string url = ToServerRelative(listViewUrl);
            SPList list = FindListByUrl(url);
            if (list != null)
            {
                foreach (SPView view in list.Views)
                {
                    if (string.Equals(view.ServerRelativeUrl, url, StringComparison.OrdinalIgnoreCase))
                    {
                        return view;
                    }
                }
            }
            throw new System.IO.FileNotFoundException("The view " + listViewUrl + " does not exist.");
        }
    }
}
