/*
 * Web control that adds the email-as-attachment actions to every list view on the page.
 * OnPreRender first walks the list view web parts. For each list that has the feature enabled, it
 * records the list's ID in up to six lists, one per action and surface. It then turns those lists
 * into window variables, registers client scripts, and removes ribbon buttons on document pages
 * that no enabled library uses. When any action is active, it also emits localized client strings
 * and license data. The instance fields are filled by the walk and read afterwards, so the walk
 * must run before the script is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Web.UI;
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Administration;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Utilities;
using Microsoft.Web.CommandUI;
using CysaRix.EmailAsAttachment.Resources.RunTime;
using CysaRix.SharePoint.Common.Common;

namespace CysaRix.EmailAsAttachment
{
    public class EmailSiteAction : System.Web.UI.WebControls.WebControl
    {

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Grid views, handled in RegisterListViewSendEmailAction, are excluded; all XSLT list
            // views register their list.
            Utility.ListView.GoToAllListViewWebPart(this.Page, RegisterListViewSendEmailAction);

            Utility.ListView.GoToAllXsltListViewWebPart(this.Page, ManageXsltListViewColumnsInDatabaseView);

            // A list that is still null means no list on the page enabled that action, so its
            // window variable is not emitted at all.
            string script = "";
            if (_listsWithEmailAsAttachment_ContextMenu != null)
            {
                // Leading and trailing pipes wrap every entry, including the first and last, so
                // two lists A and B give "|{A}|{B}|".
                script += String.Format("window.EmailAsAttachment_SendEmailLists = \"|{0}|\";", Utility.JoinStrings("|", _listsWithEmailAsAttachment_ContextMenu.ToArray()));
            }
            if (_listsWithEmailAsAttachment_ContextMenuZip != null)
            {
                script += String.Format("window.EmailAsAttachmentZip_SendEmailLists = \"|{0}|\";", Utility.JoinStrings("|", _listsWithEmailAsAttachment_ContextMenuZip.ToArray()));
            }
            if (_listsWithEmailAsAttachment_ContextMenuZipDownload != null)
            {
                script += String.Format("window.EmailAsAttachmentZipDownload_SendEmailLists = \"|{0}|\";", Utility.JoinStrings("|", _listsWithEmailAsAttachment_ContextMenuZipDownload.ToArray()));
            }
            if (_listsEmailWithAttachmentListViewRibbon != null)
            {
                // Ribbon lists hold pairs, so one enabled list gives "|{A}|1|".
                script += String.Format("window.EmailAsAttachment_ListView_Ribbon = \"|{0}|\";", Utility.JoinStrings("|", _listsEmailWithAttachmentListViewRibbon.ToArray()));
            }
            if (_listsEmailWithAttachmentListViewRibbonZip != null)
            {
                script += String.Format("window.EmailAsAttachmentZip_ListView_Ribbon = \"|{0}|\";", Utility.JoinStrings("|", _listsEmailWithAttachmentListViewRibbonZip.ToArray()));
            }
            if (_listsEmailWithAttachmentListViewRibbonZipDownload != null)
            {
                script += String.Format("window.EmailAsAttachmentZipDownload_ListView_Ribbon = \"|{0}|\";", Utility.JoinStrings("|", _listsEmailWithAttachmentListViewRibbonZipDownload.ToArray()));
            }
            if (!string.IsNullOrEmpty(script))
            {
                // The whole script is skipped when no list registered any action.
                Page.ClientScript.RegisterStartupScript(typeof(EmailSiteAction), "SendEmailItemMenu", script, true);
            }
            // The main client script is registered on every page, even when no list enabled an
            // action.
            ScriptLink.RegisterScriptAfterUI(Page, "/_layouts/CysaRix.EmailAsAttachment/emailasattachment.js", false, true);



            // For the ribbon actions, some people want them only to be available
            // in document libraries, not in other list view. What we do here is a
            // hack on the ribbon control. Because there is no OOB support for applying
            // Ribbon section only on document libraries. Let's just remove the
            // other actions if they are not specifically for document library
            SPRibbon ribbon = SPRibbon.GetCurrent(this.Page);
            if (ribbon != null)
            {
                bool isListViewRibbonSendEmailEnabled = false;
                bool isListViewRibbonSendEmailZipEnabled = false;
                bool isListViewRibbonSendEmailZipDownloadEnabled = false;

                if ((_listsEmailWithAttachmentListViewRibbon != null) ||
                    (_listsEmailWithAttachmentListViewRibbonZip != null) ||
                    (_listsEmailWithAttachmentListViewRibbonZipDownload != null))
                {
                    // The ribbon scripts are loaded only when at least one ribbon action is
                    // active, and the three enabled flags stay false otherwise, so every document
                    // button is trimmed.
                    ScriptLink.RegisterScriptAfterUI(Page, "SP.Ribbon.js", false, true);
                    ScriptLink.RegisterScriptAfterUI(Page, "/_layouts/CysaRix.EmailAsAttachment/emailattachaction.js", false, true);
                    isListViewRibbonSendEmailEnabled = (null != _listsEmailWithAttachmentListViewRibbon);
                    isListViewRibbonSendEmailZipEnabled = (null != _listsEmailWithAttachmentListViewRibbonZip);
                    isListViewRibbonSendEmailZipDownloadEnabled = (null != _listsEmailWithAttachmentListViewRibbonZipDownload);
                }

                if (!_showOnDocuments || !isListViewRibbonSendEmailEnabled)
                {
                    // _showOnDocuments is shared by the three actions, so it only says whether any
                    // document library enabled some ribbon action. For example, if one library
                    // enables the plain ribbon action and another list enables the zip ribbon
                    // action, neither button is trimmed.
                    ribbon.TrimById("CysaRix.EmailAsAttachment.Ribbon.Documents.SendEmail.Button");
                }

                if (!_showOnDocuments || !isListViewRibbonSendEmailZipEnabled)
                {
                    ribbon.TrimById("CysaRix.EmailAsAttachment.Ribbon.Documents.SendEmailZip.Button");
                }

                if (!_showOnDocuments || !isListViewRibbonSendEmailZipDownloadEnabled)
                {
                    ribbon.TrimById("CysaRix.EmailAsAttachment.Ribbon.Documents.DownloadAsZip.Button");
                }
            }

            if (_listsEmailWithAttachmentListViewRibbon != null ||
                _listsWithEmailAsAttachment_ContextMenu != null ||
                _listsEmailWithAttachmentListViewRibbonZip != null ||
                _listsWithEmailAsAttachment_ContextMenuZip != null ||
                _listsEmailWithAttachmentListViewRibbonZipDownload != null ||
                _listsWithEmailAsAttachment_ContextMenuZipDownload != null
                )
            {
                Dictionary<string, string> localizableStrings = new Dictionary<string, string>();

                localizableStrings.Add("Loading", CysaRix_EmailAsAttachment.ClientText_Loading);
                localizableStrings.Add("LoadingFile", CysaRix_EmailAsAttachment.ClientText_LoadingFile);
                localizableStrings.Add("OpeningOutlook", CysaRix_EmailAsAttachment.ClientText_OpeningOutlook);
                localizableStrings.Add("NoFilesLoadedError", CysaRix_EmailAsAttachment.Error_NoFilesLoaded);
                localizableStrings.Add("ActionDisabledError", CysaRix_EmailAsAttachment.Error_ActionDisabled);
                string licensMessageCallbackString = "";
                string ActivationPageCallbackString = "";
                // Expiration and the license page URL stay empty unless the license is expired,
                // and only the fatal message is passed to the client.
                if (LicenseValidator.IsLicenseExpired())
                {
                    // Prepare message
                    CysaRix.License.ProductInfo licensingInfo = LicenseValidator.GetProductInfo();
                    string licensMessage = "";
                    string fatalMessage = "";
                    licensingInfo.BuildLicenseExpirationMessages(out licensMessage, out fatalMessage);

                    licensMessageCallbackString = fatalMessage;
                    ActivationPageCallbackString = licensingInfo.GetActivationPageUrl("");
                }

                // Braces are doubled so that string.Format writes literal braces for the object;
                // each value is serialized into a script literal.
                string propertyBuilder = string.Format(@"window.AB_EmailAsAttachmentLocalization= {{
Loading : {0},
LoadingFile : {1},
OpeningOutlook : {2},
DialogTitle : {3},
ActionDisabledError : {4},
Expiration : {5},
NoFilesLoadedError : {6}
}};",
JavaScriptSerializer.Serialize(CysaRix_EmailAsAttachment.ClientText_Loading),
JavaScriptSerializer.Serialize(CysaRix_EmailAsAttachment.ClientText_LoadingFile),
JavaScriptSerializer.Serialize(CysaRix_EmailAsAttachment.ClientText_OpeningOutlook),
JavaScriptSerializer.Serialize(CysaRix_EmailAsAttachment.ClientText_DialogTitle),
JavaScriptSerializer.Serialize(CysaRix_EmailAsAttachment.Error_ActionDisabled),
JavaScriptSerializer.Serialize(licensMessageCallbackString),
JavaScriptSerializer.Serialize(CysaRix_EmailAsAttachment.Error_NoFilesLoaded));

                    WebResourceManager.RegisterStartupScript(this, typeof(ConditionEditor), "EmailAsAttachmentLocalization", propertyBuilder);


                // The web URL and the activation URL are inserted inside single quotes as they
                // are, without serialization.
                string licenseLocalizationInfo = string.Format(@"window.AB_ServerName = '{0}'; 
                      window.AB_LicensePage = '{1}';",
                      SPContext.Current.Web.Url, ActivationPageCallbackString);

                WebResourceManager.RegisterStartupScript(this, typeof(ConditionEditor), "EmailAsAttachmentServerName", licenseLocalizationInfo);
            }
        }

        private List<string> _listsWithEmailAsAttachment_ContextMenu;
        private List<string> _listsEmailWithAttachmentListViewRibbon;
        private List<string> _listsWithEmailAsAttachment_ContextMenuZip;
        private List<string> _listsEmailWithAttachmentListViewRibbonZip;
        private List<string> _listsWithEmailAsAttachment_ContextMenuZipDownload;
        private List<string> _listsEmailWithAttachmentListViewRibbonZipDownload;

        /// <summary>
        /// Set to true only when a document library enables one of the ribbon actions, and never
        /// reset during the request.
        /// </summary>
        private bool _showOnDocuments = false;

        private void RegisterSendEmailAction(SPList list)
        {
            EmailAttachSettings settings = EmailAttachSettings.LoadSettings(list);
            // A list that is disabled for the feature adds nothing to any of the six lists.
            if (settings.Enabled && settings.DoesUserHavePermissionsToSendEmail())
            {
                // The "B" format gives the braced GUID form, which is then uppercased. A list
                // shown by two web parts is added twice.
                string listId = list.ID.ToString("B").ToUpperInvariant();
                if (settings.ShowOnItemEditMenu)
                {
                    if (_listsWithEmailAsAttachment_ContextMenu == null)
                    {
                        _listsWithEmailAsAttachment_ContextMenu = new List<string>();
                    }
                    _listsWithEmailAsAttachment_ContextMenu.Add(listId);
                }
                if (settings.ShowZipOnItemEditMenu)
                {
                    if (_listsWithEmailAsAttachment_ContextMenuZip == null)
                    {
                        _listsWithEmailAsAttachment_ContextMenuZip = new List<string>();
                    }
                    _listsWithEmailAsAttachment_ContextMenuZip.Add(listId);
                }
                if (settings.ShowZipDownloadOnItemEditMenu)
                {
                    if (_listsWithEmailAsAttachment_ContextMenuZipDownload == null)
                    {
                        _listsWithEmailAsAttachment_ContextMenuZipDownload = new List<string>();
                    }
                    _listsWithEmailAsAttachment_ContextMenuZipDownload.Add(listId);
                }


                if (settings.ShowOnListViewRibbon)
                {
                    if (_listsEmailWithAttachmentListViewRibbon == null)
                    {
                        _listsEmailWithAttachmentListViewRibbon = new List<string>();
                    }
                    _listsEmailWithAttachmentListViewRibbon.Add(listId);
                    // The flag is always "1" here, so every ribbon entry is a list ID followed by
                    // "1".
                    bool showUnconditionally = true;
                    // Second thing, we also register whether to show the button or not
                    _listsEmailWithAttachmentListViewRibbon.Add(showUnconditionally ? "1" : "0");

                    if (list is SPDocumentLibrary)
                    {
                        _showOnDocuments = true;
                    }
                }

                if (settings.ShowZipOnListViewRibbon)
                {
                    if (_listsEmailWithAttachmentListViewRibbonZip == null)
                    {
                        _listsEmailWithAttachmentListViewRibbonZip = new List<string>();
                    }
                    _listsEmailWithAttachmentListViewRibbonZip.Add(listId);
                    bool showUnconditionally = true;
                    // Second thing, we also register whether to show the button or not
                    _listsEmailWithAttachmentListViewRibbonZip.Add(showUnconditionally ? "1" : "0");

                    if (list is SPDocumentLibrary)
                    {
                        _showOnDocuments = true;
                    }
                }

                if (settings.ShowZipDownloadOnListViewRibbon)
                {
                    if (_listsEmailWithAttachmentListViewRibbonZipDownload == null)
                    {
                        _listsEmailWithAttachmentListViewRibbonZipDownload = new List<string>();
                    }
                    _listsEmailWithAttachmentListViewRibbonZipDownload.Add(listId);
                    bool showUnconditionally = true;
                    // Second thing, we also register whether to show the button or not
                    _listsEmailWithAttachmentListViewRibbonZipDownload.Add(showUnconditionally ? "1" : "0");

                    if (list is SPDocumentLibrary)
                    {
                        _showOnDocuments = true;
                    }
                }
            }
        }

        private void RegisterListViewSendEmailAction(ListViewWebPart webpart, SPWeb web, SPList list, SPView view)
        {
            CysaRix.SharePoint.Common.TryCatch.RunWithoutException(
                delegate
                {
                    // In list view web parts, only Grid views register their list; other view
                    // types add nothing.
                    if (webpart.ViewType == ViewType.Grid)
                    {
                        RegisterSendEmailAction(list);
                    }
                });

        }

        private void ManageXsltListViewColumnsInDatabaseView(BaseXsltListWebPart webpart, SPWeb web, SPList list, SPView view)
        {
            CysaRix.SharePoint.Common.TryCatch.RunWithoutException(
                delegate
                {
                    RegisterSendEmailAction(list);
                });
        }
    }
}
