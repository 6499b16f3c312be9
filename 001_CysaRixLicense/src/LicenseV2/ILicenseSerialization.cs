namespace CysaRix.License.LicenseV2
{
    /// <summary>
    /// Serialization interface for licenses that follows the v2 licensing scheme.
    /// </summary>
    public interface ILicenseSerialization
    {
        /// <summary>
        /// Gets a value indicating whether this license is designed for Trial/Development/OEM builds.
        /// </summary>
        bool IsJavaLicense
        {
            // True marks licenses meant for trial, development or OEM builds.
            get;
        }

        /// <summary>
        /// Serializes this license data into a hashed binary data.
        /// </summary>
        /// <returns>Hashed binary data.</returns>
        byte[] serialize();

        /// <summary>
        /// Deserializes the specified hashed data to this instance and verifies its integrity and correctness.
        /// </summary>
        /// <param name="data">Hashed binary data.</param>
        void deserialize(byte[] data);

        /// <summary>
        /// Checks if the specified license object matched this license for the most critical fields like 
        /// version and target.
        /// </summary>
        /// <param name="back">License object for matching with this instance.</param>
        /// <returns>True - if licenses can be matched; otherwise - False.</returns>
        bool equals(ILicenseSerialization back);

        /// <summary>
        /// Dumps the internal license state to the output.
        /// </summary>
        void print();
    }

    /// <summary>
    /// A special license serialization interface for the v2 licenses whose body format has been changed
    /// by activation procedure.
    /// </summary>
    public interface ILicenseWithActivationSerialization : ILicenseSerialization
    {
        /// <summary>
        /// Gets the version of the serialized format as <see cref="ActivationHeaderVersion"/>.
        /// </summary>
        ActivationHeaderVersion Version
        {
            // Tells which activation header format the serialized body uses.
            get;
        }

        /// <summary>
        /// Deserializes the serialized format presumably produced by <see cref="CysaRix.License.LicenseV2.ILicenseSerialization.serialize()"/>.
        /// </summary>
        /// <param name="data">Binary data.</param>
        void deserializeActivation(byte[] data);

        /// <summary>
        /// Activates current license instance.
        /// </summary>
        /// <returns>True - if activation is successful; otherwise - False.</returns>
        bool Activate();
    }
}
