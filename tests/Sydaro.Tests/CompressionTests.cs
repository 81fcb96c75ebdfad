using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using sydaro.util;
using Xunit;

namespace Sydaro.Tests
{
    public class CompressionTests
    {
        private static readonly byte[] Text = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("compress me, compress me again. ", 40)));

        [Fact]
        public void DeflateRoundTripsAndSkipsAZlibHeader()
        {
            byte[] deflated = DeflateUtil.compress(Text);
            Assert.True(deflated.Length < Text.Length);
            Assert.Equal(Text, DeflateUtil.decompress(deflated, null));

            var messages = new List<string>();
            Assert.Equal(Text, DeflateUtil.decompress(new List<byte[]> { new byte[] { 0x0A, 0x78, 0x9C }, deflated }, true, messages));
            Assert.Equal(Text, DeflateUtil.decompress(new List<byte[]> { deflated }, true, messages));
            // The headers zlib writes at levels 7-9 and 2-5.
            Assert.Equal(Text, DeflateUtil.decompress(new List<byte[]> { new byte[] { 0x78, 0xDA }, deflated }, true, messages));
            Assert.Equal(Text, DeflateUtil.decompress(new List<byte[]> { new byte[] { 0x78, 0x5E }, deflated }, true, messages));
            Assert.Empty(messages);
        }

        // One local file entry: header, name and data, as a zip writer lays it out.
        private static void WriteEntry(BinaryWriter zip, string name, ushort method, byte[] data, int uncompressedLength)
        {
            zip.Write(0x04034b50u);
            zip.Write((ushort)20);
            zip.Write((ushort)0);
            zip.Write(method);
            zip.Write(new byte[8]);
            zip.Write((uint)data.Length);
            zip.Write((uint)uncompressedLength);
            zip.Write((ushort)name.Length);
            zip.Write((ushort)0);
            zip.Write(Encoding.UTF8.GetBytes(name));
            zip.Write(data);
        }

        [Fact]
        public void ZipUtilsUnpacksStoredAndDeflatedEntries()
        {
            var zip = new MemoryStream();
            var writer = new BinaryWriter(zip);
            // An unsupported method (12, bzip2) is passed over with its data.
            WriteEntry(writer, "skipped.bz2", 12, Encoding.ASCII.GetBytes("BZh9 not read"), 20);
            WriteEntry(writer, "stored.txt", 0, Encoding.ASCII.GetBytes("plain"), 5);
            WriteEntry(writer, "dir/deflated.txt", 8, DeflateUtil.compress(Text), Text.Length);
            writer.Write(0x02014b50u); // the central directory ends the local entries
            zip.Position = 0;

            List<UnzippedFile> files = ZipUtils.UnpackAll(zip);

            Assert.Equal(new[] { "stored.txt", "dir/deflated.txt" }, files.Select(f => f.Filename));
            Assert.Equal("plain", Encoding.ASCII.GetString(files[0].Data));
            Assert.Equal(Text, files[1].Data);
        }

        [Fact]
        public void VbaDataWithoutTheSignatureComesBackUnchanged()
        {
            byte[] raw = { 0x02, 0x03, 0xB0, 0x00, 0x41 };
            bool compressed, invalid;

            Assert.Same(raw, VBAUtil.decompressStreamData(raw, out compressed, out invalid));
            Assert.True(invalid);
            Assert.False(compressed);
        }

        [Fact]
        public void VbaCopyLongerThanItsOffsetRepeatsTheWindow()
        {
            // Signature, chunk header (compressed, 6 bytes), flags 0b10: the literal 'A', then a
            // copy token of offset 1 and length 10.
            byte[] raw = { 0x01, 0x03, 0xB0, 0x02, 0x41, 0x07, 0x00 };
            bool compressed, invalid;

            byte[] result = VBAUtil.decompressStreamData(raw, out compressed, out invalid);

            Assert.False(invalid);
            Assert.True(compressed);
            Assert.Equal(new string('A', 11), Encoding.ASCII.GetString(result));
        }

        [Fact]
        public void VbaStreamOfTwoChunksComesOutWhole()
        {
            // The first chunk gives 4096 'A's; in the second, the token 0x1003 means offset 2 and
            // length 6 only when its split is taken from the position within that chunk.
            byte[] raw =
            {
                0x01,
                0x03, 0xB0, 0x02, 0x41, 0xFC, 0x0F,
                0x04, 0xB0, 0x04, 0x42, 0x43, 0x03, 0x10
            };
            bool compressed, invalid;

            byte[] result = VBAUtil.decompressStreamData(raw, out compressed, out invalid);

            Assert.Equal(new string('A', 4096) + "BCBCBCBC", Encoding.ASCII.GetString(result));
        }

        [Fact]
        public void VbaChunksAreReadToTheirLastByte()
        {
            // A compressed chunk of 8 bytes (size field 5): flags 0b100, 'x', 'y', the token 0x1001
            // (offset 2, length 4), then 'z'.
            byte[] endsInALiteral = { 0x05, 0xB0, 0x04, 0x78, 0x79, 0x01, 0x10, 0x7A };
            // A raw chunk: its header (size field 0xFFF, not compressed), then 4096 data bytes.
            byte[] rawChunk = new byte[] { 0xFF, 0x3F }.Concat(Enumerable.Repeat((byte)0x2E, 4096)).ToArray();
            // A compressed chunk of 5 bytes: flags 0, then "!!".
            byte[] lastChunk = { 0x02, 0xB0, 0x00, 0x21, 0x21 };
            bool compressed, invalid;

            byte[] one = VBAUtil.decompressStreamData(new byte[] { 0x01 }.Concat(endsInALiteral).ToArray(), out compressed, out invalid);
            Assert.Equal("xyxyxyz", Encoding.ASCII.GetString(one));

            byte[] three = VBAUtil.decompressStreamData(new byte[] { 0x01 }.Concat(endsInALiteral).Concat(rawChunk).Concat(lastChunk).ToArray(),
                out compressed, out invalid);
            Assert.Equal("xyxyxyz" + new string('.', 4096) + "!!", Encoding.ASCII.GetString(three));
        }
    }
}
