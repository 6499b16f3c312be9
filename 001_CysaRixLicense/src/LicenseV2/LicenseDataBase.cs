/*
 * Base for license payload classes. It holds the common fields and gives helpers that append or
 * read length-prefixed strings, ints and longs in a byte buffer. IsJavaLicense selects the format:
 * big-endian numbers and ASCII strings when set, otherwise BitConverter byte order and UTF-16
 * strings. Readers advance a position passed by ref, so fields must be read in the same order they
 * were written. Subclasses choose the format in their constructor through SetIsJavaLicense.
 */
namespace CysaRix.License.LicenseV2
{
	using System;
	using System.Collections.Generic;
	using System.Text;

	/// <summary>
	/// License data base
	/// It contains the base methods for the serialization/equality validation
	/// </summary>
	public abstract class LicenseDataBase : ILicenseSerialization
	{
		/// <summary>
		/// Should be overrided in succeeded classes
		/// </summary>
		/// <param name="data">Array data containing license data</param>
		public abstract void deserialize(byte[] data);

		/// <summary>
		/// Return data in array of bytes
		/// </summary>
		/// <returns></returns>
		public abstract byte[] serialize();

		/// <summary>
		/// Compares license objects
		/// </summary>
		/// <param name="back"></param>
		/// <returns></returns>
		public abstract bool equals(ILicenseSerialization back);

		/// <summary>
		/// Prints serial data
		/// </summary>
		public abstract void print();

		/// <summary>
		/// Load platform to use
		/// </summary>
		public byte PlatformID
		{
			get;
			set;
		}
		/// <summary>
		/// Product code
		/// </summary>
		public ushort ProductCode
		{
			get;
			set;
		}
		/// <summary>
		/// Number of the license
		/// </summary>
		public uint SerialNumber
		{
			get;
			set;
		}
		/// <summary>
		/// Device ID license locked to
		/// </summary>
		public string DeviceID
		{
			get;
			set;
		}
		/// <summary>
		/// License expiration date
		/// </summary>
		public DateTime ExpirationDate
		{
			get;
			set;
		}

		/// <summary>
		/// For full license type
		/// </summary>
		public bool FullLicense
		{
			get;
			set;
		}


		/// <summary>
		/// Allows to determine java license or sharepoint.
		/// </summary>
		public bool IsJavaLicense 
		{
			get { return m_bIsJavaLicense; }
		}

		/// <summary>
		/// License string marker
		/// </summary>
		internal const string LicenseMarker = "ABLICENSE";

        /// <summary>
        /// Empty constructor
        /// </summary>
        [Obsolete]
        public LicenseDataBase()
        {
            SerialNumber = 0;
        }

        /// <summary>
        /// Constructor for licenses V2 and up
        /// </summary>
        /// <param name="nProductCode">Product code.</param>
        public LicenseDataBase(
            ushort nProductCode)
        {
            // The serial number starts at 0, which GetSerialNumber shows as the evaluation text.
            SerialNumber = 0;
            ProductCode = nProductCode;     
        }

		/// <summary>
		/// License type 
		/// </summary>
		/// <param name="bVal"></param>
		protected void SetIsJavaLicense(bool bVal)
		{
			m_bIsJavaLicense = bVal;
		}

		/// <summary>
		/// Put string to array
		/// </summary>
		/// <param name="bytes"></param>
		/// <param name="value"></param>
		protected void convertString(List<byte> bytes, string value)
		{
			// The length prefix counts bytes, not characters. In the UTF-16 format, "AB" writes a
			// length of 4 followed by 4 data bytes.
			convertString(bytes, value, IsJavaLicense ? Encoding.ASCII : Encoding.Unicode, true);
		}


		/// <summary>
		/// Put string to array
		/// </summary>
		/// <param name="bytes"></param>
		/// <param name="value"></param>
		private void convertString(List<byte> bytes, string value, Encoding enc, bool withLength)
		{
			byte[] data = enc.GetBytes(value);

			if (withLength)
			{
				// string length
				byte[] bytesOfLength = BitConverter.GetBytes(data.Length);
				// Reversal turns the length into big-endian for the Java format.
				if (IsJavaLicense)
				{
					Array.Reverse(bytesOfLength, 0, 4);
				}

				// put into array of bytes as string length
				attachBytes(bytes, bytesOfLength);
			}

			// put into array of bytes as string data
			attachBytes(bytes, data);
		}



		/// <summary>
		/// Put long data
		/// </summary>
		/// <param name="bytes">Array for data</param>
		/// <param name="value">Input</param>
		protected void convertLong(List<byte> bytes, long value)
		{
			byte[] data = BitConverter.GetBytes(value);

			if (IsJavaLicense)
			{
				Array.Reverse(data, 0, 8);
			}

			attachBytes(bytes, data);
		}

		/// <summary>
		/// Convert int value
		/// </summary>
		/// <param name="bytes">Array for data</param>
		/// <param name="value">Input</param>
		protected void convertInt(List<byte> bytes, int value)
		{
			byte[] data = BitConverter.GetBytes(value);

			if (IsJavaLicense)
			{
				Array.Reverse(data, 0, 4);
			}

			attachBytes(bytes, data);
		}


		/// <summary>
		/// Adds array of bytes into another one 
		/// </summary>
		/// <param name="bytes">Destination array</param>
		/// <param name="data">Can be added data</param>
		protected void attachBytes(List<byte> bytes, byte[] data)
		{
			foreach (byte bt in data)
			{
				bytes.Add(bt);
			}
		}


		/// <summary>
		/// Creates array from list
		/// </summary>
		/// <param name="bytes"></param>
		/// <returns></returns>
		protected static byte[] toArray(List<byte> bytes)
		{
			byte[] data = new byte[bytes.Count];
			bytes.CopyTo(data);
			return data;
		}


		/// <summary>
		/// Gets string data
		/// </summary>
		/// <param name="bytes"></param>
		/// <param name="position">Current position</param>
		/// <returns></returns>
		protected string extractString(byte[] bytes, ref int position)
		{
			// In the Java format the length is read through extractIntUndef, which keeps only one
			// byte of the four.
			int len = IsJavaLicense ? extractIntUndef(bytes, ref position) : extractInt(bytes, ref position);

			string res = null;
			try
			{
				res = IsJavaLicense ? Encoding.ASCII.GetString(bytes, position, len)
									: Encoding.Unicode.GetString(bytes, position, len);
			}
			catch (Exception ex)
			{
				throw ex;
			}
			position += len;

			return res;
		}

		/// <summary>
		/// Extracts int undefined length
		/// </summary>
		/// <param name="bytes"></param>
		/// <param name="position"></param>
		protected int extractIntUndef(byte[] bytes, ref int position)
		{
			int value = 0;
			int nCounter = 0;

			// Returns the first non-zero byte among the next four and moves the position just past
			// it. A big-endian 5 (00 00 00 05) gives 5 and advances 4 bytes; only lengths that fit
			// in one byte come back whole.
			for (; nCounter < 4; nCounter++)
			{
				if (bytes[position + nCounter] > 0)
				{
					value = (int)bytes[position + nCounter];
					break;
				}
			}
			position += nCounter + 1;
			return value;
		}

		/// <summary>
		/// Extract long
		/// </summary>
		/// <param name="bytes">Input array</param>
		/// <param name="position">Start position</param>
		/// <returns>Data.</returns>
		protected long extractLong(byte[] bytes, ref int position)
		{
			if (IsJavaLicense)
			{
				// The input array is reversed in place, so reading the same bytes a second time
				// gives a different value.
				Array.Reverse(bytes, position, 8);
			}

			long value = BitConverter.ToInt64(bytes, position);
			position += 8;

			return value;
		}

		/// <summary>
		/// Extract int
		/// </summary>
		/// <param name="bytes">Input array</param>
		/// <param name="position">Start position</param>
		/// <returns>Data.</returns>
		protected int extractInt(byte[] bytes, ref int position)
		{
			if (IsJavaLicense)
			{
				// The same in-place reversal as extractLong, here over four bytes.
				Array.Reverse(bytes, position, 4);
			}
			int value = BitConverter.ToInt32(bytes, position);
			position += 4;

			return value;
		}


		/// <summary>
		/// Printing data
		/// </summary>
		/// <param name="strBuilder"></param>
		/// <param name="valName"></param>
		/// <param name="value"></param>
		protected void appendTo(StringBuilder strBuilder, string valName, string value)
		{
			// Null values are skipped entirely; others are appended as name, colon, value and
			// semicolon.
			if (null != value)
			{
				strBuilder.Append(valName);
				strBuilder.Append(":");

				strBuilder.Append(value);
				strBuilder.Append(";");
			}
		}

		/// <summary>
		/// Returns date from java
		/// </summary>
		/// <param name="lVal"></param>
		/// <returns></returns>
		protected static DateTime GetDateTimeFromJava(long lVal)
		{
			// Java times are milliseconds since the Unix epoch. The epoch constant has no
			// DateTimeKind, so no time-zone conversion happens.
			DateTime dt = JAVA_MIN_DATE + TimeSpan.FromMilliseconds(lVal);
			return dt;
		}

		/// <summary>
		/// Gets java date time
		/// </summary>
		/// <param name="dt"></param>
		/// <returns></returns>
		protected static long GetJavaDateTime(DateTime dt)
		{
			TimeSpan span = dt.Subtract(JAVA_MIN_DATE);
			// Sub-millisecond ticks are truncated by the cast to long.
			long msecs = (long)span.TotalMilliseconds;

			return msecs;
		}

		protected string GetSerialNumber()
		{
			uint number = SerialNumber;
			// A serial number of 0 shows the evaluation text; otherwise the number is padded to
			// ten digits. Platform 1, product code 1 and number 5 give "AB01-0001-0000000005".
			string numberStr = (number > 0) ? number.ToString("D10") : c_sSNEvaluationPart;

			string sn = string.Format("AB{0:X02}-{1:X04}-{2}", PlatformID, ProductCode, numberStr);

			return sn;
		}

		protected void AppendLicenseStartMarker(List<byte> bytes)
		{
			// The marker is written as plain ASCII with no length prefix, so readers compare it
			// over its fixed length.
			byte[] abtLicStruct = Encoding.ASCII.GetBytes(LicenseMarker);
			attachBytes(bytes, abtLicStruct);
		}

		private static readonly DateTime JAVA_MIN_DATE = new DateTime(1970, 1, 1);
		private bool m_bIsJavaLicense;

		private const string c_sSNEvaluationPart = @"Evaluation";
		protected const byte c_btPlatformUndefined = 0x00;
		protected const uint c_nEvaluationSN = 0x00;
	}
}
