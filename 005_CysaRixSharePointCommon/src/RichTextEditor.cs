/*
 * A rich text control on top of SharePoint's client rich text editor. When enabled, it renders a
 * contentEditable div seeded with HTML and a hidden field named ClientID plus "content". An
 * on-submit script copies the editor into that field, and on postback LoadViewState reads it back
 * into HTML. When disabled, HTML is shown read-only in a preview div, and both HTML and Enabled
 * live in view state.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;

namespace CysaRix.SharePoint.Common
{
    public class RichTextEditor : Control
    {
        HtmlGenericControl _editableRegion;
        HtmlGenericControl _previewControl;

        public RichTextEditor()
        {

        }

        public string HTML
        {
            get { return ControlUtility.GetViewStateValue<string>(ViewState, "HTML", ""); }
            set { ControlUtility.SetViewStateValue<string>(ViewState, "HTML", value, ""); }
        }

        public bool Enabled
        {
            get { return ControlUtility.GetViewStateValue<bool>(ViewState, "Enabled", true); }
            set { ControlUtility.SetViewStateValue<bool>(ViewState, "Enabled", value, true); }
        }

        public HtmlGenericControl EditorRegion
        {
            get
            {
                EnsureChildControls();
                return _editableRegion;
            }
        }

        protected override void OnInit(System.EventArgs e)
        {
            base.OnInit(e);
            // The children are created at init, so EditorRegion and OnPreRender always find them.
            EnsureChildControls();
        }

        protected override void LoadViewState(object savedState)
        {
            base.LoadViewState(savedState);

            // Posted content overrides the saved HTML once view state is restored; if the field is
            // missing, the saved value stays. ClientID must match the one used when rendering.
            if (Enabled && Page.IsPostBack)
            {
                string content = Page.Request.Form[ClientID + "content"];
                if (content != null)
                {
                    HTML = content;
                }
            }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            
            TryCatch.Run(delegate
            {
                _editableRegion = new HtmlGenericControl("div");
                _editableRegion.ID = this.ID + "_Editor";
                this.Controls.Add(_editableRegion);

                _previewControl = new HtmlGenericControl("div");
                _previewControl.Attributes["class"] = "ab-previewcontrol";
                this.Controls.Add(_previewControl);
            });
        }

        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
            // Keeps the control's view state non-empty; ASP.NET calls LoadViewState only when
            // saved state exists, and the override above is where posted content is read.
            this.ViewState["DummyValue"] = "DummyValue";
            // Loads the SharePoint scripts that provide the RTE.RichTextEditor used by the submit
            // statement.
            ScriptLink.RegisterScriptAfterUI(this.Page, "SP.UI.Rte.js", false);
            ScriptLink.RegisterScriptAfterUI(this.Page, "SP.js", false);
            ScriptLink.RegisterScriptAfterUI(this.Page, "SP.Runtime.js", false);
        }

        protected override void OnPreRender(System.EventArgs e)
        {
            // make sure editable region is hidden/visible
            this._editableRegion.Visible = this.Enabled;
            this._previewControl.Visible = !this.Enabled;
            
            if (this.Enabled)
            {
                TryCatch.Run(delegate
                {
                    _editableRegion.Attributes["class"] = "ms-rtestate-write ms-rtestate-field";
                    _editableRegion.Attributes["contentEditable"] = "true";
                    // Links the editor to the hidden field whose name LoadViewState reads back.
                    _editableRegion.Attributes["InputFieldId"] = this.ClientID + "content";
                    _editableRegion.Attributes["ContentEditor"] = "True";
                    // These attributes disallow scripts and web parts in the edited content.
                    _editableRegion.Attributes["AllowScripts"] = "False";
                    _editableRegion.Attributes["AllowWebParts"] = "False";
                    this.Page.ClientScript.RegisterHiddenField(this.ClientID + "content", this.HTML);

                    string transferScript = string.Format("RTE.RichTextEditor.transferContentsToInputField('{0}');", SPHttpUtility.EcmaScriptStringLiteralEncode(_editableRegion.ClientID));
                    // The key includes the editor's client ID, so each instance registers its own
                    // transfer statement only once.
                    Page.ClientScript.RegisterOnSubmitStatement(this.GetType(), "transfer" + _editableRegion.ClientID, transferScript);

                    // HTML is written as inner HTML here, and into the preview div when the
                    // control is disabled.
                    _editableRegion.InnerHtml = this.HTML;
                });
            }
            else
            {
                _previewControl.InnerHtml = this.HTML;
            }
            base.OnPreRender(e);
        }

    }
}
