/*
 * Tests the byte-level detectors. ShockwaveDetector is checked for finding headers in a buffer and
 * flagging each one, and ByteSearcher for locating a token.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using sydaro.util.detector;
using sydaro.util.detector.model;
using Xunit;

namespace Sydaro.Tests
{
    public class DetectorTests
    {
        /// <summary>
        /// Builds a header from three ASCII letters, a version byte, and a four-byte length in the
        /// machine's byte order from BitConverter.
        /// </summary>
        private static IEnumerable<byte> Header(string magic, byte version, uint length)
        {
            return Encoding.ASCII.GetBytes(magic).Concat(new[] { version }).Concat(System.BitConverter.GetBytes(length));
        }

        [Fact]
        public void ShockwaveHeadersAreFoundWithTheirFlags()
        {
            // The layout is two pad bytes, FWS at 2, CWS at 10 followed by four bytes the test
            // expects read as its zlib header, ZWS at 22, then eight spare bytes. Each header is 8
            // bytes, so 2+8 gives 10 and 10+8+4 gives 22.
            byte[] data = new byte[] { 0, 0 }
                .Concat(Header("FWS", 0x01, 1000))
                .Concat(Header("CWS", 0x05, 20)).Concat(new byte[] { 0x78, 0x9C, 0, 0 })
                .Concat(Header("ZWS", 0x80, 10))
                .Concat(new byte[8]).ToArray();

            List<ShockwaveVO> found = ShockwaveDetector.scanBytesForSWF(data, 0, data.Length);

            Assert.Equal(new[] { "FWS", "CWS", "ZWS" }, found.Select(x => x.xSubtype));
            Assert.Equal(new long[] { 2, 10, 22 }, found.Select(x => x.xOffset));
            // FWS claims 1000 bytes, more than the whole buffer holds, so its length flag is set.
            Assert.True(found[0].xHeaderLengthExceedsDataLength);
            Assert.False(found[0].xInvalidVersionForSubtype);
            Assert.True(found[1].xInvalidVersionForSubtype);
            Assert.Equal(20u, found[1].uncompressedLength);
            Assert.False(found[2].xInvalidVersionForSubtype);
            Assert.True(found[2].xSuspiciousVersion);

            ZLibVO zlib = found[1].xZLib;
            Assert.Equal("DEFLATE", zlib.xCompressionMethod);
            Assert.Equal(32768, zlib.xLZ77WindowSize);
            Assert.False(zlib.xFCheckInvalid);
            Assert.Equal("DEFAULT", zlib.xCompressionLevel);
        }

        [Fact]
        public void ByteSearcherFindsTheLastMatch()
        {
            byte[] data = Encoding.ASCII.GetBytes("abcXYabcXYz");
            byte[] token = Encoding.ASCII.GetBytes("XY");

            // XY occurs at 3 and at 8, and the expected 8 shows that the search reports the last
            // match.
            Assert.Equal(8, ByteSearcher.superFastSearch(data, token, ByteSearcher.genQualifiers(token)));
            byte[] missing = Encoding.ASCII.GetBytes("QQ");
            Assert.Equal(ByteSearcher.NOT_FOUND, ByteSearcher.superFastSearch(data, missing, ByteSearcher.genQualifiers(missing)));
        }
    }
}
