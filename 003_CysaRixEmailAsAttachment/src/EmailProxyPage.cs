/*
 * Answers a form post that names a list and some item IDs by writing a JSON array of absolute URLs
 * and file names for the items that have a file. The output is one prefix character followed by a
 * payload: "s" then the JSON on success, or "e" then the exception message from the error
 * delegate. The response is flushed at the end of OnInit in either case.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.WebControls;
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Navigation;
using System.Web.UI;
using Microsoft.SharePoint.Utilities;
using System.Web.Script.Serialization;
using Microsoft.SharePoint.Security;

namespace CysaRix.EmailAsAttachment
{
    public class EmailProxyPage : Page
    {
        protected override void OnInit(EventArgs e)
        {

            SecurityUtility.RunWithoutAccessDenied(delegate()
            {
                TryCatch.Run(() =>
                {
                    SPWeb web = SPControl.GetContextWeb(this.Context);

                    string listId = Request.Form["ListId"];

                    // ListId must be a GUID string, and a missing or malformed value throws here
                    // before any item is read.
                    Guid gListId = new Guid(listId);
                    SPList list = web.Lists[gListId];

                    string itemID = Request.Form["ItemID"];

                    // ItemID is comma-separated, so "3,7" becomes {"3","7"}.
                    string[] itemids = itemID.Split(',');

                    SPListItemCollection items = Utility.GetListItemsByIds(list, itemids);
                    List<Dictionary<string, string>> attachments = new List<Dictionary<string, string>>();
                    foreach (SPListItem item in items)
                    {
                        // Items with no file, such as folders, are left out, so a request that
                        // matches no files still succeeds and writes "s[]".
                        if (item.File != null)
                        {
                            Dictionary<string, string> itemSend = new Dictionary<string, string>();
                            // Item URLs are relative to the web, so they are joined to web.Url to
                            // give the client an absolute link.
                            itemSend.Add("URL", SPUrlUtility.CombineUrl(web.Url, item.Url));
                            itemSend.Add("Name", item.File.Name);
                            attachments.Add(itemSend);
                        }
                    }
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    string resultStr = serializer.Serialize(attachments);
                    Response.Write("s");
                    Response.Write(resultStr);
                },
                delegate(Exception ex)
                {
                    Response.Write("e");
                    Response.Write(ex.Message);
                });
            });

            Response.Flush();
        }
    }
}
