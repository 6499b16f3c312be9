namespace CysaRix.License.LicenseV2
{
    /// <summary>
    /// Common interface for external access to keys required by the license manager.
    /// </summary>
    internal interface IKeyAccess
    {
        /// <summary>
        /// Gets the public key modulus.
        /// </summary>
        BigInteger PublicKeyModulus { get; }

        /// <summary>
        /// Gets the public key exponent.
        /// </summary>
        BigInteger PublicKeyExponent { get; }

        /// <summary>
        /// Gets the DES key used for the encryption routines of the license manager.
        /// </summary>
        byte[] ActivationCodeDESKey { get; }

        /// <summary>
        /// Gets the IV value for the DES encryption routines of the license manager.
        /// </summary>
        byte[] ActivationCodeDESIV { get; }
    }
}
