using System;

namespace CysaRix.License
{
    /// <summary>
    /// Product features bitmask.
    /// </summary>
    [Flags]
    public enum LicenseFeatureSet
    {
        /// <summary>
        /// Full sets every bit and so includes all other feature sets.
        /// </summary>
        Base = 1,
        Standard = 2,
        Extended = 4,
        Full = int.MaxValue
    }
}
