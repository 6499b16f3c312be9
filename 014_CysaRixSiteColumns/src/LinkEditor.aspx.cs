/*
 * Runs a modal dialog page that shows a browse tree of document libraries and returns the chosen
 * objects to the opening window. On the first request, Page_Load configures the tree and the
 * dialog texts from query or form parameters. Clicking OK posts back to okButton_Click, which
 * gathers the checked nodes into _coosedDocs and sets _multiSelectCompleted. OnPreRender then
 * registers a script that formats that collection into returnValue, hands it to
 * setModalDialogReturnValue and closes the window. When a single node is selected, OK instead runs
 * the callback on the client without a postback.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WebControls;
using CysaRix.SharePoint.Common;

namespace CysaRix.SiteColumns
{
    public class LinkEditor : UnsecuredLayoutsPageBase
    {
        /// <summary>
        /// These are the parameter names Page_Load reads through Request.Params, so the page that
        /// opens the dialog must send values under these keys.
        /// </summary>
        private const string SERVER_CONTROL_NAME__PARAM_NAME = "srvCntrl";
        private const string ROOT_DOC__PARAM_NAME = "rootDoc";
        private const string CHOOSED_DOCS__PARAM_NAME = "chsdDocs";
        private const string ALLOW_MULTI_VALUES__PARAM_NAME = "mltVal";
        private const string SITE_ID__PARAM_NAME = "siteID";
        private const string ALLOW_CHOOSE__PARAM_NAME = "alwChs";
        private const string FILTER__PARAM_NAME = "fltr";
        private const string DIALOG_TYPE__PARAM_NAME = "dlgType";
        
        /// <summary>
        /// This is a string.Format template: the doubled braces become literal JavaScript braces,
        /// and {0} is replaced by _coosedDocs.ToJavaScriptArrayString() in OnPreRender.
        /// </summary>
        const string callBackScript = "\r\nfunction doCallBack() {{\r\n    returnValue = {0};\r\n    var wnd = window; \r\n    setModalDialogReturnValue(wnd, returnValue); \r\n    window.close(); \r\n}}";

        protected System.Web.UI.WebControls.Literal dialogTitle;
        protected Microsoft.SharePoint.WebControls.FormDigest FormDigest1;
        protected System.Web.UI.WebControls.Image pickerIcon;
        protected System.Web.UI.WebControls.Literal dialogDescription;
        protected HtmlInputHidden SelectedNodes;
        protected BrowseTreeView browsTreeView;

        #region DocPickerServerCrlName
        /// <summary>
        /// Kept in ViewState so the value set on the first request survives postbacks; it reads as
        /// an empty string when nothing was stored.
        /// </summary>
        string DocPickerServerCrlName
        {
            get
            {
                if (ViewState["DocPickerServerCrlName"] != null)
                    return (string)ViewState["DocPickerServerCrlName"];

                return string.Empty;
            }
            set { ViewState["DocPickerServerCrlName"] = value; }
        }
        #endregion
        
        #region SPSiteID
        /// <summary>
        /// Returns the site ID from ViewState when one was stored and is not Guid.Empty; otherwise
        /// it returns the current context's site. This lets OnPreRender and okButton_Click on
        /// postbacks use the site chosen on the first request.
        /// </summary>
        public Guid SPSiteID
        {
            get
            {
                if (ViewState["SPSiteID"] != null && (Guid)ViewState["SPSiteID"] != Guid.Empty)
                    return (Guid)ViewState["SPSiteID"];

                return SPContext.Current.Site.ID;
            }
            set { ViewState["SPSiteID"] = value; }
        }
        #endregion

        protected void Page_Load(object sender, EventArgs e)
        {
            // The Click handler is attached on every request, postbacks included, because event
            // wiring is not persisted; it must be attached before postback events are raised for
            // okButton_Click to run.
            var okButton = ((DialogMaster)Master).OkButton;
            okButton.Click += okButton_Click;

            if (!IsPostBack)
            {
                var dlgType = 0;

                string s = Request.Params[SERVER_CONTROL_NAME__PARAM_NAME];

                // Every parameter is read only when srvCntrl is present; without it, dlgType stays
                // 0 and the tree keeps its defaults apart from the library filter below.
                if (!string.IsNullOrEmpty(s))
                {
                    var srvCrlName = s;
                    DocPickerServerCrlName = srvCrlName;

                    s = Request.Params[SITE_ID__PARAM_NAME];

                    if (!string.IsNullOrEmpty(s))
                    {
                        // A malformed Guid throws and is ignored, leaving SPSiteID on its
                        // context-site fallback and the tree's own site ID unset.
                        try
                        {
                            SPSiteID = new Guid(s);
                            browsTreeView.SPSiteID = SPSiteID;
                        }
                        catch
                        {
                        }
                    }

                    s = Request.Params[ROOT_DOC__PARAM_NAME];

                    if (!string.IsNullOrEmpty(s))
                    {
                        var rootDoc = s;
                        browsTreeView.RootNodeValue = rootDoc;
                    }

                    s = Request.Params[ALLOW_CHOOSE__PARAM_NAME];

                    if (!string.IsNullOrEmpty(s))
                    {
                        try
                        {
                            // Any integer is cast to ESPObjectType, including values that match no
                            // member; non-numeric text throws and is ignored.
                            var alwChs = Convert.ToInt32(s);
                            browsTreeView.CheckBoxes = (ESPObjectType)alwChs;
                        }
                        catch
                        {
                        }
                    }

                    var includedCtrlName = string.Empty;

                    // When the dialog is opened by POST, the current choices arrive in a form
                    // field named after the caller control. For example, srvCntrl "ctl00$Picker"
                    // gives "ctl00$Picker$chsdDocs". A GET request uses the plain "chsdDocs"
                    // parameter.
                    if (Request.HttpMethod == "POST")
                    {
                        includedCtrlName = srvCrlName + "$" + CHOOSED_DOCS__PARAM_NAME;
                    }
                    else
                    {
                        includedCtrlName = CHOOSED_DOCS__PARAM_NAME;
                    }

                    s = Request.Params[includedCtrlName];

                    if (!string.IsNullOrEmpty(s))
                    {
                        // The collection is bound to SPSiteID, so a siteID parameter parsed
                        // earlier decides which site the preselected entries are read against.
                        var chsdDocs = new SPObjectCollection(SPSiteID);
                        chsdDocs.Deserialize(s);
                        browsTreeView.SelectedNodes = chsdDocs;
                    }

                    s = Request.Params[ALLOW_MULTI_VALUES__PARAM_NAME];

                    if (!string.IsNullOrEmpty(s))
                    {
                        try
                        {
                            // Convert.ToBoolean on a string accepts only "true" or "false" in any
                            // case; a value such as "1" throws and is ignored, leaving the tree's
                            // setting unchanged.
                            var mltVal = Convert.ToBoolean(s);
                            browsTreeView.Multiselection = mltVal;
                        }
                        catch
                        {
                        }
                    }

                    s = Request.Params[FILTER__PARAM_NAME];

                    if (!string.IsNullOrEmpty(s))
                    {
                        try
                        {
                            var fltr = Convert.ToInt32(s);
                            browsTreeView.Filter = (ESPObjectType)fltr;
                        }
                        catch
                        {
                        }
                    }

                    s = Request.Params[DIALOG_TYPE__PARAM_NAME];

                    if (!string.IsNullOrEmpty(s))
                    {
                        try
                        {
                            dlgType = Convert.ToInt32(s);
                        }
                        catch
                        {
                        }
                    }
                }

                // The document library filter is added whether or not any parameters were
                // supplied.
                browsTreeView.ListFilter.Add(SPBaseType.DocumentLibrary);

                // Type 0 uses the URL picker texts. Type 1 chooses among six text pairs by
                // Multiselection and the CheckBoxes type. Any other dlgType, or a CheckBoxes value
                // other than All, Document or Folder, leaves the title and description unchanged.
                switch (dlgType)
                {
                    case 0:
                        dialogTitle.Text = Resources.RunTime.CysaRix_LinkToDocument.LinkEditor_dialogTitle_Text_TypeUrlPicker;
                        dialogDescription.Text = Resources.RunTime.CysaRix_LinkToDocument.LinkEditor_dialogDescription_Text_TypeUrlPicker;
                        break;

                    case 1:
                        if (browsTreeView.Multiselection)
                        {
                            switch (browsTreeView.CheckBoxes)
                            {
                                case ESPObjectType.All:
                                    dialogTitle.Text = Resources.RunTime.CysaRix_LinkToDocument.LinkEditor_dialogTitle_Text_TypeDocPicker_MultiVal_FilesAndFolders;
                                    dialogDescription.Text = Resources.RunTime.CysaRix_LinkToDocument.LinkEditor_dialogDescription_Text_TypeDocPicker_MultiVal_FilesAndFolders;
                                    break;
                                case ESPObjectType.Document:
                                    dialogTitle.Text = Resources.RunTime.CysaRix_LinkToDocument.LinkEditor_dialogTitle_Text_TypeDocPicker_MultiVal_FilesOnly;
                                    dialogDescription.Text = Resources.RunTime.CysaRix_LinkToDocument.LinkEditor_dialogDescription_Text_TypeDocPicker_MultiVal_FilesOnly;
                                    break;
                                case ESPObjectType.Folder:
                                    dialogTitle.Text = Resources.RunTime.CysaRix_LinkToDocument.LinkEditor_dialogTitle_Text_TypeDocPicker_MultiVal_FoldersOnly;
                                    dialogDescription.Text = Resources.RunTime.CysaRix_LinkToDocument.LinkEditor_dialogDescription_Text_TypeDocPicker_MultiVal_FoldersOnly;
                                    break;
                            }
                        }
                        else
                        {
                            switch (browsTreeView.CheckBoxes)
                            {
                                case ESPObjectType.All:
                                    dialogTitle.Text = Resources.RunTime.CysaRix_LinkToDocument.LinkEditor_dialogTitle_Text_TypeDocPicker_SingleVal_FilesAndFolders;
                                    dialogDescription.Text = Resources.RunTime.CysaRix_LinkToDocument.LinkEditor_dialogDescription_Text_TypeDocPicker_SingleVal_FilesAndFolders;
                                    break;
                                case ESPObjectType.Document:
                                    dialogTitle.Text = Resources.RunTime.CysaRix_LinkToDocument.LinkEditor_dialogTitle_Text_TypeDocPicker_SingleVal_FilesOnly;
                                    dialogDescription.Text = Resources.RunTime.CysaRix_LinkToDocument.LinkEditor_dialogDescription_Text_TypeDocPicker_SingleVal_FilesOnly;
                                    break;
                                case ESPObjectType.Folder:
                                    dialogTitle.Text = Resources.RunTime.CysaRix_LinkToDocument.LinkEditor_dialogTitle_Text_TypeDocPicker_SingleVal_FoldersOnly;
                                    dialogDescription.Text = Resources.RunTime.CysaRix_LinkToDocument.LinkEditor_dialogDescription_Text_TypeDocPicker_SingleVal_FoldersOnly;
                                    break;
                            }
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Runs after postback events, so _coosedDocs and _multiSelectCompleted already reflect an
        /// OK click in this request. Each of the three branches decides whether a callback script
        /// is emitted and how OK behaves.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            PickerBase.RegisterScriptResource(this);

            var okButton = ((DialogMaster)Master).OkButton;

            var script = callBackScript;

            if (browsTreeView.SelectedNode != null)
            {
                // A selected tree node yields a collection of at most one entry, because an entry
                // whose deserialized object is not valid is skipped.
                _coosedDocs = new SPObjectCollection(SPSiteID);
                
                using (var obj = SPObject.Deserialize(browsTreeView.SelectedNode.Value, SPSiteID))
                {
                    if (obj.IsValide)
                        ((List<string>)_coosedDocs).Add(obj.Serialize());
                }

                // With a selection already present, OK runs the callback in the browser and
                // returns false, which suppresses the postback.
                okButton.Attributes["onclick"] = "doCallBack(); return false;";
            }
            else if (_multiSelectCompleted)
            {
                // After the OK postback the callback is appended to run as soon as the page loads,
                // so the dialog returns the gathered nodes and closes.
                script = script + " doCallBack();";
            }
            else
            {
                // With no selection, OK in single-selection mode just closes the dialog, while in
                // multi-selection mode it keeps its postback to okButton_Click. In both cases no
                // callback script is registered.
                if (!browsTreeView.Multiselection)
                    okButton.Attributes["onclick"] = "window.close(); return false;";

                return;
            }

            script = string.Format(script, _coosedDocs.ToJavaScriptArrayString());

            CysaRix.SharePoint.Common.Common.WebResourceManager.RegisterStartupScript(this, typeof(LinkEditor), "docallback", script);
        }

        /// <summary>
        /// These fields hold state for one request only; they are set in okButton_Click and read in
        /// OnPreRender of the same request.
        /// </summary>
        bool _multiSelectCompleted;
        SPObjectCollection _coosedDocs;

        void okButton_Click(object sender, EventArgs e)
        {
            // The collection is built from the tree's checked nodes using the site ID kept from
            // the first request.
            _coosedDocs = new SPObjectCollection(browsTreeView.GetSelectedNodes(), SPSiteID);
            _multiSelectCompleted = true;
        }
    }
}
