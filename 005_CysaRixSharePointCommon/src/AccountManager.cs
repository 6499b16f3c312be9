using System;
using Microsoft.SharePoint;
using System.Web;
using System.Web.Security;
using CysaRix.SharePoint.Common.AD;

namespace CysaRix.SharePoint.Common
{
    /// <summary>
    /// Helper class for working with SharePoint user accounts, on different authentication providers 
    /// (Windows, FBA, FBA_AD, FBA_SQL), including fixing the common problems.
    /// </summary>
    public class AccountManager
    {
        /// <summary>
        /// Lists the known and unkown membership authentication provider types (possible authentications).
        /// </summary>
        public enum MembershipProviderType
        {
            /// <summary>
            /// Windows (NTLM/Kerberos based) authentication.
            /// </summary>
            Windows, 
            /// <summary>
            /// LDAP (LdapMembershipProvider) authentication.
            /// </summary>
            LDAP, 
            /// <summary>
            /// Active Directory (ActiveDirectoryMembershipProvider) authentication.
            /// </summary>
            AD,
            /// <summary>
            /// SQL (SqlMembershipProvider) authentication.
            /// </summary>
            SQL, 
            /// <summary>
            /// Unknown (not FBA-AD, FBA-SQL, FBA-LDAP, or Windows-based) authentication.
            /// </summary>
            Others
        };

        /// <summary>
        /// Gets the currently logged on user (if any).
        /// </summary>
        /// <returns>The <see cref="SPUser"/> object instance if the user is logged-in, otherwise it returns, null</returns>
        public static SPUser GetCurrentUser()
        {
            // Outside a SharePoint request, or without a current web, this returns null instead of
            // throwing.
            SPUser user = null;
           
            if( SPContext.Current != null && SPContext.Current.Web != null )
            {
                user = SPContext.Current.Web.CurrentUser;
            }                      
            
            return user;
        }

        /// <summary>
        /// Determines whether the user have logged on, in the current page scope.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if user have logged on, in the current page scope; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsAuthorizedAccess()
        {
            // This throws when there is no HttpContext, for example in a timer job or a console
            // run.
            System.Security.Principal.IPrincipal principal = HttpContext.Current.User;
            bool res = ( principal != null && principal.Identity.IsAuthenticated );
            return res;
        }

        /// <summary>
        /// Determines whether the name of the user contains FBA account name.
        /// </summary>
        /// <remarks>
        /// If the user name has a ':' in it, such as "i:0#.m|Membership|administrator", or "i:0#.w|SP2007-SE\Administrator" 
        /// than it must be a form of background authentication (such as FBA_AD, or FBA_SQL).
        /// </remarks>
        /// <param name="userName">Name of the user.</param>
        /// <returns>
        /// 	<c>true</c> if [contains FBA account name] [the specified user name]; otherwise, <c>false</c>.
        /// </returns>
        public static bool DoesUserNameContainsFBAAccountName( string userName )
        {
            bool res = ( -1 != userName.IndexOf( ':' ) );
            return res;
        }

        /// <summary>
        /// Gets the name of the user without FBA account name.
        /// </summary>
        /// <remarks>
        /// There could be some cases, where, the user name has strange formatting, such as 
        /// "i:0#.m|Membership|administrator" or "i:0#.w|SP2007-SE\Administrator", and more.
        /// I that cases, such as user names need to have their "FBA account name" extracted.
        /// </remarks>
        /// <param name="userFullName">Full name of the user.</param>
        /// <returns>A new user name without its "FBA account name" part.</returns>
        public static string GetUserNameWithoutFBA( string userFullName )
        {
            string accountName = userFullName;
            if( DoesUserNameContainsFBAAccountName( accountName ) )
            {
                // Only the text after the last pipe is kept. For example, "i:0#.m|Membership|aaa"
                // becomes "aaa", and "i:0#.w|SP2007-SE\Administrator" becomes
                // "SP2007-SE\Administrator".
                int pos = accountName.LastIndexOf( '|' );
                if( -1 != pos ) accountName = accountName.Substring( pos + 1 );
            }

            return accountName;
        }

        /// <summary>
        /// Determines whether the user login name contains domain and account parts.
        /// </summary>
        /// <param name="loginName">The user login name (in form of "domain\account").</param>
        /// <param name="domain">The found domain name, or an empty string, if login name value was invalid.</param>
        /// <param name="account">The found account name, or an empty string, if login name value was invalid.</param>
        /// <returns>
        /// 	<c>true</c> if [login name contains only domain and account parts] [the specified login name]; otherwise, <c>false</c>.
        /// </returns>
        public static bool ParseWindowLogin( string loginName, out string domain, out string account )
        {
            bool res = false;
            domain = "";
            account = "";

            if( !String.IsNullOrEmpty( loginName ) )
            {
                // The claims prefix is stripped first, so "i:0#.w|DOM\acc" still yields domain
                // "DOM" and account "acc".
                loginName = GetUserNameWithoutFBA( loginName );
                string[] parts = loginName.Split( new char[] { '\\' } );
                // Exactly one backslash is required. Inputs such as "a\b\c" or a name with no
                // backslash return false and leave both out values empty.
                if( 2 == parts.Length ) 
                {
                    domain = parts[0];
                    account = parts[1];
                    res = ( !String.IsNullOrEmpty( domain ) && !String.IsNullOrEmpty( account ) );
                }
            }

            return res;
        }

        /// <summary>
        /// Gets the name of the user without domain.
        /// </summary>
        /// <param name="userFullName">Full name of the user.</param>
        /// <returns>The user account name without domain, if the user name was in "domain\account" format, otherwise the original user name value.</returns>
        public static string GetUserNameWithoutDomain( string userFullName )
        {
            string accountName = userFullName;
            string domain;
            string account;
            if( ParseWindowLogin( userFullName, out domain, out account ) )
            {
                // When the parse fails, the original input is returned unchanged, including any
                // claims prefix it had.
                accountName = account;
            }

            return accountName;
        }

        /// <summary>
        /// Gets the user login name.
        /// </summary>
        /// <returns>User login name.</returns>
        public static string GetUserLoginName()
        {
            string user = "";
            if( IsAuthorizedAccess() )
            {
                SPUser spUser = GetCurrentUser();
                // When there is no SPUser, for example in a non-SharePoint context, the raw
                // identity name of the authenticated principal is used instead.
                if( null == spUser )
                {
                    System.Security.Principal.IPrincipal principal = HttpContext.Current.User;
                    if( principal != null ) user = principal.Identity.Name;
                }
                else
                {
                    // login name can be something like:
                    // SHAREPOINT\system
                    // i:0#.w|SP2007-SE\Administrator
                    // i:0#.m|Membership|aaa
                    user = spUser.LoginName;
                }
            }

            // An empty string is returned for anonymous requests, so callers never get null from
            // this method.
            return user;
        }


        /// <summary>
        /// Gets the user login display name.
        /// </summary>
        /// <remarks>
        /// If the user login name is in form of "domain\account", the "domain\" part will be removed.
        /// If the user login name contains "FBA account name", it will be removed.
        /// </remarks>
        /// <returns>User name in form of "account".</returns>
        public static string GetUserLoginDisplayName()
        {
            string accountName = GetUserLoginName();

            // The domain is stripped before the claims prefix. Because ParseWindowLogin already
            // drops that prefix, "i:0#.w|DOM\acc" still ends up as "acc".
            accountName = GetUserNameWithoutDomain( accountName );
            accountName = GetUserNameWithoutFBA( accountName );

            return accountName;
        }

        /// <summary>
        /// Gets the user login display name.
        /// </summary>
        /// <remarks>
        /// If the user login name is in form of "domain\account", the "domain\" part will be removed.
        /// If the user login name contains "FBA account name", it will be removed.
        /// </remarks>
        /// <param name="user">The SPUser instance.</param>
        /// <returns>User name in form of "account".</returns>
        /// <exception cref="ArgumentNullException"><para>One of parameters has a null value.</para></exception>
        public static string GetUserLoginDisplayName( SPUser user )
        {
            if( null == user ) throw new ArgumentNullException( "user" );
            
            string accountName = GetUserNameWithoutDomain( user.LoginName );
            accountName = GetUserNameWithoutFBA( accountName );

            return accountName;
        }

        /// <summary>
        /// Gets the type of the membership provider.
        /// </summary>
        /// <remarks>
        /// This method is useful when you need to identify what authentication is user using 
        /// by default (Windows Authentication, LDAP (LdapMembershipProvider), AD (ActiveDirectoryMembershipProvider),
        /// or SQL (SqlMembershipProvider).
        /// </remarks>
        /// <param name="membershipUser">The requested membership user.</param>
        /// <returns>
        /// The <see cref="MembershipProviderType"/>.
        /// </returns>
        public static MembershipProviderType GetMembershipProviderType( out MembershipUser membershipUser )
        {
            membershipUser = null;

            MembershipProviderType type = MembershipProviderType.Others;

            string loginName = GetUserLoginName();

            // This split runs on the raw login name, so a claims Windows login such as
            // "i:0#.w|DOM\acc" also has two parts and is reported as Windows.
            string[] parts = loginName.Split( new char[] { '\\' } );
            if( parts.Length == 2 )
            {
                type = MembershipProviderType.Windows;
            }
            else if( DoesUserNameContainsFBAAccountName( loginName ) )
            {
                parts = loginName.Split( new char[] { '|' } );
                // Only the three-part claims form "prefix|provider|user" is analysed; any other
                // claims shape stays Others.
                if( parts.Length == 3 )
                {
                    string providerName = parts[1];
                    string userName = parts[2];

                    MembershipProvider provider = null;
                    if( !String.IsNullOrEmpty( providerName ) && !String.IsNullOrEmpty( userName ) )
                    {
                        // The result stays Others when the provider name is not registered with
                        // the membership ProviderManager.
                        provider = ProviderManager.GetMembershipProvider( providerName );

                        // if this is out own provider
                        // get the information about the user, who have logged on the web site
                        if( null != provider )
                        {
                            try
                            {
                                // Provider lookup failures are ignored, so membershipUser may stay
                                // null even when a provider type is returned.
                                membershipUser = provider.GetUser( userName, false );
                            }
                            catch
                            {
                                // ignore possible errors
                            }
                        }
                    }

                    if( provider != null )
                    {
                        if( provider is ActiveDirectoryMembershipProvider )
                        {
                            // FBA with AD membership 
                            type = MembershipProviderType.AD;
                        }
                        // This check is a separate if, not an else-if. An AD provider therefore
                        // reaches the name test below, and it keeps the AD value only if that test
                        // also fails.
                        if( provider is SqlMembershipProvider )
                        {
                            // FBA with SQL storage
                            type = MembershipProviderType.SQL;
                        } 
                        else if( String.Equals( provider.GetType().Name, "LdapMembershipProvider", StringComparison.InvariantCultureIgnoreCase ) )
                        {
                            // FBA with LDAP provider 
                            type = MembershipProviderType.LDAP;
                        }
                    }
                }
            }

            return type;
        }

        /// <summary>
        /// Gets the user with the specified name from the provider specified.
        /// </summary>
        /// <param name="provider">The membership provider.</param>
        /// <param name="userName">The name of the user to get information for.</param>
        /// <returns>A MembershipUser object representing the specified user.</returns>
        public static MembershipUser GetUserByName( MembershipProvider provider, string userName )
        {
            MembershipUser user = null;
            if( !String.IsNullOrEmpty( userName ) )
            {
                try
                {
                    // Exceptions from external providers are swallowed and reported as null, the
                    // same as an unknown user. A null provider fails inside this try, so it is
                    // also reported as null.
                    user = provider.GetUser( userName, false );
                }
                catch
                {
                    // swallow the errors caused by the external providers
                }
            }

            return user;
        }
    }
}
