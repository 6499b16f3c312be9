/*
 * A dialog page for picking SharePoint objects from a tree, which subclasses supply through
 * BrowseTreeViewControl. On the first request, Page_Load reads short request parameters into view
 * state and tree settings and ignores malformed values. The choice goes back to the opener by
 * script. With a single selected node, OK runs doCallBack in the browser. Otherwise OK posts back,
 * okButton_Click collects the selected nodes and sets a flag, and OnPreRender, which runs after
 * the click event, emits a script that calls doCallBack at once.
 */
using System;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace CysaRix.SharePoint.Common
{
    public abstract class PickerPageBase : UnsecuredLayoutsPageBase
    {
        /// <summary>
        /// Short parameter names looked up in Request.Params, which covers both query string and
        /// form fields; they must match the URL that opens the dialog.
        /// </summary>
        private const string SERVER_CONTROL_NAME__PARAM_NAME = "srvCntrl";
        private const string ROOT_DOC__PARAM_NAME = "rootDoc";
        private const string CHOOSED_DOCS__PARAM_NAME = "chsdDocs";
        private const string ALLOW_MULTI_VALUES__PARAM_NAME = "mltVal";
        private const string SITE_ID__PARAM_NAME = "siteID";
        private const string ALLOW_CHOOSE__PARAM_NAME = "alwChs";
        private const string FILTER__PARAM_NAME = "fltr";
        private const string DIALOG_TYPE__PARAM_NAME = "dlgType";

        #region Fields

        /// <summary>
        /// These fields last for one request only: okButton_Click sets _multiSelectCompleted and
        /// _coosedDocs during a postback, and OnPreRender reads them in that same request.
        /// </summary>
        private bool _multiSelectCompleted = false;
        private SPObjectCollection _coosedDocs = null;
        /// <summary>
        /// Set only on the first request and not kept in view state, so DialogType is 0 on every
        /// postback.
        /// </summary>
        private int _dialogType = 0;

        #endregion

        #region Methods

        private string DocPickerServerCrlName
        {
            get { return ViewState["DocPickerServerCrlName"] as string ?? string.Empty; }
            set { ViewState["DocPickerServerCrlName"] = value; }
        }

        /// <summary>
        /// Falls back to the current context's site when no ID was stored or the stored ID is
        /// Guid.Empty.
        /// </summary>
        public Guid SPSiteID
        {
            get
            {
                object storedSiteID = ViewState["SPSiteID"];
                return (storedSiteID == null || (Guid)storedSiteID == Guid.Empty)
                    ? SPContext.Current.Site.ID 
                    : (Guid)storedSiteID;
            }
            set { ViewState["SPSiteID"] = value; }
        }

        protected abstract BrowseTreeView BrowseTreeViewControl { get; }

        protected int DialogType 
        {
            get { return _dialogType; }
        }

        #endregion

        #region Events

        protected void Page_Load(object sender, EventArgs e)
        {
            // The handler is attached on every request, postbacks included, because event wiring
            // is not kept between requests and Click would otherwise not fire.
            Button _okButton = ((DialogMaster)Master).OkButton;
            _okButton.Click += new EventHandler(okButton_Click);

            if (!IsPostBack)
            {
                _dialogType = 0;

                // The other parameters are read only when srvCntrl is present; without it the tree
                // only gets the document-library filter added below.
                string srvCrlName = Request.Params[SERVER_CONTROL_NAME__PARAM_NAME];
                if (!string.IsNullOrEmpty(srvCrlName)) 
                {
                    DocPickerServerCrlName = srvCrlName;
                    
                    srvCrlName = Request.Params[SITE_ID__PARAM_NAME];
                    if (!string.IsNullOrEmpty(srvCrlName))
                    {
                        try
                        {
                            // The site ID is read before chsdDocs, because that value is
                            // deserialized below against SPSiteID. A malformed GUID is ignored,
                            // and the getter then falls back to the context site.
                            SPSiteID = new Guid(srvCrlName);
                            BrowseTreeViewControl.SPSiteID = SPSiteID;
                        }
                        catch
                        {
                        }
                    }

                    srvCrlName = Request.Params[ROOT_DOC__PARAM_NAME];
                    if (!string.IsNullOrEmpty(srvCrlName)) 
                        BrowseTreeViewControl.RootNodeValue = srvCrlName;

                    srvCrlName = Request.Params[ALLOW_CHOOSE__PARAM_NAME];
                    if (!string.IsNullOrEmpty(srvCrlName)) 
                    {
                        try
                        {
                            int allowChoose = Convert.ToInt32(srvCrlName);
                            // The integer is cast directly to ESPObjectType; non-numeric text
                            // throws in Convert.ToInt32 and leaves the tree setting unchanged.
                            BrowseTreeViewControl.CheckBoxes = ((ESPObjectType)allowChoose);
                        }
                        catch
                        {
                        }
                    }


                    string chosenDocumentIdentifier = string.Empty;
                    // When we use HTTP GET request - ID for the control is "chsdDocs"
                    // When we use HTTP POST request - we have additional prefix on the server editor. "mytxtParagraph$xctrSelectObjects$ctl00$chsdDocs"
                    if (Request.HttpMethod == "POST")
                    {
                        // With srvCntrl set to "picker1", the form key becomes "picker1$chsdDocs".
                        chosenDocumentIdentifier = string.Concat(DocPickerServerCrlName, "$", CHOOSED_DOCS__PARAM_NAME);
                       
                    }
                    else
                    {
                        chosenDocumentIdentifier = CHOOSED_DOCS__PARAM_NAME;
                    }

                    srvCrlName = Request.Params[chosenDocumentIdentifier];
                    if (!string.IsNullOrEmpty(srvCrlName)) 
                    {
                        SPObjectCollection nodes = new SPObjectCollection(SPSiteID);
                        nodes.Deserialize(srvCrlName);
                        BrowseTreeViewControl.SelectedNodes = nodes;
                    }

                    srvCrlName = Request.Params[ALLOW_MULTI_VALUES__PARAM_NAME];
                    if (!string.IsNullOrEmpty(srvCrlName)) 
                    {
                        try
                        {
                            // Convert.ToBoolean accepts only the text "true" or "false", in any
                            // case; any other text throws and is ignored.
                            BrowseTreeViewControl.Multiselection = Convert.ToBoolean(srvCrlName);
                        }
                        catch
                        {
                        }
                    }

                    srvCrlName = Request.Params[FILTER__PARAM_NAME];
                    if (!string.IsNullOrEmpty(srvCrlName)) 
                    {
                        try
                        {
                            int filter = Convert.ToInt32(srvCrlName);
                            BrowseTreeViewControl.Filter = (ESPObjectType)filter;
                        }
                        catch
                        {
                        }
                    }

                    srvCrlName = Request.Params[DIALOG_TYPE__PARAM_NAME];
                    if (!string.IsNullOrEmpty(srvCrlName))
                    {
                        try
                        {
                            _dialogType = Convert.ToInt32(srvCrlName);
                        }
                        catch
                        {
                        }
                    }
                }

                // Runs on every first request, whether or not srvCntrl is present.
                BrowseTreeViewControl.ListFilter.Add(SPBaseType.DocumentLibrary);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            PickerBase.RegisterScriptResource(this);

            Button _okButton = ((DialogMaster)Master).OkButton;
            string scriptMask = CALL_BACK_SCRIPT;

            // There are three outcomes. A selected node makes OK call doCallBack on the client
            // without a postback. A completed OK postback makes the startup script call doCallBack
            // at once. Otherwise OK only closes the window in single-select mode, and multi-select
            // mode emits no script.
            if (BrowseTreeViewControl.SelectedNode != null)
            {
                _coosedDocs = new SPObjectCollection(SPSiteID);
                using (SPObject spObj = SPObject.Deserialize(BrowseTreeViewControl.SelectedNode.Value, SPSiteID))
                {
                    // An invalid object is left out, so the returned array can be empty.
                    if (spObj.IsValide)
                        _coosedDocs.Add(spObj.Serialize());
                }

                _okButton.Attributes["onclick"] = "doCallBack(); return false;";
            }
            else if (_multiSelectCompleted)
            {
                scriptMask += " doCallBack();";
            }
            else if (!BrowseTreeViewControl.Multiselection)
            {
                _okButton.Attributes["onclick"] = "window.close(); return false;";
                return;
            }
            else
                return;

            // {0} receives the JavaScript array built from _coosedDocs, and the doubled braces in
            // CALL_BACK_SCRIPT come out as single braces.
            string callBackScript = string.Format(scriptMask, _coosedDocs.ToJavaScriptArrayString());
            
            Common.WebResourceManager.RegisterStartupScript(this, typeof(PickerPageBase), "docallback", callBackScript);
        }

        private void okButton_Click(object sender, System.EventArgs e)
        {
            // Replaces any earlier collection with the nodes the tree reports as selected, for
            // OnPreRender to return.
            _coosedDocs = 
                new SPObjectCollection(BrowseTreeViewControl.GetSelectedNodes(), SPSiteID);

            _multiSelectCompleted = true;
        }

        #endregion

        /// <summary>
        /// Defines doCallBack, which passes the array to setModalDialogReturnValue and closes the
        /// dialog window.
        /// </summary>
        private const string CALL_BACK_SCRIPT = "\r\nfunction doCallBack() {{\r\n    returnValue = {0};\r\n    var wnd = window; \r\n    setModalDialogReturnValue(wnd, returnValue); \r\n    window.close(); \r\n}}";
    }
}
