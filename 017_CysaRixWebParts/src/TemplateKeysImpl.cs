/*
 * Supplies the values for the email template tokens $DAYSLEFT$, $EXPIRATIONDATE$, $TODAY$,
 * $USERLOGIN$ and $USERNAME$ on top of CommonTemplateKey. The alert job fills them through
 * ReplaceKeys, and the tool part lists them through GetKeysString.
 */
using System;
using System.Collections.Generic;
using CysaRix.SharePoint.Common;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace CysaRix.WebParts
{
    internal class TemplateKeysImpl : CommonTemplateKey
    {
        #region Constructors

        public TemplateKeysImpl()
        {
            
        }
        public TemplateKeysImpl(SPWeb web):base (web)
        {
            
        }

        #endregion

        /// <summary>
        /// Days left to the expiration date
        /// </summary>
        public int DaysLeft { get; set; }

        /// <summary>
        /// Expiration Date
        /// </summary>
        public DateTime ExpirationDate { get; set; }

        private SPUser _user;
        /// <summary>
        /// If not specified, the current user will be used.
        /// </summary>
        public SPUser User
        {
            get
            {
                if (null == _user)
                {
                    _user = AccountManager.GetCurrentUser();
                }
                return _user;
            }
            set
            {
                _user = value;
            }
        }

        /// <summary>
        /// Get the keys as a string
        /// </summary>
        /// <returns></returns>
        public static string GetKeysString()
        {
            TemplateKeysImpl keys = new TemplateKeysImpl();
            return keys.ToDisplayString();
        }

        /// <summary>
        /// Build all keys
        /// </summary>
        /// <returns></returns>
        public override Dictionary<string, string> BuildKeys()
        {
            SPWeb currentWeb = base.Web;
            string userLogin = "";
            string userName = "";

            // The display name goes through GetUserNameWithoutDomain and then
            // GetUserNameWithoutFBA. The login goes through GetUserNameWithoutFBA both before and
            // after GetUserNameWithoutDomain. When no user is found, the current login display
            // name fills both tokens.
            SPUser user = null == this.User ? AccountManager.GetCurrentUser() : this.User;
            if (null != user)
            {
                userName = user.Name;
                userName = AccountManager.GetUserNameWithoutDomain(userName);
                userName = AccountManager.GetUserNameWithoutFBA(userName);

                userLogin = AccountManager.GetUserNameWithoutFBA(user.LoginName);
                userLogin = AccountManager.GetUserNameWithoutDomain(userLogin);
                userLogin = AccountManager.GetUserNameWithoutFBA(userLogin);
            }
            else
            {
                userLogin = AccountManager.GetUserLoginDisplayName();
                userName = userLogin;
            }
            // Both dates are formatted for this web with date and time. $TODAY$ uses today's date
            // at midnight, and an ExpirationDate that was never set formats as DateTime.MinValue.
            return new Dictionary<string, string>
                {
                    {"$DAYSLEFT$", DaysLeft.ToString()}, 
                    {"$EXPIRATIONDATE$", SPUtility.FormatDate(currentWeb, ExpirationDate, SPDateFormat.DateTime)}, 
                    {"$TODAY$", SPUtility.FormatDate(currentWeb, DateTime.Today, SPDateFormat.DateTime)}, 
                    {"$USERLOGIN$", userLogin}, 
                    {"$USERNAME$", userName}
                };

        }
    }
}
