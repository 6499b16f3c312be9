using System;

namespace CysaRix.License
{
    /// <summary>
    /// Provides product's license status.
    /// </summary>
    [Obsolete]
    public enum LicenseStatus
    {
        /// <summary>
        /// Members after NotFound number upward from 0, so reordering them changes their stored
        /// values.
        /// </summary>
        NotFound = 0,
        Trial,
        Activated,
        TrialExpired,
        Development,
        DevelopmentExpired,
    }
}
