namespace CysaRix.License.LicenseV2
{
	using System;
	using System.Text;

	/// <summary>
	/// Base32 text form (RFC 4648 alphabet) of the activation code halves
	/// </summary>
	internal static class Base32
	{
		private const string c_alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

		/// <summary>
		/// Encodes length bytes of data from offset
		/// </summary>
		/// <param name="padding">True to pad the text with '=' to a multiple of 8 characters</param>
		public static string Encode(byte[] data, int offset, int length, bool padding)
		{
			StringBuilder result = new StringBuilder();
			int buffer = 0;
			int bits = 0;
			for (int i = offset; i < offset + length; i++)
			{
				buffer = (buffer << 8) | data[i];
				bits += 8;
				while (bits >= 5)
				{
					result.Append(c_alphabet[(buffer >> (bits - 5)) & 31]);
					bits -= 5;
				}
			}
			if (bits > 0)
			{
				result.Append(c_alphabet[(buffer << (5 - bits)) & 31]);
			}
			while (padding && result.Length % 8 != 0)
			{
				result.Append('=');
			}
			return result.ToString();
		}

		/// <summary>
		/// Decodes the text form back to bytes
		/// </summary>
		public static byte[] Decode(string text)
		{
			text = text.TrimEnd('=').ToUpperInvariant();
			byte[] result = new byte[text.Length * 5 / 8];
			int buffer = 0;
			int bits = 0;
			int index = 0;
			foreach (char c in text)
			{
				int value = c_alphabet.IndexOf(c);
				if (value < 0)
				{
					throw new FormatException("Invalid Base32 character");
				}
				buffer = (buffer << 5) | value;
				bits += 5;
				if (bits >= 8)
				{
					result[index++] = (byte)(buffer >> (bits - 8));
					bits -= 8;
				}
			}
			return result;
		}
	}
}
