/*
 * Holds the per-web settings for the password-expiration feature, read and written through the
 * base class's GetPropertyValue and SetPropertyValue under the property names below, with defaults
 * built on first use. The administrator password is encrypted before it is stored and decrypted
 * when it is read. The domain and administrator credentials feed CreateAdminPrincipal, which both
 * Validate and the alert job use to reach the directory. Validate adds checks for the domain, the
 * administrator name and a working administrator account on top of the base validation.
 */
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using CysaRix.SharePoint.Common;
using CysaRix.SharePoint.Common.AD;
using CysaRix.WebParts.PasswordExpiration.Resources.RunTime;

namespace CysaRix.WebParts
{
    public class PasswordExpirationSettings : WebCustomSettings<PasswordExpirationSettings>
    {
        #region Constants

        /// <summary>
        /// These are the property names under which each value is stored through the base class.
        /// </summary>
        private const string PROPERTY_Domain = "Domain";

        private const string PROPERTY_AdminName = "AdminName";

        private const string PROPERTY_AdminPassword = "AdminPassword";

        private const string PROPERTY_GracePeriod = "GracePeriod";
        private const int PROPERTY_DEFAULT_GracePeriod = 14;

        private const string PROPERTY_EmailFrom = "EmainFrom";
        private const string PROPERTY_DEFAULT_EmailFrom = "noreply@companyname.com";

        private const string PROPERTY_EmailSubject = "EmailSubject";
        private const string PROPERTY_DEFAULT_EmailSubject = "Your password is about to expire!";

        private const string PROPERTY_EmailBody = "EmailBody";
        /// <summary>
        /// {0} appears twice, as the link target and as the link text, and is filled with the
        /// change-password page URL. $DAYSLEFT$ is left in place for TemplateKeysImpl to replace
        /// when each email is built.
        /// </summary>
        private const string PROPERTY_DEFAULT_EmailBody_Format = "<p>Greetings!</p>\r\n" +
                                                                 "<p>Your password will be expiring in $DAYSLEFT$ day(s).  Please go to the following link to change your password:</p>\r\n" +
                                                                 "<p><a href=\"{0}\" title=\"Change Password\">{0}</a></p>\r\n" +
                                                                 "<p>You cannot reply to this email.<p>";

        /// <summary>
        /// This name has a default entry, but no property on this class reads or writes it.
        /// </summary>
        private const string PROPERTY_EmailContent = "EmailContent";

        private const string PROPERTY_EmailBcc = "EmailBcc";
        private const string PROPERTY_DEFAULT_EmailBcc = "";

        #endregion

        #region Properties

        public string Domain
        {
            get { return GetPropertyValue(PROPERTY_Domain); }
            set { SetPropertyValue(PROPERTY_Domain, value); }
        }
        public string AdminName
        {
            get { return GetPropertyValue(PROPERTY_AdminName); }
            set { SetPropertyValue(PROPERTY_AdminName, value); }
        }
        /// <summary>
        /// Empty values pass through unencrypted in both directions, so an unset password reads
        /// back as empty.
        /// </summary>
        public string AdminPassword
        {
            get
            {
                string pass = GetPropertyValue(PROPERTY_AdminPassword);
                if (false == string.IsNullOrEmpty(pass))
                {
                    pass = ADSecureString.Decrypt(pass);

                }
                return pass;
            }
            set
            {
                if (false == string.IsNullOrEmpty(value))
                {
                    value = ADSecureString.Encrypt(value);
                }
                SetPropertyValue(PROPERTY_AdminPassword, value);
            }
        }

        public int GracePeriod
        {
            // The stored text is converted with 14 passed as the default, and the setter stores
            // the number back as text.
            get { return ConvertUtility.ConvertStringToInteger(GetPropertyValue(PROPERTY_GracePeriod), PROPERTY_DEFAULT_GracePeriod); }
            set { SetPropertyValue(PROPERTY_GracePeriod, ConvertUtility.ConvertIntegerToString(value)); }
        }


        public string EmailFrom
        {
            get { return GetPropertyValue(PROPERTY_EmailFrom); }
            set { SetPropertyValue(PROPERTY_EmailFrom, value); }
        }
        public string EmailBcc
        {
            get { return GetPropertyValue(PROPERTY_EmailBcc); }
            set { SetPropertyValue(PROPERTY_EmailBcc, value); }
        }
        public string EmailSubject
        {
            get { return GetPropertyValue(PROPERTY_EmailSubject); }
            set { SetPropertyValue(PROPERTY_EmailSubject, value); }
        }
        public string EmailBody
        {
            get { return GetPropertyValue(PROPERTY_EmailBody); }
            set { SetPropertyValue(PROPERTY_EmailBody, value); }
        }

        #endregion

        /// <summary>
        /// Any exception while creating or validating the context is swallowed and leaves isValid
        /// false. The returned context may be null or may be one that failed validation, and the
        /// caller disposes it.
        /// </summary>
        public PrincipalContext CreateAdminPrincipal(out bool isValid)
        {
            PrincipalContext result = null;
            isValid = false;
            try
            {
                result = ADHelper.CreateAdminPrincipal(Domain, AdminName, AdminPassword);
                isValid = ADHelper.ValidatePrincipal(result);
            }
            catch
            {
            }
            return result;
        }

        #region Override base definitions

        /// <summary>
        /// This key string is handed to the base class for this settings type.
        /// </summary>
        protected override string KEY
        {
            get { return "_CysaRix_PasswordExpiration_"; }
        }

        private Dictionary<string, string> _defaultValues;
        /// <summary>
        /// Built once per instance on first access. The default email body depends on this web's
        /// URL, because its link points at the change-password page under the web's _layouts
        /// folder.
        /// </summary>
        protected override Dictionary<string, string> DefaultValues
        {
            get
            {
                if (_defaultValues == null)
                {
                    _defaultValues = new Dictionary<string, string>();

                    _defaultValues.Add(PROPERTY_Domain, "");
                    _defaultValues.Add(PROPERTY_AdminName, "");
                    _defaultValues.Add(PROPERTY_AdminPassword, "");

                    _defaultValues.Add(PROPERTY_GracePeriod, ConvertUtility.ConvertIntegerToString(PROPERTY_DEFAULT_GracePeriod));
                    _defaultValues.Add(PROPERTY_EmailFrom, PROPERTY_DEFAULT_EmailFrom);
                    _defaultValues.Add(PROPERTY_EmailBcc, "");
                    _defaultValues.Add(PROPERTY_EmailSubject, PROPERTY_DEFAULT_EmailSubject);

                    string siteUrl = SPUrlUtility.CombineUrl(base.Web.Url, "/_layouts/CysaRix.WebParts/ChangePassword.aspx");
                    string emailBody = string.Format(PROPERTY_DEFAULT_EmailBody_Format, siteUrl);
                    _defaultValues.Add(PROPERTY_EmailBody, emailBody);
                    _defaultValues.Add(PROPERTY_EmailContent, "");
                }
                return _defaultValues;
            }
        }

        /// <summary>
        /// Runs only after the base validation passes. It then resets IsValid and sets it back to
        /// true only when the domain and administrator name are present and the account validates;
        /// the first failing check sets ErrorMessage and stops.
        /// </summary>
        public override void Validate()
        {
            base.Validate();
            if (IsValid)
            {
                IsValid = false;
                if (string.IsNullOrEmpty(Domain))
                {
                    ErrorMessage = CysaRix_PasswordExpiration.Error_DomainShouldBeSpecified;
                    return;
                }
                if (string.IsNullOrEmpty(AdminName))
                {
                    ErrorMessage = CysaRix_PasswordExpiration.Error_AdminNameShouldBeSpecified;
                    return;
                }
                bool isValidPrincipal;
                // The account check runs through SecurityUtility.RunWithElevatedPrivileges, the
                // same wrapper the alert job uses for its lookups.
                SecurityUtility.RunWithElevatedPrivileges(delegate
                    {
                        using (this.CreateAdminPrincipal(out isValidPrincipal))
                        {
                            if (isValidPrincipal == false)
                            {
                                ErrorMessage = CysaRix_PasswordExpiration.Error_AdminAccountIsNotValid;
                            }
                            else
                            {
                                IsValid = true;
                            }
                        }
                    });
            }
        }
        #endregion
    }
}
