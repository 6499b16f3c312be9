namespace CysaRix.License
{
    /// <summary>
    /// Provides type of the license.
    /// </summary>
    public enum LicenseType
    {
        /// <summary>
        /// None is -1, so that zero remains Trial.
        /// </summary>
        None = -1,
        Trial = 0,
        Development = 1,
        Full = 2
    }
}
