using System;

namespace CysaRix.License
{
    /// <summary>
    /// Provides licence modifiers, which lead to different product editions.
    /// </summary>
    [Flags]
    public enum LicenseCoverage
    {
        /// <summary>
        /// Each larger edition includes the bits of the smaller ones, so Enterprise, which is all
        /// bits set, contains every other edition.
        /// </summary>
        None = 0,
        Educational = 1,
        Standard = 3,
        Professional = 7,
        Enterprise = int.MaxValue,
        /// <summary>
        /// Coverage of a trial key of the format used prior to May 2007: every edition, as for the
        /// keyless trial.
        /// </summary>
        Trial = Enterprise,
    }
}
