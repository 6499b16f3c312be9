namespace CysaRix.License.LicenseV2
{
	/// <summary>
	/// Unsigned big integer used by the key routines, over System.Numerics.BigInteger
	/// </summary>
	public class BigInteger
	{
		private readonly System.Numerics.BigInteger m_value;

		private BigInteger(System.Numerics.BigInteger value)
		{
			m_value = value;
		}

		/// <summary>
		/// Reads an unsigned big-endian magnitude
		/// </summary>
		/// <param name="inData">Bytes, most significant first</param>
		public BigInteger(byte[] inData)
		{
			byte[] littleEndian = new byte[inData.Length + 1];
			for (int i = 0; i < inData.Length; i++)
			{
				littleEndian[i] = inData[inData.Length - 1 - i];
			}
			m_value = new System.Numerics.BigInteger(littleEndian);
		}

		/// <summary>
		/// Number of significant bits
		/// </summary>
		public int bitCount()
		{
			int bits = 0;
			for (System.Numerics.BigInteger v = m_value; v > 0; v >>= 1)
			{
				bits++;
			}
			return bits;
		}

		/// <summary>
		/// Modular exponentiation: this^exp mod n
		/// </summary>
		public BigInteger modPow(BigInteger exp, BigInteger n)
		{
			return new BigInteger(System.Numerics.BigInteger.ModPow(m_value, exp.m_value, n.m_value));
		}

		/// <summary>
		/// Big-endian bytes of the value, without leading zeros
		/// </summary>
		public byte[] getBytes()
		{
			byte[] littleEndian = m_value.ToByteArray();
			int length = littleEndian.Length;
			while (length > 1 && littleEndian[length - 1] == 0)
			{
				length--;
			}
			byte[] result = new byte[length];
			for (int i = 0; i < length; i++)
			{
				result[i] = littleEndian[length - 1 - i];
			}
			return result;
		}
	}
}
