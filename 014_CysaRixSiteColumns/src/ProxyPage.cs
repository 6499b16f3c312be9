/*
 * Page that returns a location path for a linked item, used by the tooltip script. It deserializes
 * the posted `ItemId` and collects anchors from the item up through its folders, its list and the
 * webs the user can browse. It writes them outermost first, joined by "&gt;". Known failures
 * become localized messages and other exceptions become their encoded text. A `ProxyPage` response
 * always starts with "s". The factory below creates the collection type that `DocumentPicker`
 * uses.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Collections.Generic;
using System.Text;
using CysaRix.SiteColumns.Resources.RunTime;

namespace CysaRix.SiteColumns
{
    public class ProxyPage : System.Web.UI.Page
    {

        protected override void OnInit(EventArgs e)
        {
            string result = "";

            // Read from the posted form. If it is missing or empty, only the leading "s" is
            // written.
            string uniqFileData = Request.Form["ItemId"];
            if (!string.IsNullOrEmpty(uniqFileData))
            {
                CysaRix.SharePoint.Common.SPObject uniqFile = null;
                try
                {
                    uniqFile = CysaRix.SharePoint.Common.SPObject.Deserialize(uniqFileData);
                    // An object that is not valid produces an empty result.
                    if (uniqFile.IsValide)
                    {
                        // The folder walk is wrapped in a delegate so
                        // `SecurityUtility.RunWithoutAccessDenied` can run it.
                        SPSecurity.CodeToRunElevated deniedRetirever = null;
                        //find file
                        string htmlTmplate = "<a href=\"{0}\">{1}</a>";
                        StringBuilder sb = new StringBuilder();

                        // Filled from the innermost element outward and reversed when written.
                        List<string> path = new List<string>();

                        //check if it's file
                        if (uniqFile.ObjectType == CysaRix.SharePoint.Common.ESPObjectType.File)
                        {
                            // A file contributes its own link first.
                            path.Add(string.Format(htmlTmplate,
                                SPHttpUtility.HtmlEncode(uniqFile.Url),
                                SPHttpUtility.HtmlEncode(uniqFile.File.Name)));
                        }

                        //add name of the existing folders
                        if (((CysaRix.SharePoint.Common.ESPObjectType.File | CysaRix.SharePoint.Common.ESPObjectType.Folder) & uniqFile.ObjectType) != 0)
                        {
                            if (deniedRetirever == null)
                            {
                                deniedRetirever = delegate()
                                {
                                    // Climbs from the item's folder toward the list root. It stops
                                    // at a null or non-existent folder and never includes the root
                                    // folder itself, because the list link below covers it.
                                    for (SPFolder folder = uniqFile.Folder;
                                            folder != null &&
                                            folder.Exists &&
                                            folder.UniqueId != uniqFile.List.RootFolder.UniqueId;
                                            folder = folder.ParentFolder)
                                    {
                                        path.Add(string.Format(htmlTmplate,
                                            SPHttpUtility.HtmlEncode(SPUrlUtility.CombineUrl(uniqFile.Web.ServerRelativeUrl, folder.Url)),
                                            SPHttpUtility.HtmlEncode(folder.Name)));
                                    }
                                };
                            }

                            CysaRix.SharePoint.Common.SecurityUtility.RunWithoutAccessDenied(deniedRetirever);
                        }

                        //add list name (a web has none)
                        if (uniqFile.ObjectType != CysaRix.SharePoint.Common.ESPObjectType.Web)
                        {
                            path.Add(string.Format(htmlTmplate,
                                        SPHttpUtility.HtmlEncode(SPUrlUtility.CombineUrl(uniqFile.Web.ServerRelativeUrl, uniqFile.List.RootFolder.Url)),
                                        SPHttpUtility.HtmlEncode(uniqFile.List.Title)));
                        }

                        //add root element
                        for (SPWeb web = uniqFile.Web;
                                web != null && web.DoesUserHavePermissions(SPBasePermissions.BrowseDirectories);
                                web = web.ParentWeb)
                        {
                            path.Add(string.Format(htmlTmplate,
                                SPHttpUtility.HtmlEncode(web.ServerRelativeUrl),
                                SPHttpUtility.HtmlEncode(web.Title)));
                        }

                        //make string
                        if (path.Count > 0)
                        {
                            // Writes in reverse. For example, path [file, folder, list, web] gives
                            // "web &gt; list &gt; folder &gt; file". Each entry is wrapped in
                            // nobr, and every one except the last is followed by the separator.
                            for (int i = path.Count - 1; i > 0; i--)
                            {
                                sb.Append("<nobr>").Append(path[i]).Append("&#160;&gt;").Append("</nobr>").Append(" ");
                            }
                            sb.Append("<nobr>").Append(path[0]).Append("</nobr>");
                        }


                        result = sb.ToString();
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    result = CysaRix_LinkToDocument.UnauthorizedAccess_ErrorMessage;
                }
                catch (System.IO.FileNotFoundException)
                {
                    result = CysaRix_LinkToDocument.FileNotFound_ErrorMessage;
                }
                catch (Exception ex)
                {
                    // Any other failure returns its message, HTML-encoded.
                    result = SPHttpUtility.HtmlEncode(ex.Message);
                }
                finally
                {
                    // The deserialized object is disposed on every path, success or failure.
                    if (uniqFile != null)
                    {
                        uniqFile.Dispose();
                    }
                }
            }
            //output the result
            Response.Write("s");
            Response.Write(result);
            Response.Flush();
        }

        public class CategoryException : Exception
        {
            public CategoryException(string message)
                : base(message)
            { ;}
        }
    }

    /// <summary>
    /// Creates `LinkToObjectCollection` instances for any of the three construction forms.
    /// `DocumentPicker` uses it as its collection factory.
    /// </summary>
    public class LinkToObjectCollectionFactory : CysaRix.SharePoint.Common.ISPObjectCollectionFactory
    {

        #region ISPObjectCollectionFactory Members

        public CysaRix.SharePoint.Common.SPObjectCollection NewInstance(Guid siteID)
        {
            return new LinkToObjectCollection(siteID);
        }

        public CysaRix.SharePoint.Common.SPObjectCollection NewInstance(System.Collections.Generic.IEnumerable<string> collection, Guid siteID)
        {
            return new LinkToObjectCollection(collection, siteID);
        }

        public CysaRix.SharePoint.Common.SPObjectCollection NewInstance(int capacity, Guid siteID)
        {
            return new LinkToObjectCollection(capacity, siteID);
        }
        #endregion
    }
}
