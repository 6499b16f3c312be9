namespace CysaRix.License
{
	/// <summary>
	/// Represents available versions of licensing.
	/// </summary>
	public enum LicenseVersion
	{
		/// <summary>
		/// V2 takes the value 2 implicitly.
		/// </summary>
		V1 = 1,
		V2,
	}
}
