/*
 * Fills a collapsible column-validation section with a field's validation formula and message on
 * the first request, and passes the edited text to a CommonFieldHelper on save.
 * InitializeWithField only seeds the text boxes when the page is not a postback, so on postbacks
 * the boxes keep what the user typed.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;

namespace CysaRix.SharePoint.Common
{
    public class CommonColumnValidationEditor : UserControl
    {
        protected InputFormSection ifsColumnValidation;
        protected InputFormTextBox VldFormula;
        protected InputFormTextBox VldMessage;

        public void InitializeWithField(SPField field)
        {
            if (!this.Page.IsPostBack)
            {
                if (null != field)
                {
                    this.VldFormula.Text = field.ValidationFormula;
                    this.VldMessage.Text = field.ValidationMessage;
                }
                // The section starts collapsed for a null field or one without a formula, so it
                // only opens by default when a rule already exists.
                this.ifsColumnValidation.Collapsed = null == field || string.IsNullOrEmpty(field.ValidationFormula);
            }
        }

        public void SaveChanges(CommonFieldHelper fieldHelper, bool isNewField)
        {
            fieldHelper.SetFieldValidationValue(this.VldFormula.Text, this.VldMessage.Text);
        }
    }
}
