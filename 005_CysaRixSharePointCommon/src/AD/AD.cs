/*
 * Declares three enumerations for account work: a kind of password failure, and two [Flags] sets
 * whose members are single bits. Several flag values can be combined with | into one integer and
 * tested with &. The enums only name values; nothing here reads or writes a directory.
 */
using System;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;

namespace CysaRix.SharePoint.Common.AD
{
    public enum EPasswordExceptionType
    {
        /// <summary>
        /// Unspecified is 0, the value of a never-set field of this type; IncorrectPassword and
        /// DoesNotMeetPolicy follow as 1 and 2.
        /// </summary>
        Unspecified = 0,
        IncorrectPassword,
        DoesNotMeetPolicy,
    }

    [Flags]
    public enum PasswordPolicy
    {
        /// <summary>
        /// For example, COMPLEX | NO_CLEAR_CHANGE gives 0x05. No member is 0, so an empty set
        /// prints as "0".
        /// </summary>
        DOMAIN_PASSWORD_COMPLEX             = 0x00000001,
        DOMAIN_PASSWORD_NO_ANON_CHANGE      = 0x00000002,
        DOMAIN_PASSWORD_NO_CLEAR_CHANGE     = 0x00000004,
        DOMAIN_LOCKOUT_ADMINS               = 0x00000008,
        DOMAIN_PASSWORD_STORE_CLEARTEXT     = 0x00000010,
        DOMAIN_REFUSE_PASSWORD_CHANGE       = 0x00000020
    }

    [Flags]
    public enum UserAccountFlag
    {
        /// <summary>
        /// No member uses 0x0004 or 0x0400. If a raw value holds those bits, ToString falls back to
        /// the plain number. 0x0202 combines ADS_UF_ACCOUNTDISABLE and ADS_UF_NORMAL_ACCOUNT.
        /// </summary>
        ADS_UF_SCRIPT =                                                  0x0001,
        ADS_UF_ACCOUNTDISABLE =                                          0x0002,
        ADS_UF_HOMEDIR_REQUIRED =                                        0x0008,
        ADS_UF_LOCKOUT =                                                 0x0010,
        ADS_UF_PASSWD_NOTREQD =                                          0x0020,
        ADS_UF_PASSWD_CANT_CHANGE =                                      0x0040,
        ADS_UF_ENCRYPTED_TEXT_PASSWORD_ALLOWED =                         0x0080,
        ADS_UF_TEMP_DUPLICATE_ACCOUNT =                                  0x0100,
        ADS_UF_NORMAL_ACCOUNT =                                          0x0200,
        ADS_UF_INTERDOMAIN_TRUST_ACCOUNT =                               0x0800,
        ADS_UF_WORKSTATION_TRUST_ACCOUNT =                               0x1000,
        ADS_UF_SERVER_TRUST_ACCOUNT =                                    0x2000,
        /// <summary>
        /// The values jump from 0x2000 to 0x10000, so 0x4000 and 0x8000 have no member.
        /// </summary>
        ADS_UF_DONT_EXPIRE_PASSWD =                                      0x10000,
        ADS_UF_MNS_LOGON_ACCOUNT =                                       0x20000,
        ADS_UF_SMARTCARD_REQUIRED =                                      0x40000,
        ADS_UF_TRUSTED_FOR_DELEGATION =                                  0x80000,
        ADS_UF_NOT_DELEGATED =                                           0x100000,
        ADS_UF_USE_DES_KEY_ONLY =                                        0x200000,
        ADS_UF_DONT_REQUIRE_PREAUTH =                                    0x400000,
        ADS_UF_PASSWORD_EXPIRED =                                        0x800000,
        ADS_UF_TRUSTED_TO_AUTHENTICATE_FOR_DELEGATION =                  0x1000000,
    }
}
