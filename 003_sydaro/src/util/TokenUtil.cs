/*
 * Builds a 256-entry table, indexed by byte value, that marks each byte starting at least one
 * token; null and empty tokens are skipped.
 */
using System.Collections.Generic;

namespace sydaro.util
{
    public static class TokenUtil
    {
        public static bool[] GetUniqueLeadingBytesMap(List<byte[]> tokens)
        {
            var retval = new bool[256];

            foreach (var token in tokens)
            {
                if (token == null || token.Length == 0)
                    continue;

                retval[token[0]] = true;
            }

            return retval;
        }
    }
}
