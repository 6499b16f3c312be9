namespace CysaRix.License
{
    /// <summary>
    /// Provides license state information.
    /// </summary>
    public enum LicenseState
    {
        /// <summary>
        /// The numeric values are fixed, so persisted or compared values keep their meaning.
        /// </summary>
        Active = 0,
        Warning = 1,
        Expired = 2,
        Invalid = 3,
    }
}
