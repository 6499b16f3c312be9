/*
 * Answers a posted tooltip request. It reads the view URL, list id, column internal name and item
 * id from the form, opens the site and web, and finds the list, column and item. It then writes
 * the item's value in that column as HTML. The reply is "s" followed by the value on success, or
 * "e" followed by an error message on failure, and is flushed at the end.
 */
using System;
using System.Text;
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using System.Web.UI;
using Microsoft.SharePoint.Security;
using System.Globalization;
using CysaRix.SiteColumns.Resources.RunTime;

namespace CysaRix.SiteColumns
{
    public class CategoryProxyPage : Page
    {
        protected override void OnInit(EventArgs e)
        {
            SecurityUtility.RunWithoutAccessDenied(delegate()
            {
                TryCatch.Run(delegate()
                {
                    string tooltipValue = "";

                    string url = Request.Form["DefaultViewUrl"];
                    try
                    {
                        string itemUrl = CysaRix.SharePoint.Common.Utility.Url.GetAbsoluteUrl(url, Request);
                        using (SPSite site = new SPSite(itemUrl))
                        {
                            using (SPWeb web = site.OpenWeb())
                            {
                                string listId = Request.Form["ListId"];
                                // A malformed list id or item id throws here, and the general
                                // catch turns it into the generic tooltip error.
                                Guid guid = new Guid(listId);
                                SPList list = Utility.GetListById(web.Lists, guid);
                                if (list == null)
                                    throw new CategoryException(CysaRix_Category.Error_ListIsNotFounded);

                                string fieldInternalName = Request.Form["TooltipColumn"];
                                SPField hintField = Utility.GetFieldByInternalName(list.Fields, fieldInternalName);
                                if (hintField == null)
                                    throw new CategoryException(string.Format(CysaRix_Category.Error_TooltipColumnIsNotFounded, System.Web.HttpUtility.HtmlEncode(fieldInternalName)));

                                string idSTR = Request.Form["ItemId"];
                                int idValue = int.Parse(idSTR, CultureInfo.InstalledUICulture);
                                SPListItem item = Utility.GetListItemById(list, idValue, hintField);
                                if (item == null)
                                    throw new CategoryException(CysaRix_Category.Error_ItemIsNotFounded);

                                tooltipValue = Utility.GetItemValueAsHtml(item, hintField);
                                // An empty value is replaced by SharePoint's LookupFieldNoneOption
                                // resource string.
                                tooltipValue = string.IsNullOrEmpty(tooltipValue) ? SPResource.GetString("LookupFieldNoneOption") : tooltipValue;
                            }
                        }
                    }
                    catch (CategoryException cpException)
                    {
                        // Category errors keep their own message. Any other exception is replaced
                        // by the generic message, so its details are never written out.
                        throw cpException;
                    }
                    catch (Exception)
                    {
                        throw new CategoryException(CysaRix_Category.Error_OnGetTooltipColumnValue);
                    }
                    // The success marker is written only after every lookup has succeeded, so
                    // nothing has been written before the failure handler writes "e".
                    Response.Write("s");
                    Response.Write(tooltipValue);
                },
                delegate(Exception ex)
                {
                    Response.Write("e");
                    Response.Write(ex.Message);
                });
            });
            Response.Flush();
        }

        /// <summary>
        /// Marks failures whose message is sent back to the caller as it is.
        /// </summary>
        public class CategoryException : Exception
        {
            public CategoryException (string message)
                :base (message){}
        }
    }
}
