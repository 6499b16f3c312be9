// Stand-in for SharePoint's rich text field control: its editor is an editable region showing the
// field's HTML, copied on submit (SP.UI.Rte.js) into the hidden multi-line text box of the note
// field it derives from, whose text (RichTextField.Text) is the HTML. A rich text InputFormTextBox
// is edited in the same region (RichTextRegion).
using System;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    public partial class RichTextField
    {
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
                TemplateContainer.Controls.Add(new RichTextRegion(textBox) { ID = "TextField_inplacerte" });
            }
        }
    }

    /// <summary>The editable region of a rich text box: shows the box's HTML, the box hidden, and copies its HTML into the box on submit.</summary>
    internal class RichTextRegion : HtmlGenericControl
    {
        private readonly TextBox _textBox;

        internal RichTextRegion(TextBox textBox) : base("div")
        {
            _textBox = textBox;
            textBox.Style["display"] = "none";
            Attributes["class"] = "ms-rtestate-write ms-rtestate-field";
            Attributes["contentEditable"] = "true";
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Attributes["style"] = "border:1px solid #a5a5a5;min-height:" + _textBox.Rows + "em";
            Attributes["InputFieldId"] = _textBox.ClientID;
            InnerHtml = _textBox.Text;
            ScriptLink.RegisterScriptAfterUI(Page, "SP.UI.Rte.js", false);
            Page.ClientScript.RegisterOnSubmitStatement(GetType(), "transfer" + ClientID, "RTE.RichTextEditor.transferContentsToInputField('" + ClientID + "');");
        }
    }
}
