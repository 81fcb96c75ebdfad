using System.Collections.Generic;

namespace sydaro.util.detector
{
    /// <summary>
    /// Byte pattern search that returns the last match position, scanning backwards.
    /// </summary>
    public class ByteSearcher
    {

        public const int NOT_FOUND = -1;


        // qualifiers are magic bytes that must be contained in data for the full scan to be attempted.
        // they are useful for speeding up searching by avoiding a full comparison at every position.
        public static Dictionary<byte, bool> genQualifiers(byte[] token)
        {
            var hash = new Dictionary<byte, bool>();
            foreach (byte b in token)
                hash[b] = true;
            return hash;
        }

        /*
         * Use genQualifiers and save it if you're doing the same search over and over.
         * Just realized the alternative is to generate the qualifiers inside this algorithm every time it's called.
         * Not good.  Just pass what you've already generated.
         */
        public static int superFastSearch(byte[] data, byte[] token, Dictionary<byte, bool> qualifiers)
        {
            var tokenLength = token.Length;
            if (data.Length >= tokenLength && tokenLength > 0)
            {
                var lastPositiveIndex = data.Length - tokenLength;
                var i = lastPositiveIndex;
                // Scans from the last possible start towards 0. If data[i] is in no byte of the
                // token, no match can start in i-tokenLength+1..i, so it jumps back tokenLength.
                while (i >= 0)
                {
                    if (qualifiers.ContainsKey(data[i]))
                    {
                        var found = true;
                        for (var j = 0; j < tokenLength; j++)
                            if (data[i + j] != token[j])
                            {
                                found = false;
                                break;
                            }

                        if (found)
                        {
                            return i;
                        }
                        i--;
                    }
                    else
                        i -= tokenLength;

                } // end i
            }
            return NOT_FOUND;
        }
    }
}
