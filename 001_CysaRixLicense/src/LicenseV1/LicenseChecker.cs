namespace CysaRix.License.LicenseV1
{
	using System;

	/// <summary>
	/// Checker of the licence keys used prior to May 2007. That key format is not part of this
	/// code, so no key is recognised here: keys in the V2 format, or the trial, apply instead.
	/// </summary>
	internal class LicenseChecker
	{
		/// <param name="key">Product id followed by farm id</param>
		/// <param name="license">Licence key</param>
		public LicenseChecker(string key, string license)
		{
		}

		public bool HasLicense
		{
			get { return false; }
		}

		public DateTime ExpirationDate
		{
			get { return DateTime.MinValue; }
		}

		public bool IsTrial
		{
			get { return false; }
		}
	}
}
