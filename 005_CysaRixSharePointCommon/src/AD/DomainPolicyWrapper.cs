using System;
using System.Collections.Specialized;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices.AccountManagement;
using Microsoft.SharePoint;

namespace CysaRix.SharePoint.Common.AD
{
    #region DomainPolicy

    /// <summary>
    /// The class maintains the domain password policy.
    /// </summary>
    /// <remarks>
    /// <para>More details in the <see cref="http://msdn.microsoft.com/en-us/library/ms677840.aspx">
    /// Configuring Security Policies Programmatically</see> documentation.
    /// </para>
    /// </remarks>
	public class DomainPolicy
	{
		ResultPropertyCollection _attribs;

        /// <summary>
        /// Initializes a new instance of the <see cref="DomainPolicy"/> class.
        /// </summary>
        /// <param name="adminName">The admin name.</param>
        /// <param name="adminPassword">The admin password.</param>
		public DomainPolicy( string adminName, string adminPassword ) 
		{
            // No domain name is given, so the domain is the one the admin credentials resolve to.
            DirectoryContext ctx = new DirectoryContext( DirectoryContextType.Domain, adminName, adminPassword );
            using( Domain ad = Domain.GetDomain( ctx ) )
            {
                using( DirectoryEntry entry = ad.GetDirectoryEntry() )
                {
                    Init( entry );
                }
            }
		}

        /// <summary>
        /// Initializes the specified domain root.
        /// </summary>
        /// <param name="domainRoot">The domain root.</param>
		private void Init( DirectoryEntry domainRoot )
		{        
			// Bind to the Users container of the domain.
			string[] attribsToRetrieve = new string[] {"maxPwdAge", "minPwdAge", "minPwdLength", 
                "lockoutDuration", "lockOutObservationWindow", "lockoutThreshold", "pwdProperties",
                "pwdHistoryLength", "objectClass", "distinguishedName"
            };
            // A base-scope search with a domainDNS filter only succeeds when the entry is itself
            // the domain root.
            DirectorySearcher searcher = new DirectorySearcher(domainRoot, "(objectClass=domainDNS)", attribsToRetrieve, SearchScope.Base);
            
            SearchResult res = searcher.FindOne();
            if(null == res)
            {
                throw new ArgumentException( "domainRoot is not a domainDNS object." );
            }
            
            // Get result attributes.
			_attribs = res.Properties;
		}

        /// <summary>
        /// Gets the maximum password age (in days).
        /// </summary>
        /// <value>The maximum password age.</value>
		public TimeSpan MaxPasswordAge
		{
			get
			{
				// TimeSpan.MaxValue stands for "never expires" and is rejected by the expiry check
				// in ADHelper.
				TimeSpan res = TimeSpan.MaxValue;
				
                string attName = "maxPwdAge";
				if( _attribs.Contains( attName ) )
				{
                    // Note, that the maxPwdAge contains negative, 64-bit value
                    object rawValue = _attribs[attName][0];
                    if( null != rawValue )
                    {
                        // maxPwdAge is a negative count of 100-nanosecond intervals. For example,
                        // -36288000000000 gives 42 days. long.MinValue is skipped because Math.Abs
                        // would overflow on it.
                        long val = (long)rawValue;
                        if(val > long.MinValue)
                        {
                            long ticks = GetAbsValue( val );
                            // A value of zero means no maximum age, so the MaxValue meaning "never
                            // expires" is kept.
                            if( 0 < ticks ) res = TimeSpan.FromTicks( ticks );
                        }
                    }
				}

				return res;
			}
		}

        /// <summary>
        /// Gets the password properties.
        /// </summary>
        /// <value>The password properties.</value>
		public PasswordPolicy PasswordProperties
		{
			get
			{
				string attName = "pwdProperties";
				// This throws when the attribute is missing from the search result.
				return (PasswordPolicy)_attribs[attName][0];
			}
		}

        /// <summary>
        /// Gets the lockout threshold.
        /// </summary>
        /// <value>The lockout threshold.</value>
		public int LockoutThreshold
		{
			get
			{
				string attName = "lockoutThreshold";
				if( _attribs.Contains( attName ) )
				{
					int threshold = (int)_attribs[attName][0];
					return threshold;
				}

				// never lock
				return int.MaxValue;
			}
		}

        private long GetAbsValue( object longInt )
        {
            return Math.Abs( (long)longInt );
        }
	}
	#endregion

    #region UserWrapper

    /// <summary>
    /// This class wraps up the AD user functionality.
    /// </summary>
    public class UserWrapper : IDisposable
    {
        #region Constants

        private const string c_sADProperty_UserAccountControl = "userAccountControl";
        private const string c_sADProperty_MSDSUserAccountControlComputed = "msDS-User-Account-Control-Computed";

        #endregion

        #region Members

        private UserPrincipal       m_principal;

        private DirectoryEntry      m_entry;
        
        #endregion

        #region Constructor Destructor


        /// <summary>
        /// NOTE: Must be run with SPSecurity.CodeToRunElevated
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="sUserName"></param>
        public UserWrapper(PrincipalContext ctx, string sUserName)
        {
            // The principal is null when no match is found, so every member guarded by
            // IsInitialized then returns its neutral value.
            m_principal = UserPrincipal.FindByIdentity(ctx, sUserName);
            if (m_principal != null)
            {
                m_entry = m_principal.GetUnderlyingObject() as DirectoryEntry;
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets a value that determines whether the principal is correctly initialized
        /// and can get the most out of AD.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is initialized; otherwise, <c>false</c>.
        /// </value>
        internal bool IsInitialized
        {
            get
            {
                // Both the principal and its underlying directory entry are needed, because some
                // flags are read from raw attributes.
                return ( null != m_principal ) && ( null != m_entry );
            }
        }

        /// <summary>
        /// Gets a value indicating whether this user's password never expires.
        /// </summary>
        /// <value>
        /// <c>true</c> if [password never expires]; otherwise, <c>false</c>.
        /// </value>
        public bool PasswordNeverExpires
        {
            get
            {
                bool bNeverExpires = false;
                if( IsInitialized )
                {
                    bNeverExpires = m_principal.PasswordNeverExpires;
                }

                return bNeverExpires;
            }
        }

        /// <summary>
        /// Gets the last time that this password had been set.
        /// </summary>
        /// <value>
        /// The last password set.
        /// </value>
        public DateTime? LastPasswordSet
        {
            get
            {
                DateTime? dtLastSet = null;
                if( IsInitialized )
                {
                    dtLastSet = m_principal.LastPasswordSet;
                }

                return dtLastSet;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="UserWrapper"/> is disabled.
        /// </summary>
        /// <value><c>true</c> if disabled; otherwise, <c>false</c>.</value>
        public bool Disabled
        {
            get
            {
                // The disable bit comes from the stored userAccountControl; an uninitialised
                // wrapper reads all flags as zero and so is never reported as disabled.
                bool disabled = ( 0 != ( (int)UserAccountFlags & (int)UserAccountFlag.ADS_UF_ACCOUNTDISABLE ) );
                return disabled;
            }
        }

        /// <summary>
        /// Unlocks the user
        /// </summary>
        public void Unlock()
        {
            if( IsInitialized && Lockout )
            {
                m_principal.UnlockAccount();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="UserWrapper"/> is lockouted.
        /// </summary>
        /// <value><c>true</c> if lockout; otherwise, <c>false</c>.</value>
        public bool Lockout
        {
            get
            {
                // Unlike the other members, this is not guarded by IsInitialized and throws when
                // no user was found. Unlock checks IsInitialized first.
                bool bLockoutActive = m_principal.IsAccountLockedOut();
                return bLockoutActive;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [lockout on bad password attempt].
        /// </summary>
        /// <value>
        /// <c>true</c> if locked-out due to bad password attempt; otherwise, <c>false</c>.
        /// </value>
        public bool LockoutOnBadPasswordAttempt
        {
            get
            {
                bool bLockoutOnBadPasswordAttempt = false;

                if( IsInitialized && Lockout )
                {
                    DateTime? dtLastBadPasswordAttempt = m_principal.LastBadPasswordAttempt;
                    if( dtLastBadPasswordAttempt.HasValue )
                    {
                        // A lockout counts as caused by a bad password only when the last bad
                        // attempt happened within the past minute.
                        if( ( DateTime.UtcNow - dtLastBadPasswordAttempt.Value ) < TimeSpan.FromMinutes( 1.0 ) )
                        {
                            bLockoutOnBadPasswordAttempt = true;
                        }
                    }
                }

                return bLockoutOnBadPasswordAttempt;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="UserWrapper "/> password expired.
        /// </summary>
        /// <value><c>true</c> if password expired; otherwise, <c>false</c>.</value>
        public bool PasswordExpired
        {
            get
            {
                // The expired bit is only present in the computed attribute, not in the stored
                // userAccountControl.
                bool expired = ( 0 != ( (int)UserAccountComputedFlags & (int)UserAccountFlag.ADS_UF_PASSWORD_EXPIRED ) );
                return expired;
            }
        }

        /// <summary>
        /// Gets the bad logon count.
        /// </summary>
        /// <value>The bad logon count.</value>
        public int BadLogonCount
        {
            get
            {
                int badLogonCount = 0;
                if( IsInitialized )
                {
                    badLogonCount = m_principal.BadLogonCount;
                }

                return badLogonCount;
            }
        }

        /// <summary>
        /// Gets the email.
        /// </summary>
        /// <value>The email.</value>
        public string Email
        {
            get
            {
                string email = null;
                if( IsInitialized )
                {
                    email = m_principal.EmailAddress;
                }

                return email;
            }
        }
        
        /// <summary>
        /// Gets the additional email addresses of this user.
        /// </summary>
        /// <value>The additional emails.</value>
        public StringCollection AdditionalEmails
        {
            get
            {
                StringCollection emails = new StringCollection();
                if( this.IsInitialized )
                {
                    PropertyValueCollection propCollection = m_entry.Properties["proxyaddresses"];
                    if ( null != propCollection && 0 < propCollection.Count )
                    {
                        foreach( string email in propCollection )
                        {
                            if( !string.IsNullOrEmpty( email ) )
                            {
                                string emailLower = email.ToLowerInvariant();
                                // Only SMTP proxy entries are kept, matched in any case, with the
                                // five-character "smtp:" prefix removed; both primary and
                                // secondary entries are included.
                                if( emailLower.StartsWith( "smtp:" ) )
                                {
                                    emails.Add( email.Substring( 5 ) );
                                }
                            }
                        }
                    }
                }

                return emails;
            }
        }

        /// <summary>
        /// Gets the user name as it is displayed in dialog boxes.
        /// </summary>
        /// <value>The user display name.</value>
        public string Name
        {
            get
            {
                return m_principal.Name;
            }
        }

        /// <summary>
        /// Gets the user login name (MS Windows builtin login name).
        /// </summary>
        /// <value>The user login name.</value>
        public string LoginName
        {
            get
            {
                return m_principal.SamAccountName;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this user exists.
        /// </summary>
        /// <value><c>true</c> if exist; otherwise, <c>false</c>.</value>
        public bool Exist
        {
            get
            {
                return IsInitialized;
            }
        }

        /// <summary>
        /// Sets the password.
        /// </summary>
        /// <param name="sNewPassword">The s new password.</param>
        public void SetPassword( string sNewPassword )
        {
            if( IsInitialized )
            {
                // Create new password
                m_principal.SetPassword( sNewPassword );
                // Save commits the principal; this follows the password call.
                m_principal.Save();
            }
        }

        /// <summary>
        /// Changes the password.
        /// </summary>
        /// <param name="sOldPassword">The s old password.</param>
        /// <param name="sNewPassword">The s new password.</param>
        public void ChangePassword( string sOldPassword, string sNewPassword )
        {
            if( IsInitialized )
            {
                m_principal.ChangePassword( sOldPassword, sNewPassword );
                m_principal.Save();
            }
        }

        /// <summary>
        /// Releases the directory entry and the user principal.
        /// </summary>
        public void Dispose()
        {
            // The directory entry is disposed before its owning principal.
            if( null != m_entry )
            {
                m_entry.Dispose();
            }

            if( null != m_principal )
            {
                m_principal.Dispose();
            }
        }

        /// <summary>
        /// Note that this method may not work.
        /// </summary>
        /// <returns></returns>
        public string GetProperty( string fieldName )
        {
            string property = "";

            // read property directly from Member Entry
            if( m_entry.Properties.Contains( fieldName ) )
            {
                object value = m_entry.Properties[fieldName].Value;
                if( null != value )
                {
                    property = value.ToString();
                }
            }

            return property;
        }

        #endregion

        #region Private Properties

        private UserAccountFlag UserAccountFlags
        {
            get
            {
                int ival = 0;
                if( IsInitialized )
                {
                    PropertyValueCollection pcoll = m_entry.Properties[c_sADProperty_UserAccountControl];
                    if( ( null != pcoll ) && ( null != pcoll.Value ) )
                    {
                        ival = (int)pcoll.Value;
                    }
                }

                return (UserAccountFlag)ival;
            }
        }

        private UserAccountFlag UserAccountComputedFlags
        {
            get
            {
                int ival = 0;
                if( IsInitialized )
                {
                    // The computed attribute is only produced on request, so the cache must be
                    // refreshed for it explicitly before reading.
                    m_entry.RefreshCache( new string[] { c_sADProperty_MSDSUserAccountControlComputed } );
                    PropertyValueCollection pcoll = m_entry.Properties[c_sADProperty_MSDSUserAccountControlComputed];
                    if( ( null != pcoll ) && ( null != pcoll.Value ) )
                    {
                        ival = (int)pcoll.Value;
                    }
                }

                return (UserAccountFlag)ival;
            }
        }

        #endregion
    }
    #endregion
}
