/*
 * Holds one license's decoded fields and derives its state from the license type, the expiration
 * date and the two major versions. State is computed on its first read and cached in _state, so
 * fields changed after that read do not change the state until _state is reset to null.
 */
namespace CysaRix.License
{
	using System;

	/// <summary>
	/// License data
	/// </summary>
	public class LicenseData
	{

		#region Properties
		/// <summary>
		/// For products
		/// </summary>
		public LicenseCoverage Coverage
		{
			get { return m_licCoverage; }
			set { m_licCoverage = value;}
		}

		/// <summary>
		/// Gets license type
		/// </summary>
		public LicenseType LicenseType 
		{
			set { m_licType = value;}
			get { return m_licType;}
		}

		/// <summary>
		/// License will expire at date, set property
		/// </summary>
		public DateTime ExpirationDate
		{
			get { return m_expirationDate;}
			set { m_expirationDate = value;}
		}


		private DateTime m_expirationDate = DateTime.MinValue;
		/// <summary>
		/// Stays null until State is first read. Assigning null makes the next read recompute the
		/// state from the current fields.
		/// </summary>
		public LicenseState? _state = null;

		public LicenseState State
		{
			get
			{
				if (!_state.HasValue)
					_state = GetLicenseState();
				return _state.Value;
			}
		}
		#endregion

		#region Helper methods
		private LicenseState GetLicenseState()
		{
			// Warning is the result for any LicenseType value the switch does not list.
			LicenseState st = LicenseState.Warning;
			switch (LicenseType)
			{
				case LicenseType.None:
					st = (ExpirationDate > DateTime.Now)
						? LicenseState.Active
						: LicenseState.Expired;
					break;
				case LicenseType.Trial:
					st = (ExpirationDate > DateTime.Now)
						? LicenseState.Active
						: LicenseState.Expired;
					break;
				case LicenseType.Development:
					if (ExpirationDate > DateTime.Now)
					{
						// Days are counted between calendar dates, so the time of day is ignored.
						// For example, a Development license with 20 days left gives Warning, and
						// one with 45 days left gives Active.
						int nDaysRemaining = (ExpirationDate.Date - DateTime.Now.Date).Days;
						if (nDaysRemaining <= 30)
						{
							st = LicenseState.Warning;
						}
						else
						{
							st = LicenseState.Active;
						}
					}
					else
					{
						st = LicenseState.Expired;
					}
					break;
				case LicenseType.Full:
					// Full licenses never look at ExpirationDate. With LicenseMajorVersion 1 and
					// ProductMajorVersion 2 the state is Invalid; with equal or higher license
					// versions it is Active.
					if (LicenseMajorVersion < ProductMajorVersion)
					{
						st = LicenseState.Invalid;
					}
					else
					{
						st = LicenseState.Active;
					}
					break;
			}

			return st;
		}
		#endregion


		private LicenseCoverage m_licCoverage;
		private LicenseType m_licType;

		public int LicenseMajorVersion
		{
			get { return _licenseMajorVersion; }
			set { _licenseMajorVersion = value; }
		}
		public int ProductMajorVersion
		{
			get { return _productMajorVersion; }
			set { _productMajorVersion = value; }
		}
		/// <summary>
		/// Both versions default to 1, so a Full license with neither version set comes out Active.
		/// </summary>
		private int _licenseMajorVersion = 1;
		private int _productMajorVersion = 1;
	}
}
