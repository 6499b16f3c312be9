using System;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using Microsoft.SharePoint;

namespace CysaRix.SharePoint.Common.AD
{
    /// <summary>
    /// Provides AD authentications, based on the HTML Form-based authentication.
    /// </summary>
    public static class ADHelper
    {
        /// <summary>
        /// Validates the specified principal.
        /// </summary>
        /// <remarks>
        /// It is recommended to place SPSecurity.CodeToRunElevated on the caller.
        /// </remarks>
        /// <param name="ctx">The principal context.</param>
        /// <returns>
        /// 	<c>true</c> if the principal is valid; otherwise, <c>false</c>.
        /// </returns>
        public static bool ValidatePrincipal( PrincipalContext ctx )
        {
            bool isValid = false;
            try
            {
                // Reading ConnectedServer forces a bind; any failure, such as a bad domain or bad
                // credentials, is reported as false.
                string server = ctx.ConnectedServer;
                if( !String.IsNullOrEmpty( server ) )
                {
                    isValid = true;
                }
            }
            catch
            {
                // ignore all errors, if not working with FBA_AD, it is the 
                // expected behavior
            }

            return isValid;
        }

        /// <summary>
        /// Gets the date, which indicates when the selected user password expires.
        /// </summary>
        /// <param name="domain">The AD domain.</param>
        /// <param name="user">The user being checked.</param>
        /// <returns>If the user's password never expires, if the user never changes the password, or if domain password never expires -
        /// the return value will equal null; otherwise the DateTime object instance is the method will return.</returns>
        public static DateTime? GetPaswordExpirationDate( DomainPolicy domain, UserWrapper user )
        {
            DateTime? dtExpire = null;

            // check, if the password inherits its age from domain age, or if it does not expire at all
            TimeSpan spanMaxAge = domain.MaxPasswordAge;
            // Expiry is computed only when the domain sets a maximum age of more than one second,
            // the user was found, and the user's password is not exempt from expiry.
            if( spanMaxAge > TimeSpan.FromSeconds( 1 ) && spanMaxAge < TimeSpan.MaxValue && user.IsInitialized && !user.PasswordNeverExpires )
            {
                // check, if we know capable of returning correct results
                DateTime? dtLastSet = user.LastPasswordSet;
                if( dtLastSet.HasValue )
                {
                    // The expiry date is the last set time plus the maximum age; for example, a
                    // password set on day 0 with a 42-day maximum age expires on day 42.
                    dtExpire = dtLastSet.Value + spanMaxAge;
                }
            }

            return dtExpire;
        }

        /// <summary>
        /// Gets the date, which indicates when the selected user password expires.
        /// </summary>
        /// <param name="domainName">Name of the domain.</param>
        /// <param name="adminName">The domain admin name.</param>
        /// <param name="adminPassword">The domain admin password.</param>
        /// <returns>
        /// If the user's password never expires, if the user never changes the password, or if domain password never expires -
        /// the return value will equal null; otherwise the DateTime object instance is the method will return.
        /// </returns>
        public static DateTime? GetPasswordExpirationDate( string domainName, string adminName, string adminPassword )
        {
            DateTime? dtResult = null;

            SecurityUtility.RunWithElevatedPrivileges( delegate()
            {
                // The context binds with the admin credentials and is disposed when the lookup
                // finishes.
                using( PrincipalContext ctx = CreateAdminPrincipal( domainName, adminName, adminPassword ) )
                {
                    if( ValidatePrincipal( ctx ) )
                    {
                        // The signed-in user is looked up by short account name, with any domain
                        // and claims prefix removed.
                        string userName = CysaRix.SharePoint.Common.AccountManager.GetUserLoginDisplayName();
                        using( UserWrapper user = new UserWrapper( ctx, userName ) )
                        {
                            // The domain policy is read with the same admin credentials, but from
                            // the domain that those credentials resolve to, not from domainName.
                            DomainPolicy domain = new DomainPolicy( adminName, adminPassword );
                            dtResult = GetPaswordExpirationDate( domain, user );
                        }
                    }
                }
            } );

            return dtResult;
        }

        /// <summary>
        /// Gets the number of days left until the specified user's password will expire.
        /// </summary>
        /// <param name="dtExpirationDate">The DateTime object, that should be validated.</param>
        /// <returns>Number of days, left until the password expires.</returns>
        public static int GetPasswordExpirationDaysLeft( DateTime dtExpirationDate )
        {
            // Days is truncated toward zero. For example, 2 days and 23 hours gives 2, and a date
            // already passed gives 0 or a negative number.
            return ( dtExpirationDate - DateTime.UtcNow ).Days;
        }

        /// <summary>
        /// Gets the number of days left until the user's password will expire.
        /// </summary>
        /// <param name="domainName">Name of the domain.</param>
        /// <param name="adminName">The admin name.</param>
        /// <param name="adminPassword">The admin password.</param>
        /// <returns>Number of days, left until the user password expires, if user password has to expire; otherwise null.</returns>
        public static int? GetPasswordExpirationDaysLeft( string domainName, string adminName, string adminPassword )
        {
            int? result = null;

            DateTime? dtExpire = GetPasswordExpirationDate( domainName, adminName, adminPassword );
            if( dtExpire.HasValue )
            {
                result = GetPasswordExpirationDaysLeft( dtExpire.Value );
            }

            return result;
        }

        /// <summary>
        /// Creates the admin principal.
        /// </summary>
        /// <param name="domain">Name of the domain.</param>
        /// <param name="adminName">The admin user name.</param>
        /// <param name="adminPassword">The admin user password.</param>
        /// <returns>The admin principal, on whose behalf the AD calls can be performed.</returns>
        public static PrincipalContext CreateAdminPrincipal( string domain, string adminName, string adminPassword )
        {
            // A null container binds to the domain's default naming context. Negotiate with
            // sealing encrypts the traffic, so the admin password is not sent in clear text.
            PrincipalContext ctx = new PrincipalContext( ContextType.Domain, domain, (string)null,
                ContextOptions.Negotiate | ContextOptions.Sealing,
                adminName, adminPassword );

            return ctx;
        }
    }
}
