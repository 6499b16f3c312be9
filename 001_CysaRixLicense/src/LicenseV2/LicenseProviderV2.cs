/*
 * Decodes V2 license keys. GetLicenseDetails turns the hex string into bytes, applies modular
 * exponentiation with the exponent and modulus the data object supplies through IKeyAccess, and
 * hands the result to the object's deserialize. SharepointLicenseData is such an object: it
 * supplies a built-in public key and reads a marker, a structure version, product and farm ids,
 * expiration ticks, coverage, type and major version. Its serialize, equals, print and
 * activation-code key members throw NotImplementedException.
 */
namespace CysaRix.License.LicenseV2
{
	using System;
	using System.Text;
	using System.Security.Cryptography;
	using System.Web;

	/// <summary>
	/// SharePoint license creator
	/// </summary>
	public class SharePointLicenseCreator : BlockLicenseCreatorBase
	{
	}

	/// <summary>
	/// Base encoder of license.
	/// </summary>
	public abstract class BlockLicenseCreatorBase
	{
		/// <summary>
		/// Gets license details for Microsoft.Net license format.
		/// </summary>
		/// <param name="sHexString">Hex string with license key</param>
		/// <param name="serialization">Data holder</param>
		/// <returns></returns>
		public static bool GetLicenseDetails(string sHexString, ILicenseSerialization serialization)
		{
			bool bRet = false;

			// Data objects that do not implement IKeyAccess make the method return false without
			// decoding.
			IKeyAccess keys = serialization as IKeyAccess;
			if (keys != null)
			{
				BigInteger exp = keys.PublicKeyExponent;
				BigInteger mod = keys.PublicKeyModulus;
				try
				{
					// recover binary data
					byte[] abtLic = LicenseUtils.BufferFromHexString(sHexString);

					// decrypt key
					byte[] decryptedKey = LicenseUtils.Decrypt(abtLic, exp, mod);

					// Any exception from hex parsing, decryption or parsing returns false. True
					// only means deserialize did not throw; it returns quietly when the marker or
					// version does not match.
					serialization.deserialize(decryptedKey);
					bRet = true;
				}
				catch (Exception)
				{
				}
			}
			return bRet;
		}

	}

	/// <summary>
	/// Sharepoint license specific data
	/// </summary>
	public class SharepointLicenseData : LicenseDataBase, IKeyAccess 
	{
		private string m_productID;
		private string m_farmID;
		private LicenseCoverage m_licCoverage;
		private LicenseType m_licType;
		private string m_licenseKey = "";
		private int m_prVersion = 1;

		public SharepointLicenseData(ushort id) : base(id)
		{
			// Selects the UTF-16 string and BitConverter byte-order format of the base class.
			SetIsJavaLicense(false);
		}

		/// <summary>
		/// Product ID
		/// </summary>
		public string ProductID
		{
			get { return m_productID; }
			set { m_productID = value; }
		}

		/// <summary>
		/// For SharePoint product - farm id
		/// </summary>
		public string FarmID
		{
			get { return m_farmID; }
			set { m_farmID = value; }
		}

		/// <summary>
		/// License type coverage
		/// </summary>
		public LicenseCoverage Coverage 
		{
			get { return m_licCoverage; }
			set { m_licCoverage = value; }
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
		/// Serialize
		/// </summary>
		/// <returns></returns>
		public override byte[] serialize()
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Deserialized license
		/// </summary>
		/// <param name="data"></param>
		public override void deserialize(byte[] data)
		{
			int nPosition = 0;

			// The payload must start with the ASCII marker; otherwise no field is set. A payload
			// shorter than the marker throws, and GetLicenseDetails catches that.
			if (System.Text.Encoding.ASCII.GetString(data, 0, LicenseDataBase.LicenseMarker.Length) ==
				LicenseDataBase.LicenseMarker)
			{
				nPosition += LicenseMarker.Length;

				int nStructVer = extractInt(data, ref nPosition);
				// Only structure version 1 is parsed. Any other version leaves every field at its
				// default.
				if ( 1 == nStructVer ) 
				{

					ProductID = extractString(data, ref nPosition);
					FarmID = extractString(data, ref nPosition);
					// time
					long lExpDate = extractLong(data, ref nPosition);
					// The expiration is stored as .NET ticks, not as Java milliseconds.
					ExpirationDate = new DateTime(lExpDate);
					// coverate
					int lic = extractInt(data, ref nPosition);
					// Enum casts do not validate, so undefined coverage or type numbers pass
					// through unchanged.
					Coverage = (LicenseCoverage)lic;
					// license type
					int nLicType = extractInt(data, ref nPosition);
					this.LicenseType = (LicenseType)nLicType;
                    // product 
                    int nProductMajorVer = extractInt(data, ref nPosition);
					MajorVersion = nProductMajorVer;
				}
			}
		}

		public string LicenseKey 
		{
			get { return m_licenseKey; }
			set { m_licenseKey = value; }
		}
		
		public int MajorVersion
		{
			// Values below 1 are read as 1 and stored back, so MajorVersion is never less than 1.
			get { if (m_prVersion < 1) 
					m_prVersion = 1;
				return m_prVersion;
			}
			set { m_prVersion = value; }
		}

		/// <summary>
		/// Equals
		/// </summary>
		/// <param name="back"></param>
		/// <returns></returns>
		public override bool equals(ILicenseSerialization back)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Prints
		/// </summary>
		public override void print()
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Public key for SharePoint license
		/// </summary>
		public readonly static BigInteger DEF_PUBLIC_KEY = new BigInteger(Convert.FromBase64String("p7xkDvLVCSsmcXigDYoMEN1ZQIO+xbpale6ROtq4uEtbwp/xCSXNIOvUvGSn+j24rCT50cWZcoDX2kJ1KbP2kYk4wblR6Im2KeBR4fQJtg8+Vp3XLHm5Zta5lr5itP3xWNQ+4JIYIdl4xsj9qIZr2ipKYIJHSWdMv1zH1kKsqkc="));
		/// <summary>
		/// Public exponent
		/// </summary>
		static BigInteger DEF_PUBLIC_EXP = new BigInteger(Convert.FromBase64String("AQAB"));

		public BigInteger PublicKeyModulus
		{
			// Always the built-in modulus, whatever product code the object was constructed with.
			get { return DEF_PUBLIC_KEY; }
		}

		public BigInteger PublicKeyExponent
		{
			get { return DEF_PUBLIC_EXP; }
		}

		public byte[] ActivationCodeDESKey
		{
			get { throw new NotImplementedException(); }
		}

		public byte[] ActivationCodeDESIV
		{
			get { throw new NotImplementedException(); }
		}

	}

}
