/*
 * Server control for choosing linked documents. Almost all of the work happens in the browser.
 * Settings live in ViewState with fixed defaults. During OnPreRender the control names its client
 * object, builds a container for the picked items, and registers documentpicker.js. It then emits
 * a startup script that creates a client `DocumentPicker` from a literal object holding the
 * settings and the current items. `CreateControlToRender` must run after `_clientObjectName` is
 * set and before the init data is built, because the buttons call that object and the init data
 * reads the container ID it records. When a stored item can no longer be read,
 * `SPObjectToJavaScript` rebuilds it from the field's saved HTML.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Security.Permissions;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using CysaRix.SiteColumns;
using System.Web.UI.WebControls;
using System.IO;
using CysaRix.SharePoint.Common.Common;
using Microsoft.SharePoint.Utilities;
using CysaRix.SiteColumns.Resources.RunTime;

namespace CysaRix.SharePoint.Common
{
    [ToolboxData("<{0}:DocumentPicker runat=server></{0}:DocumentPicker>")]
    public class DocumentPicker : PickerBase
    {
        /// <summary>
        /// Default toolbar texts. The ViewState-backed text properties fall back to these when
        /// nothing has been assigned.
        /// </summary>
        private const string EDIT_BUTTON_TEXT_DEFAULT_VALUE = "Edit Links";
        private const string CLEAR_BUTTON_TEXT_DEFAULT_VALUE = "Clear";

        /// <summary>
        /// Created on first read of `ObjectCollectionFactory` and reused afterwards.
        /// </summary>
        private ISPObjectCollectionFactory _objectCollectionFactory;

        /// <summary>
        /// Rendered HTML saved with the field value. It is only read as a fallback source for items
        /// that fail to load.
        /// </summary>
        private string _initHtml = string.Empty;
        private string _rootDoc = string.Empty;
        /// <summary>
        /// Global JavaScript name of this control's client object, set at the start of OnPreRender.
        /// The toolbar buttons' onclick handlers refer to it.
        /// </summary>
        private string _clientObjectName = string.Empty;

        public DocumentPicker()
        {
            // Reads `SPContext.Current.Site`, so the control can only be constructed inside a
            // SharePoint request. The dialog URL is relative to the current site collection.
            DialogUrl = Microsoft.SharePoint.Utilities.SPUrlUtility.CombineUrl(SPContext.Current.Site.ServerRelativeUrl, "_layouts/CysaRix.SiteColumns/LinkToDocument/LinkEditor.aspx");
        }
        internal string InitHtml
        {
            get { return this._initHtml; }
            set { this._initHtml = value; }
        }

        protected override ISPObjectCollectionFactory ObjectCollectionFactory
        {
            get
            {
                // Lazy creation means the factory is always a `LinkToObjectCollectionFactory`
                // unless the field has already been assigned.
                if (_objectCollectionFactory == null)
                {
                    _objectCollectionFactory = new LinkToObjectCollectionFactory();
                }
                return _objectCollectionFactory;
            }
        }

        public bool AllowMultiValues
        {
            get
            {
                object value = ViewState["AllowMultiValues"];
                // Single-value mode unless it is set explicitly.
                return value != null ? (bool)value : false;
            }
            set
            {
                ViewState["AllowMultiValues"] = value;
            }
        }

        public bool DisplayIcon
        {
            get
            {
                object value = ViewState["DsplIcon"];
                // Icons are shown unless this is set to false.
                return value != null ? (bool)value : true;
            }
            set
            {
                ViewState["DsplIcon"] = value;
            }
        }

        public bool AllowEditTitle
        {
            get
            {
                object value = ViewState["AllowEditTitle"];
                // Title editing is allowed unless this is set to false.
                return value != null ? (bool)value : true;
            }
            set
            {
                ViewState["AllowEditTitle"] = value;
            }
        }

        public string RootDocStr
        {
            get
            {
                // The fallback is not written back to ViewState, so an empty value is recomputed
                // on every read.
                string retVal = (string)ViewState["RtDoc"];
                if (string.IsNullOrEmpty(retVal))
                {
                    // With no root document set, the root web of the current site collection is
                    // serialized as the root. The temporary `LinkToObject` is disposed right after
                    // serialization.
                    using (LinkToObject lnk = new LinkToObject(SPContext.Current.Site.RootWeb))
                    {
                        retVal = lnk.Serialize();
                    }
                }
                return retVal;
            }
            set
            {
                ViewState["RtDoc"] = value;
            }
        }

        /// <summary>
        /// ID of the client element that the script fills with items. `CreateControlToRender` sets
        /// it, and OnPreRender passes it as `elemToRenderID`.
        /// </summary>
        private string ClientRootElementID
        {
            get
            {
                string retVal = (string)ViewState["ClElemID"];
                return retVal != null ? retVal : string.Empty;
            }
            set
            {
                ViewState["ClElemID"] = value;
            }
        }

        public string EditButtonText
        {
            get
            {
                string retVal = (string)ViewState["EditBtnTxt"];
                return retVal != null ? retVal : EDIT_BUTTON_TEXT_DEFAULT_VALUE;
            }
            set
            {
                ViewState["EditBtnTxt"] = value;
            }
        }

        public string ClearButtonText
        {
            get
            {
                string retVal = (string)ViewState["ClrBtnText"];
                return retVal != null ? retVal : CLEAR_BUTTON_TEXT_DEFAULT_VALUE;
            }
            set
            {
                ViewState["ClrBtnText"] = value;
            }
        }

        public string ToolTipId
        {
            get
            {
                string retVal = (string)ViewState["ToolTipId"];
                return retVal != null ? retVal : string.Empty;
            }
            set
            {
                ViewState["ToolTipId"] = value;
            }
        }

        /// <summary>
        /// Typed view of the base `Data`. It is null when no items were assigned, and OnPreRender
        /// then emits an empty array.
        /// </summary>
        public LinkToObjectCollection Items
        {
            get
            {
                return (LinkToObjectCollection)this.Data;
            }
            set
            {
                base.Data = value;
            }
        }

        /// <summary>
        /// Fixed value, emitted to the client as `dialogType`.
        /// </summary>
        public Int32 ModalDialogType
        {
            get
            {
                return 1;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            //register all necessary files
            string uniqID = this.ClientID;
            
            // Must be set before `CreateControlToRender`, which writes this name into the buttons'
            // onclick code. For example, ClientID "ctl00_dp" gives "obj_ctl00_dp".
            _clientObjectName = "obj_" + uniqID;
            CreateControlToRender();
            RegisterScriptResource(this);

            ScriptLink.Register(Page, "CysaRix.SiteColumns/LinkToDocument/documentpicker.js", false);
            // Each item is converted by `SPObjectToJavaScript`, so an unreadable item can still be
            // shown from the saved HTML instead of breaking the array.
            string items = Items == null ? "[]" : Items.ToJavaScriptArrayString(SPObjectToJavaScript);

            string key = "localizedDocumentPickerData";
            // Localized client button texts go into one global variable. It is registered under a
            // fixed key, while the per-instance script below is keyed by ClientID.
            string str = string.Format(" var {0} = {{remBtnText:\"{1}\", editTitleBtnText:\"{2}\", applyTitleBtnText:\"{3}\", cancelBtnText:\"{4}\" }};"
                    , key
                    , CysaRix_LinkToDocument.DocumentPicker_Client_RemoveItmBtn_Text
                    , CysaRix_LinkToDocument.DocumentPicker_Client_EditTitle_Text
                    , CysaRix_LinkToDocument.DocumentPicker_Client_ApplyTitle_Text
                    , CysaRix_LinkToDocument.DocumentPicker_Client_CancelEditTitle_Text);
            WebResourceManager.RegisterStartupScript(this, typeof(DocumentPicker), key, str);

            // Booleans are lower-cased to become JavaScript literals (True becomes "true"), and
            // enum flags are emitted as integers. String values are inserted between single quotes
            // exactly as they stand.
            string initDataCode = string.Format(
                             "{{unicID:'{0}', retValHiddenID:'{1}', elemToRenderID:'{2}', rootDoc:'{3}', selectedDocs:{4}, siteID:'{5}', allowMultiValues:{6}, allowChoose:'{7}', filter:'{8}', dialogUrl:'{9}', displayIcon:{10}, dialogType:'{11}', allowEditTitle:{12}, toolTipId: '{13}'}}",
                             uniqID,
                             this.UniqueID,
                             ClientRootElementID,
                             RootDocStr,
                             items,
                             SPContext.Current.Site.ID.ToString(),
                             AllowMultiValues.ToString().ToLower(),
                             (int)AllowChoose,
                             (int)Filter,
                             DialogUrl,
                             DisplayIcon.ToString().ToLower(),
                             ModalDialogType,
                             AllowEditTitle.ToString().ToLower(),
                             ToolTipId);

            // The client object is stored on `window` under `_clientObjectName` so the toolbar
            // buttons' onclick handlers can reach it.
            string startupScript = string.Format(
                @" window['{0}'] = new DocumentPicker({1}); ", _clientObjectName, initDataCode);

            WebResourceManager.RegisterStartupScript(this, typeof(DocumentPicker), this.ClientID, startupScript);
        }

        /// <summary>
        /// Converts one item to a JavaScript expression through the collection's own converter. If
        /// access is denied or the file is missing, and saved HTML is available, it builds a
        /// `DocItem` from that HTML and adds the error message. If the item fails and no HTML was
        /// saved, the result is an empty string.
        /// </summary>
        protected string SPObjectToJavaScript(SPObject obj)
        {
            string res = string.Empty;
            string message = null;
            try
            {
                res = Items.SPObjectToJavaScript(obj);
            }
            catch (UnauthorizedAccessException)
            {
                message = CysaRix_LinkToDocument.UnauthorizedAccess_ErrorMessage;
            }
            catch (FileNotFoundException)
            {
                message = CysaRix_LinkToDocument.FileNotFound_ErrorMessage;
            }

            // Only the two caught failures set `message`. Any other exception from the converter
            // propagates.
            if (message != null && !string.IsNullOrEmpty(InitHtml))
            {
                string serializedObject = obj.Serialize();
                //try to find in html
                LinkToDocumentHtmlValueParser parser = new LinkToDocumentHtmlValueParser(InitHtml);
                LinkInfo info = parser.GetInfo(serializedObject);
                // The five quoted arguments are, in order: icon URL, link URL, title, the
                // serialized object, and the error text.
                res = string.Format("new DocItem(\"{0}\", \"{1}\", \"{2}\", \"{3}\", \"{4}\")",
                        Common.JavaScriptSerializer.JavaScriptString.QuoteString(info.IconUrl), 
                        Common.JavaScriptSerializer.JavaScriptString.QuoteString(info.Url), 
                        Common.JavaScriptSerializer.JavaScriptString.QuoteString(info.Title),
                        Common.JavaScriptSerializer.JavaScriptString.QuoteString(serializedObject),
                        Common.JavaScriptSerializer.JavaScriptString.QuoteString(message));
            }
            return res;
        }

        protected virtual void CreateControlToRender()
        {
            // Multi-value mode gets a toolbar with edit and clear buttons above an item cell.
            // Single-value mode gets only an empty div.
            if (AllowMultiValues)
            {
                //add buttons
                SPLinkButton openBtn = new SPLinkButton();
                openBtn.Text = EDIT_BUTTON_TEXT_DEFAULT_VALUE;
                openBtn.ImageUrl = "/_Layouts/Images/CysaRix.SiteColumns/LinkToDocument/rtelnk.gif";
                string js = _clientObjectName + ".showDialog(); return false;";
                openBtn.Attributes.Add("onclick", js);
                openBtn.NavigateUrl = "javascript://";
                // This replaces the default text set above with the ViewState-backed text, which
                // itself falls back to the same default.
                openBtn.Text = EditButtonText;

                SPLinkButton clearBtn = new SPLinkButton();
                clearBtn.Text = CLEAR_BUTTON_TEXT_DEFAULT_VALUE;
                clearBtn.ImageUrl = "/_layouts/images/delitem.gif";
                js = _clientObjectName + ".clear(); return false;";
                clearBtn.Attributes.Add("onclick", js);
                clearBtn.NavigateUrl = "javascript://";
                clearBtn.Text = ClearButtonText;

                // The toolbar is SharePoint's ToolBar.ascx user control, loaded through the page
                // so it is built with its template.
                ToolBar toolbar = (ToolBar)this.Page.LoadControl("~/_controltemplates/ToolBar.ascx");
                toolbar.Buttons.Controls.Add(openBtn);
                toolbar.Buttons.Controls.Add(clearBtn);

                Table table = new Table();
                table.CellPadding = 0;
                table.CellSpacing = 0;
                table.Width = new Unit(400);

                TableRow row = new TableRow();
                TableCell cell = new TableCell();
                cell.CssClass = "ms-propertysheet";
                cell.Controls.Add(toolbar);
                row.Cells.Add(cell);
                table.Rows.Add(row);

                row = new TableRow();
                cell = new TableCell();
                row.Cells.Add(cell);
                table.Rows.Add(row);

                // The ID is given before the table joins the control tree. The ClientID is read
                // afterwards, so it reflects the cell's final position under this control.
                cell.ID = "docsPool";
                this.Controls.Add(table);
                ClientRootElementID = cell.ClientID;
            }
            else
            {
                // Single-value container ID, for example "ctl00_dp" gives "ctl00_dp_Docs". It is
                // derived directly from ClientID rather than read back from a child control.
                ClientRootElementID = this.ClientID + "_Docs";
                this.Controls.Add(new LiteralControl(string.Format("<div id=\"{0}\"></div>", ClientRootElementID)));
            }
        }
    }
}
