namespace sydaro.parsers
{
    /// <summary>
    /// A base class for parsed file results. This is optional and should be extended by the user when parsing
    /// is completed. This is primarily here to inform users of things a parser should do and the things they
    /// should expect in a given file record.
    /// </summary>
    public interface IParsedFile
    {
        /// <summary>
        /// The result is held on the record itself, so callers read it from the parsed file rather
        /// than from the parser.
        /// </summary>
        ParseResult getParseResult();

        /// <summary>
        /// The setter lets the parser write its outcome onto the record once parsing has run.
        /// </summary>
        void setParseResult( ParseResult pr );
    }

}
