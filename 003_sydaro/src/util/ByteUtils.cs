/*
 * Byte-array helpers: hex string parsing, element-wise equality and searching for one array inside
 * another.
 */
using System;
using System.Text.RegularExpressions;

namespace sydaro.util
{
    public static class ByteUtils
    {
        private static Regex RX_WHITESPACE = new Regex(@"\s+");

        public static byte[] HexToBytes(string hex)
        {
            return HexToBytes(hex, false);
        }

        /// <summary>
        /// Input must have an even length once whitespace is optionally stripped. E.g. "0aFF" gives
        /// {0x0A, 0xFF}. A pair that is not hex makes Convert.ToByte throw FormatException.
        /// </summary>
        public static byte[] HexToBytes(string hex, bool stripWhiteSpace)
        {
            if (stripWhiteSpace)
            {
                hex = RX_WHITESPACE.Replace(hex, "");
            }
            if ((hex.Length % 2) != 0)
            {
                throw new ArgumentException("Input hex string is not a length divisible by 2");
            }
            byte[] res = new byte[hex.Length / 2];
            for (int i = 0; i < hex.Length; i += 2)
            {
                res[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }
            return res;
        }
        /// <summary>
        /// True only when lengths match and every byte is equal; two empty arrays compare equal.
        /// </summary>
        public static bool byteArrayCompare(byte[] left, byte[] right)
        {
            if (left.Length != right.Length)
            {
                return false;
            }
            for (int i = 0; i < left.Length; i++)
            {
                if (left[i] != right[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the first index where right appears in left, or -1. E.g. left {1,2,3,2,3} and
        /// right {2,3} give 1. If right is longer than left, scanLimit is negative and the loop
        /// never runs. An empty right also gives -1, because found is never set.
        /// </summary>
        public static int findBytesInBytes(byte[] left, byte[] right)
        {
            int start = -1;
            int scanLimit = left.Length - right.Length;
            bool found = false;
            for (int startLook = 0; startLook <= scanLimit; startLook++)
            {
                for (int idx = 0; idx < right.Length; idx++)
                {
                    if (left[startLook + idx] != right[idx])
                    {
                        break;
                    }
                    // A candidate start is recorded on the first matching byte and reset to -1
                    // below if the match does not complete.
                    if (idx == 0)
                    {
                        start = startLook;
                    }
                    if (idx == right.Length - 1)
                    {
                        found = true;
                    }
                }
                if (found)
                {
                    break;
                }
                else
                {
                    start = -1;
                }
            }
            return start;
        }
    }
}
