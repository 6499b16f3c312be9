/*
 * An application page that prepares and sends an email about one or more list items. OnLoad loads
 * the list's email settings and copies them onto the hosted email web part: recipients, subject
 * and body filled from the items, editing flags, attachment options, and the items' own files.
 * Sending starts from the button or from a postback whose event target is OnSendEmailClick; after
 * a successful send the page closes its dialog or redirects. OnPreRender activates a ribbon tab
 * and publishes a redirect URL and a permission flag to client script. The list and items are
 * resolved lazily from the List, ID and selectedItems query string values.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.WebControls;
using CysaRix.WebParts.Resources.RunTime;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Web.UI;
using System.Web;
using CysaRix.SharePoint.Common;

namespace CysaRix.WebParts
{
    public class SendEmailPage : LayoutsPageBase
    {
        /// <summary>
        /// Caches for List and ListItems, filled on first access within the request.
        /// </summary>
        private SPList _list;
        private SPListItemCollection _items;
        protected EmailWebPart EmailWebPart1;
        protected System.Web.UI.WebControls.Button BtnSend;
        protected System.Web.UI.HtmlControls.HtmlGenericControl RibbonContainer;

        /// <summary>
        /// Runs after OnLoad has configured the web part, so a script-driven postback sends with
        /// the same settings as the button.
        /// </summary>
        protected override void OnLoadComplete(EventArgs e)
        {
            base.OnLoadComplete(e);
            if (string.Equals(Page.Request.Form["__EventTarget"], "OnSendEmailClick", StringComparison.InvariantCultureIgnoreCase))
            {
                SendEmail();
            }
        }

        protected void BtnSend_Click(object sender, EventArgs e)
        {
            SendEmail();
        } // BtnSend_Click(sender, e)

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Called before the List property first reads the List query string value.
            CysaRix.SharePoint.Common.Pages.ListPageBase.ThrowIfNoListQueryString();
            ListEmailSettings settings = ListEmailSettings.LoadSettings(this.List);

            // set webpart params 
            // operational params
            this.EmailWebPart1.Enabled = settings.Enabled;
            this.EmailWebPart1.DefaultView = EmailDisplayMode.NewEmail;
            this.EmailWebPart1.ShowSendButtons = false;
            // Includes EmailAddress, which lets the recipient pickers accept external addresses.
            this.EmailWebPart1.PickerSelectionSet = "User,SPGroup,DL,EmailAddress";
            // display
            this.EmailWebPart1.EmailPermissionString = EmailWebPart.ConvertToString(settings.SenderAccounts);
            // To
            List<string> curSendTo = settings.SendToAccounts;
            // Adds users from the items' send-to column into curSendTo before it is handed to the
            // web part.
            settings.AddValuesFromSendToColumnUsers(this.ListItems, curSendTo);
            this.EmailWebPart1.EmailTo = curSendTo;
            this.EmailWebPart1.EmailToRecipientsListID = settings.SendToUsersList;
            this.EmailWebPart1.EmailToRecipientsListView = settings.SendToUsersListView;
            this.EmailWebPart1.EmailToRecipientsListColumn = settings.SendToUsersListColumn;
            this.EmailWebPart1.AllowToEditing = settings.EditingSendTo;
            // subject
            this.EmailWebPart1.EmailSubject = ListEmailSettings.ProcessPlacedFields(settings.SubjectTemplate, this.ListItems, false);
            // The subject template is filled with false and the body template with true as the
            // last argument of ProcessPlacedFields.
            this.EmailWebPart1.AllowSubjectEditing = settings.EditingSubject;
            // body
            this.EmailWebPart1.EmailBody = ListEmailSettings.ProcessPlacedFields(settings.BodyTemplate, this.ListItems, true);
            this.EmailWebPart1.AllowBodyEditing = settings.EditingBody;
            // Cc
            this.EmailWebPart1.ShowCcBox = settings.AddCc;
            List<string> curCc = settings.CcAccounts;
            // Cc and Bcc are built the same way: configured accounts plus values from the
            // configured column of each item.
            settings.AddValuesToEmailBox(this.ListItems, settings.CcColumn, curCc);
            this.EmailWebPart1.EmailCc = curCc;
            this.EmailWebPart1.EmailCcRecipientsListID = settings.EmailCcUsersList;
            this.EmailWebPart1.EmailCcRecipientsListView = settings.EmailCcUsersListView;
            this.EmailWebPart1.EmailCcRecipientsListColumn = settings.EmailCcUsersListColumn;
            this.EmailWebPart1.MakeCcBoxHidden = settings.MakeCcHidden;
            this.EmailWebPart1.AllowCcEditing = settings.EditingCc;
            // Bcc
            this.EmailWebPart1.ShowBccBox = settings.AddBcc;
            List<string> curBcc = settings.BccAccounts;
            settings.AddValuesToEmailBox(this.ListItems, settings.BccColumn, curBcc);
            this.EmailWebPart1.EmailBcc = curBcc;
            this.EmailWebPart1.EmailBccRecipientsListID = settings.EmailBccUsersList;
            this.EmailWebPart1.EmailBccRecipientsListView = settings.EmailBccUsersListView;
            this.EmailWebPart1.EmailBccRecipientsListColumn = settings.EmailBccUsersListColumn;
            this.EmailWebPart1.MakeBccBoxHidden = settings.MakeBccHidden;
            this.EmailWebPart1.AllowBccEditing = settings.EditingBcc;

            this.EmailWebPart1.EmailFrom = settings.EmailFrom;
            this.EmailWebPart1.EmailReplyTo = settings.ReplyTo;

            // attachements
            this.EmailWebPart1.UseEmailWithAttachments = settings.AttachCurentItem || settings.AttachFilesFromSharePoint || settings.AttachFilesFromComputer;
            // UseEmailWithAttachments above is on when any of the three attachment sources is
            // enabled.
            this.EmailWebPart1.AllowAttachFromSharePoint = settings.AttachFilesFromSharePoint;
            this.EmailWebPart1.AllowAttachFromComputer = settings.AttachFilesFromComputer;

            // email store
            EmailStoreImpl.Copy(settings, this.EmailWebPart1);
            this.EmailWebPart1.EnabledEmailStore = settings.EnabledEmailStore;

            // Document libraries attach each item's own file. Other lists attach each item
            // attachment, using UrlPrefix plus the file name as the key and the name as the title.
            if (settings.AttachCurentItem && this.ListItems != null)
            {
                foreach (SPListItem item in this.ListItems)
                {
                    if (this.List.BaseType == SPBaseType.DocumentLibrary)
                    {
                        SPFile file = item.File;
                        if (file != null)
                        {
                            this.EmailWebPart1.StaticAttachments.Add(file.ServerRelativeUrl, file.Name);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < item.Attachments.Count; i++)
                        {
                            string fileName = item.Attachments[i];
                            string filePath = item.Attachments.UrlPrefix + fileName; // item.Attachments.UrlPrefix + fileName
                            this.EmailWebPart1.StaticAttachments.Add(filePath, fileName);
                        }
                    }

                } // foreach(item)
            } // if(AttachCurentItem)

            // Without permission the button is disabled and does not take focus.
            this.BtnSend.Enabled = this.EmailWebPart1.DoesUserHavePermissions;
            if (this.BtnSend.Enabled) { this.BtnSend.Focus(); }
            this.BtnSend.Text = Resources.RunTime.CysaRix_Email.Command_Send;
        } // OnLoad(e)

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            this.LoadAndActivateRibbonContextualTab();
            // The ribbon is moved into RibbonContainer only for users who may send.
            if (this.EmailWebPart1.DoesUserHavePermissions)
            {
                var ribbon = SPRibbon.GetCurrent(this);
                if (ribbon != null)
                {
                    ribbon.Visible = true;
                    ribbon.CommandUIVisible = true;
                    this.RibbonContainer.Controls.Add(ribbon);
                }
            }
        }

        protected string PageTitle { get { return Resources.RunTime.CysaRix_Email.Text_SendEmail_PageTitle; } }


        internal SPList List
        {
            get
            {
                if (this._list == null)
                {
                    // Uses the first "List" query string value as a GUID; a value that is not a
                    // valid GUID makes the Guid constructor throw.
                    this._list = this.Web.Lists.GetList(new Guid(Page.Request.QueryString.GetValues("List")[0]), true);
                }
                return this._list;
            }
        } // List

        internal SPListItemCollection ListItems
        {
            get
            {
                // With an ID, one item is loaded. Without one, selectedItems is split on "|" (for
                // example "3|7|12" gives three IDs), but only when the enterprise-edition check
                // passes; otherwise the result stays null and no item is attached.
                if (this._items == null)
                {
                    string id = this.Request.QueryString["ID"];
                    if (string.IsNullOrEmpty(id))
                    {
                        if (License.LicenseUtility.CoverageEnterpriseEdition(this.EmailWebPart1.GetProductInfo()))
                        {
                            string pkDataStr = this.Request.QueryString["selectedItems"];
                            if (!string.IsNullOrEmpty(pkDataStr))
                            {
                                var pkDataArray = pkDataStr.Split('|');
                                this._items = CysaRix.SharePoint.Common.Utility.GetListItemsByIds(this.List, pkDataArray);
                            }
                        }
                    }
                    else
                    {
                        this._items = CysaRix.SharePoint.Common.Utility.GetListItemsByIds(this.List, new string[] { id });
                    }
                }
                return this._items;
            }
        } // ListItems

        /// <summary>
        /// Nothing happens on failure, so the form stays on screen. In a dialog, the script commits
        /// the popup and the response ends here. Otherwise the browser is redirected, preferring
        /// the Source URL over the web URL.
        /// </summary>
        public void SendEmail()
        {
            if (this.EmailWebPart1.SendEmail())
            {
                if (SPContext.Current != null && SPContext.Current.IsPopUI)
                {
                    Context.Response.Write("<script type='text/javascript'>window.frameElement.commitPopup();</script>");
                    Context.Response.Flush();
                    Context.Response.End();
                    return;
                }

                SPUtility.Redirect(SPContext.Current.Web.Url, SPRedirectFlags.UseSource, System.Web.HttpContext.Current);
            }
        } // SendEmail()

        /// <summary>
        /// Shows the ribbon expanded and opens the email tab first, making the tab available if it
        /// isn't already.
        /// </summary>
        void LoadAndActivateRibbonContextualTab()
        {
            SPRibbon ribbon = SPRibbon.GetCurrent(this.Page);
            if (ribbon != null)
            {
                ScriptLink.RegisterScriptAfterUI(this.Page, "SP.Ribbon.js", false, true);
                ribbon.Minimized = false;
                ribbon.CommandUIVisible = true;
                if (!ribbon.IsTabAvailable("CysaRix.Emailing.Ribbon.EmailTab"))
                {
                    ribbon.MakeTabAvailable("CysaRix.Emailing.Ribbon.EmailTab");
                }
                ribbon.InitialTabId = "CysaRix.Emailing.Ribbon.EmailTab";
                string url = "";
                // Falls back to this page's own raw URL when no redirect target can be determined.
                if (!SPUtility.DetermineRedirectUrl(null, SPRedirectFlags.UseSource, this.Context, null, out url))
                {
                    url = Request.RawUrl;
                }
                // The URL is encoded as a script string literal before being placed in
                // window.SendEmail_RedirectUrl.
                Page.ClientScript.RegisterClientScriptBlock(typeof(SendEmailPage), "SendEmailRedirectUrl", string.Format("window.SendEmail_RedirectUrl=\"{0}\";", SPHttpUtility.EcmaScriptStringLiteralEncode(url)), true);
                // The client flag is only set for users who may send; otherwise it is never
                // defined.
                if (EmailWebPart1.DoesUserHavePermissions)
                {
                    Page.ClientScript.RegisterClientScriptBlock(typeof(SendEmailPage), "EnableSendEmailButton", "window.SendEmail_HasPermissisons=true;", true);
                }
            }
        }
    } // class
}
