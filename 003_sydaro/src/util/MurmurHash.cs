/*
 * Computes and stores 64-bit MurmurHash64A values over bytes or text, and converts them to and
 * from big-endian bytes and 16-digit hex. Text whose chars are all below 127 is hashed straight
 * from its chars, one byte each; other text is encoded to UTF-8 first. Every path seeds with the
 * total length, feeds each full 8-byte word through MurmurHash64AStep, xors in any shorter tail
 * and multiplies, then applies MurmurHash64AFinal. BigEndianBitConverter does the byte-order work
 * for FromHash and GetBytes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace sydaro.util {
    [SuppressMessage("ReSharper", "CompareOfFloatsByEqualityOperator"), SuppressMessage("ReSharper", "IntroduceOptionalParameters.Global")]
    public struct Murmur64Struct : IComparable, IComparable<Murmur64Struct>, IEquatable<Murmur64Struct> {
        /// <summary>The size, in bytes, of MurMurHash64 values</summary>
        public const int Size = 8;

        /// <summary>The hash seed.</summary>
        private const UInt64 Seed = 10851042483568375601UL;

        /// <summary>The actual value of the hash.</summary>
        public readonly UInt64 Hash;

        // The mul constant for MurmurHashA.
        private const UInt64 M = 14313749767032793493UL;

        public Murmur64Struct(UInt64 hash) {
            this.Hash = hash;
        }

        public Murmur64Struct(byte[] bytes) {
            this.Hash = MurmurHash64A(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Chars 0 to 126 count as ASCII here; anything else sends the text down the UTF-8 path.
        /// </summary>
        private static bool IsASCII(char ch) {
            return 0 <= ch && ch < 127;
        }

        private static bool IsASCII(string s) {
            for (var i = 0; i < s.Length; i++) {
                if (s[i] < 0 || s[i] >= 127) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// On a little-endian host, new Murmur64Struct("abc") equals new
        /// Murmur64Struct(Encoding.UTF8.GetBytes("abc")), because the ASCII path packs the same
        /// bytes in the same order.
        /// </summary>
        public Murmur64Struct(string text) {
            if (IsASCII(text)) {
                this.Hash = GetASCIITextHash(text);
            }
            else {
                var bytes = Encoding.UTF8.GetBytes(text);
                this.Hash = MurmurHash64A(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Hashes text1, sep and text2 as one string without building it. The result equals new
        /// Murmur64Struct(text1 + sep + text2).
        /// </summary>
        public Murmur64Struct(string text1, char sep, string text2) {
            if (IsASCII(text1) && IsASCII(sep) && IsASCII(text2)) {
                // Ugly peephole optimization until we get a very smart JIT that'll do this
                this.Hash = GetASCIITextHash(text1, sep, text2);
            }
            else {
                var bytes = Encoding.UTF8.GetBytes(String.Format("{0}{1}{2}", text1, sep, text2));
                this.Hash = MurmurHash64A(bytes, 0, bytes.Length);
            }
        }

        private static UInt64 GetASCIITextHash(string text) {
            // The char count equals the byte count here because each char stands for one byte.
            var hash = Seed ^ (unchecked((uint) text.Length) * M);
            int i = 0;
            for (; i + 8 <= text.Length; i += 8) {
                // Packs eight chars with the first in the lowest byte, so "abcdefgh" becomes
                // 0x6867666564636261.
                var data = ((UInt64) text[i]) | ((UInt64) text[i + 1] << 8) | ((UInt64) text[i + 2] << 16) | ((UInt64) text[i + 3] << 24) | ((UInt64) text[i + 4] << 32) | ((UInt64) text[i + 5] << 40) | ((UInt64) text[i + 6] << 48) | ((UInt64) text[i + 7] << 56);
                hash = MurmurHash64AStep(hash, data);
            }
            // A tail of 1 to 7 chars is xored in at rising byte positions and multiplied once,
            // without a word step.
            if (i < text.Length) {
                int shift = 0;
                for (; i < text.Length; ++i) {
                    hash ^= (UInt64) text[i] << shift;
                    shift += 8;
                }
                unchecked {
                    hash *= M;
                }
            }
            return MurmurHash64AFinal(hash);
        }

        private static UInt64 GetASCIITextHash(string text1, char sep, string text2) {
            var hash = Seed ^ (unchecked((uint) (text1.Length + 1 + text2.Length)) * M);
            int i = 0;
            for (; i + 8 <= text1.Length; i += 8) {
                var data = ((UInt64) text1[i]) | ((UInt64) text1[i + 1] << 8) | ((UInt64) text1[i + 2] << 16) | ((UInt64) text1[i + 3] << 24) | ((UInt64) text1[i + 4] << 32) | ((UInt64) text1[i + 5] << 40) | ((UInt64) text1[i + 6] << 48) | ((UInt64) text1[i + 7] << 56);
                hash = MurmurHash64AStep(hash, data);
            }
            // The chars left in text1, plus sep, plus text2 decide whether a word straddles the
            // boundary. For example, with a 10-char text1 and a 7-char text2, i is 8 after one
            // word and 2+1+7 = 10 is at least 8. The straddling word then holds text1[8..9], sep
            // and text2[0..4], and text2[5..6] form the tail, for 18 bytes in all.
            if (text1.Length - i + 1 + text2.Length >= 8) {
                UInt64 data = 0;
                int shift = 0;
                for (; i < text1.Length; ++i) {
                    data |= ((UInt64) text1[i]) << shift;
                    shift += 8;
                }
                data |= ((UInt64) sep) << shift;
                shift += 8;
                i = 0;
                // Fills the rest of the word from text2; the check above ensures text2 has enough
                // chars.
                for (; shift < 64; shift += 8) {
                    data |= ((UInt64) text2[i]) << shift;
                    ++i;
                }
                hash = MurmurHash64AStep(hash, data);
                for (; i + 8 <= text2.Length; i += 8) {
                    data = ((UInt64) text2[i]) | ((UInt64) text2[i + 1] << 8) | ((UInt64) text2[i + 2] << 16) | ((UInt64) text2[i + 3] << 24) | ((UInt64) text2[i + 4] << 32) | ((UInt64) text2[i + 5] << 40) | ((UInt64) text2[i + 6] << 48) | ((UInt64) text2[i + 7] << 56);
                    hash = MurmurHash64AStep(hash, data);
                }
                if (i < text2.Length) {
                    shift = 0;
                    for (; i < text2.Length; ++i) {
                        hash ^= (UInt64) text2[i] << shift;
                        shift += 8;
                    }
                    unchecked {
                        hash *= M;
                    }
                }
            }
            else if (text1.Length - i + 1 + text2.Length > 0) {
                int shift = 0;
                for (; i < text1.Length; shift += 8, ++i) {
                    hash ^= (UInt64) text1[i] << shift;
                }
                hash ^= (UInt64) sep << shift;
                shift += 8;
                for (i = 0; i < text2.Length; shift += 8, ++i) {
                    hash ^= (UInt64) text2[i] << shift;
                }
                unchecked {
                    hash *= M;
                }
            }
            return MurmurHash64AFinal(hash);
        }

        /// <summary>
        /// Produces the same two values as new Murmur64Struct(name) and new Murmur64Struct(name,
        /// sep, value). In the ASCII case it reads the full words of name once and feeds each to
        /// both hashes, since the combined string starts with name.
        /// </summary>
        public static void GetNameAndNameValueHashes(string name, char sep, string value, out Murmur64Struct nameHash, out Murmur64Struct nameValueHash) {
            bool isNameASCII;
            if (!(isNameASCII = IsASCII(name)) || !IsASCII(sep) || !IsASCII(value)) {
                if (isNameASCII) {
                    nameHash = new Murmur64Struct(GetASCIITextHash(name));
                }
                else {
                    nameHash = new Murmur64Struct(Encoding.UTF8.GetBytes(name));
                }
                nameValueHash = new Murmur64Struct(Encoding.UTF8.GetBytes(String.Format("{0}{1}{2}", name, sep, value)));
                return;
            }
            var hashName = Seed ^ (unchecked((uint) name.Length) * M);
            var hashNameValue = Seed ^ (unchecked((uint) (name.Length + 1 + value.Length)) * M);
            int i = 0;
            for (; i + 8 <= name.Length; i += 8) {
                var data = ((UInt64) name[i]) | ((UInt64) name[i + 1] << 8) | ((UInt64) name[i + 2] << 16) | ((UInt64) name[i + 3] << 24) | ((UInt64) name[i + 4] << 32) | ((UInt64) name[i + 5] << 40) | ((UInt64) name[i + 6] << 48) | ((UInt64) name[i + 7] << 56);
                hashName = MurmurHash64AStep(hashName, data);
                hashNameValue = MurmurHash64AStep(hashNameValue, data);
            }
            if (i < name.Length) {
                int shift = 0;
                // Uses k so that i stays at the first unhashed char of name, which the combined
                // hash below still needs.
                for (int k = i; k < name.Length; ++k) {
                    hashName ^= (UInt64) name[k] << shift;
                    shift += 8;
                }
                unchecked {
                    hashName *= M;
                }
            }
            nameHash = new Murmur64Struct(MurmurHash64AFinal(hashName));
            // Same straddling-word logic as the three-part GetASCIITextHash, continuing from i.
            if (name.Length - i + 1 + value.Length >= 8) {
                UInt64 data = 0;
                int shift = 0;
                for (; i < name.Length; ++i) {
                    data |= ((UInt64) name[i]) << shift;
                    shift += 8;
                }
                data |= ((UInt64) sep) << shift;
                shift += 8;
                i = 0;
                for (; shift < 64; shift += 8) {
                    data |= ((UInt64) value[i]) << shift;
                    ++i;
                }
                hashNameValue = MurmurHash64AStep(hashNameValue, data);
                for (; i + 8 <= value.Length; i += 8) {
                    data = ((UInt64) value[i]) | ((UInt64) value[i + 1] << 8) | ((UInt64) value[i + 2] << 16) | ((UInt64) value[i + 3] << 24) | ((UInt64) value[i + 4] << 32) | ((UInt64) value[i + 5] << 40) | ((UInt64) value[i + 6] << 48) | ((UInt64) value[i + 7] << 56);
                    hashNameValue = MurmurHash64AStep(hashNameValue, data);
                }
                if (i < value.Length) {
                    shift = 0;
                    for (; i < value.Length; ++i) {
                        hashNameValue ^= (UInt64) value[i] << shift;
                        shift += 8;
                    }
                    unchecked {
                        hashNameValue *= M;
                    }
                }
            }
            else if (name.Length - i + 1 + value.Length > 0) {
                var shift = 0;
                for (; i < name.Length; i++, shift += 8) {
                    hashNameValue ^= (UInt64) name[i] << shift;
                }
                hashNameValue ^= (UInt64) sep << shift;
                shift += 8;
                for (i = 0; i < value.Length; i++, shift += 8) {
                    hashNameValue ^= (UInt64) value[i] << shift;
                }
                unchecked {
                    hashNameValue *= M;
                }
            }
            nameValueHash = new Murmur64Struct(MurmurHash64AFinal(hashNameValue));
        }

        /// <summary>
        /// Reads full words with BitConverter in host byte order, which matches the ASCII paths'
        /// packing on little-endian hosts. The tail is taken byte by byte.
        /// </summary>
        private static UInt64 MurmurHash64A(byte[] bytes, int offset, int length) {
            var hash = Seed ^ (unchecked((uint) length) * M);
            while (length >= 8) {
                hash = MurmurHash64AStep(hash, BitConverter.ToUInt64(bytes, offset));
                offset += 8;
                length -= 8;
            }
            if (length != 0) {
                var shift = 0;
                for (; length != 0; --length, ++offset) {
                    hash ^= ((UInt64) bytes[offset]) << shift;
                    shift += 8;
                }
                unchecked {
                    hash *= M;
                }
            }
            return MurmurHash64AFinal(hash);
        }

        /// <summary>
        /// Runs once per full word, in order, so every path must place word boundaries at the same
        /// byte positions to produce equal hashes.
        /// </summary>
        private static UInt64 MurmurHash64AStep(UInt64 hash, UInt64 k) {
            unchecked {
                k *= M;
                k ^= k >> 47;
                k *= M;
                hash ^= k;
                hash *= M;
            }
            return hash;
        }

        private static UInt64 MurmurHash64AFinal(UInt64 hash) {
            unchecked {
                hash ^= hash >> 47;
                hash *= M;
                hash ^= hash >> 47;
            }
            return hash;
        }

        public static Murmur64Struct FromHash(byte[] hash) {
            return FromHash(hash, 0);
        }

        public static Murmur64Struct FromHash(byte[] hash, int offset) {
            // Reads the 8 bytes at offset, most significant first, the inverse of GetBytes.
            return new Murmur64Struct(BigEndianBitConverter.ToUInt64(hash, offset));
        }

        /// <summary>
        /// Accepts exactly 16 hex digits in either case and parses them as big-endian bytes, the
        /// reverse of ToString: "00000000000000FF" gives Hash 255. Null throws
        /// ArgumentNullException; any other length or a non-hex char throws ArgumentException.
        /// </summary>
        public static Murmur64Struct FromHashString(string hashString) {
            if (hashString == null) {
                throw new ArgumentNullException();
            }
            if (hashString.Length != 16) {
                throw new ArgumentException();
            }
            var hash = new byte[Size];
            var i = 0;
            for (var w = 0; w < hash.Length; ++w) {
                byte b;
                var c = hashString[i];
                // The chain of range checks also rejects chars that fall between the digit and
                // letter ranges, such as ':' or 'G'.
                if (c < '0') {
                    throw new ArgumentException();
                }
                if (c <= '9') {
                    b = (byte)(c - '0');
                }
                else if (c < 'A') {
                    throw new ArgumentException();
                }
                else if (c <= 'F') {
                    b = (byte)(c - 'A' + 10);
                }
                else if (c < 'a') {
                    throw new ArgumentException();
                }
                else if (c <= 'f') {
                    b = (byte)(c - 'a' + 10);
                }
                else {
                    throw new ArgumentException();
                }
                // The first char of each pair becomes the high nibble and the second the low
                // nibble.
                b = (byte)(b << 4);
                var nextChar = hashString[i + 1];
                if (nextChar < '0') {
                    throw new ArgumentException();
                }
                if (nextChar <= '9') {
                    b |= (byte)(nextChar - '0');
                }
                else if (nextChar < 'A') {
                    throw new ArgumentException();
                }
                else if (nextChar <= 'F') {
                    b |= (byte)(nextChar - 'A' + 10);
                }
                else if (nextChar < 'a') {
                    throw new ArgumentException();
                }
                else if (nextChar <= 'f') {
                    b |= (byte)(nextChar - 'a' + 10);
                }
                else {
                    throw new ArgumentException();
                }
                hash[w] = b;
                i += 2;
            }
            return Murmur64Struct.FromHash(hash);
        }

        public byte[] GetBytes() {
            var bytes = new byte[Size];
            BigEndianBitConverter.GetBytes(this.Hash, bytes, 0);
            return bytes;
        }

        public static bool Equals(Murmur64Struct x, Murmur64Struct y) {
            return x.Hash == y.Hash;
        }

        public override bool Equals(object obj) {
            return obj != null && (obj is Murmur64Struct) && this.Hash == ((Murmur64Struct) obj).Hash;
        }

        public override int GetHashCode() {
            return this.Hash.GetHashCode();
        }

        /// <summary>
        /// obj must be a boxed Murmur64Struct, or the cast throws.
        /// </summary>
        public int CompareTo(object obj) {
            return this.Hash.CompareTo(((Murmur64Struct) obj).Hash);
        }

        public int CompareTo(Murmur64Struct other) {
            return this.Hash.CompareTo(other.Hash);
        }

        public bool Equals(Murmur64Struct other) {
            return this.Hash == other.Hash;
        }

        public override String ToString() {
            // Gives 16 zero-padded upper-case hex digits, which FromHashString parses back.
            return this.Hash.ToString("X16");
        }

        /// <summary>
        /// The hash of zero bytes is the seed run through the final mix alone, and it equals new
        /// Murmur64Struct("").
        /// </summary>
        public static readonly Murmur64Struct EmptyHash = new Murmur64Struct(new byte[0]);
    }

    /// <summary>
    /// Both methods touch exactly 8 bytes starting at offset, which must fit in the array.
    /// </summary>
    internal static class BigEndianBitConverter {
        public static UInt64 ToUInt64(byte[] bytes, int offset) {
            UInt64 result = 0;
            for (var i = offset; i < offset + 8; ++i) {
                result = (result << 8) | bytes[i];
            }
            return result;
        }

        public static void GetBytes(UInt64 qw, byte[] bytes, int offset) {
            unchecked {
                for (var i = offset; i < offset + 8; ++i) {
                    // Writes the top byte, then shifts the next byte up, so bytes[offset] gets the
                    // most significant byte.
                    bytes[i] = (byte)(qw >> 56);
                    qw <<= 8;
                }
            }
        }
    }
}
