/*
 * Keeps an HTML string for a tool part and carries it across requests in a hidden form field named
 * after the tool part's type. On postback, OnInit copies the posted field into HTML. OnPreRender
 * writes the current HTML back into a hidden field of the same name. Render writes buttons whose
 * onclick passes that field name, together with a _layouts page URL, to a client function. The
 * rich-text button appears only when the IsIE55Plus check passes, while the source button is
 * always written.
 */
using System;
using System.Web.UI;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint;
using System.Threading;
using CysaRix.SharePoint.Common;
using CysaRix.WebParts.Resources.RunTime;
using static CysaRix.SharePoint.Common.Utility;

namespace CysaRix.WebParts
{
    class HtmlEditor : Control
    {
        CommonToolPart _toolPart;
        string _toolpartQualifier = "";
        string _field = "";
        string _html = "";

        public HtmlEditor( CommonToolPart toolPart)
        {
            _toolPart = toolPart;
            // The type name prefixes both the hidden field and the button ids, e.g. a type named
            // EmailToolPart gives field EmailToolPartHtmlProperty and buttons EmailToolPartContent
            // and EmailToolPartSource.
            _toolpartQualifier = toolPart.GetType().Name;
            _field = _toolpartQualifier + "HtmlProperty";
        }
        
        public string HTML
        {
            get { return _html; }
            set { _html = value;}
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if( Page.IsPostBack)
            {
                // Read straight from the posted form so HTML holds the edited value early in the
                // life cycle; a missing field (null) leaves HTML unchanged.
                string val = Page.Request.Form[_field];
                if (val != null)
                    HTML = val;
            }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            ScriptLink.Register(Page, "ctp.js", true);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Re-emitted on every request so the next postback sends the value back to OnInit.
            Page.ClientScript.RegisterHiddenField(_field, SPHttpUtility.NoEncode(HTML));
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);

            TryCatch.Run(() =>
            {
                if (global::CysaRix.SharePoint.Common.Common.BrowserCompatibility.IsIE55Plus(Context))
                {
                    writer.Write(CysaRix_Email.HTML_EnterHtmlCode);
                    writer.Write("<div class='UserControlGroup' style='padding-top:5px;'>");
                    string htmlEditor = CreateEditButton(CysaRix_Email.Text_Button_RichTextEditor, "Content", _field, "htmledit.aspx");
                    writer.Write(htmlEditor);
                    writer.Write("</div>");
                }

                writer.Write(CysaRix_Email.HTML_EnterSourceCode);
                writer.Write("<div class='UserControlGroup' style='padding-top:5px;'>");
                string sourceEditor = CreateEditButton(CysaRix_Email.Text_Button_SourceEditor, "Source", _field, "zoombldr.aspx");
                writer.Write(sourceEditor);
                writer.Write("</div>");
            });
        }

        string CreateEditButton(string buttonText, string buttonID, string field, string fileName)
        {
            SPWeb currentWeb = SPContext.Current.Web;
            string strLocation = Url.CombineUrl(currentWeb.ServerRelativeUrl, "_layouts/" + fileName);

            // The page URL is path-encoded, then escaped for a JavaScript string, and the UI
            // culture name is added as a query value; {0} stays open so string.Format can insert
            // the field name unquoted.
            string contentFunction = "javascript:MsoContentToolpartBasicEdit('" +
            SPHttpUtility.EcmaScriptStringLiteralEncode(SPHttpUtility.UrlPathEncode(strLocation, true)) + "?culture=" + Thread.CurrentThread.CurrentUICulture.Name + "',{0})";

            // Button text is HTML-encoded, and the id joins the qualifier with buttonID.
            string htmlControl = "<input id=\"" + _toolpartQualifier + buttonID + "\" type=\"button\" class=\"UserButton\" style=\"width:165px;\" value=\"" +
                SPHttpUtility.HtmlEncode(buttonText) + "\" onclick=\"" + SPHttpUtility.NoEncode(string.Format(contentFunction, field)) + "\" />";
            
            return htmlControl;
        }
    }
}
