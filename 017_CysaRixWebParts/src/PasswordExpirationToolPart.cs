/*
 * Editor tool part for the password-expiration web part. It shows a link to the full settings
 * page, a grace-period box in days, and a pair of radio buttons that choose between redirecting to
 * a change-password URL and showing a warning message. CreateChildControls fills every control
 * from HostWebPart's current values. On postback, GracePeriod_ServerValidate records whether the
 * number parsed; ApplyChanges refuses to save when it did not and otherwise copies the controls
 * back to the web part.
 */
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using CysaRix.WebParts.PasswordExpiration.Resources.RunTime;
using CysaRix.SharePoint.Common;
using CysaRix.SharePoint.Common.Common;

namespace CysaRix.WebParts
{
    public class PasswordExpirationToolPart : CommonToolPart
    {
        /// <summary>
        /// These fields keep the input controls between CreateChildControls and ApplyChanges, which
        /// reads their values back.
        /// </summary>
        private TextBox _txtGracePeriod;
        private RadioButton _radioRedirect;
        private RadioButton _radioShowWarningMessage;
        private TextBox _txtChangePasswordURL;
        private TextBox _txtWarningMessage;

        /// <summary>
        /// Called by the ASP.NET page framework to notify server controls that use composition-based implementation to create any child controls they contain in preparation for posting back or rendering.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // The link opens the settings page of the current site collection in a new window,
            // with the URL built from the site's server-relative path.
            var linkAdvanced = new HtmlAnchor();
            
            linkAdvanced.Target = "_blank";
            linkAdvanced.HRef = SPUrlUtility.CombineUrl(SPContext.Current.Site.ServerRelativeUrl,
                                                        "_layouts/CysaRix.WebParts/PasswordExpiration/Settings.aspx");
            linkAdvanced.InnerText = CysaRix_PasswordExpiration.Link_PasswordSettingsPage;

            // The link gets its own section body, placed before the separator and the grace-period
            // section.
            Control bodyNotification = base.AddSectionBody();
            bodyNotification.Controls.Add(linkAdvanced);

            Controls.Add(new EditSeparator());
            BuildPasswordExpirationPeriodPart();
        }

        private void BuildPasswordExpirationPeriodPart()
        {
            // Adds the grace-period section heading, followed by the number box with a days label
            // after it.
            base.AddSectionHead(CysaRix_PasswordExpiration.Text_GracePeriod);
            Control bodyPassword = base.AddSectionBody();

            _txtGracePeriod = new TextBox();
            _txtGracePeriod.ID = "txtGracePeriod";
            _txtGracePeriod.Text = HostWebPart.GracePeriod.ToString();
            _txtGracePeriod.CssClass = "UserInput";
            _txtGracePeriod.Width = Unit.Pixel(50);
            bodyPassword.Controls.Add(_txtGracePeriod);
            bodyPassword.Controls.Add(new LiteralControl("&nbsp;" + CysaRix_PasswordExpiration.Text_GracePeriod_days));

            // Server-side check of the grace period; its handler also feeds the _isValid flag that
            // ApplyChanges tests.
            var validatorPasswordGracePeriod = new InputFormCustomValidator();
            validatorPasswordGracePeriod.ServerValidate += GracePeriod_ServerValidate;
            bodyPassword.Controls.Add(validatorPasswordGracePeriod);

            var tablePasswordAction = new HtmlTableEx(2, 2);
            tablePasswordAction.CellPadding = 3;
            _radioRedirect = new RadioButton();
            _radioRedirect.ID = "radioRedirect";
            // Both buttons share this group name, so the browser allows only one of them to be
            // checked.
            _radioRedirect.GroupName = "GracePeriod";
            // Each button starts checked only when the web part's current behavior matches it.
            _radioRedirect.Checked = HostWebPart.WarningPeriodBehavior == WarningPeriodBehavior.RedirectToPasswordChangePage;
            var labelRedirect = new Label();
            labelRedirect.AssociatedControlID = _radioRedirect.ID;
            labelRedirect.Text = CysaRix_PasswordExpiration.Text_Expire_Redirect;

            _radioShowWarningMessage = new RadioButton();
            _radioShowWarningMessage.ID = "radioShowWarningMessage";
            _radioShowWarningMessage.GroupName = "GracePeriod";
            _radioShowWarningMessage.Checked = HostWebPart.WarningPeriodBehavior == WarningPeriodBehavior.ShowWarningMessage;
            var labelOnExpiration = new Label();
            labelOnExpiration.AssociatedControlID = _radioShowWarningMessage.ID;
            labelOnExpiration.Text = CysaRix_PasswordExpiration.Text_Expire_DisplayMessage;

            _txtChangePasswordURL = new TextBox();
            _txtChangePasswordURL.ID = "txtChangePasswordURL";
            _txtChangePasswordURL.Text = HostWebPart.PasswordChangeUrl;
            _txtChangePasswordURL.CssClass = "UserInput";
            _txtChangePasswordURL.Width = Unit.Percentage(100);
            _txtChangePasswordURL.Style[HtmlTextWriterStyle.MarginTop] = "2px";
            _txtChangePasswordURL.Style[HtmlTextWriterStyle.MarginBottom] = "2px";

            _txtWarningMessage = new TextBox();
            _txtWarningMessage.ID = "txtWarningMessage";
            _txtWarningMessage.TextMode = TextBoxMode.MultiLine;
            _txtWarningMessage.Rows = 5;
            _txtWarningMessage.Text = HostWebPart.WarningMessage;
            _txtWarningMessage.CssClass = "UserInput";
            _txtWarningMessage.Width = Unit.Percentage(100);
            _txtWarningMessage.Style[HtmlTextWriterStyle.MarginTop] = "2px";
            _txtWarningMessage.Style[HtmlTextWriterStyle.MarginBottom] = "2px";

            // Row 0 pairs the redirect option with its URL box, and row 1 pairs the warning option
            // with its message box. In each row the radio button sits in the top-aligned first
            // cell.
            tablePasswordAction.Rows[0].Cells[0].Style[HtmlTextWriterStyle.VerticalAlign] = "top";
            tablePasswordAction.Rows[0].Cells[0].Controls.Add(_radioRedirect);
            tablePasswordAction.Rows[0].Cells[1].Controls.Add(labelRedirect);
            tablePasswordAction.Rows[0].Cells[1].Controls.Add(new LiteralControl("<br/>"));
            tablePasswordAction.Rows[0].Cells[1].Controls.Add(_txtChangePasswordURL);
            tablePasswordAction.Rows[0].Cells[1].Controls.Add(new LiteralControl("<br/>"));
            base.AddSectionDescription(tablePasswordAction.Rows[0].Cells[1], CysaRix_PasswordExpiration.Text_ChangePasswordPageUrl_desc);

            tablePasswordAction.Rows[1].Cells[0].Style[HtmlTextWriterStyle.VerticalAlign] = "top";
            tablePasswordAction.Rows[1].Cells[0].Controls.Add(_radioShowWarningMessage);
            tablePasswordAction.Rows[1].Cells[1].Controls.Add(labelOnExpiration);
            tablePasswordAction.Rows[1].Cells[1].Controls.Add(new LiteralControl("<br/>"));
            tablePasswordAction.Rows[1].Cells[1].Controls.Add(_txtWarningMessage);
            tablePasswordAction.Rows[1].Cells[1].Controls.Add(new LiteralControl("<br/>"));
            // The description lists the template keys available in the warning message (its text
            // has no {0} of its own, so the list follows it, as on the settings page).
            base.AddSectionDescription(tablePasswordAction.Rows[1].Cells[1], CysaRix_PasswordExpiration.Text_Expire_DisplayMessage_desc + " Supported template tokens: " + TemplateKeysImpl.GetKeysString());
            
            bodyPassword.Controls.Add(tablePasswordAction);
        }

        /// <summary>
        /// Applies changes made in the editor tool part to the corresponding Web Part properties.
        /// </summary>
        /// <exception cref="T:Microsoft.SharePoint.WebPartPages.WebPartPageUserException">
        /// Validation failed on the editor tool part.
        ///   </exception>
        public override void ApplyChanges()
        {
            // Throws before any assignment when a grace-period validation in this request failed,
            // so none of the four properties change.
            if (false == _isValid)
            {
                throw new WebPartPageUserException(CysaRix_PasswordExpiration.Error_ErrorOnSetProperties);
            }
            // Parsing depends on GracePeriod_ServerValidate having accepted the text; TryParse
            // there accepts any integer, including negative ones.
            HostWebPart.GracePeriod = int.Parse(_txtGracePeriod.Text);
            HostWebPart.PasswordChangeUrl = _txtChangePasswordURL.Text;
            HostWebPart.WarningMessage = _txtWarningMessage.Text;
            // Every state other than redirect being checked, including neither button checked,
            // saves the warning-message behavior.
            HostWebPart.WarningPeriodBehavior = _radioRedirect.Checked ? WarningPeriodBehavior.RedirectToPasswordChangePage : WarningPeriodBehavior.ShowWarningMessage;
            base.ApplyChanges();
        }

        protected override string MainErrorText
        {
            get { return ""; }
        }
        protected override string Caption
        {
            get
            {
                return CysaRix_PasswordExpiration.Text_PasswordExpirationWebPartSettings;
            }
        }
        /// <summary>
        /// Marks the box invalid and sets an error message when the text is not a whole number in
        /// the Int32 range, for example "7.5" or "abc".
        /// </summary>
        protected void GracePeriod_ServerValidate(object source, ServerValidateEventArgs args)
        {
            var validator = (InputFormCustomValidator)source;
            int value;
            bool isValid = int.TryParse(_txtGracePeriod.Text, out value);

            if (false == isValid)
            {
                validator.ErrorMessage = CysaRix_PasswordExpiration.Error_GracePeriodIsNotValid_Web;
            }

            args.IsValid = isValid;
            // Combined with &=, so a single failure keeps the flag false for the rest of this tool
            // part instance's life.
            _isValid &= isValid;
        }

        private bool _isValid = true;

        /// <summary>
        /// Casts the edited web part, so editing a web part of any other type throws
        /// InvalidCastException.
        /// </summary>
        public PasswordExpirationWebPart HostWebPart
        {
            get { return (PasswordExpirationWebPart)WebPartToEdit; }
        }
    }
}
