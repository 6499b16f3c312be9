/*
 * Abstract base for tool parts that edit a CommonWebPart. Derived classes supply the caption and
 * an error text and set IsValid; BeforeApplyChanges throws a WebPartPageUserException with
 * MainErrorText when IsValid is false. The template helpers add section heads, bodies and
 * descriptions as divs with SharePoint CSS classes.
 */
namespace CysaRix.SharePoint.Common
{
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using Microsoft.SharePoint.WebPartPages;

    public abstract class CommonToolPart : ToolPart
    {
        private bool _isValid = true;

        protected abstract string Caption { get; }
        protected abstract string MainErrorText { get; }

        public CommonToolPart()
        {
            // Caption is abstract and read here in the base constructor, so the override runs
            // before the derived constructor body and must not rely on fields set there.
            Title = Caption;
        }

        protected virtual CommonWebPart ParentWebPart
        {
            // Throws InvalidCastException if the web part being edited is not a CommonWebPart.
            get { return (CommonWebPart)this.WebPartToEdit; }
        }

        public bool IsValid
        {
            get { return _isValid; }
            set { _isValid = value; }
        }

        protected virtual void Validate(bool throwError)
        {
            if (!IsValid)
                throw new WebPartPageUserException(MainErrorText);
        }

        protected virtual void BeforeApplyChanges()
        {
            Validate(true);
        }

        #region Templates

        protected Control AddSectionHead(string title)
        {
            HtmlGenericControl div = new HtmlGenericControl("div");
            div.Attributes["class"] = "UserSectionHead";
            div.InnerHtml = title;
            Controls.Add(div);

            return div;
        }

        /// <summary>
        /// Returns the inner UserControlGroup div, nested in the UserSectionBody div, so callers
        /// add their controls inside both.
        /// </summary>
        protected Control AddSectionBody()
        {
            HtmlGenericControl outer = new HtmlGenericControl("div");
            outer.Attributes["class"] = "UserSectionBody";
            Controls.Add(outer);

            HtmlGenericControl body = new HtmlGenericControl("div");
            body.Attributes["class"] = "UserControlGroup";
            outer.Controls.Add(body);

            return body;
        }

        protected Control AddSectionDescription(Control ctrlBody, string text)
        {
            // The parameterless constructor makes a span, so the description renders as a span
            // with class ms-descriptiontext.
            HtmlGenericControl div = new HtmlGenericControl();
            div.Attributes["class"] = "ms-descriptiontext";
            div.InnerHtml = text;
            ctrlBody.Controls.Add(div);

            return div;
        }
        #endregion
    }
}
