/*
 * Drives the settings page where a site administrator enters the directory domain, account name
 * and password plus the expiry e-mail text, then saves them for the current web. The first request
 * fills the form from the stored settings; postbacks rebuild a settings object from the form
 * through BuildSettings, both for validation in ValidateADSettings and for saving in
 * SaveClientSettings. The admin password never returns to the browser: it lives in encrypted view
 * state, the field only ever shows a mask, and a posted value replaces the stored one only when it
 * differs from that mask.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using CysaRix.SharePoint.Common;
using CysaRix.SharePoint.Common.AD;
using static CysaRix.SharePoint.Common.Utility;
using RunTime = CysaRix.WebParts.PasswordExpiration.Resources.RunTime;

namespace CysaRix.WebParts
{
    public partial class PasswordExpirationSettingsPage : LayoutsPageBase
    {
        protected void Page_Init(object sender, EventArgs e)
        {
            // Registered before the view state loads, which then holds the admin password
            // encrypted.
            Page.RegisterRequiresViewStateEncryption();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            Page.MaintainScrollPositionOnPostBack = false;
            // InitControls fills labels only on the first request, so it can run before the
            // IsPostBack split without overwriting anything on postbacks.
            InitControls();

            if (!Page.IsPostBack)
            {
                PasswordExpirationSettings settings =
                   WebCustomSettings<PasswordExpirationSettings>.GetCurrent(this.Web, false);

                // set the UI values as needed;
                LoadClientSettings(settings);
            }
            else
            {
                // The field posts back the mask when the user left it alone, and posts nothing
                // when it was cleared; in both cases the password already in view state is kept.
                if (!string.IsNullOrEmpty(txtAdminPassword.Text) && txtAdminPassword.Text != DEFAULT_Password)
                {
                    this.AdminPassword = txtAdminPassword.Text;
                }
            }

            SPRibbon ribbon = SPRibbon.GetCurrent(Page);
            // The editing tabs are made available first and particular commands are trimmed
            // afterwards, so the tabs appear without the web part, upload and
            // insert-from-SharePoint options.
            if (ribbon != null)
            {
                ribbon.Visible = true;
                ribbon.CommandUIVisible = true;
                ribbon.MakeTabAvailable("Ribbon.EditingTools.CPEditTab");
                ribbon.MakeTabAvailable("Ribbon.Image.Image");
                ribbon.MakeTabAvailable("Ribbon.EditingTools.CPInsert");
                ribbon.MakeTabAvailable("Ribbon.Link.Link");
                ribbon.MakeTabAvailable("Ribbon.Table.Layout");
                ribbon.MakeTabAvailable("Ribbon.Table.Design");

                ribbon.TrimById("Ribbon.EditingTools.CPInsert.WebParts");
                ribbon.TrimById("Ribbon.EditingTools.CPInsert.Media.Image.Menu.Image.FromComputer");
                ribbon.TrimById("Ribbon.EditingTools.CPInsert.Media.Image.Menu.Image.FromSharePoint");
                ribbon.TrimById("Ribbon.EditingTools.CPInsert.Links.InsertLink.Link.Menu.Link.FromSharePoint");
                ribbon.TrimById("Ribbon.EditingTools.CPInsert.Links.UploadFile");

                ribbon.TrimById("Ribbon.EditingTools.CPEditTab.Layout");
                ribbon.TrimById("Ribbon.EditingTools.CPEditTab.EditAndCheckout");
            }
        }

        protected void BtnUpdate_Click(object sender, EventArgs e)
        {
            // Page.IsValid reflects the server validators run during this postback; the settings
            // are saved and the user redirected only when all of them passed.
            if (Page.IsValid)
            {
                SaveClientSettings();
                Url.RedirectToWebSettingsPage(Context);
            }
        }

        protected void BtnCancel_Click(object sender, EventArgs e)
        {
            Url.RedirectToWebSettingsPage(Context);
        }

        /// <summary>
        /// The checks run in a fixed order and the first failure wins, setting the message and
        /// focusing its field. For example, domain "corp" with an empty account name stops at the
        /// account-name error. A grace period of "abc" fails the parse, while "14" moves on to the
        /// settings object's own Validate. The password is not checked here; BuildSettings takes it
        /// from view state.
        /// </summary>
        protected void ValidateADSettings(object source, ServerValidateEventArgs args)
        {
            InputFormCustomValidator customValidator = (InputFormCustomValidator)source;
            bool arg_isValid = false;
            string arg_ErrorMessage = "";
            
            if (string.IsNullOrEmpty(TxtDomain.Text))
            {
                arg_ErrorMessage = RunTime.CysaRix_PasswordExpiration.Error_DomainShouldBeSpecified;
                TxtDomain.Focus();
            }
            else if (string.IsNullOrEmpty(txtAdminName.Text))
            {
                arg_ErrorMessage = RunTime.CysaRix_PasswordExpiration.Error_AdminNameShouldBeSpecified;
                txtAdminName.Focus();
            }
            else
            {
                string gracePeriodStr = txtGracePeriod.Text;
                int gracePeriod;
                if (!int.TryParse(gracePeriodStr, out gracePeriod))
                {
                    arg_ErrorMessage = RunTime.CysaRix_PasswordExpiration.Error_GracePeriodIsNotValid_Email;
                    txtGracePeriod.Focus();
                }
                else
                {
                    PasswordExpirationSettings settings = BuildSettings();
                    settings.Validate();
                    if (!settings.IsValid)
                        arg_ErrorMessage = settings.ErrorMessage;
                    else
                    {
                        arg_isValid = true;
                    }
                }
            }
            // The message is written on every call, so a passing run clears the text left by an
            // earlier failure.
            customValidator.ErrorMessage = arg_ErrorMessage;
            args.IsValid = arg_isValid;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Only the mask is written into the rendered value attribute, never the real password,
            // and only when a password is held.
            if (!string.IsNullOrEmpty(this.AdminPassword))
            {
                txtAdminPassword.Attributes["value"] = DEFAULT_Password;
            }
        }

        #region Properties

        public string AdminPassword
        {
            // Reads an empty string when nothing has been stored, so callers can test with
            // string.IsNullOrEmpty.
            get { return (string)(ViewState["AdminPassword"] ?? ""); }
            set { ViewState["AdminPassword"] = value; }
        }

        #endregion Properties

        #region Private

        private const string DEFAULT_Password = "********";

        private PasswordExpirationSettings SaveClientSettings()
        {
            // BuildSettings reads the same form state that ValidateADSettings already accepted for
            // this postback.
            PasswordExpirationSettings settings = BuildSettings();

            SPWeb web = this.Web;
            // Unsafe updates are switched on only for the duration of the save.
            web.AllowUnsafeUpdates = true;
            settings.Save(web);
            web.AllowUnsafeUpdates = false;

            return settings;
        }

        private PasswordExpirationSettings BuildSettings()
        {
            // Starts from a new object rather than the stored settings, so every field is replaced
            // by the form's current values.
            PasswordExpirationSettings settings = new PasswordExpirationSettings();
            settings.Domain = this.TxtDomain.Text;
            settings.AdminName = this.txtAdminName.Text;
            // Takes the password from view state, not from the text box, so the mask is never
            // saved as a password.
            settings.AdminPassword = this.AdminPassword;
            settings.EmailSubject = txtEmailSubject.Text;
            settings.EmailFrom = txtEmailFrom.Text;
            settings.EmailBcc = txtEmailBcc.Text;
            settings.EmailBody = txtEmailBody.Text;
            int gracePeriod;
            // An unparsable grace period leaves whatever GracePeriod the new object starts with.
            if (Int32.TryParse(txtGracePeriod.Text, out gracePeriod))
            {
                settings.GracePeriod = gracePeriod;
            }
            return settings;
        }

        private void LoadClientSettings(PasswordExpirationSettings settings)
        {
            this.TxtDomain.Text = settings.Domain;
            this.txtAdminName.Text = settings.AdminName;

            // The real value is placed in the text box here, but OnPreRender replaces what is
            // rendered with the mask whenever it is non-empty.
            this.txtAdminPassword.Text = settings.AdminPassword;
            this.AdminPassword = settings.AdminPassword;

            // Converted to text for the box; a stored 14 shows as "14" and parses back the same
            // way in BuildSettings.
            this.txtGracePeriod.Text = settings.GracePeriod.ToString();
            this.txtEmailSubject.Text = settings.EmailSubject;
            this.txtEmailBody.Text = settings.EmailBody;
            this.txtEmailFrom.Text = settings.EmailFrom;
            this.txtEmailBcc.Text = settings.EmailBcc;
        }

        private void InitControls()
        {
            // Runs only on the first request; on postbacks the controls keep whatever they restore
            // from view state.
            if (!Page.IsPostBack)
            {
                // The designer types the form sections and controls as UserControl, so the casts
                // below go through object to reach InputFormSection and InputFormControl.
                this.Literal_PageTitle.Text = RunTime.CysaRix_PasswordExpiration.Text_PasswordExpirationSettingsPageTitle;
                this.Literal_PageTitle2.Text = RunTime.CysaRix_PasswordExpiration.Text_PasswordExpirationSettingsPageTitle;
                // AD Account Settings
                ((InputFormSection)(object)this.sectionADAccount).Title = RunTime.CysaRix_PasswordExpiration.Text_ADAccount;
                ((InputFormSection)(object)this.sectionADAccount).Description = RunTime.CysaRix_PasswordExpiration.Text_ADAccount_desc;

                ((InputFormControl)(object)this.frmDomain).LabelText = RunTime.CysaRix_PasswordExpiration.Text_Domain;
                ((InputFormControl)(object)this.frmAccountName).LabelText = RunTime.CysaRix_PasswordExpiration.Text_ADAccount_Name;
                ((InputFormControl)(object)this.frmAccountPassword).LabelText = RunTime.CysaRix_PasswordExpiration.Text_ADAccount_Password;

                ((InputFormSection)(object)this.sectionEmailSettings).Title = RunTime.CysaRix_PasswordExpiration.Text_EmailSettings;
                ((InputFormSection)(object)this.sectionEmailSettings).Description =
                    string.Format(RunTime.CysaRix_PasswordExpiration.Text_EmailSettings_desc, TemplateKeysImpl.GetKeysString());

                ((InputFormControl)(object)this.frmEmailGracePeriod).LabelText = RunTime.CysaRix_PasswordExpiration.Text_GracePeriod_Email;
                this.Literal_GracePeriod_desc.Text = RunTime.CysaRix_PasswordExpiration.Text_GracePeriod_Email_desc;
                this.Literal_GracePeriodDays.Text = RunTime.CysaRix_PasswordExpiration.Text_GracePeriod_days;

                ((InputFormControl)(object)this.frmEmailSubject).LabelText = RunTime.CysaRix_PasswordExpiration.Text_EmailSubject;
                ((InputFormControl)(object)this.frmEmailBody).LabelText = RunTime.CysaRix_PasswordExpiration.Text_EmailBody;

                ((InputFormControl)(object)this.frmEmailFrom).LabelText = RunTime.CysaRix_PasswordExpiration.Text_EmailFrom;
                ((InputFormControl)(object)this.frmEmailBcc).LabelText = RunTime.CysaRix_PasswordExpiration.Text_EmailBcc;
            }
        }
        #endregion
    }
}
