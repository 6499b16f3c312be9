/*
 * Lets a user choose where emails are stored: a web of the current site collection, a visible
 * non-library list in it, an optional content type, the text or note columns for To, Cc, Bcc,
 * Subject and Body, and an attachments flag. The drop-downs cascade: a web change rebuilds lists,
 * a list change rebuilds content types and columns, and a content type change rebuilds columns.
 * This happens both on postback and through the IEmailStore setters. Web and list URLs apply only
 * when the matching ID found no item, so set web ID and URL, then list ID and URL, then content
 * type, then columns.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using CysaRix.SharePoint.Common;
using CysaRix.SharePoint.Common.Common;
using CysaRix.WebParts.Resources.RunTime;


namespace CysaRix.WebParts
{
    /// <summary>
    /// Implements IEmailStore without backing fields: every property reads or writes a child
    /// control's selection. Each accessor calls EnsureChildControls first, so the controls exist
    /// even when a property is used before CreateChildControls runs.
    /// </summary>
    public class EmailStoreEditor : WebControl, IEmailStore
    {
        private DropDownList _listWeb;
        private DropDownList _listList;
        private DropDownList _listContentType;
        private DropDownList _listColumn_To;
        private DropDownList _listColumn_Cc;
        private DropDownList _listColumn_Bcc;
        private DropDownList _listColumn_Subject;
        private DropDownList _listColumn_Body;
        private CheckBox _checkStoreAttachments;
        /// <summary>
        /// Set by the StoreEmailListID setter, and true only when the requested ID matched an item
        /// in the list drop-down. SetListUrl does nothing while it is true, so a resolved ID wins
        /// over a URL; _bSiteIdValid plays the same role for the web.
        /// </summary>
        private bool _bListIdValid;
        private bool _bSiteIdValid;

        #region IEmailStore Members

        public string StoreEmailWebID
        {
            get
            {
                EnsureChildControls();

                return _listWeb.SelectedValue;
            }
            set
            {
                EnsureChildControls();

                ControlUtility.SetDropDownSelectedValue(_listWeb, value);
                // Compared after selecting and case-insensitively, so a GUID given in upper case
                // still counts. A value with no matching item leaves the flag false, which lets
                // the StoreEmailWebUrl setter resolve the web instead.
                _bSiteIdValid = string.Equals(value, _listWeb.SelectedValue, StringComparison.InvariantCultureIgnoreCase);

                // Rebuilds the lists, and through them the content types and columns, from
                // whatever web ended up selected, so set this before the list, content type and
                // column properties.
                OnWebChanged();
            }
        }

        public string StoreEmailListID
        {
            get
            {
                EnsureChildControls();

                return _listList.SelectedValue;
            }
            set
            {
                EnsureChildControls();

                ControlUtility.SetDropDownSelectedValue(_listList, value);
                _bListIdValid = string.Equals(value, _listList.SelectedValue, StringComparison.InvariantCultureIgnoreCase);

                // Opens the web selected in the web drop-down by GUID to rebuild content types and
                // columns, so a web must already be selected.
                OnListChanged();
            }
        }

        public string StoreEmailContentTypeID
        {
            get
            {
                EnsureChildControls();

                return _listContentType.SelectedValue;
            }
            set
            {
                EnsureChildControls();

                ControlUtility.SetDropDownSelectedValue(_listContentType, value);

                // Only the column drop-downs are rebuilt: from the chosen content type's fields,
                // or from the list's fields when the empty option is chosen.
                OnContentTypeChanged();
            }
        }

        public string StoreEmailToColumn
        {
            get
            {
                EnsureChildControls();

                return _listColumn_To.SelectedValue;
            }
            set
            {
                EnsureChildControls();

                // Column setters only select and trigger nothing. They must run after the web,
                // list and content type setters, because those rebuild these drop-downs.
                ControlUtility.SetDropDownSelectedValue(_listColumn_To, value);
            }
        }

        public string StoreEmailCcColumn
        {
            get
            {
                EnsureChildControls();

                return _listColumn_Cc.SelectedValue;
            }
            set
            {
                EnsureChildControls();

                ControlUtility.SetDropDownSelectedValue(_listColumn_Cc, value);
            }
        }

        public string StoreEmailBccColumn
        {
            get
            {
                EnsureChildControls();

                return _listColumn_Bcc.SelectedValue;
            }
            set
            {
                EnsureChildControls();

                ControlUtility.SetDropDownSelectedValue(_listColumn_Bcc, value);
            }
        }

        public string StoreEmailSubjectColumn
        {
            get
            {
                EnsureChildControls();

                return _listColumn_Subject.SelectedValue;
            }
            set
            {
                EnsureChildControls();

                ControlUtility.SetDropDownSelectedValue(_listColumn_Subject, value);
            }
        }

        public string StoreEmailBodyColumn
        {
            get
            {
                EnsureChildControls();

                return _listColumn_Body.SelectedValue;
            }
            set
            {
                EnsureChildControls();

                ControlUtility.SetDropDownSelectedValue(_listColumn_Body, value);
            }
        }

        public bool StoreEmailAttachment
        {
            get
            {
                EnsureChildControls();

                return _checkStoreAttachments.Checked;
            }
            set
            {
                EnsureChildControls();

                _checkStoreAttachments.Checked = value;
            }
        }

        /// <summary>
        /// Translates to and from the selected web ID. The setter changes nothing once
        /// StoreEmailWebID has matched, so assign the ID first.
        /// </summary>
        public string StoreEmailWebUrl
        {
            get { return GetWebUrl(); }
            set { SetWebUrl(value); }
        }

        public string StoreEmailListUrl
        {
            get { return GetListUrl(); }
            set { SetListUrl(value); }
        }

        #endregion


        /// <summary>
        /// Builds the controls during Init so the drop-downs exist before view state and posted
        /// values are loaded into them, which the SelectedIndexChanged handlers need.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            EnsureChildControls();
        }
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            TryCatch.Run(delegate
            {
                var tableStoreLocation = new HtmlTableEx(6, 1);
                tableStoreLocation.Rows[0].Cells[0].InnerHtml = CysaRix_Email.Text_EmailStore_Site;
                tableStoreLocation.Rows[2].Cells[0].InnerHtml = CysaRix_Email.Text_EmailStore_List;
                tableStoreLocation.Rows[4].Cells[0].InnerHtml = CysaRix_Email.Text_EmailStore_ContentType;

                _listWeb = new DropDownList();
                // AutoPostBack posts each change at once, so the handler can rebuild the
                // drop-downs below this one before the user continues.
                _listWeb.AutoPostBack = true;
                _listWeb.SelectedIndexChanged += Web_SelectedIndexChanged;
                tableStoreLocation.Rows[1].Cells[0].Controls.Add(_listWeb);

                _listList = new DropDownList();
                _listList.AutoPostBack = true;
                _listList.SelectedIndexChanged += List_SelectedIndexChanged;
                tableStoreLocation.Rows[3].Cells[0].Controls.Add(_listList);

                _listContentType = new DropDownList();
                _listContentType.AutoPostBack = true;
                _listContentType.SelectedIndexChanged += ContentType_SelectedIndexChanged;
                tableStoreLocation.Rows[5].Cells[0].Controls.Add(_listContentType);

                Controls.Add(tableStoreLocation);

                var lblColumns = new Label();
                lblColumns.Text = CysaRix_Email.Text_EmailStore_ColumnsMapping;
                Controls.Add(lblColumns);

                var divBox = new HtmlGenericControl("div");
                divBox.Attributes["class"] = "divBoxContainer";
                Controls.Add(divBox);

                // Five rows pair a caption with a drop-down for To, Cc, Bcc, Subject and Body.
                // These drop-downs do not post back, since nothing depends on them.
                var tableStoreColumns = new HtmlTableEx(5, 2);
                tableStoreColumns.CellPadding = 1;
                tableStoreColumns.Rows[0].Cells[0].InnerHtml = CysaRix_Email.Text_EmailStore_EmailTo;
                tableStoreColumns.Rows[1].Cells[0].InnerHtml = CysaRix_Email.Text_EmailStore_EmailCc;
                tableStoreColumns.Rows[2].Cells[0].InnerHtml = CysaRix_Email.Text_EmailStore_EmailBcc;
                tableStoreColumns.Rows[3].Cells[0].InnerHtml = CysaRix_Email.Text_EmailStore_EmailSubject;
                tableStoreColumns.Rows[4].Cells[0].InnerHtml = CysaRix_Email.Text_EmailStore_EmailBody;

                _listColumn_To = BuildColumnDropDown(tableStoreColumns.Rows[0].Cells[1]);
                _listColumn_Cc = BuildColumnDropDown(tableStoreColumns.Rows[1].Cells[1]);
                _listColumn_Bcc = BuildColumnDropDown(tableStoreColumns.Rows[2].Cells[1]);
                _listColumn_Subject = BuildColumnDropDown(tableStoreColumns.Rows[3].Cells[1]);
                _listColumn_Body = BuildColumnDropDown(tableStoreColumns.Rows[4].Cells[1]);

                divBox.Controls.Add(tableStoreColumns);

                _checkStoreAttachments = new CheckBox();
                _checkStoreAttachments.Text = CysaRix_Email.Text_EmailStore_StoreAttachments;
                divBox.Controls.Add(_checkStoreAttachments);

                // Fills the web drop-down and cascades down to the columns, so the editor shows
                // choices for the first selected web before any property is set.
                BuildWeb();
            });
        }
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            TryCatch.Run(delegate
            {
                // Rebuilds only when the web drop-down is still empty, so items restored from view
                // state or choices made during this request are kept.
                if (_listWeb.Items.Count == 0)
                {
                    BuildWeb();
                }
            });
        }

        void Web_SelectedIndexChanged(object sender, EventArgs e)
        {
            TryCatch.Run(delegate
            {
                OnWebChanged();
            });
        }
        void List_SelectedIndexChanged(object sender, EventArgs e)
        {
            TryCatch.Run(delegate
            {
                OnListChanged();
            });
        }
        void ContentType_SelectedIndexChanged(object sender, EventArgs e)
        {
            TryCatch.Run(delegate
            {
                OnContentTypeChanged();
            });
        }

        private void OnWebChanged()
        {
            BuildLists(_listWeb.SelectedValue);
        }
        /// <summary>
        /// Opens the chosen web by GUID and disposes it after the rebuild. This form serves callers
        /// that hold no open web.
        /// </summary>
        private void OnListChanged()
        {
            SPSite currentSite = SPContext.Current.Site;
            using (SPWeb web = currentSite.OpenWeb(new Guid(_listWeb.SelectedValue)))
            {
                OnListChanged(web);
            }
        }
        /// <summary>
        /// Content types are rebuilt before columns because BuildColumns reads the new content type
        /// selection.
        /// </summary>
        private void OnListChanged(SPWeb web)
        {
            BuildContentTypes(web, _listList.SelectedValue);
            BuildColumns(web);
        }
        private void OnContentTypeChanged()
        {
            SPSite currentSite = SPContext.Current.Site;
            using (SPWeb web = currentSite.OpenWeb(new Guid(_listWeb.SelectedValue)))
            {
                BuildColumns(web);
            }
        }

        /// <summary>
        /// Each web from Utility.GetCurrentSiteAllWebs becomes an item: the dictionary value is its
        /// text and the key's string is its value. The key's string must parse as a GUID, since
        /// BuildLists passes the selection to new Guid.
        /// </summary>
        private void BuildWeb()
        {
            var list = new List<ListItem>();
            {
                var dAllWebs = Utility.GetCurrentSiteAllWebs();
                foreach (var kvpWeb in dAllWebs)
                {
                    list.Add(new ListItem(kvpWeb.Value, kvpWeb.Key.ToString()));
                }

                var currentWeb = SPContext.Current.Web;
                ControlUtility.AddItemToDropDown(_listWeb, list, "", true);
            }
            BuildLists(_listWeb.SelectedValue);
        }
        private void BuildLists(string webId)
        {
            // Cleared first so the previous web's lists do not remain. With an empty web ID, the
            // list drop-down stays empty and the content type and column drop-downs are not
            // touched.
            _listList.Items.Clear();

            if (!string.IsNullOrEmpty(webId))
            {
                SPSite currentSite = SPContext.Current.Site;
                using (SPWeb web = currentSite.OpenWeb(new Guid(webId)))
                {
                    SPListCollection lists = web.Lists;
                    var list = new List<ListItem>();
                    foreach (SPList spList in lists)
                    {
                        // Hidden lists and document libraries are left out, so only visible
                        // non-library lists can receive stored emails.
                        if (!spList.Hidden && spList.BaseType != SPBaseType.DocumentLibrary)
                        {
                            list.Add(new ListItem(spList.Title, spList.ID.ToString()));
                        }
                    }

                    ControlUtility.AddItemToDropDown(_listList, list, "", true);
                    // Passes the already open web so content types and columns are built before
                    // the using block disposes it.
                    OnListChanged(web);
                }
            }
        }
        private void BuildContentTypes(SPWeb web, string listId)
        {
            _listContentType.Items.Clear();
            // An empty-valued first option is always added. Choosing it means no content type, and
            // BuildColumns then takes the list's own fields; with content types turned off, it is
            // the only option and the drop-down is disabled.
            _listContentType.Items.Add(new ListItem(CysaRix_Email.Text_EmptyOption, ""));

            if (!string.IsNullOrEmpty(listId))
            {
                SPList list = web.Lists[new Guid(listId)];
                _listContentType.Enabled = list.ContentTypesEnabled;
                if (list.ContentTypesEnabled)
                {
                    var itemList = new List<ListItem>();
                    SPContentTypeCollection contentTypes = list.ContentTypes;
                    for (int n = 0; n < contentTypes.Count; n++)
                    {
                        SPContentType contentType = contentTypes[n];
                        if (!contentType.Hidden)
                        {
                            var id = contentType.Id;
                            // Hidden content types and those derived from the folder content type
                            // are skipped; the rest keep their collection order.
                            if (!id.IsChildOf(ContentTypeUtility.FOLDER_ID))
                            {
                                itemList.Add(new ListItem(contentType.Name, contentType.Id.ToString()));
                            }
                        }
                    }
                    ControlUtility.AddItemToDropDown(_listContentType, itemList, "", true);
                }
            }
        }
        /// <summary>
        /// Takes fields from the chosen content type when the list has content types on and one is
        /// selected, otherwise from the list itself. To, Cc, Bcc and Subject accept Text or Note
        /// fields, but Body accepts only Note. The attachments box follows the list's
        /// EnableAttachments and is disabled when no list is selected.
        /// </summary>
        private void BuildColumns(SPWeb web)
        {
            SPFieldCollection fields = null;
            if (!string.IsNullOrEmpty(_listList.SelectedValue))
            {
                SPList spList = web.Lists[new Guid(_listList.SelectedValue)];
                fields = spList.Fields;
                if (spList.ContentTypesEnabled && !string.IsNullOrEmpty(_listContentType.SelectedValue))
                {
                    SPContentType spContentType = spList.ContentTypes[new SPContentTypeId(_listContentType.SelectedValue)];
                    fields = spContentType.Fields;
                }

                _checkStoreAttachments.Enabled = spList.EnableAttachments;
            }
            else
            {
                _checkStoreAttachments.Enabled = false;
            }
            //To
            AddFieldsToDropDown(_listColumn_To, fields, SPFieldType.Text, SPFieldType.Note);
            //Cc
            AddFieldsToDropDown(_listColumn_Cc, fields, SPFieldType.Text, SPFieldType.Note);
            //Bcc
            AddFieldsToDropDown(_listColumn_Bcc, fields, SPFieldType.Text, SPFieldType.Note);
            //Subject
            AddFieldsToDropDown(_listColumn_Subject, fields, SPFieldType.Text, SPFieldType.Note);
            //Body
            AddFieldsToDropDown(_listColumn_Body, fields, SPFieldType.Note);
        }
        /// <summary>
        /// Keeps a field only if it is non-null, writable, not hidden and of one of the given
        /// types, and its internal name is not in ListEmailSettingsPage.COLUMNS_Exclude.
        /// Array.IndexOf returns -1 when the item is absent.
        /// </summary>
        private void AddFieldsToDropDown(ListControl ddlList, SPFieldCollection fields, params SPFieldType[] fieldTypes)
        {
            ControlUtility.AddFieldsToDropDown(ddlList, fields, "", true, delegate(SPField field)
            {
                var bRes = (field != null && !field.ReadOnlyField && !field.Hidden
                        && (Array.IndexOf(fieldTypes, field.Type) != -1)
                        && Array.IndexOf(ListEmailSettingsPage.COLUMNS_Exclude, field.InternalName) == -1);
                return bRes;
            });
        }
        private DropDownList BuildColumnDropDown(HtmlControl ctrlParent)
        {
            DropDownList list = new DropDownList();
            ctrlParent.Controls.Add(list);
            return list;
        }

        /// <summary>
        /// Encodes the selected web relative to the context: the root web gives an empty string,
        /// the context's own web gives [currentweb], and any other web gives the last segment of
        /// its server-relative URL. For example, /sites/a/team/sub gives sub. The root check comes
        /// first, so a root context web still gives the empty string.
        /// </summary>
        private string GetWebUrl()
        {
            string value = "";

            string webId = StoreEmailWebID;
            if (!string.IsNullOrEmpty(webId))
            {
                SPSite currentSite = SPContext.Current.Site;
                using (SPWeb web = currentSite.OpenWeb(new Guid(webId)))
                {
                    if (web.IsRootWeb)
                    {
                        value = "";
                    }
                    else
                    {
                        if (web.ID.Equals(SPContext.Current.Web.ID))
                        {
                            value = "[currentweb]";
                        }
                        else
                        {
                            string[] arrUrlParts = web.ServerRelativeUrl.Split(new char[] { '/' });
                            value = arrUrlParts[arrUrlParts.Length - 1];
                        }
                    }
                }
            }

            return value;

        }
        /// <summary>
        /// Returns the list's root-folder URL, which SetListUrl joins to the web URL to find the
        /// list again. The result is empty when no web or list is selected or the list is not
        /// found.
        /// </summary>
        private string GetListUrl()
        {
            string value = "";
            string webId = StoreEmailWebID;
            string listId = StoreEmailListID;
            if (!string.IsNullOrEmpty(webId) && !string.IsNullOrEmpty(listId))
            {
                SPSite currentSite = SPContext.Current.Site;
                using (SPWeb web = currentSite.OpenWeb(new Guid(webId)))
                {
                    SPList list = Utility.GetListById(web.Lists, new Guid(listId));
                    if (list != null)
                    {
                        value = list.RootFolder.Url;
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Reverses GetWebUrl, but only when StoreEmailWebID did not match. An empty value selects
        /// the root web, [currentweb] selects the context web, and anything else is opened as a URL
        /// inside TryCatch.RunWithoutException. Each branch goes through the StoreEmailWebID
        /// setter.
        /// </summary>
        private void SetWebUrl(string value)
        {
            if (!_bSiteIdValid)
            {
                TryCatch.RunCode runCode = null;
                SPSite currentSite = SPContext.Current.Site;

                if (string.IsNullOrEmpty(value))
                {
                    this.StoreEmailWebID = currentSite.RootWeb.ID.ToString();
                    return;
                }
                else
                {
                    if (string.Equals(value, "[currentweb]", StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.StoreEmailWebID = SPContext.Current.Web.ID.ToString();
                        return;
                    }
                    else
                    {
                        runCode = delegate
                        {
                            using (SPWeb web = currentSite.OpenWeb(value))
                            {
                                this.StoreEmailWebID = web.ID.ToString();
                            }
                        };
                    }
                }

                TryCatch.RunWithoutException(runCode);
            }
        }
        /// <summary>
        /// Runs only when StoreEmailListID found nothing and a URL is given. It opens the web from
        /// StoreEmailWebID, so the web must be set first, then joins the web URL with the value.
        /// Assigning the found list ID rebuilds the content types and columns.
        /// </summary>
        private void SetListUrl(string value)
        {
            if (!_bListIdValid && !string.IsNullOrEmpty(value))
            {
                SPSite currentSite = SPContext.Current.Site;
                TryCatch.RunWithoutException(delegate
                {
                    using (SPWeb web = currentSite.OpenWeb(new Guid(this.StoreEmailWebID)))
                    {
                        string fullUrl = SPUrlUtility.CombineUrl(web.Url, value);
                        SPList list = web.GetList(fullUrl);
                        if (list != null)
                        {
                            this.StoreEmailListID = list.ID.ToString();
                        }
                    }
                });
            }
        }
    }
}
