/*
 * Renders a password-expiry notice for the signed-in user, or redirects them to a password change
 * page, once their directory password is close to expiring. The directory connection comes from
 * the web's stored settings, loaded lazily by Settings, while the grace period, behaviour, change
 * address and message template are per-part properties that fall back to the Constants defaults.
 * CreateChildControls makes the decision; RenderContents separately shows users who can manage the
 * web a link to configure the part when the domain or account name is missing.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls.WebParts;
using System.ComponentModel;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using CysaRix.License;
using CysaRix.SharePoint.Common;
using CysaRix.SharePoint.Common.AD;
using CysaRix.WebParts.PasswordExpiration.Resources.RunTime;

namespace CysaRix.WebParts
{
    internal static class Constants
    {
        /// <summary>
        /// Warnings start when fewer than this many days remain.
        /// </summary>
        public const int DEFAULT_GracePeriod = 14;
        public const WarningPeriodBehavior DEFAULT_WarningPeriodBehavior = WarningPeriodBehavior.ShowWarningMessage;
        public const string DEFAULT_PasswordChangeUrl = "/_layouts/CysaRix.WebParts/ChangePassword.aspx";
        /// <summary>
        /// $DAYSLEFT$ is a template key replaced by TemplateKeysImpl.ReplaceKeys; the link points
        /// at the same page as DEFAULT_PasswordChangeUrl.
        /// </summary>
        public const string DEFAULT_WarningMessage = "\r\nYour password will be expiring in $DAYSLEFT$ day(s). Please click <a href=\"/_layouts/CysaRix.WebParts/ChangePassword.aspx\">here</a> to change your password.";
    }

    public enum WarningPeriodBehavior
    {
        /// <summary>
        /// Stored in view state as its int value by the property setter below.
        /// </summary>
        ShowWarningMessage = 0,
        RedirectToPasswordChangePage = 1,
    }


    [ToolboxItem(false)]
    public class PasswordExpirationWebPart : CommonWebPart
    {
        internal const int PRODUCT_MajorVersion = 2;
        /// <summary>
        /// Paired with PRODUCT_MajorVersion to look up this part's ProductInfo.
        /// </summary>
        internal static readonly Guid PRODUCT_Guid = new Guid("0ca5252c-88d1-4915-92f5-40cc71315a2c");

        private ProductInfo _productInfo;
        private PasswordExpirationSettings _settings;

        #region Properties

        [Browsable(true), Description("Number of days before password expires to notify user."), Personalizable(PersonalizationScope.Shared),
         WebBrowsable(false)]
        public int GracePeriod
        {
            // Unset properties read their Constants default instead of being stored, so the
            // default applies until a value is assigned.
            get { return (int)(ViewState["GracePeriod"] ?? Constants.DEFAULT_GracePeriod); }
            set { ViewState["GracePeriod"] = value; }
        }

        [Browsable(true), Description("Web Part bahavior when user's password is about to expire."), Personalizable(PersonalizationScope.Shared),
        DefaultValue((int)Constants.DEFAULT_WarningPeriodBehavior), WebBrowsable(false)]
        public WarningPeriodBehavior WarningPeriodBehavior
        {
            // The setter stores an int and the fallback is the enum itself; both unbox to the enum
            // because its underlying type is int.
            get { return (WarningPeriodBehavior)(ViewState["WarningPeriodBehavior"] ?? Constants.DEFAULT_WarningPeriodBehavior); }
            set { ViewState["WarningPeriodBehavior"] = (int)value; }
        }

        [Browsable(true), Description("Password Change URL."), Personalizable(PersonalizationScope.Shared),
         DefaultValue(Constants.DEFAULT_PasswordChangeUrl),
         WebBrowsable(false)]
        public string PasswordChangeUrl
        {
            get { return (string)(ViewState["PasswordChangeUrl"] ?? Constants.DEFAULT_PasswordChangeUrl); }
            set { ViewState["PasswordChangeUrl"] = value; }
        }
        
        [Browsable(true), Personalizable(PersonalizationScope.Shared),
        Description("Warning Message."), WebBrowsable(false),
        DefaultValue(Constants.DEFAULT_WarningMessage)]
        public string WarningMessage
        {
            get { return (string)(ViewState["WarningMessage"] ?? Constants.DEFAULT_WarningMessage); }
            set { ViewState["WarningMessage"] = value; }
        }

        #endregion Properties

        protected override void CreateChildControls()
        {
            string message = "";
            if (AccountManager.IsAuthorizedAccess())
            {
                PasswordExpirationSettings settings = this.Settings;

                DateTime? dtExpiration = null;
                // dtExpiration stays null unless the lookup completes and assigns a date, in which
                // case nothing is shown.
                TryCatch.RunWithoutException(() => dtExpiration = ADHelper.GetPasswordExpirationDate(
                                                                        settings.Domain,
                                                                        settings.AdminName, settings.AdminPassword));
                if (dtExpiration.HasValue)
                {
                    int daysLeft = ADHelper.GetPasswordExpirationDaysLeft(dtExpiration.Value);
                    // Both bounds are strict: with a grace period of 14, 13 days left triggers the
                    // warning, while 14 days or 0 days left do not.
                    if (0 < daysLeft && daysLeft < this.GracePeriod)
                    {
                        switch (this.WarningPeriodBehavior)
                        {
                            case WarningPeriodBehavior.ShowWarningMessage:
                                {
                                    TemplateKeysImpl tmplKeys = new TemplateKeysImpl
                                    {
                                        DaysLeft = daysLeft,
                                        ExpirationDate = dtExpiration.Value,
                                    };

                                    // Fills in the template keys, such as the days left and the
                                    // expiry date, in the configured message.
                                    message = tmplKeys.ReplaceKeys(this.WarningMessage);
                                    message += "<br/>";
                                }
                                break;
                            case WarningPeriodBehavior.RedirectToPasswordChangePage:
                                // Redirecting is skipped in design and preview views and when the
                                // query string has noredirect=1, so the page can still be edited
                                // or reached.
                                if (!this.IsInDesignView() && !this.IsInPreviewView() && this.Page.Request.QueryString["noredirect"] != "1")
                                {
                                    string password_change_url = this.PasswordChangeUrl;
                                    // An empty change address turns the redirect into no action,
                                    // leaving an empty notice.
                                    if (!string.IsNullOrEmpty(password_change_url))
                                    {
                                        this.Page.Response.Redirect(password_change_url);
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            // A literal is always added, empty when no warning applies, so the part renders even
            // when nothing is due.
            this.Controls.Add(new LiteralControl(message));
        }

        protected override ProductInfo ProductInfo
        {
            get
            {
                // Looked up once per instance and reused for later reads.
                if (_productInfo == null)
                {
                    _productInfo = GetProductInfo();
                }

                return _productInfo;
            }
        }

        protected override CommonToolPart CreateToolPart()
        {
            var toolPart = new PasswordExpirationToolPart();
            return toolPart;
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            base.RenderContents(writer);

            // The configuration hint is shown only on a live page, and only to users with
            // ManageWeb permission.
            if (!IsStandalone && !DesignMode)
            {
                SPWeb web = SPContext.Current.Web;
                if (web.DoesUserHavePermissions(SPBasePermissions.ManageWeb))
                {
                    // Missing domain or account name means the expiry lookup cannot work, so the
                    // hint appears until both are set.
                    if (string.IsNullOrEmpty(Settings.Domain) || string.IsNullOrEmpty(Settings.AdminName))
                    {
                        // Builds a client-script link that opens the tool pane for this part in
                        // edit display mode.
                        String writePropertiesPageLink = "javascript:MSOTlPn_ShowToolPane2Wrapper('" +
                            WebPartManager.EditDisplayMode.Name + "', '129', '" + this.ID + "')";
                        string message = "<img src=\"/_layouts/images/CysaRix.WebParts/PasswordExpiration/help.gif\" alt=\"\" style=\"margin-bottom:-3px;\"/>&nbsp;<a href=\"" + writePropertiesPageLink + "\">Open the tool pane</a> to configure this web part.";
                        writer.Write(message);
                        writer.Write("<br/>");
                    }
                }
            }
        }

        internal static ProductInfo GetProductInfo()
        {
            return ProductInfo.GetProductInfo(PRODUCT_Guid, PRODUCT_MajorVersion);
        }

        internal PasswordExpirationSettings Settings
        {
            get
            {
                // Loaded on first use and cached, so CreateChildControls and RenderContents share
                // one copy during a request.
                if (_settings == null)
                {
                    _settings = WebCustomSettings<PasswordExpirationSettings>.GetCurrent();
                }
                return _settings;
            }
        }
    }
}
