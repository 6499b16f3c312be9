/*
 * Settings page for the current web's email options: how mail goes to distribution lists, the
 * Active Directory account used to expand them, and the SMTP server and account. The first request
 * reads the stored WebEmailSettings and fills the controls and localized labels. Every request
 * adds the two password boxes in OnInit. On postback, GetCurrentClientSettings rebuilds a settings
 * object from the controls. The custom validator checks that object, and the Save click saves it
 * and redirects. OnPreRender shows or hides the dependent panels from the radio buttons' current
 * state.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using CysaRix.SharePoint.Common;
using CysaRix.SharePoint.Common.AD;
using static CysaRix.SharePoint.Common.Utility;
using CysaRix.WebParts.Resources.RunTime;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace CysaRix.WebParts
{
    public class EmailGlobalSettingsPage : LayoutsPageBase
    {
        /// <summary>
        /// Created in code in OnInit rather than declared in markup, so they are rebuilt on every
        /// request.
        /// </summary>
        private PasswordBox _txtUserPassword;
        private PasswordBox _txtSmtpUserPassword;

        protected System.Web.UI.WebControls.Literal LiteralPageTitle;
        protected System.Web.UI.WebControls.Literal LiteralPageTitleInTitleArea;
        protected InputFormCustomValidator InputFormCustomValidator1;
        protected UserControl SectionSMTP;
        protected UserControl FormSMTP;
        protected System.Web.UI.WebControls.RadioButton RadioSMTPDefault;
        protected System.Web.UI.WebControls.RadioButton RadioSMTPCustom;
        protected HtmlGenericControl DivSmtpCustom;
        protected System.Web.UI.WebControls.Literal LiteralSmtpServer;
        protected System.Web.UI.WebControls.TextBox TxtSmtp;
        protected System.Web.UI.WebControls.Literal LiteralSmtpPort;
        protected System.Web.UI.WebControls.TextBox TxtSmtpPort;
        protected System.Web.UI.WebControls.Literal LiteralSmtpTimeout;
        protected System.Web.UI.WebControls.TextBox TxtSmtpTimeout;
        protected System.Web.UI.WebControls.RadioButton RadioSmtpAccountDefault;
        protected System.Web.UI.WebControls.RadioButton RadioSmtpAccountCustom;
        protected HtmlGenericControl DivSmtpAccount;
        protected System.Web.UI.WebControls.Literal LiteralSmtpDomain;
        protected System.Web.UI.WebControls.TextBox TxtSmtpDomain;
        protected System.Web.UI.WebControls.Literal LiteralSmtpUsername;
        protected System.Web.UI.WebControls.TextBox TxtSmtpUsername;
        protected System.Web.UI.WebControls.Literal LiteralSmtpPassword;
        protected HtmlTableCell ContSmtpPassword;
        protected System.Web.UI.WebControls.CheckBox CheckEnableSSL;
        protected UserControl SectionDL;
        protected UserControl FormDL;
        protected System.Web.UI.WebControls.RadioButton RadioEnableDL;
        protected System.Web.UI.WebControls.RadioButton RadioExpandDL;
        protected UserControl SectionAD;
        protected UserControl FormADDomain;
        protected System.Web.UI.WebControls.TextBox TxtDomain;
        protected UserControl FormADUser;
        protected System.Web.UI.WebControls.RadioButton RadioUseAppPoolAccount;
        protected System.Web.UI.WebControls.RadioButton RadioSpecifyAccount;
        protected HtmlGenericControl divSpecifiedAccountCont;
        protected System.Web.UI.WebControls.Literal LiteralUserName;
        protected System.Web.UI.WebControls.TextBox TxtUserName;
        protected System.Web.UI.WebControls.Literal LiteralUserPassword;
        protected HtmlTableCell TdPasswordCont;
        protected System.Web.UI.WebControls.Button BtnSave;
        protected System.Web.UI.WebControls.Button BtnCancel;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs only on the first request, so on postback the controls keep the posted values
            // rather than being reloaded from storage.
            if (!Page.IsPostBack)
            {
                WebEmailSettings emailConfig = WebCustomSettings<WebEmailSettings>.GetCurrent(Web, false);
                LoadClientSettings(emailConfig);
                LiteralPageTitle.Text = CysaRix_Email.Text_GlobalEmailSettings_PageTitle;
                LiteralPageTitleInTitleArea.Text = CysaRix_Email.Text_GlobalEmailSettings_PageTitle;

                ((InputFormSection)SectionSMTP).Title = CysaRix_Email.Text_SmtpSettings;
                ((InputFormSection)SectionSMTP).Description = CysaRix_Email.Text_SmtpSettings_desc;
                RadioSMTPDefault.Text = CysaRix_Email.Text_SmtpSettings_Default;
                RadioSMTPCustom.Text = CysaRix_Email.Text_SmtpSettings_Custom;
                LiteralSmtpServer.Text = CysaRix_Email.Text_SmtpSettings_Server;
                LiteralSmtpPort.Text = CysaRix_Email.Text_SmtpSettings_Port;
                LiteralSmtpTimeout.Text = CysaRix_Email.Text_SmtpSettings_Timeout;
                RadioSmtpAccountDefault.Text = CysaRix_Email.Text_SmtpSettings_DefaultAccount;
                RadioSmtpAccountCustom.Text = CysaRix_Email.Text_SmtpSettings_CustomAccount;
                LiteralSmtpDomain.Text = CysaRix_Email.Text_SmtpSettings_Domain;
                LiteralSmtpUsername.Text = CysaRix_Email.Text_SmtpSettings_Username;
                LiteralSmtpPassword.Text = CysaRix_Email.Text_SmtpSettings_Password;
                CheckEnableSSL.Text = CysaRix_Email.Text_SmtpSettings_EnableSSL;
                ((InputFormSection)SectionDL).Title = CysaRix_Email.Text_DLSetings_DistributionLists;
                ((InputFormSection)SectionDL).Description = CysaRix_Email.Text_DLSetings_DistributionLists_desc;
                ((InputFormControl)FormDL).LabelText = CysaRix_Email.Text_DLSetings_DistributionLists_Title;
                RadioEnableDL.Text = CysaRix_Email.Text_DLSetings_DistributionLists_DLAddress;
                RadioExpandDL.Text = CysaRix_Email.Text_DLSetings_DistributionLists_DLMembers;
                ((InputFormSection)SectionAD).Title = CysaRix_Email.Text_DLSetings_AD;
                ((InputFormSection)SectionAD).Description = CysaRix_Email.Text_DLSetings_AD_desc;
                ((InputFormControl)FormADDomain).LabelText = CysaRix_Email.Text_DLSetings_AD_Domain;
                ((InputFormControl)FormADUser).LabelText = CysaRix_Email.Text_DLSetings_AD_Acount_Title;
                RadioUseAppPoolAccount.Text = CysaRix_Email.Text_DLSetings_AD_Acount_AppPool;
                RadioSpecifyAccount.Text = CysaRix_Email.Text_DLSetings_AD_Acount_Custom;
                LiteralUserName.Text = CysaRix_Email.Text_DLSetings_AD_Acount_Username;
                LiteralUserPassword.Text = CysaRix_Email.Text_DLSetings_AD_Acount_Password;
            }
        }


        protected void ValidateEmailSettings(object source, ServerValidateEventArgs args)
        {
            // The validator that raised the event receives whatever message this method settles
            // on, which can be empty.
            InputFormCustomValidator source1 = (InputFormCustomValidator) source;
            WebEmailSettings settings = GetCurrentClientSettings();
            string errorMessage = "";
            // WebEmailSettings.Validate runs first. With custom SMTP chosen, a bad port then
            // replaces its message, and the timeout is checked only when the port passes. That way
            // at most one SMTP field error is shown, and focus moves to that field.
            bool valid = settings.Validate(out errorMessage);
            if (settings.Smtp == WebEmailSettings.ESmtpSettings.Specified)
            {
                bool valuesAreValid;
                GetCurrentSmtpPortValue(out valuesAreValid);
                if (!valuesAreValid)
                {
                    valid = false;
                    errorMessage = CysaRix_Email.Error_SmtpPortNumberInvalid;
                    TxtSmtpPort.Focus();
                }
                else
                {
                    GetCurrentSmtpTimeoutValue(out valuesAreValid);
                    if (!valuesAreValid)
                    {
                        valid = false;
                        errorMessage = CysaRix_Email.Error_SmtpTimeoutInvalid;
                        TxtSmtpTimeout.Focus();
                    }
                }
            }
            source1.ErrorMessage = errorMessage;
            args.IsValid = valid;
        }

        protected void BtnSave_Click(object sender, EventArgs e)
        {
            // IsValid includes the result of ValidateEmailSettings. On failure the page renders
            // again with the validator message and nothing is saved.
            if (Page.IsValid)
            {
                // The settings are rebuilt from the posted controls, not taken from the validation
                // pass.
                WebEmailSettings config = GetCurrentClientSettings();
                SPWeb web = this.Web;
                // AllowUnsafeUpdates is enabled only around Save, so Save can write to the web in
                // this request, then reset.
                web.AllowUnsafeUpdates = true;
                config.Save(web);
                web.AllowUnsafeUpdates = false;
                Url.RedirectToWebSettingsPage(Context);
            }            
        }

        protected void BtnCancel_Click(object sender, EventArgs e)
        {
            Url.RedirectToWebSettingsPage(Context);
        }


        protected override void OnPreInit(EventArgs e)
        {
            // DynamicMasterPageFile must be set in PreInit, before base processing, to take effect
            // for this request.
            this.DynamicMasterPageFile = "~masterurl/default.master";
            base.OnPreInit(e);
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Fixed IDs and creation in OnInit on every request let the posted passwords map back
            // to these boxes before Page_Load and the event handlers read them.
            _txtUserPassword = new PasswordBox();
            _txtUserPassword.ID = "TxtPassword";
            TdPasswordCont.Controls.Add(_txtUserPassword);
            
            _txtSmtpUserPassword = new PasswordBox();
            _txtSmtpUserPassword.ID = "TxtSmtpPassword";
            ContSmtpPassword.Controls.Add(_txtSmtpUserPassword);
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Evaluated on every request from the radio state, so a hidden section follows the
            // last posted choice and is not rendered.
            SectionAD.Visible = RadioExpandDL.Checked;
            divSpecifiedAccountCont.Visible = RadioSpecifyAccount.Checked;
            DivSmtpCustom.Visible = RadioSMTPCustom.Checked;
            DivSmtpAccount.Visible = RadioSmtpAccountCustom.Checked;

            base.OnPreRender(e);
        }

        #region Settings Edition Logic
        /// <summary>
        /// Only fields that belong to the chosen options are assigned; the others keep whatever a
        /// new WebEmailSettings holds. For example, with RadioEnableDL checked, the mode is
        /// DlAddress and the domain and account fields are never set.
        /// </summary>
        private WebEmailSettings GetCurrentClientSettings()
        {
            WebEmailSettings settings = new WebEmailSettings();
            settings.EmailToDL = RadioEnableDL.Checked
                ? WebEmailSettings.ESendEmailToDLMode.DlAddress
                : WebEmailSettings.ESendEmailToDLMode.DlMembers;
            // The AD domain and account are read only when members of distribution lists are
            // expanded.
            if (RadioExpandDL.Checked)
            {
                settings.Domain = TxtDomain.Text.Trim();
                settings.ADAccount = RadioUseAppPoolAccount.Checked
                    ? WebEmailSettings.EAdAccountType.AppPoolAccount
                    : WebEmailSettings.EAdAccountType.Specified;
                // User name and password are copied only for a specified account; for the app pool
                // account they stay unassigned.
                if (RadioSpecifyAccount.Checked)
                {
                    settings.UserName = TxtUserName.Text;
                    settings.UserPassword = _txtUserPassword.Password;
                }
            }

            // The mode comes from RadioSMTPDefault, while the details below are read when
            // RadioSMTPCustom is checked. The two radios form a pair, so these choices agree.
            settings.Smtp = RadioSMTPDefault.Checked
                ? WebEmailSettings.ESmtpSettings.Default
                : WebEmailSettings.ESmtpSettings.Specified;
            if(RadioSMTPCustom.Checked)
            {
                settings.SmtpServer = TxtSmtp.Text.Trim();
                bool valid;
                // The validity flags are ignored here because ValidateEmailSettings has already
                // checked them. Empty or rejected text is stored as null.
                settings.SmtpPort = GetCurrentSmtpPortValue(out valid);
                settings.SmtpTimeout = GetCurrentSmtpTimeoutValue(out valid);
                // SmtpAccount reuses the AD account enum: the default radio maps to
                // AppPoolAccount.
                settings.SmtpAccount = RadioSmtpAccountDefault.Checked
                    ? WebEmailSettings.EAdAccountType.AppPoolAccount
                    : WebEmailSettings.EAdAccountType.Specified;
                if (RadioSmtpAccountCustom.Checked)
                {
                    settings.SmtpDomain = TxtSmtpDomain.Text.Trim();
                    settings.SmtpUserName = TxtSmtpUsername.Text.Trim();
                    settings.SmtpUserPassword = _txtSmtpUserPassword.Password;
                }
                settings.SmtpEnableSsl = CheckEnableSSL.Checked;
            }
            return settings;
        }

        /// <summary>
        /// Empty text gives null and counts as valid. Text is converted with -1 as the second
        /// argument, and any negative result gives null with valid set to false. For example, "25"
        /// gives 25, and "" gives null, which is valid.
        /// </summary>
        private int? GetCurrentSmtpPortValue(out bool valid)
        {
            valid = true;
            int? rval = null;
            string valueString = TxtSmtpPort.Text.Trim();
            if (!string.IsNullOrEmpty(valueString))
            {
                int converted = ConvertUtility.ConvertStringToInteger(valueString, -1);
                if (converted < 0)
                    valid = false;
                else
                    rval = converted;
            }
            return rval;
        }

        /// <summary>
        /// Same rules as the port: empty is null and valid, and a negative conversion result is
        /// null and invalid.
        /// </summary>
        private int? GetCurrentSmtpTimeoutValue(out bool valid)
        {
            valid = true;
            int? rval = null;
            string valueString = TxtSmtpTimeout.Text.Trim();
            if (!string.IsNullOrEmpty(valueString))
            {
                int converted = ConvertUtility.ConvertStringToInteger(valueString, -1);
                if (converted >= 0)
                    rval = converted;
                else
                    valid = false;
            }

            return rval;
        }

        /// <summary>
        /// Each radio pair is set by comparing against one enum value, so a stored value that
        /// matches neither leaves both radios of the pair unchecked.
        /// </summary>
        private void LoadClientSettings(WebEmailSettings settings)
        {
            RadioEnableDL.Checked = (settings.EmailToDL == WebEmailSettings.ESendEmailToDLMode.DlAddress);
            RadioExpandDL.Checked = (settings.EmailToDL == WebEmailSettings.ESendEmailToDLMode.DlMembers);
            TxtDomain.Text = settings.Domain;
            RadioUseAppPoolAccount.Checked = settings.ADAccount == WebEmailSettings.EAdAccountType.AppPoolAccount;
            RadioSpecifyAccount.Checked = settings.ADAccount == WebEmailSettings.EAdAccountType.Specified;
            TxtUserName.Text = settings.UserName;
            _txtUserPassword.Password = settings.UserPassword;

            RadioSMTPDefault.Checked = settings.Smtp == WebEmailSettings.ESmtpSettings.Default;
            RadioSMTPCustom.Checked = settings.Smtp == WebEmailSettings.ESmtpSettings.Specified;
            TxtSmtp.Text = settings.SmtpServer;
            // A null port or timeout shows as an empty box, which reads back as null on postback.
            TxtSmtpPort.Text = settings.SmtpPort.HasValue
                                       ? ConvertUtility.ConvertIntegerToString(settings.SmtpPort.Value)
                                       : "";
            TxtSmtpTimeout.Text = settings.SmtpTimeout.HasValue
                                          ? ConvertUtility.ConvertIntegerToString(settings.SmtpTimeout.Value)
                                          : "";
            RadioSmtpAccountDefault.Checked = settings.SmtpAccount == WebEmailSettings.EAdAccountType.AppPoolAccount;
            RadioSmtpAccountCustom.Checked = settings.SmtpAccount == WebEmailSettings.EAdAccountType.Specified;
            TxtSmtpDomain.Text = settings.SmtpDomain;
            TxtSmtpUsername.Text = settings.SmtpUserName;
            _txtSmtpUserPassword.Password = settings.SmtpUserPassword;
            // When no SMTP server is stored, the box is prefilled with the farm's outbound mail
            // server address. RunWithoutException means any failure here just leaves the box
            // empty. This only fills the text box and does not select the custom SMTP option.
            if (string.IsNullOrEmpty(TxtSmtp.Text))
            {
                TryCatch.RunWithoutException(delegate
                {
                    var admin = Microsoft.SharePoint.Administration.SPAdministrationWebApplication.Local;
                    TxtSmtp.Text = admin.OutboundMailServiceInstance.Server.Address;
                });
            }
            CheckEnableSSL.Checked = settings.SmtpEnableSsl;
        }
        #endregion
    }
}
