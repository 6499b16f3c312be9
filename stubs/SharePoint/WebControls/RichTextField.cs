// Stand-in for SharePoint's rich text field control: its editor is an editable region showing the
// field's HTML, copied on submit (SP.UI.Rte.js) into the hidden multi-line text box of the note
// field it derives from, whose text (RichTextField.Text) is the HTML.
using System;
using System.Web.UI.HtmlControls;

namespace Microsoft.SharePoint.WebControls
{
    public partial class RichTextField
    {
        private HtmlGenericControl _region;

        public string Text
        {
            get
            {
                EnsureChildControls();
                return textBox == null ? null : textBox.Text;
            }
            set
            {
                EnsureChildControls();
                if (textBox != null)
                {
                    textBox.Text = value;
                }
            }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            if (textBox != null)
            {
                textBox.Style["display"] = "none";
                _region = new HtmlGenericControl("div") { ID = "TextField_inplacerte" };
                _region.Attributes["class"] = "ms-rtestate-write ms-rtestate-field";
                _region.Attributes["contentEditable"] = "true";
                _region.Attributes["style"] = "border:1px solid #a5a5a5;min-height:" + textBox.Rows + "em";
                TemplateContainer.Controls.Add(_region);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (_region != null)
            {
                _region.Attributes["InputFieldId"] = textBox.ClientID;
                _region.InnerHtml = textBox.Text;
                ScriptLink.RegisterScriptAfterUI(Page, "SP.UI.Rte.js", false);
                Page.ClientScript.RegisterOnSubmitStatement(GetType(), "transfer" + _region.ClientID, "RTE.RichTextEditor.transferContentsToInputField('" + _region.ClientID + "');");
            }
        }
    }
}
