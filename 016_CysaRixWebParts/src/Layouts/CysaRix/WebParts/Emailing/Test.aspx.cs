/*
 * Serves an admin page for sending a test e-mail from the current SharePoint web. Page_Load
 * rejects any caller without Manage Web permission on every request and pre-fills the addresses on
 * first load. ValidateEmail checks the form fields. BtnSendEmail_Click runs only when the page is
 * valid, passes optional custom credentials to Email.SendEmail, and reports the result.
 * OnPreRender keeps the credentials row's visibility in step with the radio buttons.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Net;
using System.Web.UI.HtmlControls;
using static CysaRix.SharePoint.Common.Utility;
using CysaRix.SharePoint.Common;

namespace CysaRix.WebParts.Layouts.CysaRix.WebParts.Emailing
{
    public partial class Test : LayoutsPageBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {            
            SPWeb currentWeb = SPContext.Current.Web;

            // Security check, on postbacks too
            SPUser currentUser = currentWeb.CurrentUser;
            // The check sits outside the IsPostBack branch, so postbacks are checked too. An
            // anonymous request (null user) is rejected in the same way.
            if ((currentUser == null) || !base.Web.DoesUserHavePermissions(SPBasePermissions.ManageWeb))
            {
                throw new SPException("Access is denied. User should have Manage Web site permission to view this page.");
            }

            // Filling the boxes only on first load stops a postback from overwriting addresses the
            // user has typed.
            if (!Page.IsPostBack)
            {
                string emailAddress = currentUser.Email;
                this.TxtEmailTo.Text = emailAddress;
                this.TxtEmailFrom.Text = emailAddress;
            }
        }

        /// <summary>
        /// Only the first failure is reported, in this order: To, From, then username and password
        /// when custom credentials are chosen. Whitespace-only input counts as empty. The message
        /// is written onto the validator that raised the event, and it is empty when the input is
        /// valid.
        /// </summary>
        protected void ValidateEmail(object source, ServerValidateEventArgs args)
        {
            string message = "";
            bool valid = true;
            if (string.IsNullOrEmpty(this.TxtEmailTo.Text.Trim()))
            {
                message = "Email To should not be empty.";
                valid = false;
            }

            else if (string.IsNullOrEmpty(this.TxtEmailFrom.Text.Trim()))
            {
                message = "Email From should not be empty.";
                valid = false;
            }

            else if (this.RadioCutomCredentials.Checked)
            {
                if (string.IsNullOrEmpty(this.TxtUsername.Text.Trim()))
                {
                    message = "You must specify user name.";
                    valid = false;
                }
                else if (string.IsNullOrEmpty(this.TxtPassword.Text.Trim()))
                {
                    message = "You must specify user password.";
                    valid = false;
                }
            }
            
            args.IsValid = valid;
            ( (InputFormCustomValidator)source ).ErrorMessage = message;
        }
        
        protected void BtnSendEmail_Click(object sender, EventArgs e)
        {
            // Page.IsValid includes the ValidateEmail result, so nothing is sent when a field
            // check failed.
            if (Page.IsValid)
            {
                // This stays null when default credentials are selected.
                NetworkCredential credentials = null;
                if (this.RadioCutomCredentials.Checked)
                {
                    credentials = new NetworkCredential(
                        this.TxtUsername.Text.Trim(),
                        this.TxtPassword.Text.Trim(),
                        this.TxtDomain.Text.Trim());
                }                
                List<string> listTo = new List<string>();
                // The recipient is added untrimmed, even though validation trimmed it.
                listTo.Add(this.TxtEmailTo.Text);

                bool successful = false;
                string exMessage = "";
                try
                {
                    successful = Email.SendEmail(listTo,
                        null,
                        null,
                        this.TxtEmailSubject.Text,
                        this.TxtEmailBody.Text,
                        this.TxtEmailFrom.Text,
                        "",
                        SPContext.Current.Web,
                        null,
                        null,
                        null,
                        null,
                        credentials,
                        this.checkSSL.Checked,
                        null,
                        null,
                        null);
                }
                catch (Exception ex)
                {
                    exMessage = ex.Message;
                }
                // Failure covers both a caught exception and a false return. A false return with
                // no exception yields just "Email was not sent. ".
                if (successful)
                {
                    LiteralSuccessMessage.Text = "The e-mail has been successfully sent.";
                }
                else
                {
                    // Marking the validator invalid shows the send error through the validator's
                    // display.
                    ValidatorEmail.IsValid = false;
                    ValidatorEmail.ErrorMessage = string.Format("Email was not sent. {0}", exMessage);
                }
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // These client-side handlers show or hide the credentials row without a postback.
            RadioDefaultCredentials.Attributes["onclick"] = string.Format("document.getElementById('{0}').style.display = this.checked ? 'none' : '';", rowCredentials.ClientID);
            RadioCutomCredentials.Attributes["onclick"] = string.Format("document.getElementById('{0}').style.display = this.checked ? '' : 'none';", rowCredentials.ClientID);

            // The server sets the starting display from the radio state, so the row's visibility
            // is still correct after a postback.
            rowCredentials.Style[HtmlTextWriterStyle.Display] = RadioDefaultCredentials.Checked ? "none" : "";

            base.OnPreRender(e);        
        }
    }
}
