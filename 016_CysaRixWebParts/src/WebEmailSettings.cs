using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using System.DirectoryServices.AccountManagement;
using System.Net;
using CysaRix.WebParts.Resources.RunTime;
using CysaRix.SharePoint.Common;
using CysaRix.SharePoint.Common.AD;

namespace CysaRix.WebParts
{
    public class WebEmailSettings :  WebCustomSettings<WebEmailSettings>
    {
        #region Settings

        public enum ESendEmailToDLMode
        {
            DlAddress,
            DlMembers
        }
        private const string PROPERTY_EmailToDL = "EmailToDL";

        public enum EAdAccountType
        {
            AppPoolAccount,
            Specified,
        }

        private const string PROPERTY_Domain = "Domain";
        private const string PROPERTY_ADAccount = "ADAccount";
        private const string PROPERTY_UserName = "UserName";
        private const string PROPERTY_UserPassword = "UserPassword";

        private const string PROPERTY_Smtp = "Smtp";
        private const string PROPERTY_SmtpServer = "SmtpServer";
        private const string PROPERTY_SmtpPort = "SmtpPort";
        private const string PROPERTY_SmtpTimeout = "SmtpTimeout";
        private const string PROPERTY_SmtpAccount = "SmtpAccount";
        private const string PROPERTY_SmtpDomain = "SmtpDomain";
        private const string PROPERTY_SmtpUserName = "SmtpUserName";
        private const string PROPERTY_SmtpUserPassword = "SmtpUserPassword";
        private const string PROPERTY_SmtpEnableSsl = "SmtpEnableSsl";
        
        public enum ESmtpSettings
        {
            Default,
            Specified
        }

        public ESendEmailToDLMode EmailToDL
        {
            get { return (ESendEmailToDLMode)GetIntPropertyValue(PROPERTY_EmailToDL); }
            set { SetIntPropertyValue(PROPERTY_EmailToDL, (int)value); }
        }

        #region AD DL Settings

        public string Domain
        {
            get { return GetPropertyValue(PROPERTY_Domain); }
            set { SetPropertyValue(PROPERTY_Domain, value); }
        }

        public EAdAccountType ADAccount
        {
            get { return (EAdAccountType)GetIntPropertyValue(PROPERTY_ADAccount); }
            set { SetIntPropertyValue(PROPERTY_ADAccount, (int)value); }
        }

        public string UserName
        {
            get { return GetPropertyValue(PROPERTY_UserName); }
            set { SetPropertyValue(PROPERTY_UserName, value); }
        }

        public string UserPassword
        {
            get 
            {
                string password = GetPropertyValue(PROPERTY_UserPassword);
                if (!string.IsNullOrEmpty(password))
                {
                    password = ADSecureString.Decrypt(password);
                }
                return password;
            }
            set 
            {
                if (!string.IsNullOrEmpty(value))
                {
                    value = ADSecureString.Encrypt(value);
                }

                SetPropertyValue(PROPERTY_UserPassword, value); 
            }
        }

        #endregion

        #region SMTP settings

        public ESmtpSettings Smtp
        {
            get { return (ESmtpSettings)GetIntPropertyValue(PROPERTY_Smtp); }
            set { SetIntPropertyValue(PROPERTY_Smtp, (int)value); }
        }

        public string SmtpServer
        {
            get { return GetPropertyValue(PROPERTY_SmtpServer); }
            set { SetPropertyValue(PROPERTY_SmtpServer, value); }
        }

        public int? SmtpPort
        {
            get
            {
                string val = GetPropertyValue(PROPERTY_SmtpPort);
                int? IntVal = null;

                if (!string.IsNullOrEmpty(val))
                {
                    int value = ConvertUtility.ConvertStringToInteger(val, -1);
                    if (0 <= value)
                        IntVal = value;
                }                
                return IntVal;
            }
            set
            {
                string val = !value.HasValue ? null : ConvertUtility.ConvertIntegerToString(value.Value);
                SetPropertyValue(PROPERTY_SmtpPort, val);
            }
        }

        public int? SmtpTimeout
        {
            get
            {
                string val = GetPropertyValue(PROPERTY_SmtpTimeout);
                int? IntVal = null;

                if (!string.IsNullOrEmpty(val))
                {
                    int value = ConvertUtility.ConvertStringToInteger(val, -1);
                    if (0 <= value)
                        IntVal = value;
                }
                return IntVal;
            }
            set
            {
                string val = !value.HasValue ? null : ConvertUtility.ConvertIntegerToString(value.Value);
                SetPropertyValue(PROPERTY_SmtpTimeout, val);
            }
        }

        public EAdAccountType SmtpAccount
        {
            get { return (EAdAccountType)GetIntPropertyValue(PROPERTY_SmtpAccount); }
            set { SetIntPropertyValue(PROPERTY_SmtpAccount, (int)value); }
        }

        public string SmtpDomain
        {
            get { return GetPropertyValue(PROPERTY_SmtpDomain); }
            set { SetPropertyValue(PROPERTY_SmtpDomain, value); }
        }

        public string SmtpUserName
        {
            get { return GetPropertyValue(PROPERTY_SmtpUserName); }
            set { SetPropertyValue(PROPERTY_SmtpUserName, value); }
        }

        public string SmtpUserPassword
        {
            get
            {
                string password = GetPropertyValue(PROPERTY_SmtpUserPassword);
                if (!string.IsNullOrEmpty(password))
                {
                    password = ADSecureString.Decrypt(password);
                }
                return password;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    value = ADSecureString.Encrypt(value);
                }

                SetPropertyValue(PROPERTY_SmtpUserPassword, value);
            }
        }

        public bool SmtpEnableSsl
        {
            get { return GetBoolPropertyValue(PROPERTY_SmtpEnableSsl); }
            set { SetBoolPropertyValue(PROPERTY_SmtpEnableSsl, value); }
        }

        #endregion

        #endregion

        #region Validate and other methods

        bool DebugMode
        {
            get
            {
                return
#if DEBUG      
                true;
#else
                false;
#endif
            }
        }

        internal bool Validate(out string errorMessage)
        {
            bool valid = true;
            errorMessage = "";

            if (this.EmailToDL == ESendEmailToDLMode.DlMembers)
            {
                // AD settings are valid
                if ( string.IsNullOrEmpty(Domain) )
                {
                    valid = false;
                    errorMessage = CysaRix_Email.Error_DomainShouldBeSpecified;
                }
                else
                {
                    SecurityUtility.RunWithElevatedPrivileges(() =>
                    {
                        bool connected = false;
                        using (PrincipalContext context = CreatePrincipalContext(out connected))
                        {
                            valid = connected;
                        }
                    });

                    if( !valid )
                        errorMessage = CysaRix_Email.Error_FailedToConnect;
                }
            }

            // SMTP server settings are valid
            if (this.Smtp == ESmtpSettings.Specified)
            {
                if (string.IsNullOrEmpty(SmtpServer))
                {
                    valid = false;
                    errorMessage = CysaRix_Email.Error_SmtpServerShouldBeSpecified;
                }
            }

            return valid;
        }

        #region CreatePrincipalContext

        internal PrincipalContext CreatePrincipalContext(out bool valid)
        {
            PrincipalContext context = null;
            switch (ADAccount)
            {
                case EAdAccountType.AppPoolAccount:
                    try
                    {
                        context = new PrincipalContext(ContextType.Domain,
                            Domain,
                            null,
                            ContextOptions.Negotiate | ContextOptions.Sealing); // AppPool credentials
                    }
                    catch { }
                    break;
                case EAdAccountType.Specified:
                    try
                    {
                        context = new PrincipalContext(ContextType.Domain,
                            Domain,
                            null,
                            ContextOptions.Negotiate | ContextOptions.Sealing,
                            UserName,
                            UserPassword); // Credentials specified in the Wp settings
                    }
                    catch { }
                    break;
                default:
                    throw new NotSupportedException();
            }

            valid = false;
            if (context != null)
            {
                valid = ADHelper.ValidatePrincipal(context);
            }
            return context;
        }

        #endregion

        public List<string> GetDLMembersEmails(string dlName, out bool success)
        {
            bool result = false;
            List<string> emails = new List<string>();

            SecurityUtility.RunWithElevatedPrivileges(() =>
            {
                bool valid = false;
                using (PrincipalContext context = CreatePrincipalContext(out valid))
                {
                    if (valid)
                    {
                        GroupPrincipal group = GroupPrincipal.FindByIdentity(context, dlName);
                        if (group != null)
                        {
                            PrincipalSearchResult<Principal> principalCollection = group.GetMembers(true);
                            if (principalCollection != null)
                            {
                                result = true;
                                
                                foreach (Principal p in principalCollection)
                                {
                                    UserPrincipal user = p as UserPrincipal;
                                    if (user != null && !string.IsNullOrEmpty(user.EmailAddress))
                                    {
                                        emails.Add(user.EmailAddress);
                                    }
                                }
                            }
                            
                        }

                    }
                    
                }
            });
            
            success = result;
            return emails;
        }

        public void TraceLog(string format, params object[] args)
        {
            if (DebugMode)
            {
                string message = string.Format(format, args == null ? new object[] { } : args);
                LogWriter.WriteToLog("CysaRix Email", message);
            }
        }

        internal NetworkCredential GetCredentials()
        {
            NetworkCredential credentials = null;
            if (this.Smtp == ESmtpSettings.Specified &&
                this.SmtpAccount == EAdAccountType.Specified)
            {
                credentials = new NetworkCredential(this.SmtpUserName, this.SmtpUserPassword, this.SmtpDomain);
            }
            return credentials;
        }

        #endregion
        
        #region WebCustomSettings

        protected override string KEY
        {
            get { return "_CysaRix_Emailing_"; }
        }

        Dictionary<string, string> _defaultValues;

        protected override Dictionary<string, string> DefaultValues
        {
            get
            {
                if (_defaultValues == null)
                {
                    _defaultValues = new Dictionary<string, string>();
                    _defaultValues.Add(PROPERTY_EmailToDL, GetValueStringRepresentative((int)ESendEmailToDLMode.DlAddress));
                    _defaultValues.Add(PROPERTY_Domain, "");
                    _defaultValues.Add(PROPERTY_ADAccount, GetValueStringRepresentative((int)EAdAccountType.AppPoolAccount));
                    _defaultValues.Add(PROPERTY_UserName, "");
                    _defaultValues.Add(PROPERTY_UserPassword, "");

                    _defaultValues.Add(PROPERTY_Smtp, GetValueStringRepresentative((int)ESmtpSettings.Default));
                    _defaultValues.Add(PROPERTY_SmtpServer, "");
                    _defaultValues.Add(PROPERTY_SmtpPort, "");
                    _defaultValues.Add(PROPERTY_SmtpTimeout, "100");
                    _defaultValues.Add(PROPERTY_SmtpAccount, GetValueStringRepresentative((int)EAdAccountType.AppPoolAccount));
                    _defaultValues.Add(PROPERTY_SmtpDomain, "");
                    _defaultValues.Add(PROPERTY_SmtpUserName, "");
                    _defaultValues.Add(PROPERTY_SmtpUserPassword, "");
                    _defaultValues.Add(PROPERTY_SmtpEnableSsl, GetValueStringRepresentative(false));
                }
                return _defaultValues;
            }
        }

        #endregion
    }
}
