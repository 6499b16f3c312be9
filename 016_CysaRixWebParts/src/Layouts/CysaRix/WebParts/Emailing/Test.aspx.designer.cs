namespace CysaRix.WebParts.Layouts.CysaRix.WebParts.Emailing
{
    public partial class Test
    {
        protected global::System.Web.UI.WebControls.Label LiteralSuccessMessage;
        protected global::Microsoft.SharePoint.WebControls.InputFormCustomValidator ValidatorEmail;
        protected global::System.Web.UI.WebControls.TextBox TxtEmailTo;
        protected global::System.Web.UI.WebControls.TextBox TxtEmailSubject;
        protected global::System.Web.UI.WebControls.TextBox TxtEmailBody;
        protected global::System.Web.UI.WebControls.TextBox TxtEmailFrom;
        protected global::System.Web.UI.WebControls.RadioButton RadioDefaultCredentials;
        protected global::System.Web.UI.WebControls.RadioButton RadioCutomCredentials;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow rowCredentials;
        protected global::System.Web.UI.WebControls.TextBox TxtDomain;
        protected global::System.Web.UI.WebControls.TextBox TxtUsername;
        protected global::System.Web.UI.WebControls.TextBox TxtPassword;
        protected global::System.Web.UI.WebControls.CheckBox checkSSL;
        protected global::System.Web.UI.WebControls.Button BtnSendEmail;
    }
}
