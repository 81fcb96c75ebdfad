/*
 * Tests the shared helpers: Murmur64Struct hashing and its hex form, StringUtil's tilde escaping
 * and code-page decoding, StreamsUtil's checks and reads, the windowed BoundedStream, the
 * big-endian binary readers and a Json.NET converter for ulong. Each test feeds small fixed inputs
 * and asserts exact values, so the worked numbers here are the behaviour a change must keep.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using sydaro.enumerations.Streams;
using sydaro.model;
using sydaro.parsers.model;
using sydaro.util;
using Xunit;

namespace Sydaro.Tests
{
    public class UtilTests
    {
        /// <summary>
        /// The non-ASCII letter takes two UTF-8 bytes, so that case shows every form hashes UTF-8
        /// bytes rather than UTF-16 chars.
        /// </summary>
        [Theory]
        [InlineData("ab", '=', "c")]
        [InlineData("a rather long name", ':', "and a value of some length")]
        [InlineData("n\u00e4me", '=', "value")]
        public void MurmurFormsAgree(string name, char sep, string value)
        {
            Murmur64Struct nameHash, nameValueHash;
            // One call yields both hashes; the asserts below require them to equal hashing name
            // alone and name + sep + value, whichever constructor form does it.
            Murmur64Struct.GetNameAndNameValueHashes(name, sep, value, out nameHash, out nameValueHash);
            string joined = name + sep + value;

            Assert.Equal(new Murmur64Struct(Encoding.UTF8.GetBytes(name)), nameHash);
            Assert.Equal(new Murmur64Struct(Encoding.UTF8.GetBytes(joined)), nameValueHash);
            Assert.Equal(new Murmur64Struct(joined), nameValueHash);
            Assert.Equal(new Murmur64Struct(name, sep, value), nameValueHash);
        }

        [Fact]
        public void MurmurHashStringRoundTrips()
        {
            var hash = new Murmur64Struct("round trip");
            Assert.Equal(hash, Murmur64Struct.FromHashString(hash.ToString()));
            Assert.Equal(hash, Murmur64Struct.FromHashString(hash.ToString().ToLowerInvariant()));
            // Sixteen hex digits decode to the 64-bit value, in either case; a non-hex digit or a
            // two-digit string throws ArgumentException, so the length is fixed at 16.
            Assert.Equal(255UL, Murmur64Struct.FromHashString("00000000000000FF").Hash);
            Assert.Throws<ArgumentException>(() => Murmur64Struct.FromHashString("00000000000000FG"));
            Assert.Throws<ArgumentException>(() => Murmur64Struct.FromHashString("FF"));
        }

        [Fact]
        public void EscapeAndUnescapeRoundTrip()
        {
            string raw = "a.b=c~\u00e9";
            // Each escaped character becomes '~' plus two hex digits of its code ('.' 2E, '=' 3D,
            // '~' 7E, 'é' E9) while letters pass through; escaping '~' itself lets infUnEscape
            // invert the result.
            Assert.Equal("a~2Eb~3Dc~7E~E9", StringUtil.infEscape(raw));
            Assert.Equal(raw, StringUtil.infUnEscape(StringUtil.infEscape(raw)));
        }

        [Fact]
        public void ReadStreamToCodepageRendersEscapedText()
        {
            byte[] bytes = { 0x80, 0x41, 0x00 };

            // In Windows-1252, 0x80 decodes to U+20AC and renders as ~20~AC, 'A' stays, and the
            // null byte renders as ~00 and sets containedNulls.
            ResultBundle western = StringUtil.readStreamToCodepage(new BinaryReader(new MemoryStream(bytes)),
                MSCodePage.NAME.ANSI_Latin_1__Western_European__Windows_, 3, 10);
            Assert.Equal("~20~ACA~00", western.getRenderedEscaped());
            Assert.True(western.containedNulls);
            Assert.False(western.badCodePageMeansDefault);

            // With an invalid code page the default is used and 0x80 becomes '?'; with the last
            // argument at 2 only two characters come out, so truncatedRead is set and the null is
            // never reached.
            ResultBundle fallback = StringUtil.readStreamToCodepage(new BinaryReader(new MemoryStream(bytes)), MSCodePage.NAME.INVALID, 3, 2);
            Assert.Equal("?A", fallback.getRenderedEscaped());
            Assert.True(fallback.badCodePageMeansDefault);
            Assert.True(fallback.truncatedRead);
            Assert.False(fallback.containedNulls);

            // A UTF-16 string whose stream ends before its double null.
            Assert.Equal("Hi", StringUtil.readBinary16BitString(new BinaryReader(new MemoryStream(new byte[] { 0x48, 0, 0x69, 0 })), 10));
        }

        [Fact]
        public void CheckStreamReportsTheFirstFailingState()
        {
            // Checks run in a fixed order: null, empty, at end of stream, then writability when
            // MODE.WRITE is asked; each input reports the first check it fails.
            Assert.Equal(STATE.ERROR_NULL, StreamsUtil.checkStream(null, MODE.READ));
            Assert.Equal(STATE.ERROR_EMPTY, StreamsUtil.checkStream(new MemoryStream(), MODE.READ));
            var atEnd = new MemoryStream(new byte[] { 1 });
            atEnd.Position = 1;
            Assert.Equal(STATE.ERROR_AT_EOS, StreamsUtil.checkStream(atEnd, MODE.READ));
            // A MemoryStream built with writable false is readable and not empty, so only the
            // WRITE request fails.
            Assert.Equal(STATE.ERROR_READ_ONLY, StreamsUtil.checkStream(new MemoryStream(new byte[] { 1 }, false), MODE.READ | MODE.WRITE));
            Assert.Equal(STATE.OK, StreamsUtil.checkStream(new MemoryStream(new byte[] { 1 }), MODE.READ | MODE.WRITE));
        }

        [Fact]
        public void ReadAllBytesTakesWhatRemains()
        {
            var stream = new MemoryStream(new byte[] { 1, 2, 3, 4 });
            stream.Position = 2;
            Assert.Equal(new byte[] { 3, 4 }, StreamsUtil.readAllBytes(stream));

            byte[] target = new byte[5];
            STATE state;
            stream.Position = 1;
            // From position 1, the remaining bytes 2, 3 and 4 land at target index 2 onward,
            // leaving indexes 0 and 1 zero and the stream at its end.
            StreamsUtil.readAllBytes(stream, target, 2, out state);
            Assert.Equal(new byte[] { 0, 0, 2, 3, 4 }, target);
            // Assert.Throws matches the exact type, so reading an exhausted stream is expected to
            // throw Exception itself, not a subclass.
            Assert.Throws<Exception>(() => StreamsUtil.readAllBytes(stream));
        }

        [Fact]
        public void BoundedStreamReadsStopAtTheWindow()
        {
            var inner = new MemoryStream(new byte[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 });
            // The window covers inner bytes 3 to 6 (offset 3, length 4), and Position counts from
            // the window's start.
            var window = new BoundedStream(inner, 3, 4) { Position = 0 };
            byte[] buffer = new byte[10];

            Assert.Equal(4, window.Read(buffer, 0, 10));
            Assert.Equal(new byte[] { 3, 4, 5, 6 }, new ArraySegment<byte>(buffer, 0, 4));
            Assert.Equal(0, window.Read(buffer, 0, 10));
            // Past the window's end, too.
            window.Position = 6;
            Assert.Equal(0, window.Read(buffer, 0, 10));

            // End means the window's end, so -1 gives window position 3, which is inner byte 6.
            window.Seek(-1, SeekOrigin.End);
            Assert.Equal(3, window.Position);
            Assert.Equal(1, window.Read(buffer, 0, 10));
            Assert.Equal(6, buffer[0]);
        }

        [Fact]
        public void BigEndianReadersReadMostSignificantByteFirst()
        {
            byte[] bytes = { 1, 2, 3, 4, 5, 6, 7, 8 };

            var be = new BinaryReader_BE(new MemoryStream(bytes));
            Assert.Equal(0x0102, be.ReadUInt16());
            Assert.Equal(0x03040506u, be.ReadUInt32());
            // Six of the eight bytes are consumed, so a four-byte read finds only two and throws
            // EndOfStreamException.
            Assert.Throws<EndOfStreamException>(() => be.ReadUInt32());
            Assert.Equal(0x0102030405060708UL, new BinaryReader_BE(new MemoryStream(bytes)).ReadUInt64());

            var both = new BinaryReader_EE(new MemoryStream(bytes));
            Assert.Equal(0x01020304u, both.ReadUInt32_BE());
            // After the big-endian read, plain ReadUInt32 is little-endian: bytes 5, 6, 7, 8 give
            // 0x08070605.
            Assert.Equal(0x08070605u, both.ReadUInt32());
        }

        public class Numbers
        {
            [JsonConverter(typeof(UInt64Converter))] public ulong Big;
            [JsonConverter(typeof(UInt64Converter))] public ulong Small;
        }

        [Fact]
        public void UInt64AboveLongMaxIsWrittenAsAString()
        {
            string json = JsonConvert.SerializeObject(new Numbers { Big = ulong.MaxValue, Small = 5 });
            // 18446744073709551615 is past long.MaxValue, so it is quoted while 5 stays a bare
            // number, and reading back must accept both forms.
            Assert.Equal("{\"Big\":\"18446744073709551615\",\"Small\":5}", json);

            Numbers back = JsonConvert.DeserializeObject<Numbers>(json);
            Assert.Equal(ulong.MaxValue, back.Big);
            Assert.Equal(5UL, back.Small);
        }
    }
}
