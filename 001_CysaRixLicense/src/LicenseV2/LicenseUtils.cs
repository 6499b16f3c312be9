/*
 * Low-level helpers for V2 keys: segmented modular exponentiation for encrypting and decrypting,
 * hex conversion for key strings, and a DES activation code built from a 7-byte serial record.
 * Encrypt and Decrypt share one segment layout. Each output block is the modulus size in bytes and
 * carries that size minus 2 payload bytes, with a 1 byte placed ahead of the payload that Decrypt
 * drops again.
 */
namespace CysaRix.License.LicenseV2
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.Security.Cryptography;
	using System.IO;

	/// <summary>
	/// License utils
	/// </summary>
	/// 
	public class LicenseUtils
	{
		internal static byte[] Encrypt(byte[] data, BigInteger privateKey, BigInteger publicKeyModulus)
		{
			return Encrypt(data, privateKey, publicKeyModulus, true);
		}


		/// <summary>
		/// Encrypts data
		/// </summary>
		/// <param name="data"></param>
		/// <param name="privateKey"></param>
		/// <param name="publicKeyModulus"></param>
		/// <param name="bLeadByte"></param>
		/// <returns></returns>
		internal static byte[] Encrypt(byte[] data, BigInteger privateKey, BigInteger publicKeyModulus, bool bLeadByte)
		{
			// For a 1024-bit modulus, segments are 128 bytes with 126 payload bytes. A 300-byte
			// input then needs 3 segments and gives 384 output bytes.
			int nSegmentSize = publicKeyModulus.bitCount() / 8;
			int nSegmentPayload = nSegmentSize - 2;

			// Ceiling division: 300 bytes at 126 per segment gives (300 + 125) / 126 = 3.
			int nSegments = (data.Length + nSegmentPayload - 1) / nSegmentPayload;

			byte[] encryptedData = new byte[nSegments * nSegmentSize];

			for (int i = 0; i < nSegments; ++i)
			{
				// With the lead byte the segment is payload size plus 1 bytes. A final short
				// segment stays zero-filled after its copied data.
				byte[] segment = new byte[nSegmentPayload + (bLeadByte ? 1 : 0)];

				if (bLeadByte)
					segment[0] = 1;

				int offset = i * nSegmentPayload;
				int copylen = Math.Min(data.Length - offset, nSegmentPayload);

				// copy one segment
				Array.Copy(data, offset,
					segment, (bLeadByte ? 1 : 0),
					copylen);

				// encrypt segment
				BigInteger a = new BigInteger(segment);
				BigInteger b = a.modPow(privateKey, publicKeyModulus);

				byte[] dataEncSegment = b.getBytes();

				int outputOffset = i * nSegmentSize;
				// Each result is right-aligned in its slot, so a shorter result leaves zero bytes
				// in front of it.
				int outputStart = outputOffset + nSegmentSize - dataEncSegment.Length;

				// result
				Array.Copy(dataEncSegment, 0, encryptedData, outputStart, dataEncSegment.Length);

			}

			return encryptedData;
		}

		/// <summary>
		/// Decrypts
		/// </summary>
		/// <param name="dataEncrypted"></param>
		/// <param name="publicKeyExp"></param>
		/// <param name="publicKeyModulus"></param>
		/// <returns></returns>
		internal static byte[] Decrypt(byte[] dataEncrypted, BigInteger publicKeyExp, BigInteger publicKeyModulus)
		{
			int nSegmentSize = publicKeyModulus.bitCount() / 8;
			int nSegmentPayload = nSegmentSize - 2;
			// Ceiling division over full encrypted blocks; a short last block is zero-filled at
			// its end.
			int nSegments = (dataEncrypted.Length + nSegmentSize - 1) / nSegmentSize;

			byte[] decryptedData = new byte[nSegments * nSegmentPayload];

			for (int i = 0; i < nSegments; ++i)
			{
				byte[] segment = new byte[nSegmentSize];

				int offset = i * nSegmentSize;
				int copylen = Math.Min(dataEncrypted.Length - offset, nSegmentSize);

				// copy one segment
				Array.Copy(dataEncrypted, offset,
					segment, 0,
					copylen);

				// decrypt segment
				BigInteger a = new BigInteger(segment);
				BigInteger b = a.modPow(publicKeyExp, publicKeyModulus);

				byte[] dataDecSegment = b.getBytes();

				int outputOffset = i * nSegmentPayload;
				// The first byte of each decrypted value is dropped, and the rest is right-aligned
				// in its payload slot. The output is segments times payload bytes long, so zero
				// padding added by Encrypt stays at the end.
				int outputStart = outputOffset + nSegmentPayload - (dataDecSegment.Length - 1);

				// result
				Array.Copy(dataDecSegment, 1, decryptedData, outputStart, dataDecSegment.Length - 1);

			}

			return decryptedData;
		}

		internal static bool GetSerialNumberData(byte[] abtData, out byte platform, out ushort productCode, out uint number)
		{
			bool bRet = false;

			platform = 0;
			productCode = 0;
			number = 0;

			// Only a 7-byte record is accepted: a platform byte, a ushort product code, then a
			// uint number, in BitConverter byte order. This matches the layout
			// InitSerialNumberData writes.
			if (null != abtData && 7 == abtData.Length)
			{
				int nIndex = 0;
				platform = abtData[nIndex++];
				productCode = BitConverter.ToUInt16(abtData, nIndex);
				nIndex += 2;
				number = BitConverter.ToUInt32(abtData, nIndex);
				bRet = true;
			}

			return bRet;
		}

		/// <summary>
		/// Generates activation code
		/// </summary>
		/// <param name="keys"></param>
		/// <param name="productCode"></param>
		/// <param name="number"></param>
		/// <returns></returns>
		internal static string GetActivationCode(IKeyAccess keys, ushort productCode, uint number)
		{
			string sRet = null;

			if (null != keys)
			{
				byte[] abtKeyDES = keys.ActivationCodeDESKey;
				byte[] abtKeyDESIV = keys.ActivationCodeDESIV;

				// SerialNumber - ASCII string with 10 symbols parenthesis. it should be ascii encoded to make 10 bytes encoded string
				//   with additional header  platform id + package id = 4 bytes
				// sample  of serial number asciiencoded
				//	01-0001-0000000005 = 31-30-31-2D-30-30-30-31-2D-30-30-30-30-30-30-30-30-30-35  - 20 bytes
				//  header + number = 4 bytes
				byte[] abtBuf = InitSerialNumberData(0, productCode, number);

				DES des = DES.Create();
				ICryptoTransform iCTransform = des.CreateEncryptor(abtKeyDES, abtKeyDESIV);
				// With the default PKCS7 padding, the 7-byte record encrypts to one 8-byte DES
				// block. That block is then Base32-encoded as two 4-byte halves joined by a
				// hyphen.
				byte[] encryptedData = iCTransform.TransformFinalBlock(abtBuf, 0, abtBuf.Length);

				// 8 bytes on result
                sRet = string.Format("{0}-{1}", Base32.Encode(encryptedData, 0, 4, false), Base32.Encode(encryptedData, 4, 4, false));
			}

			return sRet;
		}

		/// <summary>
		/// Decrypts activation code
		/// </summary>
		/// <param name="keys">Keys.</param>
		/// <param name="sCode">Activation code.</param>
		/// <returns>Data.</returns>
		internal static byte[] DecryptActivationCode(IKeyAccess keys, string sCode)
		{
			byte[] abtResult = null;

			if (null != keys)
			{
				byte[] abtKeyDES = keys.ActivationCodeDESKey;
				byte[] abtKeyDESIV = keys.ActivationCodeDESIV;
                if (!string.IsNullOrEmpty(sCode))
				{
					try
					{
                        int oSeparator = sCode.IndexOf("-");
						// The hyphen must not be the first character. The two decoded halves fill
						// offsets 0 and 4 of an 8-byte buffer, and any exception, including a DES
						// padding error, leaves the result null.
						if (oSeparator > 0)
						{
                            string a = sCode.Substring(0, oSeparator);
                            string b = sCode.Substring(oSeparator + 1);

							// 8 bytes resulted
							byte[] encryptedData = new byte[8];

                            Base32.Decode(a).CopyTo(encryptedData, 0);
                            Base32.Decode(b).CopyTo(encryptedData, 4);

							// initialize crypto provider
							DES des = DES.Create();
							ICryptoTransform iCTransform = des.CreateDecryptor(abtKeyDES, abtKeyDESIV);

							byte[] resData = iCTransform.TransformFinalBlock(encryptedData, 0, encryptedData.Length);

							abtResult = resData;
						}
					}
					catch (Exception)
					{
					}
				}
			}

			return abtResult;
		}

		internal static string BufferToHexString(byte[] abtData)
		{
			string sRet = null;

			if (null != abtData)
			{
				if (abtData.Length > 0)
				{
                    StringBuilder strBuffer = new StringBuilder(abtData.Length * 2);

					foreach (byte bt in abtData)
					{
						// Each byte becomes two upper-case hex digits, so {0x0A, 0xFF} gives
						// "0AFF". Null input returns null and an empty array returns an empty
						// string.
						strBuffer.Append(bt.ToString("X2"));
					}

					sRet = strBuffer.ToString();
				}
				else
				{
					sRet = string.Empty;
				}
			}

			return sRet;
		}

		internal static byte[] BufferFromHexString(string sData)
		{
			byte[] res = null;

			if (null != sData)
			{
				if (sData.Length > 0)
				{
					// An odd length throws ArgumentException, and non-hex pairs throw from
					// Convert.ToByte. Null returns null and an empty string returns an empty
					// array.
					if ((sData.Length % 2) != 0)
					{
						throw new ArgumentException("Invalid buffer length");
					}

					int nElements = sData.Length / 2;
					res = new byte[nElements];


					for (int i = 0; i < nElements; ++i)
					{
                        res[i] = Convert.ToByte(sData.Substring(i * 2, 2), 16);
					}
				}
				else
				{
					res = new byte[0];
				}
			}

			return res;
		}

		public static string GenerateNewKeys()
		{
			RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
			// Passing true includes the private parameters in the returned XML.
			return rsa.ToXmlString(true);
		}

		#region Private methods

		private static byte[] InitSerialNumberData(byte platform, ushort productCode, uint number)
		{
			// sample  of serial number asciiencoded
			//	01-0001-0000000005 = 31-30-31-2D-30-30-30-31-2D-30-30-30-30-30-30-30-30-30-35  - 20 bytes

			int nIndex = 0;
			byte[] buffer = new byte[7];

			// Writes two bytes for the platform, but index 1 is overwritten next by the product
			// code. The layout ends as platform, two product-code bytes, then four number bytes,
			// filling exactly 7 bytes.
			byte[] abtData = BitConverter.GetBytes((short)platform);
			abtData.CopyTo(buffer, nIndex);
			nIndex++;

			abtData = BitConverter.GetBytes(productCode);
			abtData.CopyTo(buffer, nIndex);
			nIndex += 2;

			abtData = BitConverter.GetBytes(number);
			abtData.CopyTo(buffer, nIndex);

			return buffer;
		}

		#endregion
	}
}
