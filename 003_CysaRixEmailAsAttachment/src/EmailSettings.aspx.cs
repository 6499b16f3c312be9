/*
 * Code-behind for the list settings page that turns the email-as-attachment actions on or off for
 * one list. On the first GET it sets localized titles, labels and Yes/No texts, then loads the
 * list's EmailAttachSettings into radio-button pairs. Save rebuilds a complete settings object
 * from the Yes buttons, stores it on the list, and redirects to the list edit page. Cancel
 * redirects there without saving. A license message control is inserted at the top of its
 * container during init.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using CysaRix.EmailAsAttachment.Resources.RunTime;
using Microsoft.SharePoint.BusinessData.MetadataModel;
using System.Web.UI;
using CysaRix.SharePoint.Common.Pages;
using Microsoft.SharePoint.Utilities;
using System.Web.UI.HtmlControls;
using CysaRix.SharePoint.Common;

namespace CysaRix.EmailAsAttachment
{
    public class EmailSettings : ListPageBase
    {
        protected global::System.Web.UI.WebControls.SiteMapPath ContentMap;
        protected global::Microsoft.SharePoint.WebControls.ListProperty ID_LinkTitle;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl LicenseMessageCont;
        protected global::System.Web.UI.UserControl SectionEnableEmail;
        protected global::System.Web.UI.UserControl FormEnableEmail;
        /// <summary>
        /// Each setting is shown as a Yes/No radio pair, and BuildEmailSettings reads only the Yes
        /// button of each pair, so a setting is true only when that button is checked.
        /// </summary>
        protected global::System.Web.UI.WebControls.RadioButton EnabledTrue;
        protected global::System.Web.UI.WebControls.RadioButton EnabledFalse;
        protected global::System.Web.UI.UserControl SectionSendEmailAction;
        protected global::System.Web.UI.UserControl FormShowOnItemEdit;
        protected global::System.Web.UI.WebControls.RadioButton EditItemEnabledTrue;
        protected global::System.Web.UI.WebControls.RadioButton EditItemEnabledFalse;
        protected global::System.Web.UI.UserControl FormShowOnListViewRibbon;
        protected global::System.Web.UI.WebControls.RadioButton RadioListViewRibbonYes;
        protected global::System.Web.UI.WebControls.RadioButton RadioListViewRibbonNo;
        protected global::System.Web.UI.UserControl FormShowZipOnItemEdit;
        protected global::System.Web.UI.WebControls.RadioButton EditItemZipEnabledTrue;
        protected global::System.Web.UI.WebControls.RadioButton EditItemZipEnabledFalse;
        protected global::System.Web.UI.UserControl FormShowZipOnListViewRibbon;
        protected global::System.Web.UI.WebControls.RadioButton RadioZipListViewRibbonYes;
        protected global::System.Web.UI.WebControls.RadioButton RadioZipListViewRibbonNo;
        protected global::System.Web.UI.UserControl FormShowZipDownloadOnItemEdit;
        protected global::System.Web.UI.WebControls.RadioButton RadioZipDownloadOnItemEditYes;
        protected global::System.Web.UI.WebControls.RadioButton RadioZipDownloadOnItemEditNo;
        protected global::System.Web.UI.UserControl FormShowZipDownloadOnListViewRibbon;
        protected global::System.Web.UI.WebControls.RadioButton RadioZipDownloadOnListViewRibbonYes;
        protected global::System.Web.UI.WebControls.RadioButton RadioZipDownloadOnListViewRibbonNo;
        protected global::System.Web.UI.WebControls.Button BtnSave;
        protected global::System.Web.UI.WebControls.Button BtnCancel;

        protected string PageTitle
        {
            get
            {
                return CysaRix_EmailAsAttachment.Text_EmailAttachSettings_PageTitle;
            }
        }

        protected string PageTitleInTitleArea
        {
            get
            {
                // Appends a colon to the same resource string that PageTitle returns, for display
                // in the title area.
                return string.Format("{0}:",CysaRix_EmailAsAttachment.Text_EmailAttachSettings_PageTitle);
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            LicenseValidator licenseMessageBar = new LicenseValidator();
            // Index 0 places the license message before any other content in LicenseMessageCont.
            LicenseMessageCont.Controls.AddAt(0, licenseMessageBar);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // On a postback the controls keep the values the user posted, so loading only on the
            // first request stops stored settings from overwriting the user's choices.
            if (!Page.IsPostBack)
            {
                InitilizeControls();
                // LoadSettings returns defaults when nothing is stored, so the form always has a
                // complete set of values to show.
                EmailAttachSettings settings = EmailAttachSettings.LoadSettings(List);
                InitializeFromEmailSettings(settings);
            }
        }

        protected void BtnSave_Click(object sender, EventArgs e)
        {
            // If any validator fails, nothing is saved and the page renders again with the user's
            // input.
            if (IsValid)
            {
                // The object is built from the form, not loaded, so every stored value is replaced
                // by what the form shows.
                EmailAttachSettings settings = BuildEmailSettings();
                settings.Save();

                // UseSource lets a Source value in the request override the target, so the user
                // returns to the page that opened this one.
                SPUtility.Redirect(ListEditPageLayoutsRelativeUrl, SPRedirectFlags.UseSource | SPRedirectFlags.Static, this.Context);
            }
        }

        protected void BtnCancel_Click(object sender, EventArgs e)
        {
            // Leaves without saving; the same redirect rules apply as for Save.
            SPUtility.Redirect(ListEditPageLayoutsRelativeUrl, SPRedirectFlags.UseSource | SPRedirectFlags.Static, this.Context);
        }

        private void InitializeFromEmailSettings(EmailAttachSettings emailSettings)
        {
            // Both buttons of every pair are set so that exactly one of them is checked for each
            // setting.
            this.EnabledTrue.Checked = emailSettings.Enabled;
            this.EnabledFalse.Checked = !emailSettings.Enabled;

            this.EditItemEnabledTrue.Checked = emailSettings.ShowOnItemEditMenu;
            this.EditItemEnabledFalse.Checked = !emailSettings.ShowOnItemEditMenu;

            this.EditItemZipEnabledTrue.Checked = emailSettings.ShowZipOnItemEditMenu;

            this.EditItemZipEnabledFalse.Checked = !emailSettings.ShowZipOnItemEditMenu;


            this.RadioListViewRibbonYes.Checked = emailSettings.ShowOnListViewRibbon;
            this.RadioListViewRibbonNo.Checked = !emailSettings.ShowOnListViewRibbon;

            this.RadioZipListViewRibbonYes.Checked = emailSettings.ShowZipOnListViewRibbon;
            this.RadioZipListViewRibbonNo.Checked = !emailSettings.ShowZipOnListViewRibbon;


            this.RadioZipDownloadOnItemEditYes.Checked = emailSettings.ShowZipDownloadOnItemEditMenu;
            this.RadioZipDownloadOnItemEditNo.Checked = !emailSettings.ShowZipDownloadOnItemEditMenu;

            this.RadioZipDownloadOnListViewRibbonYes.Checked = emailSettings.ShowZipDownloadOnListViewRibbon;
            this.RadioZipDownloadOnListViewRibbonNo.Checked = !emailSettings.ShowZipDownloadOnListViewRibbon;
        }


        private EmailAttachSettings BuildEmailSettings()
        {
            // Passing List binds the new settings to this page's list, which Save needs in order
            // to know where to write.
            EmailAttachSettings newSettings = new EmailAttachSettings(List);
            newSettings.Enabled = EnabledTrue.Checked;
            newSettings.ShowOnItemEditMenu = EditItemEnabledTrue.Checked;
            newSettings.ShowOnListViewRibbon = RadioListViewRibbonYes.Checked;
            newSettings.ShowZipOnItemEditMenu = EditItemZipEnabledTrue.Checked;
            newSettings.ShowZipOnListViewRibbon = RadioZipListViewRibbonYes.Checked;
            newSettings.ShowZipDownloadOnItemEditMenu = RadioZipDownloadOnItemEditYes.Checked;
            newSettings.ShowZipDownloadOnListViewRibbon = RadioZipDownloadOnListViewRibbonYes.Checked;

            return newSettings;
        }

        private void BuildAccountsFromPeoplePicker(PeopleEditor picker, List<string> accountsProp, bool predicateVal)
        {
            if (predicateVal)
            {
                ControlUtility.BuildAccountsFromPeoplePicker(picker, accountsProp);
            }
            else
            {
                accountsProp.Clear();
            }
        }

        /// <summary>
        /// The UserControl fields are cast to InputFormSection and InputFormControl, so markup that
        /// declares other control types throws InvalidCastException here.
        /// </summary>
        private void InitilizeControls()
        {
            ((InputFormSection)SectionEnableEmail).Title = CysaRix_EmailAsAttachment.Text_EnabledEmailSettings;
            ((InputFormSection)SectionEnableEmail).Description = CysaRix_EmailAsAttachment.Text_EnabledEmaiSettings_desc;
            ((InputFormControl)FormEnableEmail).LabelText = CysaRix_EmailAsAttachment.Text_EnabledEmailSettings_caption;

            ((InputFormSection)SectionSendEmailAction).Title = CysaRix_EmailAsAttachment.Text_SendEmailActionSettings;
            ((InputFormControl)FormShowOnItemEdit).LabelText = CysaRix_EmailAsAttachment.Text_ActionShowOnItemEditMenu;

            ((InputFormControl)FormShowZipOnListViewRibbon).LabelText = CysaRix_EmailAsAttachment.Text_ActionShowOnListViewRibbonZip;

            ((InputFormControl)FormShowZipOnItemEdit).LabelText = CysaRix_EmailAsAttachment.Text_ActionShowOnItemEditMenuZip;

            ((InputFormControl)FormShowZipDownloadOnItemEdit).LabelText = CysaRix_EmailAsAttachment.Text_ActionShowOnItemEditMenuZipDownload;

            ((InputFormControl)FormShowZipDownloadOnListViewRibbon).LabelText = CysaRix_EmailAsAttachment.Text_ActionShowOnListViewRibbonZipDownload;


            // Every pair gets the same shared Yes and No resource texts.
            EnabledTrue.Text = CysaRix_EmailAsAttachment.Text_Yes;
            EnabledFalse.Text = CysaRix_EmailAsAttachment.Text_No;
            EditItemEnabledTrue.Text = CysaRix_EmailAsAttachment.Text_Yes;
            EditItemEnabledFalse.Text = CysaRix_EmailAsAttachment.Text_No;
            ((InputFormControl)FormShowOnListViewRibbon).LabelText = CysaRix_EmailAsAttachment.Text_ActionShowOnListViewRibbon;
            RadioListViewRibbonYes.Text = CysaRix_EmailAsAttachment.Text_Yes;
            RadioListViewRibbonNo.Text = CysaRix_EmailAsAttachment.Text_No;

            RadioZipListViewRibbonYes.Text = CysaRix_EmailAsAttachment.Text_Yes;
            RadioZipListViewRibbonNo.Text = CysaRix_EmailAsAttachment.Text_No;
            
            EditItemZipEnabledTrue.Text = CysaRix_EmailAsAttachment.Text_Yes;
            EditItemZipEnabledFalse.Text = CysaRix_EmailAsAttachment.Text_No;

            RadioZipDownloadOnItemEditYes.Text = CysaRix_EmailAsAttachment.Text_Yes;
            RadioZipDownloadOnItemEditNo.Text = CysaRix_EmailAsAttachment.Text_No;

            RadioZipDownloadOnListViewRibbonYes.Text = CysaRix_EmailAsAttachment.Text_Yes;
            RadioZipDownloadOnListViewRibbonNo.Text = CysaRix_EmailAsAttachment.Text_No;
        }
    }
}
