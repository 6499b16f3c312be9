/*
 * Holds license settings as two day counts and five fixed Guid identifiers, with each Guid parsed
 * from its string when the class initializes its static fields.
 */
using System;

namespace CysaRix.License
{
    public class LicenseConstants
    {
        /// <summary>
        /// As const values, these are copied into any calling assembly when it compiles, so a
        /// changed value reaches a caller only after that caller is rebuilt.
        /// </summary>
        public const Int32 DaysToWorkWithoutLicence = 3;
        public const Int32 DaysToShowDevelopmentLicenseExpirationAlert = 30;
        public static Guid LicenseManagerGuid = new Guid("A1BD32D7-3D31-4FB6-8B05-FD75797A86DA");
        public static Guid ParentSelectorGuid = new Guid("6A0E3C1B-8F52-4D7A-9B6E-2C4F1D8E5A93");
        public static Guid DiscussionGuid = new Guid("4E1DB634-F85C-48CF-A433-08E4F5F66E98");
        public static Guid FollowUpGuid = new Guid("82DD756A-4174-46EF-8D64-E61695D8A976");
        public static Guid CrossSiteLookupGuid = new Guid("52CA3671-0F32-4DE6-92FD-9CCF555647E0");
    }
}
