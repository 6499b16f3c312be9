/*
 * Renders an email-attachment picker and the client script that drives it. The control writes an
 * empty container div and a link that opens the picker dialog. Before rendering, it registers the
 * script files and a startup script that creates an Email_FilePicker object, passing it the
 * current selection, the root document and the dialog URL. The container id and the client object
 * name both come from ClientID, so the markup and the script refer to the same elements.
 * FilePickerPage is the dialog page: it sets its caption text and hands its tree view to its base
 * page.
 */
using System;
using System.Web.UI;
using CysaRix.SharePoint.Common;
using CysaRix.SharePoint.Common.Common;
using CysaRix.WebParts.Resources.RunTime;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace CysaRix.WebParts
{
    public class EmailAttachmentsPicker : PickerBase
    {

        public EmailAttachmentsPicker()
        {

        }

        /// <summary>
        /// Exposes the inherited Data collection unchanged. It may be null, which
        /// RegisterStartupScripts turns into an empty array.
        /// </summary>
        public SPObjectCollection Attachments
        {
            get
            {
                return Data;
            }
        }

        /// <summary>
        /// Script files are registered before the startup script, which calls the Email_FilePicker
        /// constructor and the localization global by name.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            WebResourceManager.RegisterCommonScriptResource(this, WebResourceManager.EResourceScript.UtilityJs);
            RegisterScriptResource(this);

            ScriptLink.Register(Page, "CysaRix.WebParts/Emailing/Scripts/attachments.js", false);

            RegisterStartupScripts();
        }


        protected override void RenderContents(HtmlTextWriter writer)
        {
            // The id ClientID + "_files" is also sent as elemToRenderID in the startup options, so
            // changing it here means changing it there too.
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_files");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderEndTag();

            // The click calls showDialog on the global object named by ClientObjectName, which the
            // startup script creates. Returning false stops the href from being followed.
            writer.Write(
                "<a class='email-attachfile' onclick='{0}.showDialog(); return false;' href='javascript://'><img align='absmiddle' alt='' src='/_layouts/images/attach.gif' style='border-width:0px;' />&nbsp;<span class='ms-splinkbutton-text'>{1}</span></a>",
                (object)ClientObjectName,
                (object)Resources.RunTime.CysaRix_Email.Text_EmailAttachSharePointFiles
                );
            base.RenderContents(writer);
        }

        private void RegisterStartupScripts()
        {
            // A null Data still gives a valid JavaScript array literal for selectedDocs.
            string data = Data == null ? "[]" : Data.ToJavaScriptArrayString();
            // Doubled braces are string.Format escapes that produce the literal braces of the
            // object literal.
            string jsLocalization = string.Format(" window.Email_Localization = {{remBtnText:\"{0}\" }};", Resources.RunTime.CysaRix_Email.Text_EmailAttachments_Delete);
            
            WebResourceManager.RegisterStartupScript(this, typeof(EmailAttachmentsPicker), "Email_Localization", jsLocalization);

            // allowMultiValues is always sent as true, while AllowChoose and Filter are sent as
            // their integer enum values. For example, ClientID "p1" gives elemToRenderID
            // "p1_files" and a client object window['obj_p1'].
            string options = string.Format("{{unicID:'{0}', retValHiddenID:'{1}', elemToRenderID:'{2}', rootDoc:'{3}', selectedDocs:{4}, siteID:'{5}', allowMultiValues:{6}, allowChoose:'{7}', filter:'{8}', dialogUrl:'{9}' }}",
                ClientID,
                UniqueID,
                ClientID + "_files",
                RootDocStr,
                data, 
                SPContext.Current.Site.ID.ToString(),
                "true",
                (int)AllowChoose,
                (int)Filter,
                DialogUrl
                );
            string script = string.Format(" window['{0}'] = new Email_FilePicker({1}); ", ClientObjectName, options);
            // The script is keyed by ClientID, so each picker on a page registers its own object,
            // unlike the single Email_Localization key.
            WebResourceManager.RegisterStartupScript(this, typeof(EmailAttachmentsPicker), ClientID, script);
        }

        public string RootDocStr
        {
            get
            {
                // When view state holds no value, the site's root web is serialized as the
                // fallback. The result is not stored, so every get repeats that work.
                string rval = (string)ViewState["RtDoc"];
                if (string.IsNullOrEmpty(rval))
                {
                    using (SPObject o = new SPObject(SPContext.Current.Site.RootWeb))
                        rval = o.Serialize();
                }
                return rval;
            }
        }

        public string ClientObjectName
        {
            get { return "obj_" + ClientID; }
        }
    }


    /// <summary>
    /// Dialog page for choosing the files to attach.
    /// </summary>
    public class FilePickerPage : PickerPageBase
    {

        protected BrowseTreeView browseTreeView;
        protected System.Web.UI.WebControls.Literal dialogTitle;
        protected System.Web.UI.WebControls.Literal dialogDescription;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Set on every load, postbacks included, as fixed English text rather than resource
            // strings.
            dialogTitle.Text = "Choose Files";
            dialogDescription.Text = "Select one or more document files to be attached to e-mail.";
        }

        /// <summary>
        /// Supplies the tree view declared in markup to PickerPageBase.
        /// </summary>
        protected override BrowseTreeView BrowseTreeViewControl
        {
            get { return browseTreeView; }
        }

    }
}
