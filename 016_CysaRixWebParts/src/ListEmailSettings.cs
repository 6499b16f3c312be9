/*
 * Stores one list's email settings: recipients, subject and body templates, attachment and editing
 * flags, and where the send action appears. The settings are persisted as the list property
 * "emailsettings" through ListPropertySaver and rebuilt with LoadSettings, which binds the
 * instance to its SPList. Templates hold bracketed placeholders such as [Title] or
 * [USER.Department]. ProcessPlacedFields finds these placeholders and hands each one to a handler,
 * and its overloads rename them or fill in item and current-user values. The recipient helpers
 * read user columns and text columns and append what they find to a list the caller supplies. The
 * send-permission result is cached per instance until a caller forces a recheck.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.SharePoint;
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint.Utilities;
using System.Text.RegularExpressions;

namespace CysaRix.WebParts
{
    /// <summary>
    /// Field lookup, Save and the permission check all work against _list, so an instance needs a
    /// bound list before those are used.
    /// </summary>
    public class ListEmailSettings : EmailStoreImpl
    {
        /// <summary>
        /// This name is checked in GetFormattedFieldValue before any column lookup, so [File]
        /// always becomes a document or folder link even if the list has a column with that name.
        /// </summary>
        internal const string FIELD_NAME_LINK_TO_DOCUMENT = "File";
        /// <summary>
        /// Works like [File], but [ItemLink] becomes the item's title, linked to its display form
        /// when HTML output is asked for.
        /// </summary>
        internal const string FIELD_NAME_LINKItem = "ItemLink";
        internal const Boolean DEFAULT_AttachCurentItem = false;
        internal const Boolean DEFAULT_AttachFilesFromSharePoint = false;
        internal const Boolean DEFAULT_AttachFilesFromComputer = false;
        private List<string> _senderAccounts;
        private List<string> _sendToAccounts;
        private List<string> _sendToColumns;
        private string _sendToAddressColumn;
        private List<string> _ccAccounts;
        private List<string> _bccAccounts;
        private string _ccColumn;
        private string _bccColumn;
        /// <summary>
        /// Starts as an empty string, so BodyTemplate returns "" rather than null when it has never
        /// been set.
        /// </summary>
        private string _bodyTemplate = "";
        /// <summary>
        /// LoadSettings sets this on a loaded instance. The parameterless constructor leaves it
        /// null, so GetFieldByName finds nothing and EnsureEmailPermissions needs it assigned
        /// first.
        /// </summary>
        private SPList _list;
        /// <summary>
        /// Three-state cache: null means not yet computed, otherwise it holds the last result from
        /// EnsureEmailPermissions.
        /// </summary>
        private Boolean? _doesUserHavePermissions = null;

        /// <summary>
        /// Default flags: Cc is added and editable, Bcc is off and not editable, and all attachment
        /// options are off. The action shows on the display form and the edit menu but not on the
        /// list-view ribbon.
        /// </summary>
        public ListEmailSettings()
        {
            this.Enabled = false;
            this.AddCc = true;
            this.AddBcc = false;
            this.MakeCcHidden = false;
            this.MakeBccHidden = false;
            this.EditingSendTo = true;
            this.EditingSubject = true;
            this.EditingBody = true;
            this.EditingCc = true;
            this.EditingBcc = false;
            this.AttachCurentItem = false;
            this.AttachFilesFromSharePoint = false;
            this.AttachFilesFromComputer = false;
            this.ShowOnItemDisplayForm = true;
            this.ShowOnItemEditMenu = true;
            this.ShowOnListViewRibbon = false;
            this.AllowMultipleSelection = false;
        }

        /// <summary>
        /// Adds list-specific templates to the flag defaults. For a list titled "Tasks" the subject
        /// becomes "Tasks - [Title]", and the body gets the HTML template from GetBodyDefaultValue.
        /// </summary>
        public ListEmailSettings(SPList list):this()
        {
            this._list = list;
            this.SubjectTemplate = GetSubjectDefaultValue(list);
            this.BodyTemplate = GetBodyDefaultValue(list);
        }

        #region Properties
        public Boolean Enabled { set; get; }

        public Boolean ShowOnItemDisplayForm { set; get; }

        public Boolean ShowOnItemEditMenu { set; get; }

        public Boolean ShowOnListViewRibbon { set; get; }

        public Boolean AllowMultipleSelection { set; get; }

        /// <summary>
        /// Created on first access and never replaced, because there is no setter. Callers fill it
        /// by calling Add on the returned list. An empty list means any user with BrowseUserInfo
        /// may send (see EnsureEmailPermissions).
        /// </summary>
        public List<string> SenderAccounts
        {
            get
            {
                if (_senderAccounts == null)
                {
                    _senderAccounts = new List<string>();
                }
                return _senderAccounts;
            }
        }

        #region To
        public List<string> SendToAccounts
        {
            get
            {
                if (_sendToAccounts == null)
                {
                    _sendToAccounts = new List<string>();
                }
                return _sendToAccounts;
            }
        }

        /// <summary>
        /// Column names are resolved by internal name and then by display name. Each one
        /// contributes user lookup values or text addresses in AddValuesFromSendToColumnUsers.
        /// </summary>
        public List<string> SendToColumns
        {
            get
            {
                if (_sendToColumns == null)
                {
                    _sendToColumns = new List<string>();
                }
                return _sendToColumns;
            }
        }

        /// <summary>
        /// One more Text or Note column whose value may hold several addresses separated by ';' or
        /// ','. It is read after SendToColumns.
        /// </summary>
        public string SendToAddressColumn
        {
            set { _sendToAddressColumn = value; }
            get { return _sendToAddressColumn; }
        }

        public Boolean EditingSendTo { set; get; }

        public String SendToUsersList { set; get; }

        public String SendToUsersListView { set; get; }

        public String SendToUsersListColumn { set; get; }


        //Cc
        public string EmailCcUsersList { set; get; }

        public string EmailCcUsersListView { set; get; }

        public string EmailCcUsersListColumn { set; get; }

        //Bcc
        public string EmailBccUsersList { set; get; }

        public string EmailBccUsersListView { set; get; }

        public string EmailBccUsersListColumn { set; get; }
        #endregion

        #region Subject
        public Boolean EditingSubject { set; get; }

        public String SubjectTemplate { set; get; }
        #endregion

        #region Attachments

        public Boolean AttachCurentItem { set; get; }

        public Boolean AttachFilesFromSharePoint { set; get; }

        public Boolean AttachFilesFromComputer { set; get; }

        #endregion

        #region Body
        public Boolean EditingBody { set; get; }


        /// <summary>
        /// The setter removes only "\r\n" pairs, so "a\r\nb" becomes "ab" while a lone "\n" is
        /// kept. A null value stays null.
        /// </summary>
        public String BodyTemplate
        {
            set
            {
                _bodyTemplate = RemoveServicesSymbols(value);
            }
            get { return _bodyTemplate; }
        }
        #endregion

        #region Cc
        public Boolean AddCc { set; get; }

        public List<string> CcAccounts
        {
            get
            {
                if (_ccAccounts == null)
                {
                    _ccAccounts = new List<string>();
                }
                return _ccAccounts;
            }
        }

        public string  CcColumn
        {
            set { _ccColumn = value; }
            get { return _ccColumn; }
        }

        public Boolean EditingCc { set; get; }

        public Boolean MakeCcHidden { set; get; }
        #endregion

        #region Bcc
        public Boolean AddBcc { set; get; }

        public List<string> BccAccounts
        {
            get
            {
                if (_bccAccounts == null)
                {
                    _bccAccounts = new List<string>();
                }
                return _bccAccounts;
            }
        }

        public string BccColumn
        {
            set { _bccColumn = value; }
            get { return _bccColumn; }
        }

        public Boolean EditingBcc { set; get; }

        public Boolean MakeBccHidden { set; get; }
        #endregion
        #endregion

        #region MailSettings
        public String EmailFrom { set; get; }

        public String ReplyTo { set; get; }

        public Boolean EnabledEmailStore { set; get; }
        #endregion

        
        /// <summary>
        /// Writes every setting of this instance to the bound list under the "emailsettings" key.
        /// </summary>
        public void Save()
        {
            ListPropertySaver.SaveSettings(this, typeof(ListEmailSettings), this._list, "emailsettings", false);
        }

        /// <summary>
        /// When nothing is stored, this returns fresh defaults with ShowOnListViewRibbon switched
        /// on, which differs from the constructor's false. A stored instance is re-bound to the
        /// given list so field lookups and permission checks can work.
        /// </summary>
        public static ListEmailSettings LoadSettings(SPList list)
        {
            ListEmailSettings settings = ListPropertySaver.LoadSettings<ListEmailSettings>(list, typeof(ListEmailSettings), "emailsettings", false);
            if (settings == null)
            {
                settings = new ListEmailSettings(list);
                settings.ShowOnListViewRibbon = true;
            }
            else
            {
                settings._list = list;
            }
            return settings;
        }

        public Boolean DoesUserHavePermissionsToSendEmail()
        {
            return DoesUserHavePermissionsToSendEmail(false);
        }

        /// <summary>
        /// force = true discards the cached answer and runs the check again, for example after
        /// SenderAccounts has changed.
        /// </summary>
        public Boolean DoesUserHavePermissionsToSendEmail(Boolean force)
        {
            EnsureEmailPermissions(force);
            return _doesUserHavePermissions.Value;
        }

        /// <summary>
        /// Rebuilds the text piece by piece. Text between placeholders is copied as it is, and each
        /// placeholder is swapped for the handler's result. For "Hi [USER.Title], re [Title]" the
        /// handler receives ("Title", UserInfo) and then ("Title", CustomList). Null or empty input
        /// is returned unchanged.
        /// </summary>
        public static string ProcessPlacedFields(string text, ChangeFieldHandler handler)
        {
            string resultText = text;
            if (!string.IsNullOrEmpty(text))
            {
                // The pattern needs at least one character and no inner brackets. "[]" is left as
                // literal text, and in "[a[b]" only "[b]" matches while "[a" is copied literally.
                Regex regex = new Regex(@"\[(?<FIELD>[^\[\]]+)\]");
                MatchCollection matches = regex.Matches(text);

                if (matches.Count > 0)
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    // Marks the end of the previous match, so each Substring takes only the gap
                    // before the current match.
                    int startPosition = 0;

                    foreach (Match match in matches)
                    {
                        string text1part = text.Substring(startPosition, match.Index - startPosition);
                        stringBuilder.Append(text1part);

                        Group g = match.Groups["FIELD"];
                        if (g != null)
                        {
                            string fieldName = g.ToString();
                            if (!String.IsNullOrEmpty(fieldName))
                            {
                                EFieldTemplateKeyType keyType = EFieldTemplateKeyType.CustomList;
                                // The prefix check is case-sensitive, so "[user.Title]" is treated
                                // as a list column named "user.Title".
                                if (fieldName.StartsWith("USER."))
                                {
                                    keyType = EFieldTemplateKeyType.UserInfo;
                                    fieldName = fieldName.Substring("USER.".Length);
                                }
                                string newFieldStr = handler(fieldName, keyType);
                                // A null or empty handler result drops the placeholder from the
                                // output entirely.
                                if (!string.IsNullOrEmpty(newFieldStr))
                                {
                                    stringBuilder.Append(newFieldStr);
                                }
                            }
                        }
                        startPosition = match.Index + match.Length;
                    }
                    // Appends whatever follows the last placeholder. Without this step the tail of
                    // the template would be lost.
                    stringBuilder.Append(text.Substring(startPosition, text.Length - startPosition));
                    resultText = stringBuilder.ToString();
                }
            }
            return resultText;
        }

        /// <summary>
        /// Turns internal-name placeholders into display titles for editing. USER. keys are looked
        /// up in the current web's site user-info list and the rest in the given fields. A name
        /// that cannot be found keeps its original text, so placeholders are never lost.
        /// </summary>
        public string ProcessChangeFieldsToDisplayName(string text, SPFieldCollection fields)
        {
            SPList listUser = SPContext.Current.Web.SiteUserInfoList;
            string newText = ProcessPlacedFields(text, delegate(string fieldName, EFieldTemplateKeyType keyType)
            {
                SPField foundField = Utility.GetFieldByInternalName((keyType == EFieldTemplateKeyType.UserInfo ? listUser.Fields : fields), fieldName);
                string resultFieldName = (foundField != null) ? foundField.Title : fieldName;
                return GetFieldKeyString(resultFieldName,keyType);
            }
            );
            return newText;
        }


        /// <summary>
        /// The reverse of ProcessChangeFieldsToDisplayName. It maps display titles back to internal
        /// names, so a round trip through both keeps placeholders stable when titles are unique.
        /// </summary>
        public string ProcessChangeFieldsToInternal(string text, SPFieldCollection fields)
        {
            SPList listUser = SPContext.Current.Web.SiteUserInfoList;
            string newText = ProcessPlacedFields(text, delegate(string fieldName, EFieldTemplateKeyType keyType)
            {
                SPField foundField = Utility.GetFieldByDisplayName((keyType == EFieldTemplateKeyType.UserInfo ? listUser.Fields : fields), fieldName);
                string resultFieldName = (foundField != null) ? foundField.InternalName : fieldName;
                return GetFieldKeyString(resultFieldName, keyType);
            }
            );
            return newText;
        }

        /// <summary>
        /// Fills placeholders with real values. USER. keys come from the current user's entry in
        /// the site user-info list and become "" when there is no current user. Other keys are read
        /// from every item in the collection and joined with ", ", keeping duplicates. For example,
        /// [Status] over two items with "Open" and "Open" gives "Open, Open".
        /// </summary>
        public static string ProcessPlacedFields(string text, SPListItemCollection items, Boolean asHTML)
        {
            SPWeb web = SPContext.Current.Web;
            SPUser curUser = web.CurrentUser;
            SPListItem itemUser = null;
            if (curUser != null)
            {
                SPList listUsers = curUser.ParentWeb.SiteUserInfoList;
                itemUser = Utility.GetListItemById(listUsers, curUser.ID);
            }

            string newText = ProcessPlacedFields(text, delegate(string fieldName, EFieldTemplateKeyType keyType)
            {
                string resultFieldName = GetFieldKeyString(fieldName, keyType);
                switch (keyType)
                {
                    case EFieldTemplateKeyType.UserInfo:
                        if (itemUser != null)
                        {
                            resultFieldName = GetFormattedFieldValue(itemUser, fieldName, asHTML);
                        }
                        else
                        {
                            resultFieldName = "";
                        }

                        break;
                    case EFieldTemplateKeyType.CustomList:
                        List<string> values = new List<string>();
                        if (items != null)
                        {
                            foreach (SPListItem item in items)
                            {
                                string value = GetFormattedFieldValue(item, fieldName, asHTML);
                                values.Add(value);
                            }
                        }
                        // With a null or empty item collection the values array is empty, so the
                        // placeholder is replaced by whatever the join returns for no values.
                        resultFieldName = Utility.JoinStrings(", ", false /* do not removeDuplicates */, values.ToArray());
                        break;
                }
                return resultFieldName;
            }
            );
            return newText;
        }

        /// <summary>
        /// Chooses the output in this order: the [File] link, the [ItemLink] link, then the
        /// bracketed name itself when the column does not exist, so unknown placeholders survive.
        /// Next come attachment links in HTML mode, and finally the plain text or HTML value of the
        /// column.
        /// </summary>
        private static string GetFormattedFieldValue(SPListItem item, string fieldName, Boolean asHTML)
        {
            SPField field = GetFieldByName(item.ParentList, fieldName);
            string resultValue = "";

            if (fieldName == FIELD_NAME_LINK_TO_DOCUMENT)
            {
                resultValue = FormatLinkToDocumentField(item, asHTML);
            }
            else if (fieldName == FIELD_NAME_LINKItem)
            {
                resultValue = FormatLinkToItemField(item, asHTML);
            }
            else if (field == null)
            {
                resultValue = string.Format("[{0}]", fieldName);
            }
            else if (asHTML && field.InternalName.Equals("Attachments"))
            {
                resultValue = FormatAttachmentsField(item);
            }
            else
            {
                resultValue = (asHTML ? Utility.GetItemValueAsHtml(item, field) : Utility.GetItemValueAsText(item, field));
            }
            return resultValue;
        }

        /// <summary>
        /// Uses the item title, or the file name when the title is empty. In HTML mode the result
        /// is an anchor to the item's full display-form URL, with the URL and the title encoded
        /// separately.
        /// </summary>
        private static string FormatLinkToItemField(SPListItem item, Boolean asHTML)
        {
            string result = "";
            string title = item.Title;
            if (string.IsNullOrEmpty(title))
            {
                SPFile file = item.File;
                if (file != null)
                {
                    title = file.Name;
                }
            }

            if (asHTML)
            {
                string url = Utility.Url.GetItemFormFullUrl(item, PAGETYPE.PAGE_DISPLAYFORM);
                result = string.Format("<a href=\"{0}\" title=\"{1}\">{1}</a>", SPHttpUtility.HtmlUrlAttributeEncode(url), SPHttpUtility.HtmlEncode(title));
            }
            else
            {
                result = title;
            }
            return result;
        }

        /// <summary>
        /// Prefers the item's file and falls back to its folder, building a server-relative URL
        /// under the item's web. HTML mode returns "" unless both the name and the URL are present,
        /// while text mode returns the name, which is null for an item that is neither a file nor a
        /// folder.
        /// </summary>
        private static string FormatLinkToDocumentField(SPListItem item, Boolean asHTML)
        {
            string fileName = null;
            string url = null;
            if (item.File != null)
            {
                fileName = item.File.Name;
                url = SPUrlUtility.CombineUrl(item.Web.ServerRelativeUrl, item.File.Url);
            }
            else if (item.Folder != null)
            {
                fileName = item.Folder.Name;
                url = SPUrlUtility.CombineUrl(item.Web.ServerRelativeUrl, item.Folder.Url);
            }

            string value = string.Empty;
            if (asHTML)
            {
                if (!string.IsNullOrEmpty(fileName) && !string.IsNullOrEmpty(url))
                {
                    string stringFormat = @"<a href=""{0}"">{1}</a>";
                    value = string.Format(stringFormat, SPHttpUtility.HtmlUrlAttributeEncode(url), SPHttpUtility.HtmlEncode(fileName));
                }
            }
            else
            {
                value = fileName;
            }
            return value;
        }

        /// <summary>
        /// Builds one encoded anchor per attachment name, separated by "&lt;br /&gt;" and starting
        /// with no separator. Each URL is the collection's UrlPrefix followed by the file name. An
        /// item with no attachments gives "".
        /// </summary>
        private static string FormatAttachmentsField(SPListItem spListItem)
        {
            string result = "";
            SPAttachmentCollection attachments = spListItem.Attachments;
            if (attachments != null && 0 < attachments.Count)
            {
                StringBuilder stringBuilder = new StringBuilder();

                for (int i = 0; i < attachments.Count; i++)
                {
                    string strAttachmentFileName = attachments[i];
                    if (!String.IsNullOrEmpty(strAttachmentFileName))
                    {
                        string strAttachmentUrl = spListItem.Attachments.UrlPrefix + strAttachmentFileName;
                        if (stringBuilder.Length != 0)
                        {
                            stringBuilder.Append("<br />");
                        }
                        stringBuilder.Append("<a href=\"");
                        stringBuilder.Append(SPHttpUtility.HtmlUrlAttributeEncode(strAttachmentUrl));
                        stringBuilder.Append("\">");
                        stringBuilder.Append(SPHttpUtility.HtmlEncode(strAttachmentFileName));
                        stringBuilder.Append("</a>");
                    }
                }
                result = stringBuilder.ToString();
            }
            return result;
        }

        /// <summary>
        /// Appends recipients for each item in turn. Nothing is de-duplicated, so the same address
        /// can appear several times.
        /// </summary>
        public void AddValuesFromSendToColumnUsers(SPListItemCollection items, List<string> emails)
        {
            if (items != null)
            {
                foreach (SPListItem item in items)
                {
                    AddValuesFromSendToColumnUsers(item, emails);
                }
            }
        }

        /// <summary>
        /// Columns that cannot be resolved on the bound list come back as null and are skipped
        /// inside AddEmailRecipientValue, so a stale column name adds nothing rather than failing.
        /// </summary>
        public void AddValuesFromSendToColumnUsers(SPListItem item, List<string> emails)
        {
            for (int i = 0; i < SendToColumns.Count; i++)
            {
                string col = SendToColumns[i];
                SPField colField = GetFieldByName(col);
                AddEmailRecipientValue(item, colField, emails);
            }

            if (!string.IsNullOrEmpty(SendToAddressColumn))
            {
                SPField colField = GetFieldByName(SendToAddressColumn);
                AddEmailRecipientValue(item, colField, emails);
            }
        }

        /// <summary>
        /// The field is resolved once against the bound list and then read from each item. An empty
        /// fieldName adds nothing.
        /// </summary>
        public void AddValuesToEmailBox(SPListItemCollection items, string fieldName, List<string> emails)
        {
            if (!string.IsNullOrEmpty(fieldName))
            {
                SPField field = GetFieldByName(fieldName);
                if (items != null)
                {
                    foreach (SPListItem item in items)
                    {
                        AddEmailRecipientValue(item, field, emails);
                    }
                }
            }
        }

        #region Private

        /// <summary>
        /// Rebuilds placeholder text from a name and a key type: ("Title", UserInfo) gives
        /// "[USER.Title]" and ("Title", CustomList) gives "[Title]".
        /// </summary>
        private static string GetFieldKeyString(string fieldName, ListEmailSettings.EFieldTemplateKeyType keyType)
        {
            string result = "";
            switch (keyType)
            {
                case ListEmailSettings.EFieldTemplateKeyType.CustomList:
                    result = string.Format("[{0}]", fieldName);
                    break;
                case ListEmailSettings.EFieldTemplateKeyType.UserInfo:
                    result = string.Format("[USER.{0}]", fieldName);
                    break;
            }
            return result;
        }

        private string GetSubjectDefaultValue(SPList list)
        {
            string result = string.Format("{0} - [Title]", list.Title);
            return result;
        }

        private string RemoveServicesSymbols(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                text = text.Replace("\r\n", "");
            }
            return text;
        }

        /// <summary>
        /// Only {0} (the default view URL) and {1} (the list title) are filled by string.Format.
        /// [ItemLink] and the [USER.*] keys stay as literal placeholders, to be expanded later by
        /// ProcessPlacedFields. The template must contain no other braces, or Format would throw.
        /// </summary>
        private string GetBodyDefaultValue(SPList list)
        {
            string defaultViewUrl = list.DefaultViewUrl;
            string link = Utility.Url.GetItemFormFullUrl(list, "[ID]", PAGETYPE.PAGE_DISPLAYFORM, false);
            string str = @"
<div>
<a href=""{0}"" title=""{1}"">{1}</a>: [ItemLink]<br/>
<br/>
<div><i>Type a message...</i></div>
<br/>
<br/>
<div><b>[USER.Title]</b></div>
<div>[USER.Department]</div>
<br/>
<div>Call: [USER.WorkPhone]</div>
<div>Email: [USER.EMail]</div>
<div>[USER.WebSite]</div><br/>
</div>";
            string result = string.Format(str, defaultViewUrl, list.Title, link);
            return result;
        }

        /// <summary>
        /// listId, and viewId when it is given, must be GUID strings, because new Guid throws on
        /// anything else. An empty listId or fieldId adds nothing. The work runs in an SPWeb opened
        /// from the current site and disposed when the using block ends.
        /// </summary>
        internal static void AddListUsersEmailAddresses(string listId, string viewId, string fieldId, List<string> emails)
        {
            if (!string.IsNullOrEmpty(listId) && !string.IsNullOrEmpty(fieldId))
            {
                SPContext context = SPContext.Current;
                SPSite site = context.Site;
                SPWeb web = context.Web;
                using (web = site.OpenWeb())
                {
                    SPList list = Utility.GetListById(web.Lists, new Guid(listId)); ;
                    if (list != null)
                    {
                        SPField field = Utility.GetFieldByInternalName(list.Fields, fieldId);
                        if (field != null)
                        {
                            SPQuery query = null;
                            // With a view, its query filters the items. Without one, the
                            // RecursiveAll scope also returns items stored inside folders.
                            SPView view = (string.IsNullOrEmpty(viewId) ? null : Utility.GetViewById(list.Views, new Guid(viewId)));
                            if (view != null)
                            {
                                query = Utility.GetViewQuery(view);
                            }
                            else
                            {
                                query = new SPQuery();
                                query.ViewAttributes = "Scope=\"RecursiveAll\"";
                            }
                            // Only the recipient field is requested, which keeps the query small.
                            // AddEmailRecipientValue needs nothing else.
                            query.ViewFields = QueryBuilder.BuildViewFieldsPart(field);

                            SPListItemCollection items = list.GetItems(query);
                            foreach (SPListItem item in items)
                            {
                                AddEmailRecipientValue(item, field, emails);
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Static Private

        /// <summary>
        /// Only people fields and Text or Note columns add recipients. Other column types, and a
        /// null field, are ignored without error.
        /// </summary>
        private static void AddEmailRecipientValue(SPListItem item, SPField field, List<string> recipients)
        {
            if (field != null)
            {
                if (field is SPFieldUser)
                {
                    AddUserValues(item, (SPFieldUser)field, recipients);
                }
                else if (field.Type == SPFieldType.Text || field.Type == SPFieldType.Note)
                {
                    AddEmailAddressesValue(item, field, recipients);
                }
            }
        }

        private static void AddEmailAddressesValue(SPListItem item, SPField field, List<string> emailAddresses)
        {
            string emailAddressesText = item[field.Id] as string;
            if (!string.IsNullOrEmpty(emailAddressesText))
            {
                string[] emailAddressArr = emailAddressesText.Split(new char[] { ';', ',' });
                for (int i = 0; i < emailAddressArr.Length; i++)
                {
                    string emailAddress = emailAddressArr[i].Trim();
                    if (!string.IsNullOrEmpty(emailAddress))
                    {
                        emailAddresses.Add(emailAddress);
                    }
                }
            }
        }

        /// <summary>
        /// A raw string value is first parsed through the field. A single user adds its LookupValue
        /// and returns, and a multi-user value adds the LookupValue of each entry in order. Empty
        /// or unrecognised values add nothing.
        /// </summary>
        private static void AddUserValues(SPListItem item, SPFieldUser fieldUser, List<string> userNames)
        {
            object userValue = item[fieldUser.Id];
            if (userValue != null)
            {
                if (userValue is string)
                {
                    userValue = ((SPField)fieldUser).GetFieldValue((string)userValue);
                }
                SPFieldUserValue userFieldValue = userValue as SPFieldUserValue;
                if (userFieldValue != null)
                {
                    userNames.Add(userFieldValue.LookupValue);
                    return;
                }
                SPFieldUserValueCollection userFieldValueCollection = userValue as SPFieldUserValueCollection;
                if (userFieldValueCollection != null && 0 < userFieldValueCollection.Count)
                {
                    for (int i = 0; i < userFieldValueCollection.Count; i++)
                    {
                        userNames.Add(userFieldValueCollection[i].LookupValue);
                    }
                }
            }
        }

        private SPField GetFieldByName(string name)
        {
            return ListEmailSettings.GetFieldByName(_list, name);
        }

        /// <summary>
        /// Tries the internal name first and then the display name, so an internal name wins when
        /// one column's title equals another column's internal name. Returns null for an empty name
        /// or a null list.
        /// </summary>
        private static SPField GetFieldByName(SPList list, string name)
        {
            SPField foundField = null;
            if (!string.IsNullOrEmpty(name) && list != null)
            {
                SPFieldCollection fields = list.Fields;
                foundField = Utility.GetFieldByInternalName(fields, name);
                if (foundField == null)
                {
                    foundField = Utility.GetFieldByDisplayName(fields, name);
                }
            }
            return foundField;
        }

        /// <summary>
        /// The result is set to false before any check, so any path that does not grant permission
        /// leaves it false. The user needs BrowseUserInfo on the list's web. After that, an empty
        /// SenderAccounts grants everyone, and otherwise the user must be a site admin or be
        /// matched by one of the entries, with the search stopping at the first match.
        /// </summary>
        private void EnsureEmailPermissions(Boolean force)
        {
            if (force || !_doesUserHavePermissions.HasValue)
            {
                _doesUserHavePermissions = false;
                SPWeb web = _list.ParentWeb;
                if (web.DoesUserHavePermissions(SPBasePermissions.BrowseUserInfo))
                {
                    if (this.SenderAccounts.Count == 0)
                    {
                        _doesUserHavePermissions = true;
                    }
                    else
                    {
                        SPUser user = web.CurrentUser;
                        if (user.IsSiteAdmin)
                        {
                            _doesUserHavePermissions = true;
                        }
                        else
                        {
                            List<string> list = this.SenderAccounts;
                            if (list != null && 0 < list.Count)
                            {
                                for (int i = 0; i < list.Count; i++)
                                {
                                    if (Utility.User.IsUserIncluded(user, list[i], web))
                                    {
                                        _doesUserHavePermissions = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }


        #endregion
        /// <summary>
        /// Says which source a placeholder refers to: a column of the current list, or, with the
        /// "USER." prefix, a column of the current user's entry in the site user-info list.
        /// </summary>
        public enum EFieldTemplateKeyType
        {
            CustomList,
            UserInfo
        }
        /// <summary>
        /// Returns the replacement for one placeholder. Returning null or "" removes the
        /// placeholder from the text.
        /// </summary>
        public delegate string ChangeFieldHandler(string fieldName, EFieldTemplateKeyType keyType);
    }
}
