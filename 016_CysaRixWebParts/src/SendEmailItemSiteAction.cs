/*
 * Decides during prerender which lists on the page get a send-email action, then sends that choice
 * to the browser as global script variables, script includes and ribbon button trimming.
 * OnPreRender passes RegisterListViewSendEmailAction and ManageXsltListViewColumnsInDatabaseView
 * to the Utility.ListView walkers as callbacks, and both feed RegisterSendEmailAction. That method
 * fills the two ID lists and the show flags, which OnPreRender reads only after the walker calls.
 * The walkers must therefore run first, or every list stays null and every ribbon button is
 * trimmed.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using CysaRix.License;
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;

namespace CysaRix.WebParts
{
    public class SendEmailItemSiteAction : WebControl
    {
        /// <summary>
        /// Braced, uppercase IDs of lists that show the action on the item menu. It stays null
        /// until the first add, and null means no global is written. A list reached through several
        /// views is added again.
        /// </summary>
        List<string> _listsWithSendEmails_ContextMenu = null;
        /// <summary>
        /// Holds pairs: a list ID followed by "1" or "0" for multiple selection, e.g. "{ID}", "1".
        /// </summary>
        List<string> _listsSendEmailsListViewRibbon = null;
        /// <summary>
        /// Set to true only by a document library with ribbon display on; when false the documents
        /// ribbon button is trimmed.
        /// </summary>
        private bool _showOnDocuments;
        private bool _showOnListItems;
        private ProductInfo _product = null;

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Utility.ListView.GoToAllListViewWebPart(Page, RegisterListViewSendEmailAction);
            Utility.ListView.GoToAllXsltListViewWebPart(Page, ManageXsltListViewColumnsInDatabaseView);

            String initScript = "";
            if (_listsWithSendEmails_ContextMenu != null)
            {

                // Pipes wrap every entry, including the first and last, so lists A and B give
                // "|A|B|".
                initScript += string.Format("window.SendEmail_SendEmailLists = \"|{0}|\";",
                    Utility.JoinStrings("|", _listsWithSendEmails_ContextMenu.ToArray()));

                initScript += "window.SendEmail_SharePointV4 = true;";

            }

            if (_listsSendEmailsListViewRibbon != null)
            {

                initScript += string.Format("window.SendEmail_ListView_Ribbon = \"|{0}|\";",
                    Utility.JoinStrings("|", _listsSendEmailsListViewRibbon.ToArray()));

            }

            // The closing tag is split as '</' + 'script>' so the HTML parser does not end the
            // surrounding startup script block early.
            Page.ClientScript.RegisterStartupScript(typeof(SendEmailItemSiteAction), "SendEmailSiteAction",
                                                    string.Format("document.write('<script type=\"text/javascript\" src=\"{0}\"></' + 'script>');",
                                                      "/_layouts/CysaRix.WebParts/Emailing/Scripts/sendemail.js"), true);

            

            // With no ribbon on the page, no button is trimmed and no display-form URL is set.
            SPRibbon ribbon = SPRibbon.GetCurrent(Page);
            if (ribbon != null)
            {
                

                if (_listsSendEmailsListViewRibbon != null)
                {
                    // Loaded only when some list asked for the list-view ribbon action.
                    ScriptLink.RegisterScriptAfterUI(Page, "SP.Ribbon.js", false, true);
                    ScriptLink.RegisterScriptAfterUI(Page, "/_layouts/CysaRix.WebParts/Emailing/Scripts/listviewemailribbonV4.js", false, true);
                }

                if (!_showOnListItems)
                {
                    ribbon.TrimById("CysaRix.Emailing.Ribbon.ListItems.SendEmail.Button");
                }
                if (!_showOnDocuments)
                {
                    ribbon.TrimById("CysaRix.Emailing.Ribbon.Documents.SendEmail.Button");
                }

                // Null outside an item context, such as on a plain list view page.
                SPListItem listItem = SPContext.Current.ListItem;

                //If its not a list item. Display is not enabled.
                if (listItem == null)
                {
                    ribbon.TrimById("CysaRix.Emailing.Ribbon.InfoPath.SendEmail.Button");
                }
                else
                {
                    

                    SPList list = listItem.ParentList;
                    ListEmailSettings settings = ListEmailSettings.LoadSettings(list);
                    // The button is hidden unless both the list setting and the display-form
                    // option are on.
                    if (!settings.Enabled || !settings.ShowOnItemDisplayForm)
                    {
                        ribbon.TrimById("CysaRix.Emailing.Ribbon.InfoPath.SendEmail.Button");
                    }
                    else if (settings.DoesUserHavePermissionsToSendEmail())
                    {
                        // IsDlg is "1" inside a dialog, and Source carries the URL-encoded current
                        // page address.
                        string url = string.Format("/_layouts/CysaRix.WebParts/Emailing/SendEmailV4.aspx?List={0}&ID={1}&Source={2}&IsDlg={3}", list.ID, listItem.ID, SPHttpUtility.UrlKeyValueEncode(Page.Request.Url.AbsoluteUri), SPContext.Current.IsPopUI ? "1" : "0");
                        string sendEmailUrl = Utility.Url.CombineUrl(list.ParentWeb.ServerRelativeUrl, url);
                        // The display-form script reads this global.
                        initScript += string.Format("window.Emailing_InfopathSendEmailURL=\"{0}\";", sendEmailUrl);
                    }
                }
            }

            // Empty when no list registered anything and no display-form URL was built, so no
            // second startup script is added.
            if (!string.IsNullOrEmpty(initScript))
            {
                Page.ClientScript.RegisterStartupScript(typeof(SendEmailItemSiteAction), "SendEmailItemMenu", initScript, true);
            }


        }
        
        /// <summary>
        /// Loads on first access and caches the result in _product, so later calls reuse it.
        /// </summary>
        internal ProductInfo ProductInfo
        {
            get
            {
                if (_product == null)
                {
                    _product = EmailWebPart.LoadProductInfo();
                }
                return _product;
            }
        }

        /// <summary>
        /// Lists that are disabled, or that the current user may not email from, add nothing and
        /// change no flag.
        /// </summary>
        private void RegisterSendEmailAction(SPList list)
        {
            ListEmailSettings listEmailSettings = ListEmailSettings.LoadSettings(list);
            if (listEmailSettings.Enabled && listEmailSettings.DoesUserHavePermissionsToSendEmail())
            {
                // The "B" format gives the brace-wrapped form, uppercased so every ID is written
                // the same way.
                string listID = list.ID.ToString("B").ToUpperInvariant();

                if (listEmailSettings.ShowOnItemEditMenu)
                {
                    if (_listsWithSendEmails_ContextMenu == null)
                    {
                        _listsWithSendEmails_ContextMenu = new List<string>();
                    }
                    _listsWithSendEmails_ContextMenu.Add(listID);
                }

                if (listEmailSettings.ShowOnListViewRibbon)
                {
                    if (_listsSendEmailsListViewRibbon == null)
                    {
                        _listsSendEmailsListViewRibbon = new List<string>();
                    }
                    _listsSendEmailsListViewRibbon.Add(listID);
                    //If the feature is not covered by the current license, multiple selection is turned off.
                    
                    var allowMultipleSelection = listEmailSettings.AllowMultipleSelection && LicenseUtility.CoverageEnterpriseEdition(ProductInfo);
                    _listsSendEmailsListViewRibbon.Add(allowMultipleSelection ? "1" : "0");

                    // The kind of list decides which of the two ribbon buttons survives the
                    // trimming in OnPreRender.
                    if (list is SPDocumentLibrary)
                    {
                        _showOnDocuments = true;
                    }
                    else
                    {
                        _showOnListItems = true;

                    }

                }
            }
        }

        private void RegisterListViewSendEmailAction(ListViewWebPart webpart, SPWeb web, SPList list, SPView view)
        {
            // The registration runs inside TryCatch.RunWithoutException for each web part the
            // walker reports.
            TryCatch.RunWithoutException(() =>
            {
                // Only HTML-type list views register; other view types are ignored here.
                if (webpart.ViewType == ViewType.Html)
                {
                    RegisterSendEmailAction(list);
                }
            });
        }

        private void ManageXsltListViewColumnsInDatabaseView(BaseXsltListWebPart webpart, SPWeb web, SPList list, SPView view)
        {
            // Unlike the plain list view path, XSLT views register with no view-type check.
            TryCatch.RunWithoutException(() =>
            {
                RegisterSendEmailAction(list);
            });
        }



    }
}
