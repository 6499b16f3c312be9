/*
 * Converts a BitArray to a string of 1 and 0 characters, one per bit in index order, and parses
 * such strings back.
 */
using System;
using System.Collections;
using System.Text;

namespace CysaRix.WebParts
{
    public class BitArrayStringSerializer
    {
        internal const char TRUE_VALUE = '1';
        internal const char FALSE_VALUE = '0';

        #region Deserialize
        public static BitArray Deserialize(string data)
        {
            BitArray flags = null;
            // data must not be null. After trimming, empty input returns null rather than an empty
            // BitArray. Any character other than 0 reads as true, so 10x0 gives true, false, true,
            // false.
            data = data.Trim();

            if (!string.IsNullOrEmpty(data))
            {
                flags = new BitArray(data.Length);
                for (int i = 0; i < data.Length; i++)
                {
                    flags[i] = (data[i] != FALSE_VALUE);
                }
            }
            return flags;
        }
        #endregion  

        #region Serialize
        public static string Serialize(BitArray flags)
        {
            StringBuilder sb = new StringBuilder();
            foreach(bool flag in flags)
            {
                sb.Append((flag == true) ? TRUE_VALUE : FALSE_VALUE);
            }
            return sb.ToString();
        }
        #endregion
    }
}
