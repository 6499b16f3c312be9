namespace CysaRix.License
{
    /// <summary>
    /// Version of the activation header format.
    /// </summary>
    public enum ActivationHeaderVersion
    {
        /// <summary>
        /// Zero means no activation header format is present.
        /// </summary>
        None = 0,
        V1 = 1,
    }
}
