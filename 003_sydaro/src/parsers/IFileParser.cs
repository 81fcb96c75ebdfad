using Sydaro.CommonUtils.CanProcess;
using System.Collections.Generic;
using System.IO;

namespace sydaro.parsers
{

    public interface IFileParser : ICanProcess
    {
        /// <summary>
        /// Returns a copy of the defaults, so changing the returned dictionary leaves the parser's
        /// defaults alone.
        /// </summary>
        Dictionary<FileParserBase.BEHAVIOUR, bool> getDefaultConfigClone();

        /// <summary>
        /// Set the flag for a specific behavior. If a behavior is not mapped, set should have no effect.
        /// In the case of special parsers, such as the MACHO, set may be used to set flags from within the
        /// parser. In this case the flags should not be static, and will impinge upon a second usage of MachoParser
        /// from within the same thread without garbage collection inbetween. Default flags should be accessed via the
        /// getDefaultConfigClone rather and the actual behaviors manipulated via this method.
        /// </summary>
        void setBehaviour( FileParserBase.BEHAVIOUR behave, bool flag );

        /// <summary>
        /// Get whether a behavior is mapped in a particular parser (MACHO would map BEHAVIOUR.PARSE_CERTIFICATES
        /// for example, as certificate parsing is top level for MACHO files).
        /// </summary>
        bool getBehaviour( FileParserBase.BEHAVIOUR behave );

        /// <summary>
        /// Reset all state in the parser. This should be called after the parsed file is requested.
        /// The target stream (including length) and hash should be lost as a result of this function.
        /// Flags may be maintained but should be used with caution.
        /// </summary>
        void reset();

        /// <summary>
        /// Set the maximum number of bytes to parse. This is mostly used to limit the read behavior of
        /// the underlying file walker but will also affect parse results such as entropy and byte histogram
        /// features.
        /// </summary>
        void setMaxFileSlurp( int maxBytesToAutoRead );

        /// <summary>
        /// Set the SHA256 of the target file. This will return in the parsed file objects results such
        /// as the MLFeatures object, and will be used for logging purposes. It may or may not trigger
        /// special processing in special parsers (such as the OLEParser). Please be sure to set back to
        /// to null between uses, and remember to set again if using touchups parser as these are entirely
        /// dependent upon that parser's results.
        /// </summary>
        void setSHA256( byte[] sha );

        /// <summary>
        /// Setting the target stream is a heavy requirement for the IFileParser contract. If the target
        /// stream is not set or is empty the parser will assume there is nothing to do. If the stream is
        /// not set, then the default object returned for any parser should be returned. This interface is
        /// guaranteed to not alter the target stream position or state in any way, if the caller wishes to
        /// maintain state a duplicate should be made prior to setting.
        /// </summary>
        void setTargetStream( Stream stream );

        /// <summary>
        /// Read the result after parseFile and before reset, because reset drops the parsed state.
        /// </summary>
        IParsedFile getParsedFile();

        /// <summary>
        /// A bean-style is* wrapper for non empty file records.
        /// </summary>
        bool hasResults();

        /// <summary>
        /// Heavy operation. This may throw exceptions or silently succeed or some combination thereof. This
        /// method will attempt to parse whatever settings have been supplied. After the parsing has been done
        /// no state is guaranteed to remain, this parser should be re-initialized via the reset() method and
        /// new state provided.
        /// </summary>
        void parseFile();

        /// <summary>
        /// Returns the value set through setSHA256, which may be null after a reset.
        /// </summary>
        byte[] getSHA256();
    }

}
