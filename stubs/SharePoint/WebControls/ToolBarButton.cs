// Stand-in for SharePoint's ToolBarButton: a toolbar link with its text and tooltip that runs its
// client script and, when the page handles its Click, posts the page back to raise it.
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    public class ToolBarButton : WebControl, IPostBackEventHandler
    {
        private static readonly object s_click = new object();

        public ToolBarButton() : base(HtmlTextWriterTag.A)
        {
            CssClass = "ms-toolbar";
        }

        public string Text
        {
            get { return (string)ViewState["Text"] ?? string.Empty; }
            set { ViewState["Text"] = value; }
        }

        public string OnClientClick
        {
            get { return (string)ViewState["OnClientClick"] ?? string.Empty; }
            set { ViewState["OnClientClick"] = value; }
        }

        public event EventHandler Click
        {
            add { Events.AddHandler(s_click, value); }
            remove { Events.RemoveHandler(s_click, value); }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            string script = OnClientClick.Trim();
            if (script.Length > 0 && !script.EndsWith(";", StringComparison.Ordinal))
            {
                script += ";";
            }
            if (Events[s_click] != null)
            {
                script += Page.ClientScript.GetPostBackEventReference(this, string.Empty) + ";";
            }
            writer.AddAttribute(HtmlTextWriterAttribute.Href, "#");
            writer.AddAttribute(HtmlTextWriterAttribute.Onclick, script + "return false;");
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.WriteEncodedText(Text);
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            EventHandler handler = (EventHandler)Events[s_click];
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
