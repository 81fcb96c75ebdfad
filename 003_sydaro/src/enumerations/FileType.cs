namespace sydaro.enumerations
{
    /// <summary>
    /// File kinds that the probes and ParseUtil report.
    /// </summary>
    public static class FileType
    {
        /// <summary>
        /// The parser that a file is handed to, or the kind of content found in it.
        /// </summary>
        public enum PARSER
        {
            PARSER_UNKNOWN = 0,
            PARSER_PDF,
            PARSER_OLE,
            PARSER_OOXML,
            PARSER_MACHO,
            PARSER_MACHOJAVA,
            PARSER_PE,
            ASCIISEVENFIVE,
            ASCIITEXT
        }
    }
}
