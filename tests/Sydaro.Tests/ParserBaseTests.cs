/*
 * Tests FileParserBase through MiniParser. It covers behaviour flags, how setTargetStream copies
 * small file streams into memory, the once-only SHA-256 on the parse result, value checks on
 * ParseResult and FilterResult, and how ConfigParser reads name = value lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Sydaro.CommonUtils.CanProcess;
using sydaro.config;
using sydaro.enumerations;
using sydaro.parsers;
using sydaro.parsers.model;
using Xunit;

namespace Sydaro.Tests
{
    // The least a concrete parser has to add to FileParserBase.
    public class MiniParser : FileParserBase
    {
        private MiniParsedFile _parsed;

        public MiniParser(IDictionary<BEHAVIOUR, bool> config) : base(config) { }

        /// <summary>
        /// Exposes the protected m_targetStream so tests can see whether setTargetStream kept the
        /// file or put a copy in its place.
        /// </summary>
        public Stream Target { get { return m_targetStream; } }

        public override void reset() { _parsed = null; }
        public override IParsedFile getParsedFile() { return _parsed; }

        public override void parseFile()
        {
            _parsed = new MiniParsedFile();
            // Every parse yields an OK result with no cause, which gives setSHA256 a result to
            // write into.
            _parsed.setParseResult(new ParseResult(ParseResult.ValidationStatus.OK, ParseResult.StatusCause.NONE, "", typeof(MiniParser)));
        }

        public override CanProcessResult CanProcess(ICanProcessStream stream, IDictionary<string, object> details) { return CanProcessResult.None; }
        public override CanProcessResult CanProcess(ICanProcessStream stream) { return CanProcessResult.None; }
    }

    // A file stream over a temporary copy of the given bytes that hands out at most three bytes a
    // read, as any stream may; the file goes when the stream is closed.
    public class TrickleFileStream : FileStream
    {
        private TrickleFileStream(string path) : base(path, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.DeleteOnClose) { }

        public static TrickleFileStream Of(byte[] content)
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, content);
            return new TrickleFileStream(path);
        }

        /// <summary>
        /// Caps each read at three bytes, so a copy that trusted a single Read call would get only
        /// the first three of the eight bytes.
        /// </summary>
        public override int Read(byte[] array, int offset, int count) { return base.Read(array, offset, Math.Min(count, 3)); }
    }

    public class MiniParsedFile : IParsedFile
    {
        private ParseResult _result;
        public ParseResult getParseResult() { return _result; }
        public void setParseResult(ParseResult pr) { _result = pr; }
    }

    public class ParserBaseTests
    {
        private static MiniParser NewParser()
        {
            // Only ALL_CALCULATE_SHA256 is configured, and any other behaviour stays unset until
            // setBehaviour names it.
            return new MiniParser(new Dictionary<FileParserBase.BEHAVIOUR, bool> { { FileParserBase.BEHAVIOUR.ALL_CALCULATE_SHA256, true } });
        }

        [Fact]
        public void OnlyBehavioursThatWereSetAreAnswered()
        {
            var parser = NewParser();
            Assert.True(parser.getBehaviour(FileParserBase.BEHAVIOUR.ALL_CALCULATE_SHA256));
            // Asking for an unset behaviour throws rather than returning false.
            Assert.Throws<Exception>(() => parser.getBehaviour(FileParserBase.BEHAVIOUR.OLE_REJECT_NON_OFFICE));

            parser.setBehaviour(FileParserBase.BEHAVIOUR.OLE_REJECT_NON_OFFICE, false);
            Assert.False(parser.getBehaviour(FileParserBase.BEHAVIOUR.OLE_REJECT_NON_OFFICE));
            // setBehaviour changes only this parser, so the clone of the default config still
            // lacks the key.
            Assert.False(parser.getDefaultConfigClone().ContainsKey(FileParserBase.BEHAVIOUR.OLE_REJECT_NON_OFFICE));
        }

        [Fact]
        public void AFileStreamUnderTheSlurpLimitIsCopiedToMemory()
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(path, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
                var parser = NewParser();
                // A slurp limit of zero is refused.
                Assert.Throws<Exception>(() => parser.setMaxFileSlurp(0));
                using (var file = File.OpenRead(path))
                {
                    parser.setTargetStream(file);
                    Assert.IsType<MemoryStream>(parser.Target);
                    // The eight-byte file is under the default limit, so the target becomes a
                    // MemoryStream holding all of it.
                    Assert.Equal(8, parser.Target.Length);

                    // Only what follows the position is copied.
                    file.Position = 3;
                    parser.setTargetStream(file);
                    Assert.Equal(new byte[] { 4, 5, 6, 7, 8 }, ((MemoryStream)parser.Target).ToArray());

                    // With the limit at 4, the eight-byte file is over it, so the original stream
                    // is used as it is.
                    parser.setMaxFileSlurp(4);
                    file.Position = 0;
                    parser.setTargetStream(file);
                    Assert.Same(file, parser.Target);
                }
                // A stream that reads a few bytes at a time is copied whole.
                using (var trickle = TrickleFileStream.Of(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }))
                {
                    var fresh = NewParser();
                    fresh.setTargetStream(trickle);
                    Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, ((MemoryStream)fresh.Target).ToArray());
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void TheSha256ReachesTheParseResultOnce()
        {
            var parser = NewParser();
            parser.parseFile();
            // The first hash is stored. Setting equal bytes again is accepted, but different bytes
            // must throw.
            byte[] sha = { 1, 2, 3 };
            parser.setSHA256(sha);
            Assert.Equal(sha, parser.getParsedFile().getParseResult().getSHA256());

            parser.setSHA256(new byte[] { 1, 2, 3 });
            Assert.Throws<Exception>(() => parser.setSHA256(new byte[] { 9, 9, 9 }));
        }

        [Fact]
        public void ParseResultAndFilterResultRefuseBadValues()
        {
            var result = new ParseResult();
            // Only parser types are accepted as the parser kind, so string is refused.
            Assert.Throws<Exception>(() => result.setParserKind(typeof(string)));

            var filter = new FilterResult(FileType.PARSER.PARSER_OLE);
            // Negative counts are refused for both properties.
            Assert.Throws<Exception>(() => filter.ObjectsCounted = -1);
            Assert.Throws<Exception>(() => filter.ObjectsRedacted = -1);
        }

        [Fact]
        public void ConfigParserCollectsNameValuePairs()
        {
            var config = new Dictionary<string, List<string>>();
            // Only two names come out of these lines. Comments and text after # are dropped, a
            // repeated name collects its values in order, and only the first = splits a line.
            // Lines with an empty name, an empty value or no = add nothing.
            string text = "# a comment\nname = first   # trailing comment\nname = second\nother=a=b\n"
                + "novalue =\n= noname\nno equals here\n";
            using (var reader = new StreamReader(new MemoryStream(System.Text.Encoding.ASCII.GetBytes(text))))
            {
                ConfigParser.readConfig(reader, config);
            }

            Assert.Equal(2, config.Count);
            Assert.Equal(new List<string> { "first", "second" }, config["name"]);
            Assert.Equal(new List<string> { "a=b" }, config["other"]);
        }
    }
}
