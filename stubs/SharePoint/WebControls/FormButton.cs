// Stand-in for SharePoint's FormButton: a button of an item form's toolbar, rendered as a link with
// its image and text to its NavigateUrl; the form it stands on gives its list, item and web.
using System.Web;
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    public class FormButton : FormComponent
    {
        public string Text { get; set; }

        public string ImageUrl { get; set; }

        public string NavigateUrl { get; set; }

        /// <summary>Where the page the button opens returns to (the request's Source by default).</summary>
        public string RedirectUrl
        {
            get { return _redirectUrl ?? (Context == null ? null : Context.Request.QueryString["Source"]); }
            set { _redirectUrl = value; }
        }

        private string _redirectUrl;

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<a class=\"ms-toolbar\" href=\"" + HttpUtility.HtmlAttributeEncode(NavigateUrl ?? "#") + "\">");
            if (!string.IsNullOrEmpty(ImageUrl))
            {
                writer.Write("<img src=\"" + HttpUtility.HtmlAttributeEncode(ImageUrl) + "\" alt=\"\" /> ");
            }
            writer.WriteEncodedText(Text ?? string.Empty);
            writer.Write("</a>");
        }
    }
}
