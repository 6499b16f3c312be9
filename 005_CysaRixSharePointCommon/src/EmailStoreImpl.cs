/*
 * Saves an outgoing mail message as a new item in a SharePoint list, using an IEmailStore that
 * names the target web, list, content type and the field for each part of the message. Both public
 * SaveEmail overloads call one private worker inside TryCatch.RunWithoutException, so failures
 * inside the worker are logged and swallowed. The worker does nothing unless a list ID is set.
 * Otherwise it reopens the site and web under elevated privileges, finds the target web through
 * OpenWeb and the list through GetList, writes each value through SaveColumnValue, optionally
 * copies attachments, credits the calling user and updates the item. Copy, CopyTo and CopyFrom
 * move the settings from one store to another.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;

namespace CysaRix.SharePoint.Common
{
    public class EmailStoreImpl : IEmailStore
    {
        #region Constructors

        /// <summary>
        /// ResetEmailStoreValues is virtual, so an override in a derived class runs here before
        /// that class's own constructor body has run.
        /// </summary>
        public EmailStoreImpl()
        {
            this.ResetEmailStoreValues();
        }

        #endregion

        #region IEmailStore Members

        public string StoreEmailWebID { get; set; }

        public string StoreEmailListID { get; set; }

        public string StoreEmailContentTypeID { get; set; }

        public string StoreEmailToColumn { get; set; }

        public string StoreEmailCcColumn { get; set; }

        public string StoreEmailBccColumn { get; set; }

        public string StoreEmailSubjectColumn { get; set; }

        public string StoreEmailBodyColumn { get; set; }

        public string StoreEmailWebUrl { get; set; }

        public string StoreEmailListUrl { get; set; }

        public bool StoreEmailAttachment { get; set; }

        /// <summary>
        /// Puts the store into its unset state, with every string empty and attachments off. In
        /// this state SaveEmail writes nothing, because the worker needs a non-empty
        /// StoreEmailListID.
        /// </summary>
        public virtual void ResetEmailStoreValues()
        {
            this.StoreEmailWebID = "";
            this.StoreEmailListID = "";
            this.StoreEmailContentTypeID = "";
            this.StoreEmailToColumn = "";
            this.StoreEmailCcColumn = "";
            this.StoreEmailBccColumn = "";
            this.StoreEmailSubjectColumn = "";
            this.StoreEmailBodyColumn = "";
            this.StoreEmailWebUrl = "";
            this.StoreEmailListUrl = "";
            this.StoreEmailAttachment = false;
        }

        public void CopyTo(IEmailStore emailStoreTo)
        {
            EmailStoreImpl.Copy(this, emailStoreTo);
        }

        public void CopyFrom(IEmailStore emailStoreFrom)
        {
            EmailStoreImpl.Copy(emailStoreFrom, this);
        }

        /// <summary>
        /// Overwrites all eleven settings of the target with the source's values, empty ones
        /// included, so the target becomes an exact copy rather than a merge.
        /// </summary>
        public static void Copy(IEmailStore emailStoreFrom, IEmailStore emailStoreTo)
        {
            emailStoreTo.StoreEmailWebID = emailStoreFrom.StoreEmailWebID;
            emailStoreTo.StoreEmailWebUrl = emailStoreFrom.StoreEmailWebUrl;
            emailStoreTo.StoreEmailListID = emailStoreFrom.StoreEmailListID;
            emailStoreTo.StoreEmailListUrl = emailStoreFrom.StoreEmailListUrl;
            emailStoreTo.StoreEmailContentTypeID = emailStoreFrom.StoreEmailContentTypeID;
            emailStoreTo.StoreEmailToColumn = emailStoreFrom.StoreEmailToColumn;
            emailStoreTo.StoreEmailCcColumn = emailStoreFrom.StoreEmailCcColumn;
            emailStoreTo.StoreEmailBccColumn = emailStoreFrom.StoreEmailBccColumn;
            emailStoreTo.StoreEmailSubjectColumn = emailStoreFrom.StoreEmailSubjectColumn;
            emailStoreTo.StoreEmailBodyColumn = emailStoreFrom.StoreEmailBodyColumn;
            emailStoreTo.StoreEmailAttachment = emailStoreFrom.StoreEmailAttachment;
        }

        /// <summary>
        /// The recipient lists are turned into strings before the guarded call, so an exception
        /// here, for example from a null mailMessage, is not caught by TryCatch. Only this overload
        /// passes the message's attachments on.
        /// </summary>
        public static void SaveEmail(IEmailStore emailStore, SPWeb web, System.Net.Mail.MailMessage mailMessage)
        {
            string emailTo = (mailMessage.To == null ? null : mailMessage.To.ToString());
            string emailCc = (mailMessage.CC == null ? null : mailMessage.CC.ToString());
            string emailBcc = (mailMessage.Bcc == null ? null : mailMessage.Bcc.ToString());

            TryCatch.RunWithoutException((() =>
                SaveEmail(emailStore,
                          web,
                          emailTo,
                          emailCc,
                          emailBcc,
                          mailMessage.Subject,
                          mailMessage.Body,
                          mailMessage.Attachments)
            ));
        }

        /// <summary>
        /// Takes the same path as the mail-message overload, except that the worker receives null
        /// for attachments, which StoreItemAttachments ignores.
        /// </summary>
        public static void SaveEmail(IEmailStore emailStore, SPWeb web, string emailTo, string emailCc, string emailBcc, string emailSubject, string emailBody)
        {
            TryCatch.RunWithoutException((() =>
                SaveEmail(emailStore,
                          web,
                          emailTo,
                          emailCc,
                          emailBcc,
                          emailSubject,
                          emailBody,
                          null)
            ));
        }
        
        private static void SaveEmail(IEmailStore emailStore, SPWeb web, string emailTo, string emailCc, string emailBcc, string emailSubject, string emailBody, System.Net.Mail.AttachmentCollection emailAttachments)
        {
            SPSecurity.CodeToRunElevated saveEmail = null;

            // Without a list ID nothing is saved and no error is raised, so this setting is what
            // turns storing on.
            if (!string.IsNullOrEmpty(emailStore.StoreEmailListID))
            {
                // Current web id override by value in email store.
                SPContext contextCurrent = SPContext.Current;
                Guid webID = string.IsNullOrEmpty(emailStore.StoreEmailWebID) ? web.ID : new Guid(emailStore.StoreEmailWebID);

                if (saveEmail == null)
                    saveEmail = delegate()
                    {
                        // Site and web are reopened by ID inside the elevated delegate so that
                        // they carry the elevated identity, while objects from the caller's
                        // context keep the caller's rights. Both are disposed when the delegate
                        // ends.
                        using (SPSite siteElevated = new SPSite(web.Site.ID))
                        using (SPWeb webElevated = siteElevated.OpenWeb(web.ID))
                        {
                            using (SPWeb _web = OpenWeb(emailStore, webElevated))
                            {
                                // Lets the update below run without form digest validation, which
                                // is needed when saving during a GET request.
                                _web.AllowUnsafeUpdates = true;

                                // If neither the list ID nor the list URL resolves, the save ends
                                // here without an error.
                                SPList newitemsList = GetList(emailStore, _web);
                                if (newitemsList != null)
                                {
                                    // The new item exists only in memory until newitem.Update()
                                    // below, so every field set before that call is written in one
                                    // go.
                                    SPListItem newitem = newitemsList.Items.Add();
                                    SPContentTypeId productNewItemCTID;

                                    // Content Type Id
                                    if (!string.IsNullOrEmpty(emailStore.StoreEmailContentTypeID))
                                    {
                                        // The configured ID string becomes an SPContentTypeId and
                                        // goes to the item's ContentTypeId field, which
                                        // SaveColumnValue sets only if that field exists.
                                        productNewItemCTID = new SPContentTypeId(emailStore.StoreEmailContentTypeID);
                                        SaveColumnValue(newitem, productNewItemCTID, "ContentTypeId");
                                    }

                                    // Email To
                                    SaveColumnValue(newitem, emailTo, emailStore.StoreEmailToColumn);
                                    // Email CC
                                    SaveColumnValue(newitem, emailCc, emailStore.StoreEmailCcColumn);
                                    // Email BCC
                                    SaveColumnValue(newitem, emailBcc, emailStore.StoreEmailBccColumn);
                                    // Email Subject
                                    SaveColumnValue(newitem, emailSubject, emailStore.StoreEmailSubjectColumn);
                                    // Email Body
                                    SaveColumnValue(newitem, emailBody, emailStore.StoreEmailBodyColumn);

                                    // Attachments
                                    if (newitemsList.EnableAttachments && emailStore.StoreEmailAttachment)
                                    {
                                        // Attachments are copied only when the list allows them
                                        // and the store asks for them.
                                        StoreItemAttachments(newitem, emailAttachments);
                                    }

                                    // The user comes from the caller's original web, not the
                                    // elevated one, so Author and Editor name the real sender
                                    // rather than the elevated account.
                                    SPUser curUser = web.CurrentUser;
                                    if (curUser != null)
                                    {
                                        SPFieldUserValue userValue =
                                            new SPFieldUserValue(curUser.ParentWeb, curUser.ID, curUser.LoginName);

                                        // An SPFieldUserValue is not a string, so SaveColumnValue
                                        // writes it unchanged, with no joining or truncation.
                                        SaveColumnValue(newitem, userValue, "Author");

                                        SaveColumnValue(newitem, userValue, "Editor");
                                    }

                                    newitem.Update();
                                }
                            }
                        }
                    };

                SecurityUtility.RunWithElevatedPrivileges(saveEmail);
            }
        }

        /// <summary>
        /// Finds the web to write to, trying the configured web ID first, or the current web's ID
        /// when none is set. If that open gives no web, it uses the configured URL: empty means the
        /// site's root web, "[currentweb]" in any case means the current web, and any other value
        /// is opened as a URL. A failed URL open returns null, and the caller disposes whatever web
        /// is returned.
        /// </summary>
        private static SPWeb OpenWeb(IEmailStore emailStore, SPWeb web)
        {
            TryCatch.RunCode runCode = null;
            SPSite siteElevated = web.Site;
            // A malformed StoreEmailWebID throws here, outside the guarded open on the next lines.
            Guid emailStoreWebId = string.IsNullOrEmpty(emailStore.StoreEmailWebID)
                                    ? web.ID
                                    : new Guid(emailStore.StoreEmailWebID);
            SPWeb _web = null;
            // An exception from opening by ID is logged and swallowed, which leaves _web null so
            // the URL fallbacks below are tried.
            TryCatch.RunWithoutException(() => _web = siteElevated.OpenWeb(emailStoreWebId));
            if (_web == null)
            {
                if (string.IsNullOrEmpty(emailStore.StoreEmailWebUrl))
                    _web = siteElevated.OpenWeb(siteElevated.RootWeb.ID);
                else if (string.Equals(emailStore.StoreEmailWebUrl, "[currentweb]", StringComparison.InvariantCultureIgnoreCase))
                    _web = siteElevated.OpenWeb(web.ID);
                else
                {
                    if (runCode == null)
                        runCode = delegate { _web = siteElevated.OpenWeb(emailStore.StoreEmailWebUrl); };

                    TryCatch.RunWithoutException(runCode);
                }
            }
            return _web;
        }

        /// <summary>
        /// Looks the list up by the configured ID and turns to the configured URL, taken relative
        /// to the web's URL, only when that lookup returns null. StoreEmailListID must parse as a
        /// GUID here, and the worker only calls this method when the value is non-empty.
        /// </summary>
        private static SPList GetList(IEmailStore emailStore, SPWeb web)
        {
            SPList list = Utility.GetListById(web.Lists, new Guid(emailStore.StoreEmailListID));
            if (list == null && !string.IsNullOrEmpty(emailStore.StoreEmailListUrl))
            {
                string listUrl = SPUrlUtility.CombineUrl(web.Url, emailStore.StoreEmailListUrl);
                list = web.GetList(listUrl);
            }
            return list;
        }

        /// <summary>
        /// Copies each mail attachment into the item as a byte array under the attachment's name; a
        /// null collection adds nothing.
        /// </summary>
        private static void StoreItemAttachments(SPListItem item, System.Net.Mail.AttachmentCollection mailAttachments)
        {
            if (mailAttachments != null)
            {
                System.IO.Stream contentStream = null;
                int contentLength = 0;
                byte[] buf = null;

                foreach (System.Net.Mail.Attachment attach in mailAttachments)
                {
                    contentStream = attach.ContentStream;
                    contentLength = (int)contentStream.Length;
                    buf = new byte[contentLength];
                    // The stream is rewound first because it may already have been read, for
                    // example when the message was sent.
                    contentStream.Seek(0, System.IO.SeekOrigin.Begin);
                    // An attachment is added only when a single Read returns the whole content. A
                    // 2,048-byte stream, for example, needs Read to return 2,048, or that
                    // attachment is skipped without an error.
                    if (contentStream.Read(buf, 0, contentLength) == contentLength)
                    {
                        item.Attachments.Add(attach.Name, buf);
                    }
                }
            }
        }

        /// <summary>
        /// Writes one value into the field with the given internal name. Null or empty values, and
        /// empty or unknown field names, change nothing. A string is appended to an existing string
        /// value, and a string bound for a Text field is cut to that field's MaxLength.
        /// </summary>
        private static void SaveColumnValue(SPListItem item, object columnValue, string fieldInternalName)
        {
            if (columnValue == null || (columnValue is string && string.IsNullOrEmpty((string)columnValue)))
                return;

            if (!string.IsNullOrEmpty(fieldInternalName))
            {
                SPField field = Utility.GetFieldByInternalName(item.Fields, fieldInternalName);

                if (field != null)
                {
                    string olduserdefinedvalue = item[field.Id] as string;
                    string uservalue = columnValue as string;
                    // The values are joined only when both the old and the new value are non-empty
                    // strings, so "Alpha" stored plus "Beta" gives "Alpha; Beta". A stored value
                    // that is not a string reads as null and is simply replaced.
                    if (!string.IsNullOrEmpty(olduserdefinedvalue) && !string.IsNullOrEmpty(uservalue))
                    {
                        columnValue = string.Format("{0}; {1}", olduserdefinedvalue, uservalue);
                    }

                    // Only Text fields are trimmed: with a MaxLength of 255, a 300-character value
                    // keeps its first 255 characters.
                    if (columnValue is string && field.Type == SPFieldType.Text)
                    {
                        int maxLen = ((SPFieldText)field).MaxLength;
                        string theString = (string)columnValue;
                        if (theString.Length > maxLen)
                        {
                            columnValue = theString.Substring(0, maxLen);
                        }
                    }

                    item[field.Id] = columnValue;
                }
            }
        }

        #endregion
    }
}
