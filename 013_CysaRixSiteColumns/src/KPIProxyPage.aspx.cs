/*
 * Answers a request by computing one list item's KPI indicator and writing its HTML as plain
 * response text. OnInit reads ListId, DefaultViewUrl, FieldName and ItemId from the query string
 * or the form, finds the list through GetKPIOwnerList, renders the value with KPIRenderer and
 * writes the result. When not on SharePoint 2010, it also stores the computed value back: through
 * KPIField.CacheItemsValue for list indicators, or onto the item under elevated privileges for
 * current-item indicators. All of this runs inside SecurityUtility.RunWithoutAccessDenied and
 * TryCatch.Run, whose second delegate writes the failure message.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace CysaRix.SiteColumns
{
    /// <summary>
    /// Loads the KPI value of the requested list item and writes its HTML to the response,
    /// prefixed with "s" on success or "e" on an unexpected error.
    /// </summary>
    public class KPIProxyPage : System.Web.UI.Page
    {
        /// <summary>
        /// The whole response is written here during OnInit, before any page controls render.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            SecurityUtility.RunWithoutAccessDenied(delegate()
            {
                    TryCatch.Run(delegate()
                    {
                        string html = "";
                        // The site and web are disposed by these using blocks, so the list and
                        // field taken from them are used only inside.
                        using (SPSite site = SPControl.GetContextSite(Context))
                        {
                            using (SPWeb web = site.OpenWeb())
                            {
                                SPList list = GetKPIOwnerList(site, web);

                                if (list == null)
                                    throw new KPIException(Resources.RunTime.CysaRix_KPI.ListIsNotFounded_Error_Text);

                                // If the field is missing or is not a KPIField, nothing is
                                // computed and the response is just "s" followed by empty HTML.
                                KPIField field = Utility.GetFieldByInternalName(list.Fields, GetRequestData("FieldName")) as KPIField;
                                if (field != null)
                                {
                                    SecurityUtility.RunWithElevatedPrivilegesOnList runElevatedOn = null;

                                    // A missing or empty ItemId becomes -1; a non-numeric one
                                    // makes int.Parse throw FormatException, which the error
                                    // delegate reports with an "e" prefix.
                                    int itemId = String.IsNullOrEmpty(GetRequestData("ItemId")) ? -1 : int.Parse(GetRequestData("ItemId"), CultureInfo.InvariantCulture);
                                    KPIValue value = new KPIValue(itemId);

                                    using (KPIRenderer rndr = new KPIRenderer(field))
                                    {
                                        value = rndr.GetItemKPIValue(value);
                                    }

                                    // Stops on a computation error before anything is cached or
                                    // written back, so no value from a failed result is stored.
                                    value.ThrowExceptionIfError();
                                    html = value.HTML;

                                    // Storing happens only after the HTML has been captured, and
                                    // the SharePoint 2010 check skips it on both branches.
                                    if (field.IndicatorType == KPIIndicatorType.List)
                                    {
                                        if (!Utility.IsSharePoint2010)
                                            KPIField.CacheItemsValue(list, field, value);
                                    }
                                    else if (field.IndicatorType == KPIIndicatorType.CurrentItem)
                                    {
                                        if (!Utility.IsSharePoint2010)
                                        {
                                            if (runElevatedOn == null)
                                                runElevatedOn = delegate(SPList _list)
                                                {
                                                    // Reloads the item inside the elevated call,
                                                    // fetching only this field, so the write goes
                                                    // through the elevated list instance.
                                                    SPListItem item = Utility.GetListItemById(_list, itemId, new SPField[] { field });
                                                    KPIField.SetItemValue(value, item, field, _list.ParentWeb);
                                                };

                                            SecurityUtility.RunWithElevatedPrivileges(list, runElevatedOn);
                                        }
                                    }
                                }
                            }
                        }
                        Response.Write("s");
                        Response.Write(html);
                    },
                    delegate(Exception ex)
                    {
                        // KPIException messages, such as the list-not-found error, go out with the
                        // success prefix; any other exception gets "e". In both cases the message
                        // follows the prefix.
                        if (ex is KPIException)
                            Response.Write("s");
                        else
                            Response.Write("e");
                        Response.Write(ex.Message);
                    });
            });
        }

        /// <summary>
        /// A missing or malformed ListId makes the Guid constructor throw before any lookup is
        /// tried.
        /// </summary>
        private SPList GetKPIOwnerList(SPSite site, SPWeb web)
        {
            SPList list = null;
            Guid listId = new Guid(GetRequestData("ListId"));
            
            //lets give first try with quering list from site, since this
            //is expected way of linking list items with KPI columns
            string url = GetRequestData("DefaultViewUrl");
            if (!String.IsNullOrEmpty(url))
            {
                string listUrl = Utility.Url.GetAbsoluteUrl(url, site);
                SPList w = web.GetList(listUrl);
                // The list found by URL is accepted only when its ID equals the requested one;
                // otherwise the search by ID across the site is used.
                if (w.ID.Equals(listId))
                    list = w;
            }

            if (list == null)
                list = Utility.GetListByIdInSite(site, listId);

            return list;
        }

        private string GetRequestData(string key)
        {
            // The query string takes precedence over form data, and a key found in neither returns
            // null.
            string value = Request.QueryString[key];

            if (value == null)
                value = Request.Form[key];

            return value;
        }
    }
}
