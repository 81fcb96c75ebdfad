using sydaro.enumerations;
using Sydaro.CommonUtils.CanProcess;
using sydaro.util;
using System;
using System.Collections.Generic;
using System.IO;

namespace sydaro.parsers
{
    /// <summary>
    /// Provides base level functionality for all parser implementations
    /// </summary>
    public abstract class FileParserBase : IFileParser, ICanProcess
    {
        /// <summary>
        /// This is the "key" for use in the Request object of the Parse.
        /// This key represents what the caller *" WANTS "*  (so expectations may not be met depending on File SHA)
        /// </summary>
        public const string REQUEST_FileTypeParser = "FileType.PARSER";


        /// <summary>
        /// By default, we read all streams.
        /// So if the target stream is a disk, we cannot parse it fully.
        /// Thus, if the target stream is a disk, we read the disk tell we get DEFAULT_FILE_SLURP_MAX_BYTES
        /// </summary>
        public const long DEFAULT_FILE_SLURP_MAX_BYTES = 64L * 1024L * 1024L;


        /// <summary>
        /// This holds the target stream for parsing
        /// </summary>
        protected Stream m_targetStream;


        /// <summary>
        /// Stores the SHA256 on the input, in the case that we may need it
        /// </summary>
        protected byte[] m_sha;

        /// <summary>
        /// This holds the current config and behaviour
        /// </summary>
        protected Dictionary<FileParserBase.BEHAVIOUR, bool> m_config = new Dictionary<BEHAVIOUR, bool>();

        /// <summary>
        /// This holds the default config and behaviour
        /// </summary>
        static Dictionary<FileParserBase.BEHAVIOUR, bool> m_defaultConfig;

        /// <summary>
        /// By default we read all streams.
        /// </summary>
        protected long m_maxSlurp = DEFAULT_FILE_SLURP_MAX_BYTES;

        // constructor (sets behaviours and initializes a couple member vars)
        public FileParserBase(IDictionary<FileParserBase.BEHAVIOUR, bool> config)
        {
            // m_defaultConfig is static, so every construction replaces the default seen by all
            // parser instances. The instance config is a separate copy, so setBehaviour never
            // alters the default.
            m_defaultConfig = cloneDict(config);
            m_config = cloneDict(config);
        }

        /// <summary>
        /// This returns a copy of the default configuration
        /// </summary>
        public Dictionary<FileParserBase.BEHAVIOUR, bool> getDefaultConfigClone()
        {
            // Hands out a copy, so callers cannot edit the shared default.
            return cloneDict(m_defaultConfig);
        }

        /// <summary>
        /// Sets a specific behaviour
        /// </summary>
        public void setBehaviour(FileParserBase.BEHAVIOUR behave, bool flag)
        {
            // This may add a behaviour that was absent from the constructor config; getBehaviour
            // then returns it instead of throwing.
            m_config[behave] = flag;
        }

        /// <summary>
        /// Returns a specific behaviour's setting
        /// </summary>
        public bool getBehaviour(FileParserBase.BEHAVIOUR behave)
        {
            // Only keys given at construction or through setBehaviour are answered. Anything else
            // throws rather than defaulting to false.
            if (!m_config.ContainsKey(behave))
            {
                throw new Exception("Request for unsupported behaviour:  " + behave.ToString());
            }
            return m_config[behave];
        }

        /// <summary>
        /// Allow the overriding of the DEFAULT_FILE_SLURP_MAX_BYTES length
        /// </summary>
        public void setMaxFileSlurp(int maxBytesToAutoRead)
        {
            // The int parameter caps the limit just under 2 GiB, which keeps the (int) length cast
            // in setTargetStream in range.
            if (maxBytesToAutoRead <= 0)
            {
                throw new Exception("Cannot have maximum file read length of <= 0");
            }

            m_maxSlurp = maxBytesToAutoRead;
        }
            /// <summary>
            /// This will test if the input Stream is a FileStream on disk,
            /// and has a length less than m_maxSlurp (default 64MB)
            /// It will slurp the remainder of the stream into memory
            /// using a MemoryStream as the target.
            /// 
            /// If the length of the stream precludes slurping, 
            /// the stream is simply held as is for badFileStream 
            /// (FileStreams or files on disk), or for Network or terminal streams.
            /// 
            /// if it is not a FileStream, it will accept the input as is.
            /// </summary>
            /// <param name="stream">The input Stream</param>
            public void setTargetStream(Stream stream)
            {
                //auto-slurp if necessary
                if ((stream is FileStream) && (stream.Length <= m_maxSlurp))
                {
                    // Only a FileStream at or under m_maxSlurp (64 MiB, 67,108,864 bytes, by
                    // default) is copied. Other streams and larger files are kept as given. The
                    // copy is a read-only MemoryStream, and the source stream is not closed here.
                    byte[] fileData = new byte[stream.Length - stream.Position];
                    int bytesRead = StreamsUtil.readFully(stream, fileData, 0, fileData.Length);
                    m_targetStream = new MemoryStream(fileData, 0, bytesRead, false);
                }
                else
                {
                    //just hold it
                    m_targetStream = stream;
                }
            }

        /// <summary>
        /// This sets the overridding of the SHA256 value on the parsed data object.
        /// This should REALLY not be used.
        /// </summary>
        public void setSHA256(byte[] sha256)
        {
            m_sha = sha256;
            // If a result already exists, its SHA256 is updated too. ParseResult throws when a
            // different hash was stored there before.
            if (hasResults())
            {
                getParsedFile().getParseResult().setSHA256(m_sha);
            }
        }

        /// <summary>
        /// This is a convenience method that polls the SHA that was set.
        /// Will return null if it was not set.
        /// </summary>
        public byte[] getSHA256()
        {
            return m_sha;
        }

        //
        //	IMPLEMENTABLE METHODS
        //

        /// <summary>
        /// This will reset the parser so it can accept a new FileStream.
        /// </summary>
        public abstract void reset();

        /// <summary>
        /// This returns the ParsedFile for access.  Will be null until a file is parsed
        /// </summary>
        public abstract IParsedFile getParsedFile();

        /// <summary>
        /// This method will attempt to parse the InputStream.  OVerride as necessary.
        /// </summary>
        public abstract void parseFile();

        /// <summary>
        /// This method indicates if the target stream is parseable by the implementing Parsing module.
        /// </summary>
        public abstract CanProcessResult CanProcess(ICanProcessStream stream, IDictionary<string, object> details);
        
        /// <summary>
        /// This method indicates if the target stream is parseable by the implementing Parsing module.
        /// </summary>
        public abstract CanProcessResult CanProcess(ICanProcessStream stream);

        
        /// <summary>
        /// Method to See if current parser instance has been run on a file yet
        /// This is for convenience purposes.
        /// </summary>
        /// <returns></returns>
        public bool hasResults()
        {
            // Relies on getParsedFile returning null until a parse has run.
            return (getParsedFile() != null);
        }



        public static Dictionary<FileParserBase.BEHAVIOUR, bool> cloneDict(IDictionary<FileParserBase.BEHAVIOUR, bool> original)
        {
            // Shallow copy of the keys and flags; a null original throws.
            Dictionary<FileParserBase.BEHAVIOUR, bool> copy = new Dictionary<BEHAVIOUR, bool>(original.Count);
            foreach (FileParserBase.BEHAVIOUR key in original.Keys)
            {
                copy[key] = original[key];
            }
           return copy;
        }

        public enum BEHAVIOUR
        {
            /// <summary>
            /// Values under 1000 apply to all parsers; 1000 and 2000 start parser-specific blocks.
            /// </summary>
            ALL_CALCULATE_SHA256 = 1,
            ALL_RETURN_NULL_WHEN_REJECTING = 2,
            //global above, individual below...

            MO_PRINT_VM_OPERATIONS = 1000,

            OLE_REJECT_NON_OFFICE = 2000,
        }

    }

}
