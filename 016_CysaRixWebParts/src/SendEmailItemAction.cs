/*
 * Renders the "send email" form button for one list item, pointing at the layouts email page with
 * the list id, item id and return URL. It shows only when the list's email settings are enabled
 * for the display form and the current user passes the send-permission check, and otherwise the
 * matching ribbon button is trimmed.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Utilities;
using System.Web.UI;
using Microsoft.SharePoint.WebControls;
using Microsoft.Web.CommandUI;
using CysaRix.SharePoint.Common;
namespace CysaRix.WebParts
{
    public class SendEmailItemAction : FormButton
    {
        protected override void OnLoad(EventArgs args)
        {
            base.OnLoad(args);
            this.Text = CysaRix.WebParts.Resources.RunTime.CysaRix_Email.Action_SendEmail;
            this.ImageUrl = "/_layouts/images/CysaRix.WebParts/Email/email_16.png";

            string url = string.Format("?List={0}&ID={1}", SPHttpUtility.UrlKeyValueEncode(ListId.ToString()), SPHttpUtility.UrlKeyValueEncode(ItemId.ToString()));
            // Falls back to the current request URL, so the email page can return the user to
            // where they started.
            string source = (string.IsNullOrEmpty(RedirectUrl) ? Page.Request.Url.AbsoluteUri : RedirectUrl);
            if (!string.IsNullOrEmpty(source))
            {
                url = url + "&Source=" + SPHttpUtility.UrlKeyValueEncode(source);
            }

            string page = Utility.IsSharePoint2010 ? "SendEmailV4.aspx" : "SendEmail.aspx";
            NavigateUrl = SPUrlUtility.CombineUrl(Web.ServerRelativeUrl, "/_layouts/CysaRix.WebParts/Emailing/" + page + url);

            Boolean isVisible = false;
            if (List != null)
            {
                ListEmailSettings settings = ListEmailSettings.LoadSettings(List);
                Boolean showSettngs = (settings.Enabled && settings.ShowOnItemDisplayForm);

                SPRibbon ribbon = SPRibbon.GetCurrent(Page);
                if (!showSettngs && ribbon != null)
                    ribbon.TrimById("CysaRix.Emailing.Ribbon.SendEmail.Button");
                // Visibility needs both the settings flags and the permission check, so disabled
                // settings hide the button even from site admins.
                isVisible = showSettngs && settings.DoesUserHavePermissionsToSendEmail();
            }
            Visible = isVisible;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Visible is decided in OnLoad, so the client flag is registered only for a button
            // that will actually render.
            if (Visible)
            {
                Page.ClientScript.RegisterStartupScript(typeof(SendEmailItemAction), "SendEmailItemAction", "window.Emailing_RibbonSendEmailEnabled=true;", true); 
            }
        }
    }
}
