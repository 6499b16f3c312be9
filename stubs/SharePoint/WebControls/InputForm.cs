// Stand-in for SharePoint's settings-page layout controls (the user controls of
// inputformsection.ascx and inputformcontrol.ascx, and InputFormTextBox): a section with a title
// and description beside its input controls, each with a label. A rich text InputFormTextBox is
// edited in an editable region whose HTML is posted, as RichTextField (RichTextRegion).
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    [ParseChildren(true)]
    public class InputFormSection : UserControl
    {
        private readonly PlaceHolder _controls = new PlaceHolder();
        private readonly PlaceHolder _description = new PlaceHolder();

        public string Title
        {
            get { return ViewState["Title"] as string; }
            set { ViewState["Title"] = value; }
        }

        public string Description
        {
            get { return ViewState["Description"] as string; }
            set { ViewState["Description"] = value; }
        }

        public bool Collapsible { get; set; }

        public bool Collapsed { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty), TemplateInstance(TemplateInstance.Single), Browsable(false)]
        public ITemplate Template_InputFormControls { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty), TemplateInstance(TemplateInstance.Single), Browsable(false)]
        public ITemplate Template_Description { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty), TemplateInstance(TemplateInstance.Single), Browsable(false)]
        public ITemplate Template_Title { get; set; }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            EnsureChildControls();
        }

        protected override void CreateChildControls()
        {
            if (_controls.Controls.Count == 0 && Template_InputFormControls != null)
            {
                Template_InputFormControls.InstantiateIn(_controls);
            }
            if (_description.Controls.Count == 0 && Template_Description != null)
            {
                Template_Description.InstantiateIn(_description);
            }
            if (!Controls.Contains(_controls))
            {
                Controls.Add(_description);
                Controls.Add(_controls);
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            EnsureChildControls();
            // A collapsible section's title shows or hides its controls (the cell beside it).
            string title = Collapsible
                ? "<a href=\"javascript:\" onclick=\"var c=this.parentNode.parentNode.nextSibling;c.style.display=c.style.display=='none'?'':'none';return false;\">" + HttpUtility.HtmlEncode(Title) + "</a>"
                : HttpUtility.HtmlEncode(Title);
            writer.Write("<tr><td class=\"ms-sectionheader\" valign=\"top\"><h3 class=\"ms-standardheader\">" + title + "</h3>");
            writer.Write("<div class=\"ms-descriptiontext\">" + (Description ?? string.Empty));
            _description.RenderControl(writer);
            writer.Write("</div></td><td class=\"ms-authoringcontrols\"" + (Collapsible && Collapsed ? " style=\"display:none\"" : string.Empty) + "><table>");
            _controls.RenderControl(writer);
            writer.Write("</table></td></tr>");
        }
    }

    [ParseChildren(true)]
    public class InputFormControl : UserControl
    {
        private readonly PlaceHolder _control = new PlaceHolder();

        public string LabelText
        {
            get { return ViewState["LabelText"] as string; }
            set { ViewState["LabelText"] = value; }
        }

        public string LabelAssociatedControlId { get; set; }

        public string ExampleText { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty), TemplateInstance(TemplateInstance.Single), Browsable(false)]
        public ITemplate Template_Control { get; set; }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            EnsureChildControls();
        }

        protected override void CreateChildControls()
        {
            if (_control.Controls.Count == 0 && Template_Control != null)
            {
                Template_Control.InstantiateIn(_control);
            }
            if (!Controls.Contains(_control))
            {
                Controls.Add(_control);
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            EnsureChildControls();
            writer.Write("<tr><td class=\"ms-authoringcontrols\">" + HttpUtility.HtmlEncode(LabelText ?? string.Empty) + "<br/>");
            _control.RenderControl(writer);
            if (!string.IsNullOrEmpty(ExampleText))
            {
                writer.Write("<br/><span class=\"ms-formdescription\">" + HttpUtility.HtmlEncode(ExampleText) + "</span>");
            }
            writer.Write("</td></tr>");
        }
    }

    /// <summary>The validators of settings pages: plain ASP.NET validators showing their message in place.</summary>
    public class InputFormCustomValidator : CustomValidator
    {
    }

    public class InputFormRequiredFieldValidator : RequiredFieldValidator
    {
    }

    public class InputFormRangeValidator : RangeValidator
    {
    }

    public class InputFormRegularExpressionValidator : RegularExpressionValidator
    {
    }

    public class InputFormCompareValidator : CompareValidator
    {
    }

    /// <summary>SharePoint's form digest: the stand-in's pages carry none (see SPUtility.ValidateFormDigest).</summary>
    public class FormDigest : Control
    {
    }

    public class InputFormTextBox : TextBox
    {
        private RichTextRegion _region;

        public bool RichText { get; set; }

        /// <summary>
        /// RichTextMode, AllowHyperlink and Direction are stored but never read here, so they
        /// change nothing in this stub's output. SharePoint's InputFormTextBox uses them to set up
        /// its rich text editor and the text's direction.
        /// </summary>
        public SPRichTextMode RichTextMode { get; set; }

        public bool AllowHyperlink { get; set; }

        public string Direction { get; set; }

        protected override void CreateChildControls()
        {
            if (RichText && _region == null)
            {
                _region = new RichTextRegion(this) { ID = ID + "_inplacerte" };
                Controls.Add(_region);
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            if (_region != null)
            {
                _region.RenderControl(writer);
            }
        }
    }
}
