// Stand-in for SharePoint's toolbar user control (~/_controltemplates/ToolBar.ascx, ToolBar) and its
// link buttons (SPLinkButton): the buttons a page adds to Buttons, in one row, each an image and a
// text linking to its NavigateUrl.
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    public class ToolBar : UserControl
    {
        private readonly PlaceHolder _buttons = new PlaceHolder { ID = "Buttons" };

        public Control Buttons { get { EnsureChildControls(); return _buttons; } }

        protected override void CreateChildControls()
        {
            if (!Controls.Contains(_buttons))
            {
                Controls.Add(_buttons);
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            EnsureChildControls();
            writer.Write("<table class=\"ms-toolbar\" cellpadding=\"2\" cellspacing=\"0\"><tr>");
            foreach (Control button in _buttons.Controls)
            {
                writer.Write("<td class=\"ms-toolbar\">");
                button.RenderControl(writer);
                writer.Write("</td>");
            }
            writer.Write("</tr></table>");
        }
    }

    public class SPLinkButton : HyperLink
    {
        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(ImageUrl))
            {
                writer.Write("<img src=\"" + System.Web.HttpUtility.HtmlAttributeEncode(ResolveClientUrl(ImageUrl)) + "\" alt=\"\" style=\"border-width:0px\" /> ");
            }
            writer.WriteEncodedText(Text);
        }
    }
}
