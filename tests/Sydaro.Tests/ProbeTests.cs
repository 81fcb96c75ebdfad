/*
 * Exercises the file-type probes, the stream wrapper they read through, the first-page file facts
 * and the script language guesser. Small builders make in-memory files whose header bytes match
 * each format and pad the rest with zeros. AssertProbe wraps a file in a CanProcessStream, calls
 * one BasicParse probe through a shared delegate, and checks both the capability flags returned
 * and the parser type reported. Some tests chain probes on one stream or read through a stream
 * that hands out few bytes per read. Those tests pin down that a probe rewinds and does not count
 * on full reads.
 */
using System;
using System.IO;
using System.Linq;
using System.IO.Compression;
using System.Text;
using Sydaro.CommonUtils.CanProcess;
using sydaro.enumerations;
using sydaro.parsers.model.script;
using sydaro.sacci;
using sydaro.util;
using Xunit;

namespace Sydaro.Tests
{
    public class ProbeTests
    {
        /// <summary>
        /// All three capability flags together; a probe that fully accepts its format is expected
        /// to return exactly this combination.
        /// </summary>
        private const CanProcessResult Everything = CanProcessResult.CanParse | CanProcessResult.CanScore | CanProcessResult.CanExplain;

        // The given header followed by zeros up to length bytes.
        internal static byte[] FileOf(int length, params byte[] header)
        {
            // The runtime zero-fills the array, so only the header bytes are set; length must be
            // at least header.Length or Array.Copy throws.
            var file = new byte[length];
            Array.Copy(header, file, header.Length);
            return file;
        }

        /// <summary>
        /// Fixed eight-byte signatures at offset 0, padded to 512 bytes; the tests expect the OLE
        /// and OOXML probes and the file-facts scan to recognise these bytes alone.
        /// </summary>
        internal static byte[] Ole() { return FileOf(512, 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1); }
        internal static byte[] Ooxml() { return FileOf(512, 0x50, 0x4B, 0x03, 0x04, 0x14, 0x00, 0x06, 0x00); }
        /// <summary>
        /// A minimal PDF with a header, one catalog object, a trailer and an end marker; it passes
        /// the probe, unlike the 15-byte header-only file refused below.
        /// </summary>
        internal static byte[] Pdf() { return Encoding.ASCII.GetBytes("%PDF-1.4\n1 0 obj\n<< /Type /Catalog /Pages 2 0 R >>\nendobj\ntrailer\n<< /Root 1 0 R >>\n%%EOF\n"); }

        // A DOS header pointing at a PE32 header whose optional header has the given Subsystem.
        internal static byte[] Pe(ushort subsystem)
        {
            var file = FileOf(256, (byte)'M', (byte)'Z');
            // Offset 0x3C of the DOS header holds the offset of the PE signature, here 0x40.
            BitConverter.GetBytes(0x40).CopyTo(file, 0x3C);
            Encoding.ASCII.GetBytes("PE\0\0").CopyTo(file, 0x40);
            // The optional header follows the 4-byte signature and the 20-byte file header: 0x40 +
            // 4 + 20 = 0x58, where 0x10B marks it as PE32.
            BitConverter.GetBytes((ushort)0x10B).CopyTo(file, 0x58);
            // Subsystem sits 0x44 bytes into a PE32 optional header, so at 0x58 + 0x44 = 0x9C, and
            // the two bytes fit inside the 256-byte file.
            BitConverter.GetBytes(subsystem).CopyTo(file, 0x9C);
            return file;
        }

        /// <summary>
        /// Matches the shape of the BasicParse.CanProcessAs* methods so they can be passed as
        /// method groups; a Func cannot express the out parameter.
        /// </summary>
        private delegate CanProcessResult Probe(ICanProcessStream stream, out FileType.PARSER type);

        private static void AssertProbe(Probe probe, byte[] file, CanProcessResult result, FileType.PARSER type)
        {
            AssertProbe(probe, new MemoryStream(file), result, type);
        }

        /// <summary>
        /// Takes any Stream so a caller can supply a trickling or mid-positioned source; the
        /// wrapper is disposed when the checks finish, even if an assertion throws.
        /// </summary>
        private static void AssertProbe(Probe probe, Stream file, CanProcessResult result, FileType.PARSER type)
        {
            using (var stream = new CanProcessStream(file))
            {
                FileType.PARSER found;
                Assert.Equal(result, probe(stream, out found));
                // The reported type is compared even on refusal, where the tests expect
                // PARSER_UNKNOWN or, for a Java class file, PARSER_MACHOJAVA.
                Assert.Equal(type, found);
            }
        }

        [Fact]
        public void EachProbeRecognisesItsHeader()
        {
            AssertProbe(BasicParse.CanProcessAsPDF, Pdf(), Everything, FileType.PARSER.PARSER_PDF);
            AssertProbe(BasicParse.CanProcessAsPE, Pe(2), Everything, FileType.PARSER.PARSER_PE);
            AssertProbe(BasicParse.CanProcessAsMO, FileOf(64, 0xCF, 0xFA, 0xED, 0xFE), Everything, FileType.PARSER.PARSER_MACHO);
            AssertProbe(BasicParse.CanProcessAsOLE, Ole(), Everything, FileType.PARSER.PARSER_OLE);
            AssertProbe(BasicParse.CanProcessAsOOXML, Ooxml(), Everything, FileType.PARSER.PARSER_OOXML);
        }

        [Fact]
        public void ProbeRulesNarrowTheResult()
        {
            // A subsystem outside the known list is parsed only; one above 16 is no PE.
            AssertProbe(BasicParse.CanProcessAsPE, Pe(14), CanProcessResult.CanParse, FileType.PARSER.PARSER_PE);
            AssertProbe(BasicParse.CanProcessAsPE, Pe(17), CanProcessResult.None, FileType.PARSER.PARSER_UNKNOWN);
            // CAFEBABE is a Java class file from major version 0x2B on, a fat Mach-O below it.
            AssertProbe(BasicParse.CanProcessAsMO, FileOf(64, 0xCA, 0xFE, 0xBA, 0xBE, 0, 0, 0, 0x34), CanProcessResult.None, FileType.PARSER.PARSER_MACHOJAVA);
            // 0x0034 in bytes 6 and 7 is 52, at or above 0x2B (43), so the line above names the
            // Java type but grants nothing; here 0x0002 is 2, below it, so the same magic is read
            // as a fat Mach-O with every capability.
            AssertProbe(BasicParse.CanProcessAsMO, FileOf(64, 0xCA, 0xFE, 0xBA, 0xBE, 0, 0, 0, 0x02), Everything, FileType.PARSER.PARSER_MACHO);
            // A PDF header too short to hold a document is refused.
            AssertProbe(BasicParse.CanProcessAsPDF, Encoding.ASCII.GetBytes("%PDF-1.4\n%%EOF\n"), CanProcessResult.None, FileType.PARSER.PARSER_UNKNOWN);
        }

        [Fact]
        public void AFileOfNoKnownTypeIsRefusedByEveryProbe()
        {
            // 300 bytes of 'x' start with none of the signatures, so each probe must return None
            // and report PARSER_UNKNOWN.
            byte[] text = Encoding.ASCII.GetBytes(new string('x', 300));
            AssertProbe(BasicParse.CanProcessAsPDF, text, CanProcessResult.None, FileType.PARSER.PARSER_UNKNOWN);
            AssertProbe(BasicParse.CanProcessAsPE, text, CanProcessResult.None, FileType.PARSER.PARSER_UNKNOWN);
            AssertProbe(BasicParse.CanProcessAsMO, text, CanProcessResult.None, FileType.PARSER.PARSER_UNKNOWN);
            AssertProbe(BasicParse.CanProcessAsOLE, text, CanProcessResult.None, FileType.PARSER.PARSER_UNKNOWN);
            AssertProbe(BasicParse.CanProcessAsOOXML, text, CanProcessResult.None, FileType.PARSER.PARSER_UNKNOWN);
        }

        [Fact]
        public void TheOoxmlProbeLeavesTheStreamWhereItFoundIt()
        {
            // An OLE file goes to the OOXML probe first, as it would for a caller trying probes in
            // turn on one stream.
            using (var stream = new CanProcessStream(new MemoryStream(Ole())))
            {
                FileType.PARSER type;
                Assert.Equal(CanProcessResult.None, BasicParse.CanProcessAsOOXML(stream, out type));
                // The refusing probe must leave the position at 0; otherwise the OLE probe that
                // follows would start past the signature and miss it.
                Assert.Equal(0, stream.Position);
                Assert.Equal(Everything, BasicParse.CanProcessAsOLE(stream, out type));
                Assert.Equal(FileType.PARSER.PARSER_OLE, type);
            }
        }

        [Fact]
        public void CanProcessStreamRefusesAStreamItCannotSeek()
        {
            // A decompressing GZipStream reports CanSeek as false, and the wrapper is expected to
            // throw IOException at construction rather than fail later inside a probe.
            var unseekable = new GZipStream(new MemoryStream(), CompressionMode.Decompress);
            Assert.Throws<IOException>(() => new CanProcessStream(unseekable));
        }

        [Fact]
        public void CanProcessStreamCopiesTheStartOfTheStream()
        {
            // Wherever the caller left the stream, and however few bytes each read gives.
            using (var source = TrickleFileStream.Of(Ole()))
            {
                // Starting at 100 shows the wrapper reads from offset 0 whatever the caller's
                // position, and the check below shows the source is left at 0, not back at 100.
                source.Position = 100;
                AssertProbe(BasicParse.CanProcessAsOLE, source, Everything, FileType.PARSER.PARSER_OLE);
                Assert.Equal(0, source.Position);
            }
        }

        // Read through a stream that gives a few bytes a read, as any stream may.
        private static FileFacts Facts(byte[] file)
        {
            using (var stream = TrickleFileStream.Of(file))
            {
                // The 4096-byte buffer bounds how much is examined: getFileLength reports the
                // whole length while getBytesRead reports at most one buffer.
                return ParseUtil.getFileFacts(stream, new byte[4096]);
            }
        }

        [Fact]
        public void FileFactsNameWhatTheFirstPageHolds()
        {
            Assert.Equal(new[] { FileType.PARSER.PARSER_OLE }, Facts(Ole()).getQualifiedTypes().ToArray());
            Assert.Equal(new[] { FileType.PARSER.PARSER_OOXML }, Facts(Ooxml()).getQualifiedTypes().ToArray());
            // A PDF made of printable ASCII qualifies twice, and the order is fixed: the format
            // type comes before ASCIITEXT.
            Assert.Equal(new[] { FileType.PARSER.PARSER_PDF, FileType.PARSER.ASCIITEXT }, Facts(Pdf()).getQualifiedTypes().ToArray());

            var text = Facts(Encoding.ASCII.GetBytes(new string('a', 5000)));
            Assert.Equal(new[] { FileType.PARSER.ASCIITEXT }, text.getQualifiedTypes().ToArray());
            Assert.Equal(5000, text.getFileLength());
            // 5000 bytes with a 4096-byte buffer give length 5000 but only 4096 bytes examined,
            // even through the trickling stream's short reads.
            Assert.Equal(4096, text.getBytesRead());

            // A file over 2 GiB is read one page too.
            string path = Path.GetTempFileName();
            try
            {
                using (var big = new FileStream(path, FileMode.Open))
                {
                    // 3L << 30 is 3,221,225,472 bytes, above int.MaxValue, so the length must be
                    // carried as a long; SetLength makes the file that size without writing any
                    // data.
                    big.SetLength(3L << 30);
                    var facts = ParseUtil.getFileFacts(big, new byte[4096]);
                    Assert.Equal(3L << 30, facts.getFileLength());
                    Assert.Equal(4096, facts.getBytesRead());
                }
            }
            finally
            {
                // Runs even when an assertion fails; the FileStream's using block has closed the
                // file before this point.
                File.Delete(path);
            }
        }

        [Fact]
        public void ScriptIdTellsTheLanguage()
        {
            // Each sample mixes several keywords of one language, so the result does not hang on a
            // single word.
            Assert.Equal(ScriptType.Python, ScriptId.Identify(
                "def greet(name):\n    if name is None:\n        return 'nobody'\n    return 'hello ' + name\n\nfor item in range(3):\n    print(greet(str(item)))\n"));
            Assert.Equal(ScriptType.Powershell, ScriptId.Identify(
                "param($Name)\n$items = Get-ChildItem -Path $Name\nforeach ($item in $items) {\n    Write-Output ($item.Name)\n}\n"));
            Assert.Equal(ScriptType.Javascript, ScriptId.Identify(
                "var total = 0;\nfunction add(a, b) { return a + b; }\nfor (var i = 0; i < 3; i++) { total = add(total, i); }\nif (total === 3) { console.log('done'); }\n"));
        }

        [Fact]
        public void ScriptIdSkipsOnlyTheLongWordAndReadsEmptyStringsAsStrings()
        {
            // Only the 49-letter name is skipped: the nine JavaScript words after it outscore
            // "function" and "return", which PowerShell shares.
            Assert.Equal(ScriptType.Javascript, ScriptId.Identify(
                "function thisIsAnIdentifierNameLongerThanThirtyTwoLetters() { return typeof window; }\n"
                + "const items = new Array(); let same = items instanceof Array;\n"));
            // A one-letter word is not glued to the next: "in" and "delete" count.
            Assert.Equal(ScriptType.Javascript, ScriptId.Identify("for (i in o) { delete o[i]; }"));
            // "" and '' are two quotes each, not Python's three.
            Assert.Equal(ScriptType.Javascript, ScriptId.Identify("let empty = \"\"; let other = ''; alert(empty + other);"));
        }

        [Fact]
        public void ScriptIdGivesNoneForUnbalancedParentheses()
        {
            // Four opening parentheses against one closing: the imbalance alone gives None,
            // whatever Python keywords the text holds.
            Assert.Equal(ScriptType.None, ScriptId.Identify("def f(x):\n    return ((((x)\n"));
        }
    }
}
